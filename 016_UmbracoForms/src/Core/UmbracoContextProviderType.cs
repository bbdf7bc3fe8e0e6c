/*
 * Abstract base implementing IUmbracoContextProviderType, with every member left abstract.
 * ProviderManager creates the configured subclass and casts it to this type, so a setting that
 * names a class implementing only the interface fails that cast.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core
{
    public abstract class UmbracoContextProviderType : IUmbracoContextProviderType
    {
        public abstract UmbracoVersion UmbracoVersion { get; }
        public abstract object CurrentPageId { get; }

        public abstract string GetPageName(object pageId);
        public abstract string GetPageUrl(object pageId);
        public abstract string GetCurrentUserEmail();

        public abstract string GetCookieReference(Form form);

        public abstract string GetXsltTransformResult(XmlDocument macroXML, XslCompiledTransform xslt, Dictionary<string, object> parameters);
    }
}
