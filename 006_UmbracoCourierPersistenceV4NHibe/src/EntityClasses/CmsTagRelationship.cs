/*
 * Links one CmsTag to one UmbracoNode and keeps the plain NodeId and TagId numbers beside the
 * object references. The setters are independent, so nothing here keeps the numbers in step with
 * the referenced objects.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class CmsTagRelationship 
	{
		#region Private fields
		
		private CmsTag _cmsTag;
		private UmbracoNode _umbracoNode;
		private int _nodeId;
		private int _tagId;
		
		#endregion
	
		#region Constructors

		public CmsTagRelationship()
		{
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			// Identity is the instance itself, so two relationship objects with the same NodeId
			// and TagId are still separate members of a HashedSet.
			return ReferenceEquals(this, obj);
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			// Object's per-instance hash agrees with the reference test in Equals.
			hash = base.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual CmsTag CmsTag
		{
			get { return _cmsTag; }
			set { _cmsTag = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}

		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}

		public virtual int TagId
		{
			get { return _tagId; }
			set { _tagId = value; }
		}
		
		#endregion

	}

}
