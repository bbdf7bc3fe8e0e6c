/*
 * Lists all macros from the current NHibernate session as childless SystemItem entries, one per
 * macro, keyed by macro alias. The itemId argument is ignored, so nothing is ever listed below the
 * top level.
 */
using System.Collections.Generic;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Utility;
using Umbraco.Courier.Providers.RevisionProviders;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Macro), typeof(NHibernateProvider))]
    public class MacroItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {

            List<SystemItem> sysItems = new List<SystemItem>();

            var session = NHibernateProvider.GetCurrentSession();

            List<CmsMacro> macros = MacroHelper.GetAllMacros(session);

            foreach (CmsMacro macro in macros)
            {
                SystemItem sys = new SystemItem();
                // The alias is the identity; MacroName is used only for display text.
                sys.ItemId = new ItemIdentifier(macro.MacroAlias, ProviderIDCollection.macroItemProviderGuid);
                sys.Name = macro.MacroName;
                // A macro named "Navigation" gets the description "Navigation Macro".
                sys.Description = macro.MacroName + " Macro";
                sys.Icon = "developerMacro.gif";
                sys.HasChildren = false;
                sysItems.Add(sys);
            }

            return sysItems;
        }
    }
}
