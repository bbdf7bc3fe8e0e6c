// Stand-in for the CMS host's legacy data type contracts (umbraco.interfaces) as the parts implement and read them.
// Not the host itself; only the members the parts call.
using System;
using System.Web.UI;
using System.Xml;

namespace umbraco.interfaces
{
    /// <summary>Marker of the types the host finds by type scan.</summary>
    public interface IDiscoverable { }

    /// <summary>A legacy property editor: its id, name, editor, value and prevalue editor.</summary>
    public interface IDataType
    {
        Guid Id { get; }
        string DataTypeName { get; }
        IDataEditor DataEditor { get; }
        IData Data { get; }
        IDataPrevalue PrevalueEditor { get; }
    }

    /// <summary>The value of one property.</summary>
    public interface IData
    {
        object Value { get; set; }
        int PropertyId { set; }
        XmlNode ToXMl(XmlDocument data);
        void MakeNew(int PropertyId);
        void Delete();
    }

    public interface IDataEditor
    {
        Control Editor { get; }
        bool TreatAsRichTextEditor { get; }
        bool ShowLabel { get; }
        void Save();
    }

    public interface IDataPrevalue
    {
        Control Editor { get; }
        void Save();
    }

    /// <summary>The editor of a macro parameter.</summary>
    public interface IMacroGuiRendering
    {
        string Value { get; set; }
        bool ShowCaption { get; }
    }
}
