/*
 * A named source of field prevalues that ties a source-type provider id to a settings dictionary.
 * Type resolves the provider and loads this source's settings into it, keeping it until the id
 * changes; setting Type writes the id back. GetDefaultProvider builds the built-in "None" source
 * that Field.PreValueSource returns for the default id. IsInUse scans the stored forms for fields
 * pointing at this source's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class FieldPreValueSource : IFieldPreValueSource
    {
        /// <summary>The "no source" source: values kept on the field (009 EditForm, editPrevalues).</summary>
        public static readonly Guid DefaultSourceId = new Guid("9FFD217D-C8DF-4A59-9C9A-690A6F389DC4");
        public static readonly Guid DefaultSourceTypeId = new Guid("cc9f9b2a-a746-11de-9e17-681b56d89593");

        [NonSerialized] private FieldPreValueSourceType _type;

        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public Guid FieldPreValueSourceTypeId { get; set; }

        /// <summary>The provider of FieldPreValueSourceTypeId, with this source's settings loaded.</summary>
        [JsonIgnore]
        public FieldPreValueSourceType Type
        {
            get
            {
                // The cached provider is reused only while its id matches; a changed
                // FieldPreValueSourceTypeId triggers a new lookup and a fresh LoadSettings from
                // the current Settings.
                if (_type != null && _type.Id == FieldPreValueSourceTypeId) return _type;
                _type = FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(FieldPreValueSourceTypeId);
                if (_type != null) _type.LoadSettings(this);
                return _type;
            }
            set { _type = value; FieldPreValueSourceTypeId = value != null ? value.Id : Guid.Empty; }
        }

        /// <summary>True when a field of a stored form uses this source.</summary>
        public bool IsInUse()
        {
            using (var storage = new FormStorage())
                return storage.GetAllForms().Any(f => f.AllFields.Any(x => x.PreValueSourceId == Id));
        }

        public static FieldPreValueSource Create()
        {
            // Id is left as Guid.Empty here, unlike Field.Create, which assigns a new one.
            return new FieldPreValueSource();
        }

        public static FieldPreValueSource GetDefaultProvider()
        {
            return new FieldPreValueSource { Id = DefaultSourceId, Name = "None", FieldPreValueSourceTypeId = DefaultSourceTypeId };
        }
    }
}
