/*
 * Holds a node id, an XML string and a link back to its CmsContent. Equality is by reference only,
 * while the hash mixes the object's default hash with NodeId.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_ContentXml table.
	/// </summary>
	public class CmsContentXml 
	{
		#region Fields

		private CmsContent _cmsContent;
		private int _nodeId;
		private string _xml;
	
		#endregion

		#region Constructors
		public CmsContentXml() {}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{ return Object.ReferenceEquals(this, obj); }

		
		public override int GetHashCode()
		{
			// NodeId feeds the hash, so it must stay fixed while the instance is stored in a
			// hash-based set, or lookups will miss it.
			int hash = base.GetHashCode();
			hash ^= this.NodeId.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}

		public virtual string Xml
		{
			get { return _xml; }
			set { _xml = value; }
		}

		public virtual CmsContent CmsContent
		{
			get { return _cmsContent; }
			set { _cmsContent = value; }
		}


		#endregion
	}
}
