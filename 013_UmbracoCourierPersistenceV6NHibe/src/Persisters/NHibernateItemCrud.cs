/*
 * Base for NHibernate-backed persisters: it exposes the current session and each entity helper by
 * reading them from the execution context's database persistence, which must be an
 * NHibernateProvider. Every property goes back to the provider on each access, so persisters keep
 * no helper state of their own.
 */
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    public abstract class NHibernateItemCrud<T> : ItemCrud<T> where T : Item
    {
        protected ISession GetCurrentSession()
        {
            // Session lifetime belongs to the provider; this class neither opens nor closes the
            // session.
            return NhProvider.GetCurrentSession();
        }

        protected NHibernateProvider NhProvider
        {
            // The cast throws InvalidCastException when DatabasePersistence is some other provider
            // type, so these persisters work only with an NHibernateProvider configured; a null
            // value passes the cast and fails at first use.
            get { return (NHibernateProvider)ExecutionContext.DatabasePersistence; }
        }

        protected ContentTypeHelper ContentTypeHelper
        {
            get { return NhProvider.ContentTypeHelper; }
        }

        protected MacroHelper MacroHelper
        {
            get { return NhProvider.MacroHelper; }
        }

        protected UserHelper UserHelper
        {
            get { return NhProvider.UserHelper; }
        }

        /// <summary>
        /// Virtual so a subclass can point the document logic at another helper; the blueprint
        /// persister returns the provider's BlueprintHelper here.
        /// </summary>
        protected virtual DocumentHelper DocumentHelper
        {
            get { return NhProvider.DocumentHelper; }
        }

        /// <summary>
        /// BlueprintHelper is overridable on its own, separately from DocumentHelper.
        /// </summary>
        protected virtual BlueprintHelper BlueprintHelper
        {
            get { return NhProvider.BlueprintHelper; }
        }

        protected RelationHelper RelationHelper
        {
            get { return NhProvider.RelationHelper; }
        }

        protected MediaHelper MediaHelper
        {
            get { return NhProvider.MediaHelper; }
        }

        protected ContentHelper ContentHelper
        {
            get { return NhProvider.ContentHelper; }
        }

        protected TagHelper TagHelper
        {
            get { return NhProvider.TagHelper; }
        }

        protected DataTypeHelper DataTypeHelper
        {
            get { return NhProvider.DataTypeHelper; }
        }

        protected DocumentTypeHelper DocumentTypeHelper
        {
            get { return NhProvider.DocumentTypeHelper; }
        }

        protected StylesheetHelper StylesheetHelper
        {
            get { return NhProvider.StylesheetHelper; }
        }

        protected PropertyDataHelper PropertyDataHelper
        {
            get { return NhProvider.PropertyDataHelper; }
        }

        protected MediatypeHelper MediaTypeHelper
        {
            get { return NhProvider.MediaTypeHelper; }
        }
        protected MemberTypeHelper MemberTypeHelper
        {
            get { return NhProvider.MemberTypeHelper; }
        }
        protected CmsNodeHelper CmsNodeHelper
        {
            get { return NhProvider.CmsNodeHelper; }
        }
        protected TemplateHelper TemplateHelper
        {
            get { return NhProvider.TemplateHelper; }
        }

        protected DictionaryHelper DictionaryHelper
        {
            get { return NhProvider.DictionaryHelper; }
        }

        protected DomainHelper DomainHelper
        {
            get { return NhProvider.DomainHelper; }
        }

        protected AccessHelper AccessHelper
        {
            get { return NhProvider.AccessHelper; }
        }

        protected ContainerHelper ContainerHelper
        {
            get { return NhProvider.ContainerHelper; }
        }

        protected RedirectUrlHelper RedirectUrlHelper
        {
            get { return NhProvider.RedirectUrlHelper; }
        }
    }
}
