// Stand-in for the CMS host's legacy property editors (umbraco.editorControls): a text box, a text area, a date
// and a key/value list (dropdown) data type, and the key/value prevalue editor the list data type returns
// (values in cmsDataTypePreValues). Not the host itself; only what the parts reach.
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.cms.businesslogic.datatype;
using umbraco.interfaces;
using Umbraco.Core;

namespace umbraco.editorControls
{
    /// <summary>Prevalue editor of list data types: the list's key/value pairs (cmsDataTypePreValues).</summary>
    public class KeyValuePrevalueEditor : PlaceHolder, IDataPrevalue
    {
        private readonly BaseDataType _dataType;
        private readonly TextBox _newValue = new TextBox();

        public KeyValuePrevalueEditor(BaseDataType DataType)
        {
            _dataType = DataType;
            Controls.Add(_newValue);
        }

        public Control Editor { get { return this; } }

        /// <summary>Adds the typed value as the list's next prevalue.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(_newValue.Text)) return;
            var db = ApplicationContext.Current.DatabaseContext.Database;
            var next = db.ExecuteScalar<int>("SELECT COUNT(*) FROM cmsDataTypePreValues WHERE datatypeNodeId = @0", _dataType.DataTypeDefinitionId);
            db.Execute("INSERT INTO cmsDataTypePreValues (datatypeNodeId, [value], sortorder, alias) VALUES (@0, @1, @2, '')", _dataType.DataTypeDefinitionId, _newValue.Text, next);
            _newValue.Text = "";
        }
    }

    /// <summary>Prevalue editor of data types without settings.</summary>
    public class NoPrevalueEditor : PlaceHolder, IDataPrevalue
    {
        public Control Editor { get { return this; } }
        public void Save() { }
    }

    /// <summary>Text box editor of a property value.</summary>
    public class TextBoxEditor : TextBox, IDataEditor
    {
        private readonly IData _data;
        public TextBoxEditor(IData data, bool multiline) { _data = data; if (multiline) TextMode = TextBoxMode.MultiLine; }
        public Control Editor { get { return this; } }
        public bool TreatAsRichTextEditor { get { return false; } }
        public bool ShowLabel { get { return true; } }
        public void Save() { _data.Value = Text; }
    }

    /// <summary>Base of the stand-in's data types: a value in cmsPropertyData, edited in a text box.</summary>
    public abstract class SimpleDataType : BaseDataType, IDataType
    {
        private IData _data;
        public override IData Data { get { return _data ?? (_data = new DefaultData(this)); } }
        public override IDataEditor DataEditor { get { return new TextBoxEditor(Data, DBType == DBTypes.Ntext); } }
        public override IDataPrevalue PrevalueEditor { get { return new NoPrevalueEditor(); } }
    }
}

namespace umbraco.editorControls.textfield
{
    public class TextFieldDataType : SimpleDataType
    {
        public override Guid Id { get { return new Guid("444080ca-505b-44cb-9b10-d1104b38c7a7"); } }
        public override string DataTypeName { get { return "Textbox"; } }
    }
}

namespace umbraco.editorControls.textfieldmultiple
{
    public class textfieldMultipleDataType : SimpleDataType
    {
        public textfieldMultipleDataType() { DBType = DBTypes.Ntext; }
        public override Guid Id { get { return new Guid("db406f39-344e-4c03-b846-79fb5c45d65d"); } }
        public override string DataTypeName { get { return "Textbox multiple"; } }
    }
}

namespace umbraco.editorControls.datepicker
{
    public class DateDataType : SimpleDataType
    {
        public DateDataType() { DBType = DBTypes.Date; }
        public override Guid Id { get { return new Guid("0abb4107-5984-4853-80d9-219e46109ca2"); } }
        public override string DataTypeName { get { return "Date Picker"; } }
    }
}

namespace umbraco.editorControls.dropdownlist
{
    /// <summary>A list of key/value prevalues; the stored value is the chosen prevalue's id.</summary>
    public class DropdownListDataType : SimpleDataType
    {
        public DropdownListDataType() { DBType = DBTypes.Integer; }
        public override Guid Id { get { return new Guid("f41cc419-4dff-4504-a794-ad5035cf6ff1"); } }
        public override string DataTypeName { get { return "Dropdown list"; } }
        public override IDataPrevalue PrevalueEditor { get { return new KeyValuePrevalueEditor(this); } }
    }
}
