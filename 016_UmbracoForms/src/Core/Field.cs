/*
 * A form field as stored in JSON: identity, labels, messages, validation, settings, prevalues and
 * a show/hide condition, with each string and list starting empty rather than null. Two lazily
 * resolved links sit beside the stored ids. FieldType looks up the provider for FieldTypeId and
 * ties it to this field. PreValueSource resolves PreValueSourceId to the built-in default source
 * or a stored one. Setting either link writes back the id, and the id is what persists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core
{
    [Serializable]
    public class Field
    {
        /// <summary>
        /// Not serialized; rebuilt from FieldTypeId on the next read after deserializing.
        /// </summary>
        [NonSerialized] private FieldType _fieldType;

        public Guid Id { get; set; }
        public string Caption { get; set; } = "";
        public string Alias { get; set; } = "";
        public string RegEx { get; set; } = "";
        public string ToolTip { get; set; } = "";
        public string RequiredErrorMessage { get; set; } = "";
        public string InvalidErrorMessage { get; set; } = "";
        public int SortOrder { get; set; }
        public bool Mandatory { get; set; }
        public Guid FieldTypeId { get; set; }
        public object DataSourceFieldKey { get; set; }
        public List<Setting<string, string>> Settings { get; set; } = new List<Setting<string, string>>();
        public Guid PreValueSourceId { get; set; }
        public List<PreValue> PreValues { get; set; } = new List<PreValue>();
        public FieldCondition Condition { get; set; } = new FieldCondition();

        /// <summary>Runtime values for rendering; not stored.</summary>
        [JsonIgnore]
        public List<object> Values { get; set; } = new List<object>();

        /// <summary>The provider of FieldTypeId, one instance per Field (renderers set state on it).</summary>
        [JsonIgnore]
        public FieldType FieldType
        {
            get
            {
                // Looked up again whenever FieldTypeId no longer matches the cached provider, so
                // changing the id alone is enough to switch the type.
                if (_fieldType == null || _fieldType.Id != FieldTypeId)
                {
                    _fieldType = FieldTypeProviderCollection.Instance.GetProvider(FieldTypeId);
                    if (_fieldType != null) _fieldType.AssociatedField = this;
                }
                return _fieldType;
            }
            set
            {
                _fieldType = value;
                FieldTypeId = value != null ? value.Id : Guid.Empty;
            }
        }

        /// <summary>The default source (values on the field), a stored source, or null when none is set.</summary>
        [JsonIgnore]
        public FieldPreValueSource PreValueSource
        {
            get
            {
                if (PreValueSourceId == Guid.Empty) return null;
                if (PreValueSourceId == FieldPreValueSource.DefaultSourceId) return FieldPreValueSource.GetDefaultProvider();
                // Each read opens storage and loads the source again; the result is not cached on
                // the field.
                using (var storage = new PrevalueSourceStorage()) return storage.GetPrevalueSource(PreValueSourceId);
            }
            set { PreValueSourceId = value != null ? value.Id : Guid.Empty; }
        }

        public static Field Create()
        {
            return new Field { Id = Guid.NewGuid() };
        }
    }
}
