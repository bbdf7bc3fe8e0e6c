/*
 * Describes a configured data source and how form fields map onto it. Type resolves the provider
 * from FormDataSourceTypeId and caches it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class FormDataSource : IFormDataSource
    {
        /// <summary>
        /// Not serialized, so after deserialization the provider is looked up again from the id.
        /// </summary>
        [NonSerialized] private FormDataSourceType _type;

        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public Guid FormDataSourceTypeId { get; set; }

        [JsonIgnore]
        public FormDataSourceType Type
        {
            // The cached instance is reused only while its Id matches the stored id. An unknown id
            // yields null, and the lookup repeats on every get.
            get { return _type != null && _type.Id == FormDataSourceTypeId ? _type : (_type = FormDataSourceTypeProviderCollection.Instance.GetProvider(FormDataSourceTypeId)); }
            // Setting null clears the id to Guid.Empty.
            set { _type = value; FormDataSourceTypeId = value != null ? value.Id : Guid.Empty; }
        }

        public static FormDataSource Create()
        {
            return new FormDataSource();
        }
    }

    /// <summary>A form field's mapping onto a data source field (kept in the form).</summary>
    [Serializable]
    public class FormDataSourceMapping
    {
        public object DataFieldKey { get; set; }
        public FieldDataType DataType { get; set; }
        public string DefaultValue { get; set; } = "";
        public Guid FormId { get; set; }
        public string PrevalueKeyfield { get; set; }
        public string PrevalueTable { get; set; }
        public string PrevalueValueField { get; set; }
    }
}
