/*
 * Returns stored records as XML to templates: each public method picks a form id, a page id and an
 * optional state filter and passes them to Records. Records loads the form if an id is given, has
 * RecordsViewer build the XML, and returns an iterator already moved onto the root node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms
{
    /// <summary>XSLT/Razor access to stored records: the records XML as a node iterator positioned on the root.</summary>
    public static class Library
    {
        /// <summary>
        /// No form and no state filter; the approved variants pass a list holding only
        /// FormState.Approved, and GetRecordsFromForm passes -1 as the page id.
        /// </summary>
        public static XPathNodeIterator GetRecordsFromPage(int pageId) { return Records(null, pageId, null); }

        public static XPathNodeIterator GetApprovedRecordsFromPage(int pageId) { return Records(null, pageId, new List<FormState> { FormState.Approved }); }

        public static XPathNodeIterator GetRecordsFromFormOnPage(int pageId, string formId) { return Records(formId, pageId, null); }

        public static XPathNodeIterator GetApprovedRecordsFromFormOnPage(int pageId, string formId) { return Records(formId, pageId, new List<FormState> { FormState.Approved }); }

        public static XPathNodeIterator GetRecordsFromForm(string formId) { return Records(formId, -1, null); }

        private static XPathNodeIterator Records(string formId, int pageId, List<FormState> states)
        {
            Form form = null;
            // new Guid throws FormatException when formId is not a valid guid string.
            if (formId != null)
                using (var forms = new FormStorage()) form = forms.GetForm(new Guid(formId));
            using (var viewer = new RecordsViewer())
            {
                var node = viewer.GetXmlRecords(form, pageId, states, new XmlDocument());
                // Select(".") yields just the root node, and MoveNext positions the iterator on
                // it, so Current is the root when the iterator is returned.
                var it = node.CreateNavigator().Select(".");
                it.MoveNext();
                return it;
            }
        }
    }
}
