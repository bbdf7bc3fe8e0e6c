/*
 * Holds a content type row: alias, description, icon, thumbnail, an object type Guid, two integer
 * ids, a master type id, a link to a node, and a set of CmsContent items that starts empty.
 * Equality and hashing both rest on Pk alone. Because the constructor creates the set, CmsContents
 * is non-null unless a caller assigns null.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_ContentType table.
	/// </summary>
	public class CmsContentType 
	{
		#region Fields

		private ISet<CmsContent> _cmsContents;
		private UmbracoNode _masterContentTypeNode;
		private int _masterContentType;
		private UmbracoNode _umbracoNode;
		private string _alias;
		private string _description;
		private string _icon;
		private Guid _nodeObjectType;
		private int _pk;
		private int _id;
		private string _thumbnail;
	
		#endregion

		#region Constructors
		
		/// <summary>
		/// Creating the set here lets callers add to CmsContents at once, without first checking
		/// for null.
		/// </summary>
		public CmsContentType() { _pk = 0; _id = 0; _cmsContents = new HashedSet<CmsContent>(); }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsContentType temp = obj as CmsContentType;
			if (null == temp) return false;
			if (this.Pk != temp.Pk) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// The seed 57 is XORed with Pk, whose int hash is the value itself. For Pk 5 that
			// gives 57 ^ 5 = 60, and equal Pks always hash the same.
			int hash = 57;
			hash ^= this.Pk.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}
		
		public virtual string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public virtual string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		public virtual Guid NodeObjectType
		{
			get { return _nodeObjectType; }
			set { _nodeObjectType = value; }
		}
		
		public virtual int Pk
		{
			get { return _pk; }
			set { _pk = value; }
		}

		public virtual int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		public virtual string Thumbnail
		{
			get { return _thumbnail; }
			set { _thumbnail = value; }
		}


		public virtual ISet<CmsContent> CmsContents
		{
			get { return _cmsContents; }
			set { _cmsContents = value; }
		}

		public virtual int MasterContentType
		{
			get { return _masterContentType; }
			set { _masterContentType = value; }
		}
		
		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
