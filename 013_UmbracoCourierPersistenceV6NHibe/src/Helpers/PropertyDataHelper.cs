using System;
using System.Collections.Generic;
using System.ComponentModel;
using NHibernate;

using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    /// <summary>
    /// Helpers for working with property data 
    /// </summary>
    public class PropertyDataHelper : DataHelperBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="executionContext"></param>
        public PropertyDataHelper(ExecutionContext executionContext) : base(executionContext)
        {
        }


        /// <summary>
        /// Creates content property data from an existing umbraco node object and property type.
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="propType"></param>
        /// <param name="umbracoNode"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public CmsPropertyData Create(ContentProperty cp, CmsPropertyType propType, UmbracoNode umbracoNode,
                                      ISession session)
        {
            
            var prop = new CmsPropertyData()
                           {
                               CmsPropertyType = propType,
                               UmbracoNode = umbracoNode,
                               
                           };

            // If no value is passed in, just return the value
            if (cp == null) return prop;
            

            return Update(cp, prop, umbracoNode, session);
        }


        /// <summary>
        /// Updates a content property data from an existing umbraco node object and property type.
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="prop"></param>
        /// <param name="umbracoNode"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public CmsPropertyData Update(ContentProperty cp, CmsPropertyData prop, UmbracoNode umbracoNode,
                                      ISession session)
        {
            // All five data columns are cleared first, so a value changing column type leaves no
            // stale data in the old column, and a null value leaves every column empty.
            prop.UmbracoNode = umbracoNode;
            prop.DataDate = null;
            prop.DataNvarchar = null;
            prop.DataInt = null;
            prop.DataDecimal = null;
            prop.DataNtext = null;

            try
            {
                // Specify the data field of the umbraco property data to one of the 4 string types
                if (cp.Value != null)
                {
                    // The column type is matched without regard to case, so for example "NVarchar"
                    // and "nvarchar" go to the same column.
                    switch (cp.DBType.ToLower())
                    {
                        case "nvarchar":
                            prop.DataNvarchar = cp.Value.ToString();
                            break;
                        case "integer":
                            // The value is turned into text and parsed back, so for example an
                            // integer 42 goes through "42".
                            prop.DataInt = cp.Value.ToString().TryParseInt();
                            break;
                        case "decimal":
                            prop.DataDecimal = cp.Value.ToString().TryParseDecimal();
                            break;
                        case "date":
                            prop.DataDate = cp.Value.ToString().TryParseDateTime();
                            break;
                        case "ntext":
                            prop.DataNtext = cp.Value.ToString();
                            break;
                        default:
                            // An unknown column type falls back to nvarchar, so the value is kept
                            // as text rather than dropped.
                            prop.DataNvarchar = cp.Value.ToString();
                            break; ;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while converting is rethrown with the property alias, value and
                // column type, and the original exception is not kept.
                throw new Exception(String.Format("Could not convert propertydata for {0} from {1} to {2} ", cp.Alias, cp.Value, cp.DBType));
            }

            return prop;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This is not used and will be removed in future versions")]
        public IList<CmsPropertyData> GetProperties(UmbracoNode node, List<int> confirmedTypes, Guid? versionId,
                                                    ISession session)
        {
            var criteria = session.CreateCriteria<CmsPropertyData>()
                .Add(Restrictions.Eq("UmbracoNode.Id", node.Id));
            if(versionId.HasValue)
                criteria.Add(Restrictions.Eq("VersionId", versionId));
                
            // An empty type list adds no filter, so data of every property type on the node is
            // returned.
            if (confirmedTypes.Count > 0)
            {
                criteria.Add(Restrictions.In("CmsPropertyType.Id", confirmedTypes));
            }

            
            return criteria.List<CmsPropertyData>();
        }


        /// <summary>
        /// Performs no operation.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="session"></param>
        /// <param name="propertyType">the new property type to use where data should be created for</param>
        /// <param name="includeChildTypes">extends the scope of the operation for all the nodes with the given content type as well as child types</param>
        [Obsolete("This is not used and performs no operation and will be removed in future versions")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddMissingForType(CmsContentType contentType, CmsPropertyType propertyType, bool includeChildTypes, ISession session)
        {
        }
    }
}
