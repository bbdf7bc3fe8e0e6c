/*
 * Exposes the running Umbraco and Courier versions as two system items named UmbracoVersion and
 * CourierVersion. AvailableSystemItems offers both ids, and HandlePack builds a VersionItem
 * holding the current version for the one requested. On the receiving side both HandleDeserialize
 * overloads ignore the payload and return a VersionItem carrying only the identifier and its Id as
 * name. HandleExtract returns the item unchanged, so nothing is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UmbracoVersion = Umbraco.Core.Configuration.UmbracoVersion;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class VersionItemProvider : ItemProvider
    {
        #region Constructors

        public VersionItemProvider()
            : base()
        {
            this.Name = "Versions";
            this.Description = "Used only to compare versions on source and destination";
            this.ExtractionDirectory = "versions";
            this.Id = ItemProviderIds.VersionItemProviderGuid;
        }

        #endregion

        #region Overrides

        [Obsolete("Use the HandleDeserialize method with a stream instead")]
        public override Item HandleDeserialize(ItemIdentifier id, byte[] byteArray)
        {
            // The byte array is never read; the name comes from the identifier's Id alone.
            return new VersionItem
            {
                Name = id.Id,
                ItemId = id
            };
        }

        public override Item HandleDeserialize(ItemIdentifier id, Stream stream)
        {
            return new VersionItem
            {
                Name = id.Id,
                ItemId = id
            };
        }

        public override Item HandleExtract(Item item)
        {
            return item;
        }

        public override Item HandlePack(ItemIdentifier id)
        {
            switch (id.Id)
            {
                case "UmbracoVersion":
                    return new VersionItem("UmbracoVersion", UmbracoVersion.Current) { Name = "UmbracoVersion" };
                case "CourierVersion":
                    // The Courier version is the file version of the assembly that defines
                    // ItemProviderIds.
                    var versionString = FileVersionInfo.GetVersionInfo(typeof(ItemProviderIds).Assembly.Location).FileVersion;

                    //If the version ends in a star, or a period is at the end, remove it (stop the system error) as System.Version can not support it
                    if (versionString.EndsWith("*"))
                        versionString = versionString.TrimEnd(new[] { '*' });
                    // Runs after the star trim, so "1.2.*" first becomes "1.2." and then "1.2".
                    if (versionString.EndsWith("."))
                        versionString = versionString.TrimEnd(new[] { '.' });
                    //If the version contains a prerelease suffix, remove it - to get the last main release number
                    if (versionString.Contains("-"))
                        versionString = versionString.Substring(0, versionString.IndexOf("-", StringComparison.Ordinal));

                    // A prerelease string such as "8.1.0-beta" has been cut to "8.1.0" by now; a
                    // string System.Version still cannot parse makes this constructor throw.
                    return new VersionItem("CourierVersion", new Version(versionString)) { Name = "CourierVersion" };
            }

            // Any other identifier ends here, including a differently cased "umbracoversion",
            // because the switch compares exactly.
            throw new IndexOutOfRangeException();
        }

        public override List<SystemItem> AvailableSystemItems()
        {
            // The ids created here use the same two names that HandlePack switches on, so each
            // listed item can be packed.
            return new List<SystemItem>
			{
				new SystemItem { Name = "UmbracoVersion", ItemId = this.ExecutionContext.CreateId("UmbracoVersion", ItemProviderIds.VersionItemProviderGuid) },
				new SystemItem { Name = "CourierVersion", ItemId = this.ExecutionContext.CreateId("CourierVersion", ItemProviderIds.VersionItemProviderGuid) }
			};
        }

        #endregion
    }
}
