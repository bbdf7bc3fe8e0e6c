// Stand-in for the CMS host's settings section (UmbracoConfig.For.UmbracoSettings()) as the parts read it:
// values from ~/config/umbracoSettings.config. Not the host itself; only the members the parts call.
using System.IO;
using System.Xml;
using Umbraco.Core.IO;

namespace Umbraco.Core.Configuration
{
    public static class UmbracoSettingsExtensions
    {
        public static UmbracoSettingsSection UmbracoSettings(this UmbracoConfig config)
        {
            return new UmbracoSettingsSection(IOHelper.MapPath("~/config/umbracoSettings.config"));
        }
    }

    public class UmbracoSettingsSection
    {
        internal UmbracoSettingsSection(string file)
        {
            var xml = new XmlDocument();
            if (File.Exists(file)) xml.Load(file);
            Content = new ContentSection(xml);
        }

        public ContentSection Content { get; private set; }

        public class ContentSection
        {
            private readonly XmlDocument _xml;
            internal ContentSection(XmlDocument xml) { _xml = xml; }

            /// <summary>settings/content/notifications/email: the sender of the host's notification mails ("" when unset).</summary>
            public string NotificationEmailAddress
            {
                get
                {
                    var node = _xml.SelectSingleNode("/settings/content/notifications/email");
                    return node != null ? node.InnerText.Trim() : "";
                }
            }
        }
    }
}
