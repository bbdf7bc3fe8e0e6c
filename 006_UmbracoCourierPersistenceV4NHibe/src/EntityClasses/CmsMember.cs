/*
 * Holds a member: email, login name, password, node id, a link to the node, and a set of
 * CmsMember2MemberGroup links that starts empty. Equals uses reference identity, and the hash
 * mixes the default object hash with NodeId.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Member table.
	/// </summary>
	public class CmsMember 
	{
		#region Fields

		private ISet<CmsMember2MemberGroup> _cmsMember2MemberGroups;
		private UmbracoNode _umbracoNode;
		private string _email;
		private string _loginName;
		private int _nodeId;
		private string _password;
	
		#endregion

		#region Constructors

		/// <summary>
		/// Only the group set is created here; NodeId stays 0 and UmbracoNode stays null until set.
		/// </summary>
		public CmsMember() { _cmsMember2MemberGroups = new HashedSet<CmsMember2MemberGroup>(); }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			// NodeId feeds the hash, so it must not change while the member is stored in a
			// hash-based set, or the set will no longer find it.
			int hash = base.GetHashCode();
			hash ^= this.NodeId.GetHashCode();
			return hash;
		}

		
		#endregion

		#region Public Properties

		public virtual string Email
		{
			get { return _email; }
			set { _email = value; }
		}
		
		public virtual string LoginName
		{
			get { return _loginName; }
			set { _loginName = value; }
		}

		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}
		
		public virtual string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public virtual ISet<CmsMember2MemberGroup> CmsMember2MemberGroups
		{
			get { return _cmsMember2MemberGroups; }
			set { _cmsMember2MemberGroups = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
