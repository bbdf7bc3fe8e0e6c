/*
 * Saves form submissions as documents, driven by three editor settings: document type, parent node
 * and a publish flag. GetAvailableFields offers the fields a form can map: a reserved node-name
 * entry, then one entry per property of the chosen document type, with type and prevalue details.
 * InsertRecord reads the form's mappings to name a new document under the resolved parent, fill
 * its properties and optionally publish it. GetPrevalues supplies choices for a mapped field, and
 * ValidateSettings reports settings left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.XPath;
using umbraco.cms.businesslogic;
using umbraco.cms.businesslogic.propertytype;
using umbraco.cms.businesslogic.web;
using umbraco.presentation;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;
using uForm = Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.Providers.DatasourceTypes
{
    public class UmbracoNodes : FormDataSourceType
    {
        /// <summary>
        /// Reserved key that marks the document's name rather than a property alias; InsertRecord
        /// skips it when filling properties, and GetAvailableFields lists it first.
        /// </summary>
        private const string NodeNameKey = "_nodeName";

        public UmbracoNodes()
        {
            this.Id = new Guid("F936BC32-3B54-4c32-8CA0-8C261564AA34");
            this.Name = "Save as node";
            this.Description = "Saves record data as a umbraco document";
        }

        private string _doctype;
        /// <summary>
        /// Kept as a string but parsed with int.Parse in InsertRecord and GetAvailableFields, so it
        /// must hold a numeric document type id.
        /// </summary>
        [Setting("Document Type", description = "ID of the type", view = "Pickers.DocumentType")]
        public string DocType 
        {
            get
            {
                return this._doctype;
            }
            set
            {
                this._doctype = value;
            }
        }

        private string _parent;
        /// <summary>
        /// Either a numeric node id or an expression that InsertRecord evaluates when it is not a
        /// number.
        /// </summary>
        [Setting("Parent Node", description = "ID of node to save the new pages under", view = "Pickers.ContentWithXpath")]
        public string Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                this._parent = value;
            }
        }

        private string _publish;
        /// <summary>
        /// Only the exact string "True" (true.ToString()) turns publishing on; "true" or "1" leave
        /// the node unpublished.
        /// </summary>
        [Setting("Publish On Submit", description = "Publish node instantly", view = "Checkbox")]
        public string PublishOnSubmit
        {
            get
            {
                return this._publish;
            }
            set
            {
                this._publish = value;
            }
        }

        public override List<Record> GetRecords(Form form, int page, int maxItems, object sortByField, uForm.Sorting Order)
        {
            return null;
        }

        public override Record InsertRecord(Record record)
        {
            try
            {
                List<FormDataSourceMapping> mappings = record.GetForm().DataSourceMappings; // DataSource is the source id; the mappings are on the form
                int parent = -1;
                // A non-numeric Parent is evaluated as XPath only when a current page exists; a
                // failed TryParse leaves parent at 0.
                if (!int.TryParse(Parent, out parent) && UmbracoContext.Current != null && UmbracoContext.Current.PageId.HasValue && UmbracoContext.Current.PageId.Value > 0)
                {
                    var xpathResult = XpathExecutionHelper.GetResult(Parent);
                    if (xpathResult != string.Empty)
                        int.TryParse(xpathResult, out parent);
                }
                // A zero id, from a failed parse or a "0" setting, means the root. For example,
                // Parent "abc" with no current page gives 0, then -1.
                if (parent == 0)
                {
                    parent = -1;
                }
                
                string name = string.Empty;
                // When the node name is mapped, a non-empty default value on the mapping wins;
                // otherwise the submitted field with the same key supplies the name. If no field
                // has that key, First() throws and the catch below logs it.
                if (mappings.Where(obj => obj.DataFieldKey.ToString() == NodeNameKey).ToList().Count > 0)
                {
                    if (mappings.Where(obj => obj.DataFieldKey.ToString() == NodeNameKey).First().DefaultValue != string.Empty)
                        name = mappings.Where(obj => obj.DataFieldKey.ToString() == NodeNameKey).First().DefaultValue;
                    else
                        name = record.RecordFields.Values.Where(obj => obj.Field.DataSourceFieldKey.ToString() == NodeNameKey).First().ValuesAsString(true);
                }
                
                // A non-numeric DocType throws here; the catch logs it, no document is created and
                // the record is still returned.
                DocumentType doctypeDef = new DocumentType(int.Parse(DocType));
                // The document is created as user 0 under the resolved parent, before its
                // properties are set.
                Document doc = Document.MakeNew(name, doctypeDef, new umbraco.BusinessLogic.User(0), parent);

                foreach (FormDataSourceMapping m in mappings)
                {
                    if (m.DataFieldKey.ToString() != NodeNameKey)
                    {
                        // With no matching submitted value the property is left empty.
                        object val = null;
                        // A mapping's default value overrides any submitted value. Otherwise, when
                        // several fields match, the last one with a value wins, and only its first
                        // value is stored.
                        if (string.IsNullOrEmpty(m.DefaultValue))
                        {
                            foreach (RecordField rf in record.RecordFields.Values)
                            {
                                if (rf.Field.DataSourceFieldKey.ToString() == m.DataFieldKey.ToString() && rf.HasValue())
                                {
                                    val = rf.Values[0];
                                }
                            }
                        }
                        else
                            val = m.DefaultValue;

                        // The mapping key is used as the property alias; GetAvailableFields set
                        // those keys from the property aliases.
                        doc.getProperty(m.DataFieldKey.ToString()).Value = val;
                    }
                }

                // Saving comes before publishing, so the published version includes the values set
                // above.
                doc.Save();
                if (PublishOnSubmit == true.ToString())
                {
                    doc.Publish(new umbraco.BusinessLogic.User(0));
                    // Refreshes the cached copy of the node after publishing.
                    umbraco.library.UpdateDocumentCache(doc.Id);
                }
            }
            catch (Exception e)
            {
                LogHelper.Error<UmbracoNodes>(e);
            }
            // The record is returned whether or not the document was created, so callers cannot
            // detect a failure from the result.
            return record;
        }

        public override Dictionary<object, FormDataSourceField> GetAvailableFields()
        {
            Dictionary<object, FormDataSourceField> fields = new Dictionary<object, FormDataSourceField>();
            // DocType must parse as an integer; no catch here, so a bad value throws to the
            // caller.
            DocumentType doctypeDef = new DocumentType(int.Parse(DocType));
            if (doctypeDef != null)
            {
                FormDataSourceField nodeName = new FormDataSourceField();
                nodeName.Name = "Node name";
                nodeName.Key = NodeNameKey; 
                // The name is always required, because every new document needs one.
                nodeName.IsMandatory = true;
                nodeName.AllowNulls = false;
                fields.Add(nodeName.Key, nodeName);

                foreach (PropertyType prop in doctypeDef.PropertyTypes)
                {
                    FormDataSourceField field = new FormDataSourceField();
                    field.Name = prop.Name;
                    field.Key = prop.Alias;
                    field.IsMandatory = prop.Mandatory;
                    // AllowNulls is the inverse of Mandatory, so optional properties accept empty
                    // values.
                    field.AllowNulls = !prop.Mandatory;

                    Type preValType = prop.DataTypeDefinition.DataType.PrevalueEditor.GetType();
                    // Only properties whose prevalue editor is exactly this type become
                    // foreign-key fields; derived editor types do not match the type comparison.
                    if (preValType == typeof (umbraco.editorControls.KeyValuePrevalueEditor))
                    {
                        // The data type definition id serves as the prevalue source, with "key"
                        // and "value" naming the pair's parts.
                        field.PrevalueSource = prop.DataTypeDefinition.Id.ToString();
                        field.PrevalueValueField = "value";
                        field.PrevalueKeyField = "key";
                        field.IsForeignKey = true;
                    }

                    // Database types not listed below leave field.Type unset.
                    switch (((umbraco.cms.businesslogic.datatype.BaseDataType)prop.DataTypeDefinition.DataType).DBType)
                    {
                        case umbraco.cms.businesslogic.datatype.DBTypes.Date:
                            field.Type = typeof (DateTime); break;
                        case umbraco.cms.businesslogic.datatype.DBTypes.Integer:
                            field.Type = typeof(int); break;
                        case umbraco.cms.businesslogic.datatype.DBTypes.Ntext:
                            field.Type = typeof(string);
                            field.MaxLength = 5001;
                            break;
                        case umbraco.cms.businesslogic.datatype.DBTypes.Nvarchar:
                            field.Type = typeof(string); break;
                    }
                    
                    // The property's sort order becomes the field's position.
                    field.Position = prop.SortOrder;
                    fields.Add(field.Key, field);
                }
            }
            return fields;
        }

        public override Dictionary<object, FormDataSourceField> GetMappedFields()
        {
            return new Dictionary<object, FormDataSourceField>();
        }

        public override Dictionary<object, string> GetPrevalues(Field field, Form form)
        {
            int prevalueSource = 0;
            Dictionary<object, string> prevalues = new Dictionary<object, string>();

            var mappings = form.DataSourceMappings; // DataSource is the source id; the mappings are on the form
            // Matches by object.Equals on the keys, so a mapping key and a field key of different
            // runtime types never match.
            FormDataSourceMapping mapping = mappings.Where(x => object.Equals(x.DataFieldKey, field.DataSourceFieldKey)).FirstOrDefault();

            // With no matching mapping, or a PrevalueTable that is not an integer, an empty
            // dictionary is returned.
            if (mapping != null && int.TryParse(mapping.PrevalueTable, out prevalueSource))
            {
                XPathNodeIterator iterator = umbraco.library.GetPreValues(prevalueSource).Current.Select("//preValue");

                while (iterator.MoveNext())
                {
                    // Each preValue element's id attribute becomes the key and its text the
                    // display value; a repeated id makes Add throw.
                    prevalues.Add(iterator.Current.GetAttribute("id", ""), iterator.Current.Value);
                }
            }

            return prevalues;
        }

        public override List<Exception> ValidateSettings()
        {
            var errors = new List<Exception>();
            // Only emptiness is checked; a non-numeric DocType passes here and fails later when
            // parsed.
            if (string.IsNullOrEmpty(DocType))
            {
                var fieldException = new Exception("'Document type' setting has not been set");
                errors.Add(fieldException);
            }
            if (string.IsNullOrEmpty(Parent))
            {
                var fieldException = new Exception("'Parent node' setting has not been set");
                errors.Add(fieldException);
            }
            // An empty list means both required settings are present.
            return errors;
        }

        public override void Dispose() { }
    }
}
