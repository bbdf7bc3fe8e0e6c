/*
 * Records one notification action string for a given UmbracoUser on a given UmbracoNode. It has no
 * id and compares by reference, so two records with the same user, node and action stay separate
 * in a HashedSet.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoUser2NodeNotify 
	{
		#region Private fields
		
		private string _action;
		
		private UmbracoNode _umbracoNode;
		private UmbracoUser _umbracoUser;
		#endregion
	
		#region Constructors

		public UmbracoUser2NodeNotify()
		{
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			return ReferenceEquals(this, obj);
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			// Object's per-instance hash is consistent with the reference Equals and does not
			// change with later field edits.
			hash = base.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual string Action
		{
			get { return _action; }
			set { _action = value; }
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
