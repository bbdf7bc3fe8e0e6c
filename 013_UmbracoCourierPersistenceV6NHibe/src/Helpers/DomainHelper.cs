/*
 * Reads domain records through NHibernate and builds domain entities from Courier `DocumentDomain`
 * items. `GetAllDomains` loads every domain row once per helper instance and keeps it in
 * `_allDomains`. The lookup methods filter that cached list in memory by node id, default-language
 * id and domain name. `Create` and `Update` fill an entity from a `DocumentDomain` but do not save
 * it, so the caller must persist it; the cached list is not refreshed afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders.Entities;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Core;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class DomainHelper : DataHelperBase
    {
        /// <summary>
        /// Null until the first `GetAllDomains` call. After that it is reused regardless of which
        /// session later calls pass in.
        /// </summary>
        private IList<UmbracoDomain> _allDomains;
        public DomainHelper(Core.ExecutionContext executionContext) : base(executionContext)
        {
        }

        public IList<UmbracoDomain> GetAllDomains(ISession session)
        {
            if (_allDomains == null)
            {
                // Only the session given on the first call is queried; later sessions are ignored
                // for loading.
                _allDomains = session.CreateCriteria<UmbracoDomain>().List<UmbracoDomain>();
            }
            // Null entries are dropped, and `ToList` returns a fresh list each time, so callers
            // cannot change the cached list's membership.
            return _allDomains.WhereNotNull().ToList();
        }

        public IEnumerable<UmbracoDomain> GetCurrentDomains(UmbracoNode node, ISession session)
        {
            // A null node yields an empty list rather than an exception.
            if (node == null) return new List<UmbracoDomain>();
            // The filter is lazy, so it runs only when the result is enumerated.
            return GetAllDomains(session).Where(x => x.UmbracoNode != null && x.UmbracoNode.Id == node.Id);
        }

        public IList<UmbracoDomain> GetDomains(UmbracoNode node, UmbracoLanguage language, ISession session)
        {
            // The node must be non-null here, unlike in `GetCurrentDomains`.
            var nodeId = node.Id;
            // A null language means no language filter: every domain on the node is returned.
            if (language == null)
            {
                // get all domains asociated with the specified content item
                IEnumerable<UmbracoDomain> domains = GetAllDomains(session);
                return domains.Where(x => x.UmbracoNode != null && x.UmbracoNode.Id == nodeId)
                              .ToList();
            }
            var languageId = language.Id;

            // get the specified domains
            return GetAllDomains(session)
                .Where(x => x.UmbracoNode != null && x.UmbracoNode.Id == nodeId && x.DomainDefaultLanguage == languageId)
                .ToList();
        }

        /// <summary>
        /// Returns null when no domain matches all three of node id, language id and exact name.
        /// Both node and language must be non-null.
        /// </summary>
        public UmbracoDomain GetDomain(UmbracoNode node, UmbracoLanguage language, string domainName, ISession session)
        {
            var languageId = language.Id;
            var nodeId = node.Id;

            var domain = GetAllDomains(session)
                .FirstOrDefault(x => x.UmbracoNode != null && x.UmbracoNode.Id == nodeId
                                    && x.DomainDefaultLanguage == languageId
                                    && x.DomainName == domainName
                            );
            return domain;
        }

        public UmbracoDomain Create(DocumentDomain domain, UmbracoNode node, ISession session)
        {
            var newDomain = new UmbracoDomain();
            return Update(newDomain, domain, node, session);
        }

        public UmbracoDomain Update(UmbracoDomain entity, DocumentDomain domain, UmbracoNode node, ISession session)
        {
            // Finds the language by ISO code and takes the first match, or null when the culture
            // is unknown.
            var language = session.CreateCriteria<UmbracoLanguage>()
                                 .Add(Restrictions.Eq("LanguageIsocode", domain.Culture))
                                 .SetMaxResults(1)
                                 .UniqueResult<UmbracoLanguage>();

            var domainName = domain.Domain;
            // A wildcard domain is made specific to its node, e.g. `"*"` on node 1234 becomes
            // `"*1234"`.
            if (domainName == "*")
            {
                domainName = "*" + node.Id;
            }

            entity.UmbracoNode = node;
            entity.DomainName = domainName;
            // With no matching language, the entity keeps whatever `DomainDefaultLanguage` it
            // already had.
            if (language != null)
            {
                entity.DomainDefaultLanguage = language.Id;
            }

            return entity;
        }
    }
}
