/*
 * Holds a tab: its text, its sort order, an integer content type node id, and a set of
 * CmsPropertyType items that starts empty. Equals and GetHashCode use only Id, which is read-only
 * here and 0 after construction. The set is one side of the link that CmsPropertyType.CmsTab holds
 * from the other side.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Tab table.
	/// </summary>
	public class CmsTab 
	{
		#region Fields

		private ISet<CmsPropertyType> _cmsPropertyTypes;
		private int _contenttypeNodeId;
		private int _id;
		private int _sortorder;
		private string _text;
	
		#endregion

		#region Constructors
		
		/// <summary>
		/// Adding to CmsPropertyTypes does not set the item's CmsTab, so both sides must be
		/// assigned separately.
		/// </summary>
		public CmsTab() { _cmsPropertyTypes = new HashedSet<CmsPropertyType>(); _id = 0; }
		
		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsTab temp = obj as CmsTab;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			int hash = this.Id.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int ContenttypeNodeId
		{
			get { return _contenttypeNodeId; }
			set { _contenttypeNodeId = value; }
		}

		public virtual int Id { get { return _id; } }

		public virtual int Sortorder
		{
			get { return _sortorder; }
			set { _sortorder = value; }
		}
		
		public virtual string Text
		{
			get { return _text; }
			set { _text = value; }
		}


		public virtual ISet<CmsPropertyType> CmsPropertyTypes
		{
			get { return _cmsPropertyTypes; }
			set { _cmsPropertyTypes = value; }
		}


		#endregion
	}
}
