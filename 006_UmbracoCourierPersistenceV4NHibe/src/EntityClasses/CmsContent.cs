/*
 * Holds one content row as a plain object: an integer key, a content type id, a node id and links
 * to its XML record and its node, with no behaviour beyond storing them. Identity rests on Pk
 * alone, since Equals and GetHashCode both read only it. Each property is virtual, so a subclass
 * can override it.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Content table.
	/// </summary>
	public class CmsContent 
	{
		#region Fields

		private CmsContentXml _cmsContentXml;
		private UmbracoNode _umbracoNode;
		private int _nodeId;
		private int _cmsContentTypeId;

		private int _pk;
	
		#endregion

		#region Constructors
		
		public CmsContent() { _pk = 0; }
		
		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsContent temp = obj as CmsContent;
			if (null == temp) return false;
			// Other fields are ignored, so two instances with the same Pk but different nodes or
			// type ids are equal.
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

		public virtual int Pk { get { return _pk; } }
		
		public virtual int CmsContentTypeId
		{
			get { return _cmsContentTypeId; }
			set { _cmsContentTypeId = value; }
		}
		
		public virtual CmsContentXml CmsContentXml
		{
			get { return _cmsContentXml; }
			set { _cmsContentXml = value; }
		}
		
		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}

		public virtual int NodeId_
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}


		#endregion
	}
}
