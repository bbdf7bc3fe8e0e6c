/*
 * Item whose hash is a version string read from the running environment and chosen by its
 * identifier. That string is either the current Umbraco version or the file version of the
 * assembly that holds ItemProviderIds.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Core.Configuration;
using System.Diagnostics;

namespace Umbraco.Courier.ItemProviders
{
    public class VersionItem:Item
    {
        public VersionItem()
        { }

        public VersionItem(string name, System.Version version)
            : base(new ItemIdentifier(name, ItemProviderIds.VersionItemProviderGuid))
        {
            Version = version;
        }
        
        public System.Version Version { get; set; }

        public override string GetHash()
        {
            // Only the ids UmbracoVersion and CourierVersion are handled, and any other id throws
            // IndexOutOfRangeException. The hash comes from the environment, not from the Version
            // property.
            switch (ItemId.Id)
            {
                case "UmbracoVersion":
                    return UmbracoVersion.Current.ToString();
                case "CourierVersion":
                    var versionInfo = FileVersionInfo.GetVersionInfo(typeof(ItemProviderIds).Assembly.Location);
                    var version = versionInfo.FileVersion;
                    // Trailing wildcard and dot characters are stripped in order, e.g. "1.2.3.*"
                    // becomes "1.2.3." and then "1.2.3".
                    if (version.EndsWith("*"))
                    {
                        version = version.TrimEnd('*');
                    }

                    if (version.EndsWith("."))
                    {
                        version = version.TrimEnd('.');
                    }

                    return version;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
