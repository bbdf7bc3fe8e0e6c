/*
 * Implements Courier's item persistence provider on top of NHibernate, exposing entity-specific
 * helper objects and the session, transaction and node-id lookup operations they rely on. Session
 * and transaction calls go either to a global session manager addressed by a string key, or to
 * this instance's own session manager, depending on ExecutionContext.UseGlobalSession. An instance
 * constructed while its session manager already has an open session is treated as nested, and its
 * open, begin, commit and close calls do nothing, leaving that work to the outer provider. The id
 * and name lookups run raw SQL against umbracoNode and memoize results in dictionaries kept in
 * ExecutionContext.ContextCache, so providers sharing one execution context share those caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Util;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate
{
    /// <summary>
    /// Persistence provider whose helpers and lookups all work through the session returned by
    /// GetCurrentSession.
    /// </summary>
    public class NHibernateProvider : ItemCrudProvider
    {
        #region Providers
        
        /// <summary>
        /// Each helper is wrapped in Lazy and created in Init. It is only built on the first read
        /// of its accessor, so helpers that are never used are never constructed.
        /// </summary>
        private Lazy<MacroHelper> _macroHelper;
        private Lazy<MediaHelper> _mediaHelper;
        private Lazy<TagHelper> _tagHelper;
        private Lazy<DataTypeHelper> _dataTypeHelper;
        private Lazy<DocumentTypeHelper> _documentTypeHelper;
        private Lazy<StylesheetHelper> _stylesheetHelper;
        private Lazy<PropertyDataHelper> _propertyDataHelper;
        private Lazy<MediatypeHelper> _mediaTypeHelper;
        private Lazy<MemberTypeHelper> _memberTypeHelper;
        private Lazy<CmsNodeHelper> _cmsNodeHelper;
        private Lazy<TemplateHelper> _templateHelper;
        private Lazy<RelationHelper> _relationHelper;
        private Lazy<DocumentHelper> _documentHelper;
        private Lazy<BlueprintHelper> _blueprintHelper;
        private Lazy<UserHelper> _userHelper;
        private Lazy<ContentHelper> _contentHelper;
        private Lazy<DictionaryHelper> _dictionaryHelper;
        private Lazy<DomainHelper> _domainHelper;
        private Lazy<AccessHelper> _accessHelper;
        private Lazy<ContainerHelper> _containerHelper;
        private Lazy<ContentTypeHelper> _contentTypeHelper;
        private Lazy<RedirectUrlHelper> _redirectUrlHelper;

        #endregion

        /// <summary>
        /// Session manager for the non-global path. The public constructor takes the shared
        /// Instance, and the internal constructor takes an injected manager.
        /// </summary>
        private readonly NHibernateSessionManager _nHibernateSessionManager;
        /// <summary>
        /// Captured once at construction from HasOpenSession and never updated. A provider created
        /// while a session is already open keeps acting as nested for its whole lifetime.
        /// </summary>
        private readonly bool _isNested;

        #region Helper Accessors

        /// <summary>
        /// Each accessor reads Lazy.Value. On first access this runs the factory from Init, and
        /// every later access returns that same helper instance.
        /// </summary>
        public ContentTypeHelper ContentTypeHelper
        {
            get
            {
                return _contentTypeHelper.Value;
            }
        }

        public MacroHelper MacroHelper
        {
            get
            {
                return _macroHelper.Value;
            }
        }

        public UserHelper UserHelper
        {
            get
            {
                return _userHelper.Value;
            }
        }

        public DocumentHelper DocumentHelper
        {
            get
            {
                return _documentHelper.Value;
            }
        }

        public BlueprintHelper BlueprintHelper
        {
            get
            {
                return _blueprintHelper.Value;
            }
        }

        public RelationHelper RelationHelper
        {
            get
            {
                return _relationHelper.Value;
            }
        }

        public MediaHelper MediaHelper
        {
            get
            {
                return _mediaHelper.Value;
            }
        }

        public ContentHelper ContentHelper
        {
            get { return _contentHelper.Value; }
        }

        public TagHelper TagHelper
        {
            get
            {
                return _tagHelper.Value;
            }
        }

        public DataTypeHelper DataTypeHelper
        {
            get
            {
                return _dataTypeHelper.Value;
            }
        }

        public DocumentTypeHelper DocumentTypeHelper
        {
            get
            {
                return _documentTypeHelper.Value;
            }
        }

        public StylesheetHelper StylesheetHelper
        {
            get { return _stylesheetHelper.Value; }
        }

        public PropertyDataHelper PropertyDataHelper
        {
            get
            {
                return _propertyDataHelper.Value;
            }
        }

        public MediatypeHelper MediaTypeHelper
        {
            get
            {
                return _mediaTypeHelper.Value;
            }
        }

        public MemberTypeHelper MemberTypeHelper
        {
            get
            {
                return _memberTypeHelper.Value;
            }
        }

        public CmsNodeHelper CmsNodeHelper
        {
            get { return _cmsNodeHelper.Value; }
        }

        public TemplateHelper TemplateHelper
        {
            get { return _templateHelper.Value; }
        }

        public DictionaryHelper DictionaryHelper
        {
            get { return _dictionaryHelper.Value; }
        }

        public DomainHelper DomainHelper
        {
            get { return _domainHelper.Value; }
        }

        public AccessHelper AccessHelper
        {
            get { return _accessHelper.Value; }
        }

        public ContainerHelper ContainerHelper
        {
            get { return _containerHelper.Value; }
        }

        public RedirectUrlHelper RedirectUrlHelper
        {
            get { return _redirectUrlHelper.Value; }
        }

        #endregion

        /// <summary>
        /// Fixed identity assigned to Id by both constructors, so every instance reports the same
        /// provider id.
        /// </summary>
        private static readonly Guid ProviderId = new Guid("e0474ca8-e73b-11df-9492-0800200c9a66");

        /// <summary>
        /// The nested check reads the singleton manager's state at this moment. It must follow the
        /// _nHibernateSessionManager assignment, or HasOpenSession would be read on a null field.
        /// </summary>
        public NHibernateProvider()
        {
            Name = "Umbraco 7.x NHibernate persistence layer";
            Id = ProviderId;
            Description = "Uses NHibernate to interact with the Umbraco 7 database, to bypass the event model as well as provide support for transactions";
            RequiresHttpContext = false;
            _nHibernateSessionManager = NHibernateSessionManager.Instance;
            _isNested = _nHibernateSessionManager.HasOpenSession;
            Init();
        }

        /// <summary>
        /// Same setup as the public constructor, but nesting is judged from the supplied manager
        /// instead of the shared singleton.
        /// </summary>
        internal NHibernateProvider(NHibernateSessionManager sessionMgr)
        {
            Name = "Umbraco 7.x NHibernate persistence layer";
            Id = ProviderId;
            Description = "Uses NHibernate to interact with the Umbraco 7 database, to bypass the event model as well as provide support for transactions";
            RequiresHttpContext = false;
            _nHibernateSessionManager = sessionMgr;
            _isNested = _nHibernateSessionManager.HasOpenSession;
            Init();
        }

        /// <summary>
        /// The factories read ExecutionContext when a helper is first created, not when Init runs.
        /// Each helper is therefore bound to whatever context the provider has at the time of that
        /// first access.
        /// </summary>
        private void Init()
        {
            _propertyDataHelper = new Lazy<PropertyDataHelper>(() => new PropertyDataHelper(ExecutionContext));
            _mediaTypeHelper = new Lazy<MediatypeHelper>(() => new MediatypeHelper(ExecutionContext));
            _memberTypeHelper = new Lazy<MemberTypeHelper>(() => new MemberTypeHelper(ExecutionContext));
            _cmsNodeHelper = new Lazy<CmsNodeHelper>(() => new CmsNodeHelper(ExecutionContext));
            _templateHelper = new Lazy<TemplateHelper>(() => new TemplateHelper(ExecutionContext));
            _stylesheetHelper = new Lazy<StylesheetHelper>(() => new StylesheetHelper(ExecutionContext));
            _documentTypeHelper = new Lazy<DocumentTypeHelper>(() => new DocumentTypeHelper(ExecutionContext));
            _dataTypeHelper = new Lazy<DataTypeHelper>(() => new DataTypeHelper(ExecutionContext));
            _tagHelper = new Lazy<TagHelper>(() => new TagHelper(ExecutionContext));
            _mediaHelper = new Lazy<MediaHelper>(() => new MediaHelper(ExecutionContext));
            _relationHelper = new Lazy<RelationHelper>(() => new RelationHelper(ExecutionContext));
            _documentHelper = new Lazy<DocumentHelper>(() => new DocumentHelper(ExecutionContext));
            _blueprintHelper = new Lazy<BlueprintHelper>(() => new BlueprintHelper(ExecutionContext));
            _userHelper = new Lazy<UserHelper>(() => new UserHelper(ExecutionContext));
            _macroHelper = new Lazy<MacroHelper>(() => new MacroHelper(ExecutionContext));
            _contentHelper = new Lazy<ContentHelper>(() => new ContentHelper(ExecutionContext));
            _dictionaryHelper = new Lazy<DictionaryHelper>(() => new DictionaryHelper(ExecutionContext));
            _domainHelper = new Lazy<DomainHelper>(() => new DomainHelper(ExecutionContext));
            _accessHelper = new Lazy<AccessHelper>(() => new AccessHelper(ExecutionContext));
            _containerHelper = new Lazy<ContainerHelper>(() => new ContainerHelper(ExecutionContext));
            _contentTypeHelper = new Lazy<ContentTypeHelper>(() => new ContentTypeHelper(ExecutionContext));
            _redirectUrlHelper = new Lazy<RedirectUrlHelper>(() => new RedirectUrlHelper(ExecutionContext));
        }

        /// <summary>
        /// Gets a boolean indicating whether this is a nested NHibernateProvider instance
        /// </summary>
        public override bool IsNested
        {
            // Returns the flag fixed at construction, not the live state of the session manager.
            get { return _isNested; }
        }

        /// <summary>
        /// Gets a value indicating whether the session has been opened
        /// </summary>
        public override bool SessionOpened
        {
            // Live state, unlike IsNested. It can change after construction as sessions are opened
            // and closed.
            get { return _nHibernateSessionManager.HasOpenSession; }
        }

        /// <summary>
        /// A nested instance returns early, so only the outer provider starts the transaction. On
        /// the global path, SetSessionId(key) runs first so that BeginTransaction acts on the
        /// session registered under that key.
        /// </summary>
        public override void BeginTransaction(string key)
        {
            if (_isNested) { return; } // this is a nested ItemProvider situation, so don't actually do anything

            if (ExecutionContext.UseGlobalSession)
            {
                NHibernateGlobalSessionManager.Instance.SetSessionId(key);
                NHibernateGlobalSessionManager.Instance.BeginTransaction();
                return;
            }
            _nHibernateSessionManager.BeginTransaction();
        }

        /// <summary>
        /// Only a non-nested instance closes anything. On either path the manager is asked whether
        /// a session is open before CloseSession is called, so calling this with no open session
        /// simply does nothing.
        /// </summary>
        public override void CloseSession(string key)
        {
            if (_isNested)
            {
                CourierLogHelper.Debug<NHibernateProvider>("Not closing session - this is a nested instance, UseGlobalSession: {0}, key: {1}", () => ExecutionContext.UseGlobalSession, () => key);
                return; // this is a nested ItemProvider situation, so don't actually do anything - the responsibility is for the parent to commit stuff
            }
            CourierLogHelper.Debug<NHibernateProvider>("Closing session, UseGlobalSession: {0}, key: {1}", () => ExecutionContext.UseGlobalSession, () => key);
            // this is the top-level ItemProvider, so the responsibility is with us to commit or rollback the session etc.
            if (ExecutionContext.UseGlobalSession)
            {
                // The open-session check comes before SetSessionId, so the key is only applied
                // when there is a global session to close.
                if (NHibernateGlobalSessionManager.Instance.HasOpenSession)
                {
                    NHibernateGlobalSessionManager.Instance.SetSessionId(key);
                    NHibernateGlobalSessionManager.Instance.CloseSession();
                }
                return;
            }
            if (_nHibernateSessionManager.HasOpenSession)
            {
                _nHibernateSessionManager.CloseSession();
            }
        }

        /// <summary>
        /// Mirrors CloseSession. A nested instance only logs, and the outer instance commits
        /// through either the global manager, selected by key, or its own manager.
        /// </summary>
        public override void CommitTransaction(string key)
        {
            if (_isNested)
            {
                CourierLogHelper.Debug<NHibernateProvider>("Not committing transaction - this is a nested instance, UseGlobalSession: {0}, key: {1}", () => ExecutionContext.UseGlobalSession, () => key);
                return; // this is a nested ItemProvider situation, so don't actually do anything
            }

            CourierLogHelper.Debug<NHibernateProvider>("Committing transaction, UseGlobalSession: {0}, key: {1}", () => ExecutionContext.UseGlobalSession, () => key);
            if (ExecutionContext.UseGlobalSession)
            {
                NHibernateGlobalSessionManager.Instance.SetSessionId(key);
                NHibernateGlobalSessionManager.Instance.CommitTransaction();
                return;
            }
            _nHibernateSessionManager.CommitTransaction();
        }

        /// <summary>
        /// Single access point for the session used by every query in this class. The same
        /// UseGlobalSession switch as the lifecycle methods picks the manager, and a null session
        /// is turned into an InvalidOperationException instead of being returned.
        /// </summary>
        public ISession GetCurrentSession()
        {
            ISession session = ExecutionContext.UseGlobalSession
                ? NHibernateGlobalSessionManager.Instance.GetSession()
                : _nHibernateSessionManager.GetSession();
            if (session == null)
            {
                throw new InvalidOperationException("Could not retrieve a current session");
            }
            return session;
        }

        /// <summary>
        /// The Initialized flag is set before the base call, so repeated calls with any key run the
        /// base initialization only once per instance.
        /// </summary>
        public override void Initialize(string key)
        {
            if (!Initialized)
            {
                Initialized = true;
                base.Initialize(key);    
            } 
        }

        /// <summary>
        /// Rollback has no nested check, so it rolls back through whichever manager
        /// UseGlobalSession selects, even on a nested instance. On the global path, the key chooses
        /// the session first.
        /// </summary>
        public override void Rollback(string key)
        {
            if (ExecutionContext.UseGlobalSession)
            {
                NHibernateGlobalSessionManager.Instance.SetSessionId(key);
                NHibernateGlobalSessionManager.Instance.RollbackTransaction();
                return;
            }
            _nHibernateSessionManager.RollbackTransaction();
        }

        /// <summary>
        /// Calls GetSession only for its side effect of obtaining or creating the session, and
        /// discards the return value. A nested instance skips this and relies on the session its
        /// parent already holds.
        /// </summary>
        public override void OpenSession(string key)
        {
            if (_isNested) { return; } // this is a nested ItemProvider situation, so don't actually do anything

            if (ExecutionContext.UseGlobalSession)
            {
                NHibernateGlobalSessionManager.Instance.SetSessionId(key);
                NHibernateGlobalSessionManager.Instance.GetSession();
                return;
            }
            _nHibernateSessionManager.GetSession();
        }

        /// <summary>
        /// An empty GUID returns 0 without touching the database. Otherwise the id is read from
        /// NodeIdIntCache or queried by uniqueid. Only non-zero results are cached, so an id that
        /// is not found is queried again on every call. For example, a first call for a node with
        /// id 1050 queries and caches 1050, and a second call is answered from the cache.
        /// </summary>
        public override int GetNodeId(Guid uniqueId)
        {
            if (uniqueId == Guid.Empty)
                return 0;
            if (!NodeIdIntCache.ContainsKey(uniqueId))
            {
                int value = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 id from umbracoNode WHERE uniqueid = :uniqueid")
                    .SetGuid("uniqueid", uniqueId)
                    .UniqueResult<int>();
                if (value != 0)
                {
                    NodeIdIntCache.Add(uniqueId, value);
                }
                return value;
            }
            else
                return NodeIdIntCache[uniqueId];
        }

        /// <summary>
        /// Same flow as the single-key overload, but the cache key is the pair of uniqueId and
        /// nodeObjectType in NodeIdAndTypeIntCache. GetNodeIds with a type also fills that cache,
        /// so the two methods answer from each other's results.
        /// </summary>
        public override int GetNodeId(Guid uniqueId, Guid nodeObjectType)
        {
            if (uniqueId == Guid.Empty)
                return 0;
            var tuple = new Tuple<Guid, Guid>(uniqueId, nodeObjectType);
            if (!NodeIdAndTypeIntCache.ContainsKey(tuple))
            {
                int value = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 id from umbracoNode WHERE uniqueid = :uniqueid AND nodeObjectType = :type")
                .SetGuid("uniqueid", uniqueId)
                .SetGuid("type", nodeObjectType)
                .UniqueResult<int>();
                if (value != 0)
                {
                    NodeIdAndTypeIntCache.Add(tuple, value);
                }
                return value;
            }
            else
                return NodeIdAndTypeIntCache[tuple];
        }

        /// <summary>
        /// Looks up a node's GUID by its text and object type, using the first row SQL returns. A
        /// default GUID result means no match and is not cached, so a missing name is queried again
        /// on every call.
        /// </summary>
        public override Guid GetUniqueId(string nodeName, Guid nodeObjectType)
        {
            var tuple = new Tuple<string, Guid>(nodeName, nodeObjectType);
            if (!NodeNameAndTypeGuidCache.ContainsKey(tuple))
            {
                var guid = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 uniqueId from umbracoNode WHERE text = :text AND nodeObjectType = :type")
                .SetString("text", nodeName)
                .SetGuid("type", nodeObjectType)
                .UniqueResult<Guid>();
                if (guid != default(Guid))
                {
                    NodeNameAndTypeGuidCache.Add(tuple, guid);
                }
                return guid;
            }
            else
                return NodeNameAndTypeGuidCache[tuple];
        }

        /// <summary>
        /// Delegates to MediaHelper, which triggers that helper's lazy creation on first use. No
        /// caching happens here.
        /// </summary>
        public override Guid GetUniqueIdFromMediaFile(string filePath)
        {
            return MediaHelper.GetMediaGuidByPath(filePath);
        }

        /// <summary>
        /// A null name means no row matched. It is returned to the caller but not cached, so later
        /// calls query again.
        /// </summary>
        public override string GetNodeName(Guid uniqueId, Guid nodeObjectType)
        {
            var tuple = new Tuple<Guid, Guid>(uniqueId, nodeObjectType);
            if (!NodeNameAndTypeStringCache.ContainsKey(tuple))
            {
                var nodeName = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 text from umbracoNode WHERE uniqueid = :uniqueid AND nodeObjectType = :type")
                .SetGuid("uniqueid", uniqueId)
                .SetGuid("type", nodeObjectType)
                .UniqueResult<string>();
                if (nodeName != null)
                {
                    NodeNameAndTypeStringCache.Add(tuple, nodeName);
                }
                return nodeName;
            }
            return NodeNameAndTypeStringCache[tuple];
        }

        /// <summary>
        /// Reverse of GetNodeId(Guid), cached in NodeIdGuidCache, which the untyped GetUniqueIds
        /// overload also fills. Unlike GetNodeId, there is no early return for any input value, so
        /// every uncached id is queried.
        /// </summary>
        public override Guid GetUniqueId(int nodeId) {
            if (!NodeIdGuidCache.ContainsKey(nodeId)) {
                var value = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 uniqueId from umbracoNode WHERE id = :id")
                    .SetInt32("id", nodeId).UniqueResult<Guid>();
                if(value != default(Guid))
                {
                    NodeIdGuidCache.Add(nodeId, value);
                }
                return value;
            }
            return NodeIdGuidCache[nodeId];
        }

        /// <summary>
        /// Batch version of GetUniqueId(int, Guid). Cached pairs are answered directly, and all the
        /// misses are fetched in one IN query. For example, with input 10 and 20 where only 10 is
        /// cached, the query runs for 20 alone. Ids with no matching row are simply absent from the
        /// returned dictionary. The indexer assignments tolerate an id that appears twice in the
        /// input.
        /// </summary>
        public override Dictionary<int, Guid> GetUniqueIds(Guid nodeObjectType, params int[] nodeId)
        {
            var ids = new Dictionary<int, Guid>();
            //look up those that we haven't cached
            var missingKeys = new List<int>();
            foreach (var i in nodeId)
            {
                var tuple = new Tuple<int, Guid>(i, nodeObjectType);
                if (!NodeIdAndTypeGuidCache.ContainsKey(tuple))
                {
                    missingKeys.Add(i);
                }
                else
                {
                    ids[i] = NodeIdAndTypeGuidCache[tuple];
                }
            }
            //now get db values for ones we don't have
            if (missingKeys.Count > 0)
            {
                // Filtered by nodeObjectType, since results are cached under the requested type.
                var foundNodes = GetCurrentSession().CreateSQLQuery("SELECT id, uniqueID from umbracoNode WHERE id in (:ids) AND nodeObjectType = :nodeObjectType")
                .SetParameterList("ids", missingKeys)
                .SetParameter("nodeObjectType", nodeObjectType)
                .SetResultTransformer(Transformers.AliasToEntityMap)
                .List();
                // AliasToEntityMap turns each row into a dictionary keyed by column alias, so the
                // "id" and "uniqueID" lookups must match the aliases in the SELECT.
                foreach (var node in foundNodes.Cast<IDictionary>())
                {
                    ids[(int)node["id"]] = (Guid)node["uniqueID"];
                    var tuple = new Tuple<int, Guid>((int)node["id"], nodeObjectType);
                    // The indexer is used instead of Add, so a key already present is overwritten
                    // rather than throwing.
                    NodeIdAndTypeGuidCache[tuple] = (Guid)node["uniqueID"];
                }
            }
            return ids;
        }

        /// <summary>
        /// Untyped batch lookup sharing NodeIdGuidCache with GetUniqueId(int). Cached ids are
        /// answered first, the rest are fetched in a single IN query, and ids not in the database
        /// are left out of the result.
        /// </summary>
        public override Dictionary<int, Guid> GetUniqueIds(params int[] nodeId)
        {
            var ids = new Dictionary<int, Guid>();
            //look up those that we haven't cached
            var missingKeys = new List<int>();
            foreach (var i in nodeId)
            {
                if (!NodeIdGuidCache.ContainsKey(i))
                {
                    missingKeys.Add(i);
                }
                else
                {
                    ids[i] = NodeIdGuidCache[i];
                }
            }
            //now get db values for ones we don't have
            if (missingKeys.Count > 0)
            {
                var foundNodes = GetCurrentSession().CreateSQLQuery("SELECT id, uniqueID from umbracoNode WHERE id in (:ids)")
                .SetParameterList("ids", missingKeys)
                .SetResultTransformer(Transformers.AliasToEntityMap)
                .List();
                foreach (var node in foundNodes.Cast<IDictionary>())
                {
                    ids[(int)node["id"]] = (Guid)node["uniqueID"];
                    NodeIdGuidCache[(int)node["id"]] = (Guid)node["uniqueID"];
                }
            }
            return ids;
        }

        /// <summary>
        /// An empty nodeObjectType falls through to the untyped overload, and so uses
        /// NodeIdIntCache instead of the typed cache. Otherwise, cached pairs are answered from
        /// NodeIdAndTypeIntCache and the rest are fetched with one query filtered by type. GUIDs
        /// that are not found do not appear in the returned dictionary.
        /// </summary>
        public override Dictionary<Guid, int> GetNodeIds(Guid nodeObjectType, params Guid[] uniqueIds)
        {
            if (nodeObjectType == Guid.Empty)
                return GetNodeIds(uniqueIds);
            var ids = new Dictionary<Guid, int>();
            //look up those that we haven't cached
            var missingKeys = new List<Guid>();
            foreach (var i in uniqueIds)
            {
                var tuple = new Tuple<Guid, Guid>(i, nodeObjectType);
                if (!NodeIdAndTypeIntCache.ContainsKey(tuple))
                {
                    missingKeys.Add(i);
                }
                else
                {
                    ids[i] = NodeIdAndTypeIntCache[tuple];
                }
            }
            //now get db values for ones we don't have
            if (missingKeys.Count > 0)
            {
                var foundNodes = GetCurrentSession().CreateSQLQuery("SELECT id, uniqueID from umbracoNode WHERE uniqueID in (:uniqueIds) AND nodeObjectType = :nodeObjectType")
                .SetParameterList("uniqueIds", missingKeys)
                .SetParameter("nodeObjectType", nodeObjectType)
                .SetResultTransformer(Transformers.AliasToEntityMap)
                .List();
                foreach (var node in foundNodes.Cast<IDictionary>())
                {
                    ids[(Guid)node["uniqueID"]] = (int)node["id"];
                    var tuple = new Tuple<Guid, Guid>((Guid)node["uniqueID"], nodeObjectType);
                    NodeIdAndTypeIntCache[tuple] = (int)node["id"];
                }
            }
            return ids;
        }

        /// <summary>
        /// Untyped batch lookup, also reached from the typed overload when the type is empty. It
        /// shares NodeIdIntCache with GetNodeId(Guid). Unlike that method, an empty GUID is not
        /// filtered out here and is sent to the query like any other key.
        /// </summary>
        public override Dictionary<Guid, int> GetNodeIds(params Guid[] uniqueIds)
        {
            var ids = new Dictionary<Guid, int>();
            //look up those that we haven't cached
            var missingKeys = new List<Guid>();
            foreach (var i in uniqueIds)
            {
                if (!NodeIdIntCache.ContainsKey(i))
                {
                    missingKeys.Add(i);
                }
                else
                {
                    ids[i] = NodeIdIntCache[i];
                }
            }
            //now get db values for ones we don't have
            if (missingKeys.Count > 0)
            {
                var foundNodes = GetCurrentSession().CreateSQLQuery("SELECT id, uniqueID from umbracoNode WHERE uniqueID in (:uniqueIds)")
                .SetParameterList("uniqueIds", missingKeys)
                .SetResultTransformer(Transformers.AliasToEntityMap)
                .List();
                foreach (var node in foundNodes.Cast<IDictionary>())
                {
                    ids[(Guid)node["uniqueID"]] = (int)node["id"];
                    NodeIdIntCache[(Guid)node["uniqueID"]] = (int)node["id"];
                }
            }
            return ids;
        }


        /// <summary>
        /// Typed single lookup backed by NodeIdAndTypeGuidCache, shared with the typed
        /// GetUniqueIds. A default GUID result is returned but not cached, so a node that is not
        /// found is queried again each time.
        /// </summary>
        public override Guid GetUniqueId(int nodeId, Guid nodeObjectType)
        {
            var tuple = new Tuple<int, Guid>(nodeId, nodeObjectType);
            if (!NodeIdAndTypeGuidCache.ContainsKey(tuple))
            {
                var guid = GetCurrentSession().CreateSQLQuery("SELECT TOP 1 uniqueId from umbracoNode WHERE id = :id AND nodeObjectType = :type")
                .SetInt32("id", nodeId)
                .SetGuid("type", nodeObjectType)
                .UniqueResult<Guid>();
                if (guid != default(Guid))
                {
                    NodeIdAndTypeGuidCache.Add(tuple, guid);
                }
                return guid;
            }
            else
                return NodeIdAndTypeGuidCache[tuple];
        }

        /// <summary>
        /// Runs caller-supplied SQL on the current session. Each dictionary entry is bound as a
        /// named parameter, a null dictionary runs the query without parameters, and results are
        /// returned as a list of T.
        /// </summary>
        public override IList<T> Query<T>(string query, Dictionary<string, object> parameters)
        {
            var q = GetCurrentSession().CreateSQLQuery(query);
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    q.SetParameter(param.Key, param.Value);
                }
            }
            return q.List<T>();
        }

        /// <summary>
        /// Goes through CmsNodeHelper instead of raw SQL and is not cached. If the node or its
        /// UniqueId is missing, a warning is logged and a fixed GUID constant is returned paired
        /// with Guid.Empty as the type, so callers always get a tuple rather than an exception.
        /// </summary>
        public override Tuple<Guid, Guid> GetUniqueIdWithType(int nodeId)
        {
            var uniqueId = Guid.Empty;
            var nodeObjectType = Guid.Empty; //fallback
            var node = CmsNodeHelper.GetNode(nodeId, GetCurrentSession());
            if (node == null || node.UniqueId == null)
            {
                uniqueId = new Guid("00000000-0000-0000-0000-000000000404");
                CourierLogHelper.Warn<NHibernateProvider>("Could not resolve: " + nodeId + " To a uniqueID");

            }
            else
            {
                uniqueId = node.UniqueId.Value;
                nodeObjectType = node.NodeObjectType.Value;
            }
            return new Tuple<Guid, Guid>(uniqueId, nodeObjectType);
        }

        /// <summary>
        /// Each cache property fetches its dictionary from ExecutionContext.ContextCache under the
        /// class name plus a suffix, creating an empty one on first use. Reads therefore see the
        /// same dictionary for as long as that context cache lives. This one maps uniqueId to node
        /// id.
        /// </summary>
        private Dictionary<Guid, int> NodeIdIntCache
        {
            get
            {
                return
                    (Dictionary<Guid, int>)
                        ExecutionContext.ContextCache.GetOrAdd(typeof (NHibernateProvider).Name + "NodeIdIntCache",
                            s => new Dictionary<Guid, int>());
            }
        }

        /// <summary>
        /// Maps node id to uniqueId. It is filled by GetUniqueId(int) and the untyped GetUniqueIds.
        /// </summary>
        private Dictionary<int, Guid> NodeIdGuidCache
        {
            get
            {
                return
                    (Dictionary<int, Guid>)
                        ExecutionContext.ContextCache.GetOrAdd(typeof (NHibernateProvider).Name + "NodeIdGuidCache",
                            s => new Dictionary<int, Guid>());
            }
        }

        /// <summary>
        /// Keyed by the pair of uniqueId and nodeObjectType, with the node id as the value. It is
        /// filled by GetNodeId(Guid, Guid) and the typed GetNodeIds.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, int> NodeIdAndTypeIntCache
        {
            get
            {
                return
                    (Dictionary<Tuple<Guid, Guid>, int>)
                        ExecutionContext.ContextCache.GetOrAdd(
                            typeof(NHibernateProvider).Name + "NodeIdAndTypeIntCache",
                            s => new Dictionary<Tuple<Guid, Guid>, int>());
            }
        }


        /// <summary>
        /// Keyed by the pair of node id and nodeObjectType, with the uniqueId as the value. It is
        /// filled by GetUniqueId(int, Guid) and the typed GetUniqueIds.
        /// </summary>
        private Dictionary<Tuple<int, Guid>, Guid> NodeIdAndTypeGuidCache
        {
            get
            {
                return
                    (Dictionary<Tuple<int, Guid>, Guid>)
                        ExecutionContext.ContextCache.GetOrAdd(
                            typeof(NHibernateProvider).Name + "NodeIdAndTypeGuidCache",
                            s => new Dictionary<Tuple<int, Guid>, Guid>());
            }
        }

        /// <summary>
        /// Keyed by the pair of uniqueId and nodeObjectType, with the node text as the value. Only
        /// GetNodeName uses it, and null names are never stored.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, string> NodeNameAndTypeStringCache
        {
            get
            {
                return
                    (Dictionary<Tuple<Guid, Guid>, string>)
                        ExecutionContext.ContextCache.GetOrAdd(
                            typeof(NHibernateProvider).Name + "NodeNameAndTypeStringCache",
                            s => new Dictionary<Tuple<Guid, Guid>, string>());
            }
        }
        /// <summary>
        /// Keyed by the pair of node text and nodeObjectType, with the uniqueId as the value. Only
        /// GetUniqueId(string, Guid) uses it, and a default GUID is never stored.
        /// </summary>
        private Dictionary<Tuple<string, Guid>, Guid> NodeNameAndTypeGuidCache
        {
            get
            {
                return
                    (Dictionary<Tuple<string, Guid>, Guid>)
                        ExecutionContext.ContextCache.GetOrAdd(
                            typeof(NHibernateProvider).Name + "NodeNameAndTypeGuidCache",
                            s => new Dictionary<Tuple<string, Guid>, Guid>());
            }
        }

        /// <summary>
        /// Writes at debug level only. The message is passed as a delegate, so the string is only
        /// built if the logger evaluates it.
        /// </summary>
        public override void Log(string type, string comment)
        {
            CourierLogHelper.Debug<NHibernateProvider>(() => type + " :: " + comment);
        }
    }
}
