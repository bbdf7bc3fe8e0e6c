/*
 * Holds a member type setting: an integer property type id, MemberCanEdit and ViewOnProfile flags,
 * a Pk and a link to a node. Equals and GetHashCode use only Pk, which has no setter and is 0
 * after construction.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_MemberType table.
	/// </summary>
	public class CmsMemberType 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private bool _memberCanEdit;
		private int _pk;
		private int _propertytypeId;
		private bool _viewOnProfile;
	
		#endregion

		#region Constructors
		
		public CmsMemberType() { _pk = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsMemberType temp = obj as CmsMemberType;
			if (null == temp) return false;
			// The property type id, the flags and the node are ignored, so two settings for
			// different property types compare equal if their Pk matches.
			if (this.Pk != temp.Pk) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			int hash = this.Pk.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual bool MemberCanEdit
		{
			get { return _memberCanEdit; }
			set { _memberCanEdit = value; }
		}

		public virtual int Pk { get { return _pk; } }
		
		public virtual int PropertytypeId
		{
			get { return _propertytypeId; }
			set { _propertytypeId = value; }
		}
		
		public virtual bool ViewOnProfile
		{
			get { return _viewOnProfile; }
			set { _viewOnProfile = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
