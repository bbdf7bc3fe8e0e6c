/*
 * Registers MacroPropertyType with the NHibernateProvider through the ItemCrud attribute. The
 * class declares no members, so all of its behavior comes from the ItemCrud base class.
 */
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
    [ItemCrud(typeof(MacroPropertyType), typeof(NHibernateProvider))]
    public class MacroPropertyTypeItem : ItemCrud
    {
    }
}
