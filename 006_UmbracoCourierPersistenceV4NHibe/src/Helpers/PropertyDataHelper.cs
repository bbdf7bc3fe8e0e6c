/*
 * Converts a Courier content property into a property data entity and queries or bulk-adds those
 * entities through the NHibernate session. Update clears the value columns and fills the one that
 * matches the property's database type. Create sets the property type and hands off to Update;
 * neither of them saves, so the caller must persist the result. AddMissingForType is the only
 * method here that calls session.Save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
	public class PropertyDataHelper
	{
		public static CmsPropertyData Create(ContentProperty cp, CmsPropertyType propType, ISession session)
		{
			var prop = new CmsPropertyData();
			prop.CmsPropertyType = propType;
			return Update(cp, prop, session);
		}

		public static CmsPropertyData Update(ContentProperty cp, CmsPropertyData prop, ISession session)
		{
			// All four value columns are cleared first, so a changed type or a null value leaves
			// no stale data behind.
			prop.DataDate = null;
			prop.DataNvarchar = null;
			prop.DataInt = null;
			prop.DataNtext = null;

			try
			{
				if (cp.Value != null)
				{
					// Matching ignores case, so "Integer" hits the integer case. An unrecognised
					// type or a null value leaves every column null.
					switch (cp.DBType.ToLower())
					{
						case "integer":
							prop.DataInt = (cp.Value.ToString()).TryParseInt(NumberStyles.Any, 0);
							break;

						case "date":
							prop.DataDate = cp.Value.ToString().TryParseDateTime();
							break;

						case "ntext":
							prop.DataNtext = cp.Value.ToString();
							break;

						//just leave it as nvarchar
						case "nvarchar":
							prop.DataNvarchar = cp.Value.ToString();
							break;
					}

				}

			}
			catch (Exception)
			{
				// Any failure in the try block, including a null DBType, surfaces as this message
				// naming the alias, value and type.
				throw new Exception(String.Format("Could not convert propertydata for {0} from {1} to {2} ", cp.Alias, cp.Value, cp.DBType));
			}

			return prop;

		}

		public static IList<CmsPropertyData> GetProperties(UmbracoNode node, Guid? versionId, ISession session)
		{
			var criteria = session.CreateCriteria<CmsPropertyData>()
				.Add(Restrictions.Eq("UmbracoNode.Id", node.Id));

			// With no version given, rows from every version of the node are returned.
			if (versionId.HasValue)
			{
				criteria.Add(Restrictions.Eq("VersionId", versionId));
			}

			var nodes = criteria.List<CmsPropertyData>();
			return nodes; 
	    }

		public static void AddMissingForType(int doctypeId, CmsPropertyType propertyType, ISession session)
		{
			var docs = DocumentHelper.GetDocumentVersionsWithType(doctypeId, session);
			Logging._Debug(docs.Count + " versions foound : " + propertyType.Alias + " " + doctypeId);
			foreach (var doc in docs)
			{
				// One row is saved per version returned for the document type, and no value column
				// is set on it.
				var prop = new CmsPropertyData();
				prop.CmsPropertyType = propertyType;
				prop.UmbracoNode = doc.CmsContent.UmbracoNode;
				prop.VersionId = doc.VersionId;
				session.Save(prop);
			}
		}
	}
}
