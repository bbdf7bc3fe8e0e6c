/*
 * Binds ContentPropertyData items to the NHibernate provider; its only effect here is the
 * attribute, which puts this assembly's mappings into the session factory.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using Umbraco.Courier.Core.Diagnostics.Logging;
using NHibernate;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrudAttribute(typeof(ContentPropertyData),typeof(NHibernateProvider))]
    public class ContentPropertyDataItem : ItemCrud
    {
    }
}
