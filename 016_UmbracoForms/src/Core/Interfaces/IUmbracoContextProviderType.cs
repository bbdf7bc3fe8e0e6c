/*
 * Contract for reading the host Umbraco site's state: its version, the current page id (untyped,
 * as object), page names and URLs, the current user's email, a form's cookie reference and XSLT
 * transform output.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Interfaces
{
    public interface IUmbracoContextProviderType
    {
        UmbracoVersion UmbracoVersion { get; }
        object CurrentPageId { get; }

        string GetPageName(object pageId);
        string GetPageUrl(object pageId);
        string GetCurrentUserEmail();

        string GetCookieReference(Form form);

        string GetXsltTransformResult(XmlDocument macroXML, XslCompiledTransform xslt, Dictionary<string, object> parameters);
    }
}
