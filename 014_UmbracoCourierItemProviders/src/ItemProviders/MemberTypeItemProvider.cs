/*
 * Moves member types through the generic provider and adds work on both sides of a transfer. When
 * packing, it loads the member type from the database and turns an empty description into null. It
 * records each property's data type as a dependency unless that id is listed in the provider's
 * ignoredDataTypes setting, and lists icon and thumbnail images as resources. When extracting, it
 * lets the base class handle the item and then clears the member type cache.
 */
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders.ItemProviders
{
    public class MemberTypeItemProvider : GenericItemProvider<MemberType>
    {
        #region Constructors

        public MemberTypeItemProvider()
            : base()
        {
            this.Id = Core.ItemProviderIds.memberTypeItemProviderGuid;
            this.Index = -50;
        }

        #endregion

        #region Overrides

        public override MemberType HandleItemExtract(MemberType item)
        {
            var returnItem = base.HandleItemExtract(item);
            // The cache is cleared only after the base extract returns, so nothing is cleared if
            // that call throws.
            CacheHelper.ClearMemberTypeCache();
            return returnItem;
        }

        /// <summary>
        /// Packages the member type
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override MemberType HandleItemPack(ItemIdentifier id)
        {
            var settings = base.ExecutionContext.SettingsManager.GetItemProviderConfigurationKeys(this);
            var ignoredDataTypeGuids = new string[] { };

            if (settings.Keys.Contains("ignoredDataTypes"))
            {
                // The setting is a semicolon-separated list of data type ids, lowercased for the
                // comparison below; for example "ABC;def" becomes ["abc", "def"]. Without the key
                // the array stays empty, so every property's data type becomes a dependency.
                ignoredDataTypeGuids = settings["ignoredDataTypes"].ToLower().Split(new [] { ';' });
            }

            var item = base.DatabasePersistence.RetrieveItem<MemberType>(id);

            if (item == null)
            {
                return null;
            }

            // Only an empty description is changed; a null or non-empty one is left as it is.
            if (item.Description == string.Empty)
            {
                item.Description = null;
            }

            //Associate related datatypes as dependencies
            foreach (var t in item.Properties)
            {
                // Both sides are lowercased, so the ignore list matches regardless of letter case.
                // A data type used by several properties is added once per property.
                if (!ignoredDataTypeGuids.Contains(t.DataTypeDefinitionId.ToString().ToLower()))
                {
                    var datatypeId = new Dependency
                    {
                        ItemId = this.ExecutionContext.CreateId(t.DataTypeDefinitionId.ToString(), ItemProviderIds.dataTypeItemProviderGuid),
                        Name = "Datatype: " + t.DataTypeDefinitionId,
                        ForceHashCheck = true
                    };

                    item.Dependencies.Add(datatypeId);
                }
            }

            // An icon or thumbnail starting with "." is not added as a file resource; any other
            // value is shipped as an image file under the Umbraco path.
            // A member type may have no icon or thumbnail.
            if (!string.IsNullOrEmpty(item.Icon) && !item.Icon.StartsWith("."))
                item.Resources.Add(Core.Settings.umbracoPath + "/images/umbraco/" + item.Icon);

            if (!string.IsNullOrEmpty(item.Thumbnail) && !item.Thumbnail.StartsWith("."))
                item.Resources.Add(Core.Settings.umbracoPath + "/images/thumbnails/" + item.Thumbnail);

            return item;
        }

        #endregion
    }
}
