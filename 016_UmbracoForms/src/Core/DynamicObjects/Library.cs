/*
 * Static entry points that give dynamic code access to form records. Each method calls the
 * same-named method on Umbraco.Forms.Library, which returns an XPathNodeIterator. It then reads
 * the node at the iterator's current position as an XmlNode through IHasXmlNode, converts it with
 * XmlHelper.XmlToRecords and wraps the outcome in a DynamicRecordList. The methods differ only in
 * the filter they pass on: page, page and form, or form alone, and the Approved variants call
 * their Approved counterparts.
 */
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Xml;
using System.Xml.XPath;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Core.DynamicObjects
{
    public class Library
    {
        public static DynamicRecordList GetApprovedRecordsFromPage(int pageId)
        {
            XPathNodeIterator xml = Umbraco.Forms.Library.GetApprovedRecordsFromPage(pageId);

            return new DynamicRecordList(XmlHelper.XmlToRecords(((IHasXmlNode)xml.Current).GetNode()));
        }

        public static DynamicRecordList GetApprovedRecordsFromFormOnPage(int pageId, string formId)
        {
            XPathNodeIterator xml = Umbraco.Forms.Library.GetApprovedRecordsFromFormOnPage(pageId, formId);

            return new DynamicRecordList(XmlHelper.XmlToRecords(((IHasXmlNode)xml.Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromPage(int pageId)
        {
            XPathNodeIterator xml = Umbraco.Forms.Library.GetRecordsFromPage(pageId);

            return new DynamicRecordList(XmlHelper.XmlToRecords(((IHasXmlNode)xml.Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromFormOnPage(int pageId, string formId)
        {
            XPathNodeIterator xml = Umbraco.Forms.Library.GetRecordsFromFormOnPage(pageId, formId);

            return new DynamicRecordList(XmlHelper.XmlToRecords(((IHasXmlNode)xml.Current).GetNode()));
        }

        public static DynamicRecordList GetRecordsFromForm(string formId)
        {
            XPathNodeIterator xml = Umbraco.Forms.Library.GetRecordsFromForm(formId);

            return new DynamicRecordList(XmlHelper.XmlToRecords(((IHasXmlNode)xml.Current).GetNode()));
        }
    }
}
