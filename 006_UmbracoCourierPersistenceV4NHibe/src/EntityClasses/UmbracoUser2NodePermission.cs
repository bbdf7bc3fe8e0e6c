/*
 * Records one permission string that an UmbracoUser holds on an UmbracoNode. It has no id and
 * compares by reference, so records with the same user, node and permission stay separate objects
 * in a set.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoUser2NodePermission 
	{
		#region Private fields
		
		private string _permission;
		
		private UmbracoNode _umbracoNode;
		private UmbracoUser _umbracoUser;
		#endregion
	
		#region Constructors

		public UmbracoUser2NodePermission()
		{
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			// Only tests whether both refer to the same object. Setting UmbracoNode or UmbracoUser
			// changes neither side's UmbracoUser2NodePermissions set.
			return ReferenceEquals(this, obj);
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = base.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual string Permission
		{
			get { return _permission; }
			set { _permission = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}

		public virtual UmbracoUser UmbracoUser
		{
			get { return _umbracoUser; }
			set { _umbracoUser = value; }
		}
		
		#endregion

	}

}
