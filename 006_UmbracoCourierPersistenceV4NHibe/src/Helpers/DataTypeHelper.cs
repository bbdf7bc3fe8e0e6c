/*
 * Creates and reads CmsDataType rows and resolves IDataType implementations by Guid. Create reuses
 * an existing UmbracoNode with the item's unique id, or builds a new one of type DataType. Get by
 * Guid finds the node first, then Get by node id finds the data type row for it. GetIDataType
 * scans the loaded types once per Guid and caches the type it finds, or typeof(Exception) when it
 * finds none. Later calls create a fresh instance from the cached type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class DataTypeHelper
    {
        /// <summary>
        /// Caches Types rather than instances, so each lookup after the first returns a new object.
        /// </summary>
        private static readonly Dictionary<Guid, Type> DataTypes = new Dictionary<Guid, Type>();

        public static CmsDataType Create(DataType dataTypeItem, ISession session)
        {
            var dataType = new CmsDataType();
            dataType.ControlId = dataTypeItem.DataEditorId;
            dataType.DbType = dataTypeItem.DataBaseDataType;
            var node = CmsNodeHelper.GetNode(dataTypeItem.UniqueID, session);
            if ((node == null))
            {
                // The new node is not saved here, so it has no database Id when it is assigned
                // below.
                node = CmsNodeHelper.Create(dataTypeItem.Name, dataTypeItem.UniqueID, NodeObjectTypes.DataType, session);
            }
            dataType.UmbracoNode = node;
            return dataType;
        }

        public static CmsDataType Get(Guid guid, ISession session)
        {
            var existingNode = CmsNodeHelper.GetNode(guid, session);
            if (existingNode != null)
            {
                return Get(existingNode.Id, session);
            }

            return null;
        }

        public static CmsDataType Get(int id, ISession session)
        {
            return session.CreateCriteria<CmsDataType>()
                        .Add(Restrictions.Eq(@"UmbracoNode.Id", id)).List<CmsDataType>().FirstOrDefault();
        }

        public static umbraco.interfaces.IDataType GetIDataType(Guid guid)
        {
            try
            {
                // On the first call for a Guid, returns the instance that was created during the
                // scan itself.
                if (!DataTypes.ContainsKey(guid))
                {
                    var dataType = GetIDataTypeUnCached(guid);
                    DataTypes.Add(guid, dataType != null ? dataType.GetType() : typeof(Exception));
                    return dataType;
                }

                var type = DataTypes[guid];
                // A cached miss returns null without scanning again.
                if (type != typeof(Exception))
                {
                    return Activator.CreateInstance(type) as umbraco.interfaces.IDataType;
                }
            }
            catch
            {
            }

            // Reached on a cached miss, or after any exception, such as one from
            // Activator.CreateInstance, is swallowed above.
            return null;
        }

        private static umbraco.interfaces.IDataType GetIDataTypeUnCached(Guid guid)
        {
            umbraco.interfaces.IDataType dtd = null;
            List<Type> l = TypeFinder.FindClassesOfType<umbraco.interfaces.IDataType>(false);

            foreach (Type t in l)
            {
                try
                {
                    // Each candidate type is instantiated to read its Id. Types that fail to
                    // construct, or that yield null here, throw and are skipped by the empty
                    // catch.
                    dtd = Activator.CreateInstance(t) as umbraco.interfaces.IDataType;
                    if (dtd.Id == guid)
                        return dtd;
                }
                catch
                {
                }
            }
            return null;
        }

        public static IList<CmsDataTypePreValue> GetPrevalues(int PK, ISession session)
        {
            // Returns every prevalue row whose DatatypeNodeId equals PK; the list is empty when
            // none match.
            return session.CreateCriteria<CmsDataTypePreValue>()
                  .Add(Restrictions.Eq(@"DatatypeNodeId", PK)).List<CmsDataTypePreValue>();
        }
    }
}
