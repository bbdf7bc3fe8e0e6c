/*
 * Works out item provider restrictions for the current back-office user and reads the list of item
 * providers treated as mandatory. Blocked providers come from the DenyUsage setting, keyed per
 * provider through CourierSecurity.BuildKey. The mandatory list comes from configuration, with
 * three built-in provider Guids used when the configuration section is empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;

namespace Umbraco.Courier.UI.Security
{
    public class ProviderSecurity
    {
        public static ItemIdentifierFilterCollection GetBlockedProviders()
        {

            // The ExecutionContext wraps the provider lookup and is disposed once the filter has
            // been built.
            using (var ctx = new ExecutionContext())
            {
                var providerFilter = new ItemIdentifierFilterCollection();
                
                foreach (var provider in ItemProviderCollection.Instance.GetProviders(ctx))
                {
                    // This is a negative check on the current user: only a stored true value
                    // denies a provider, so missing rows and admins without rows leave it allowed.
                    var denied = CourierSecurity.ValidateNegativeSetting(CourierSecurity.BuildKey(provider.Id, UserProviderSettings.DenyUsage));
                   
                    if (denied)
                        providerFilter.AddFilter(provider.Id);
                }

                return providerFilter;
            }
        }

        public static List<Guid> GetCrucialItemProviders()
        {
            var config = Context.Current.Settings.GetConfigurationCollection("/configuration/security/mandatoryItemProviders");

            // The built-in list is used only when the section has no entries at all.
            if (config.Count == 0)
                return CrucialItemProviders();

            var returnedVal = new List<Guid>();

            foreach (var itemProviderGuid in config)
            {
                Guid trimmed;
                // Entries that do not parse as a Guid are skipped. If every entry is invalid the
                // result is an empty list, not the built-in defaults.
                if (Guid.TryParse(itemProviderGuid, out trimmed))
                    returnedVal.Add(trimmed);

            }

            return returnedVal;
        }

        /// <summary>
        /// Document types, media types and templates make up the default mandatory providers.
        /// </summary>
        private static List<Guid> CrucialItemProviders()
        {
            return new List<Guid>
                 {
                     ProviderIDCollection.documentTypeItemProviderGuid,
                     ProviderIDCollection.mediaTypeItemProviderGuid,
                     ProviderIDCollection.templateItemProviderGuid,
                 };
        }
    }
}
