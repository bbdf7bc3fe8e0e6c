/*
 * Links one CmsMember to one node and holds nothing else. Equality is reference identity with the
 * default hash, so two link objects naming the same member and node stay distinct, and a member's
 * HashedSet can hold both.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Member2MemberGroup table.
	/// </summary>
	public class CmsMember2MemberGroup 
	{
		#region Fields

		private CmsMember _cmsMember;
		private UmbracoNode _umbracoNode;
		#endregion

		#region Constructors
		public CmsMember2MemberGroup() {}

		#endregion
		#region Methods

		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}
		#endregion

		#region Public Properties

		public virtual CmsMember CmsMember
		{
			get { return _cmsMember; }
			set { _cmsMember = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
