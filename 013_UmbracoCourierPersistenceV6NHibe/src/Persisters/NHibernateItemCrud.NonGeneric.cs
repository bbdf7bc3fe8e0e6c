/*
 * Serves as an abstract base for item persisters, giving subclasses the current NHibernate session
 * and a set of helper objects for the different kinds of Umbraco data. Each helper sits behind a
 * Lazy<T> whose factory passes the instance's ExecutionContext to the helper's constructor. A
 * helper is therefore built only when its property is first read, and is then reused for the life
 * of the persister instance. GetCurrentSession reaches the session through the same
 * ExecutionContext, by way of its DatabasePersistence object. Subclasses reach the helpers only
 * through the protected read-only properties, since the backing Lazy fields are private.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [Obsolete("This should not be used! Use NHibernateItemCrud<T> generic type instead, this is only here for compatibility reasons")]
    public abstract class NHibernateItemCrud : ItemCrud
    {
        
        /// <summary>
        /// Each field holds a factory rather than a helper. The first read of .Value runs the
        /// factory once and caches the result. A Lazy&lt;T&gt; created with only a factory uses its
        /// default thread-safe mode, so concurrent first reads still produce a single helper.
        /// </summary>
        private readonly Lazy<MacroHelper> _macroHelper;
        private readonly Lazy<MediaHelper> _mediaHelper;
        private readonly Lazy<TagHelper> _tagHelper;
        private readonly Lazy<DataTypeHelper> _dataTypeHelper;
        private readonly Lazy<DocumentTypeHelper> _documentTypeHelper;
        private readonly Lazy<StylesheetHelper> _stylesheetHelper;
        private readonly Lazy<PropertyDataHelper> _propertyDataHelper;
        private readonly Lazy<MediatypeHelper> _mediaTypeHelper;
        private readonly Lazy<CmsNodeHelper> _cmsNodeHelper;
        private readonly Lazy<TemplateHelper> _templateHelper;
        private readonly Lazy<RelationHelper> _relationHelper;
        private readonly Lazy<DocumentHelper> _documentHelper;
        private readonly Lazy<UserHelper> _userHelper;
        private readonly Lazy<ContentHelper> _contentHelper;
        private readonly Lazy<DictionaryHelper> _dictionaryHelper;
        private readonly Lazy<DomainHelper> _domainHelper;
        private readonly Lazy<AccessHelper> _accessHelper;
        private readonly Lazy<ContainerHelper> _containerHelper;
        private readonly Lazy<ContentTypeHelper> _contentTypeHelper;

        /// <summary>
        /// The lambdas capture this and read ExecutionContext only when a helper is first
        /// requested, not while the constructor runs. ExecutionContext therefore only has to be set
        /// before the first helper property is read. A helper keeps whatever context it was built
        /// with, even if ExecutionContext changes later.
        /// </summary>
        protected NHibernateItemCrud()
        {
            _propertyDataHelper = new Lazy<PropertyDataHelper>(() => new PropertyDataHelper(ExecutionContext));
            _mediaTypeHelper = new Lazy<MediatypeHelper>(() => new MediatypeHelper(ExecutionContext));
            _cmsNodeHelper = new Lazy<CmsNodeHelper>(() => new CmsNodeHelper(ExecutionContext));
            _templateHelper = new Lazy<TemplateHelper>(() => new TemplateHelper(ExecutionContext));
            _stylesheetHelper = new Lazy<StylesheetHelper>(() => new StylesheetHelper(ExecutionContext));
            _documentTypeHelper = new Lazy<DocumentTypeHelper>(() => new DocumentTypeHelper(ExecutionContext));
            _dataTypeHelper = new Lazy<DataTypeHelper>(() => new DataTypeHelper(ExecutionContext));
            _tagHelper = new Lazy<TagHelper>(() => new TagHelper(ExecutionContext));
            _mediaHelper = new Lazy<MediaHelper>(() => new MediaHelper(ExecutionContext));
            _relationHelper = new Lazy<RelationHelper>(() => new RelationHelper(ExecutionContext));
            _documentHelper = new Lazy<DocumentHelper>(() => new DocumentHelper(ExecutionContext));
            _userHelper = new Lazy<UserHelper>(() => new UserHelper(ExecutionContext));
            _macroHelper = new Lazy<MacroHelper>(() => new MacroHelper(ExecutionContext));
            _contentHelper = new Lazy<ContentHelper>(() => new ContentHelper(ExecutionContext));
            _dictionaryHelper = new Lazy<DictionaryHelper>(() => new DictionaryHelper(ExecutionContext));
            _domainHelper = new Lazy<DomainHelper>(() => new DomainHelper(ExecutionContext));
            _accessHelper = new Lazy<AccessHelper>(() => new AccessHelper(ExecutionContext));
            _containerHelper = new Lazy<ContainerHelper>(() => new ContainerHelper(ExecutionContext));
            _contentTypeHelper = new Lazy<ContentTypeHelper>(() => new ContentTypeHelper(ExecutionContext));
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException when DatabasePersistence is some other
        /// provider type, so this works only when the execution context is backed by an
        /// NHibernateProvider. A null DatabasePersistence passes the cast and then fails on the
        /// method call with NullReferenceException.
        /// </summary>
        protected global::NHibernate.ISession GetCurrentSession()
        {
            var nhProvider = (NHibernateProvider)ExecutionContext.DatabasePersistence;
            return nhProvider.GetCurrentSession();
        }  

        /// <summary>
        /// Every helper property follows this pattern. The getter returns the cached Lazy value, so
        /// repeated reads within one persister return the same helper object.
        /// </summary>
        protected ContentTypeHelper ContentTypeHelper
        {
            get { return _contentTypeHelper.Value; }
        }

        protected MacroHelper MacroHelper
        {
            get { return _macroHelper.Value; }
        }

        protected UserHelper UserHelper
        {
            get { return _userHelper.Value; }
        }

        protected DocumentHelper DocumentHelper
        {
            get { return _documentHelper.Value; }
        }

        protected RelationHelper RelationHelper
        {
            get { return _relationHelper.Value; }
        }

        protected MediaHelper MediaHelper
        {
            get { return _mediaHelper.Value; }
        }

        protected ContentHelper ContentHelper
        {
            get { return _contentHelper.Value; }
        }

        protected TagHelper TagHelper
        {
            get { return _tagHelper.Value; }
        }

        protected DataTypeHelper DataTypeHelper
        {
            get { return _dataTypeHelper.Value; }
        }

        protected DocumentTypeHelper DocumentTypeHelper
        {
            get { return _documentTypeHelper.Value; }
        }

        protected StylesheetHelper StylesheetHelper
        {
            get { return _stylesheetHelper.Value; }
        }

        protected PropertyDataHelper PropertyDataHelper
        {
            get { return _propertyDataHelper.Value; }
        }

        /// <summary>
        /// The property is spelled MediaTypeHelper while its type is MediatypeHelper, and callers
        /// use the property name.
        /// </summary>
        protected MediatypeHelper MediaTypeHelper
        {
            get { return _mediaTypeHelper.Value; }
        }

        protected CmsNodeHelper CmsNodeHelper
        {
            get { return _cmsNodeHelper.Value; }
        }

        protected TemplateHelper TemplateHelper
        {
            get { return _templateHelper.Value; }
        }

        protected DictionaryHelper DictionaryHelper
        {
            get { return _dictionaryHelper.Value; }
        }

        protected ContainerHelper ContainerHelper
        {
            get { return _containerHelper.Value; }
        }

        protected DomainHelper DomainHelper
        {
            get { return _domainHelper.Value; }
        }

        protected AccessHelper AccessHelper
        {
            get { return _accessHelper.Value; }
        }

        
    }
}
