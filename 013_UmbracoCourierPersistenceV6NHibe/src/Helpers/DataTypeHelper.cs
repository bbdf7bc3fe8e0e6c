/*
 * Creates and looks up data type entities (CmsDataType) together with the umbracoNode rows they
 * hang off, using a caller-supplied NHibernate session. Lookups by node id and by node name keep
 * maps from the key to the data type's primary key in the execution context cache. The first
 * lookup runs a criteria query, and later ones go straight to session.Get. Create reuses or
 * creates the node through CmsNodeHelper and writes its UniqueId back onto the incoming item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using umbraco.interfaces;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class DataTypeHelper : DataHelperBase
    {
        private readonly CmsNodeHelper _nodeHelper;
        [Obsolete("This is not used and will be removed in future versions")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private readonly Lazy<IEnumerable<Type>> _systemDataTypes;
        public DataTypeHelper(ExecutionContext executionContext)
            : base(executionContext)
        {
            _nodeHelper = new CmsNodeHelper(executionContext);
            // Lazy, so TypeFinder's scan only runs the first time Value is read.
            _systemDataTypes = new Lazy<IEnumerable<Type>>(() =>
            {
                return TypeFinder.FindClassesOfType<IDataType>();
            });
        }

        /// <summary>
        /// The node is saved here through SaveAndSetPath before the data type is linked to it, but
        /// the returned CmsDataType itself is not saved.
        /// </summary>
        public CmsDataType Create(DataType dataTypeItem, ISession session)
        {
            var dt = new CmsDataType
            {
                PropertyEditorAlias = dataTypeItem.PropertyEditorAlias,
                DbType = dataTypeItem.DataBaseDataType
            };

            // Reuses a node that already has the item's UniqueID; otherwise creates a DataType
            // node named after the item.
            var un = _nodeHelper.GetNode(
                dataTypeItem.UniqueID,
                session)
                ??
                _nodeHelper.Create(dataTypeItem.Name, dataTypeItem.UniqueID,
                NodeObjectTypes.DataType,
                session);
            _nodeHelper.SaveAndSetPath(un, session);

            dt.UmbracoNode = un;

            // Writes the node's Guid back onto both fields of the item, so later steps use the id
            // stored on the node.
            dataTypeItem.ItemId.Id = dt.UmbracoNode.UniqueId.ToString();
            dataTypeItem.UniqueID = dt.UmbracoNode.UniqueId.Value;

            return dt;
        }

        /// <summary>
        /// Guid.Empty and a resolved node id of 0 both return null without running the data type
        /// query.
        /// </summary>
        public CmsDataType Get(Guid guid, ISession session)
        {
            if (guid == Guid.Empty)
                return null;
            var id = ExecutionContext.DatabasePersistence.GetNodeId(guid);
            if (id == 0)
                return null;
            return Get(id, session);
        }

        public IEnumerable<CmsDataType> GetAllDataTypes(ISession session)
        {
            var dataTypeCriteria =
                session.CreateCriteria<CmsDataType>("dt")
                    .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                    .Add(Restrictions.Eq("un.NodeObjectType", UmbracoNodeObjectTypeIds.DataType));

            return dataTypeCriteria.List<CmsDataType>();
        }

        private Dictionary<int, int> IdToPkCache
        {
            get
            {
                // Kept in the context cache under a fixed key, so every DataTypeHelper on the same
                // context shares one map from node id to CmsDataType primary key.
                return (Dictionary<int, int>)ExecutionContext.ContextCache.GetOrAdd(typeof(DataTypeHelper).Name + "IdToPkCache", x => new Dictionary<int, int>());
            }
        }

        private Dictionary<string, int> NameToPkCache
        {
            get
            {
                return (Dictionary<string, int>)ExecutionContext.ContextCache.GetOrAdd(typeof(DataTypeHelper).Name + "NameToPkCache", x => new Dictionary<string, int>());
            }
        }

        /// <summary>
        /// Example: the first Get(1045) finds Pk 7 and stores 1045→7, and the next Get(1045) calls
        /// session.Get(7). Misses are not cached, so an unknown id is queried again on each call.
        /// </summary>
        public CmsDataType Get(int id, ISession session)
        {
            if (!IdToPkCache.ContainsKey(id))
            {
                var dataTypeCriteria =
                    session.CreateCriteria<CmsDataType>()
                        .Add(Restrictions.Eq("UmbracoNode.Id", id))
                        .SetMaxResults(1);
                var dataType = dataTypeCriteria.UniqueResult<CmsDataType>();
                if (dataType == null)
                    return null;
                IdToPkCache[id] = dataType.Pk;
                return dataType;
            }
            return session.Get<CmsDataType>(IdToPkCache[id]);
        }

        /// <summary>
        /// Uses the same caching scheme keyed on the node's Text. If several nodes share a name,
        /// only the first row returned is cached.
        /// </summary>
        public CmsDataType Get(string name, ISession session)
        {
            if (!NameToPkCache.ContainsKey(name))
            {
                var dataTypeCriteria =
                    session.CreateCriteria<CmsDataType>("dt")
                        .CreateCriteria("UmbracoNode", "un", global::NHibernate.SqlCommand.JoinType.InnerJoin)
                        .Add(Restrictions.Eq("un.Text", name))
                        .SetMaxResults(1);
                var dataType = dataTypeCriteria.UniqueResult<CmsDataType>();
                if (dataType == null)
                    return null;
                NameToPkCache[name] = dataType.Pk;
                return dataType;
            }
            return session.Get<CmsDataType>(NameToPkCache[name]);
        }

        private Dictionary<Guid, IDataType> DataTypeInstanceCache
        {
            get { return (Dictionary<Guid, IDataType>)ExecutionContext.ContextCache.GetOrAdd(typeof(DataTypeHelper).Name + "DataTypeInstanceCache", x => new Dictionary<Guid, IDataType>()); }
        }

        /// <summary>
        /// This is not used and will be removed in future versions
        /// </summary>
        [Obsolete("This is not used and will be removed in future versions")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public IDataType GetIDataType(Guid guid)
        {
            // A miss runs the type scan and stores the result even when it is null, so a Guid with
            // no matching type is scanned for once per context.
            if (DataTypeInstanceCache.ContainsKey(guid) == false)
            {
                var uncached = this.GetIDataTypeUnCached(guid);
                DataTypeInstanceCache.Add(guid, uncached);
                return uncached;
            }
            var ret = DataTypeInstanceCache[guid];
            if (ret == null)
                return null;
            return ret;
        }

        public void ClearPrevalues(CmsDataType dt, ISession session)
        {
            if (dt == null)
            {
                throw new ArgumentNullException("dt");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            // Copied to a list first because dt.PreValues is modified inside the loop.
            var dtPreValues = dt.PreValues.ToList();
            foreach (var preValue in dtPreValues)
            {
                // Deleted through the session and removed from the collection, so the in-memory
                // entity matches the pending deletes.
                session.Delete(preValue);
                dt.PreValues.Remove(preValue);
            }
        }

        /// <summary>
        /// This is not used and will be removed in future versions
        /// </summary>
        [Obsolete("This is not used and will be removed in future versions")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private IDataType GetIDataTypeUnCached(Guid guid)
        {
            // Tries each IDataType class in turn and returns the first instance whose Id equals
            // the Guid, or null.
            var types = _systemDataTypes.Value;
            foreach (var t in types)
            {
                // Tries an instance built without running a constructor first. If that yields
                // null, it falls back to a constructed instance.
                var type = GetUninitializedObject(t);
                if (type == null)
                {
                    type = GetInitializedObject(t);
                }
                if (type != null && type.Id == guid)
                    return type;
            }
            return null;
        }

        private IDataType GetUninitializedObject(Type t)
        {
            try
            {
                // GetUninitializedObject skips constructors, so an empty Id is thrown as a
                // failure. A type that does not implement IDataType throws at the cast and ends up
                // in the catch as well.
                var type = (IDataType)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
                if (type == null)
                {
                    throw new Exception("Type instance for type: " + t + " Is null");
                }
                if (type.Id == Guid.Empty)
                {
                    throw new Exception("ID for datatype: " + t + " Is null");
                }
                return type;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so the caller moves on to the
                // constructor path.
                CourierLogHelper.Error<DataTypeHelper>("An error occurred in GetUninitializedObject", ex);
                return null;
            }
        }

        private IDataType GetInitializedObject(Type t)
        {
            try
            {
                // Activator needs a public parameterless constructor. Any exception is logged and
                // null is returned.
                return Activator.CreateInstance(t) as IDataType;
            }
            catch (Exception ex)
            {
                CourierLogHelper.Error<DataTypeHelper>("An error occurred in GetInitializedObject", ex);
            }
            return null;
        }
    }
}
