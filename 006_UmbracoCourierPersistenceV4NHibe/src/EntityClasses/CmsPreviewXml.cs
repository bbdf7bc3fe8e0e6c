/*
 * Holds a preview XML string with a timestamp, keyed by a node id and a version Guid, plus a link
 * to a CmsContentVersion. Equality needs both NodeId and VersionId to match, and the hash XORs
 * their two hashes.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_PreviewXml table.
	/// </summary>
	public class CmsPreviewXml 
	{
		#region Fields

		private CmsContentVersion _cmsContentVersion;
		private int _nodeId;
		private DateTime _timestamp;
		private Guid _versionId;
		private string _xml;
	
		#endregion

		#region Constructors
		public CmsPreviewXml() {}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsPreviewXml temp = obj as CmsPreviewXml;
			if (null == temp) return false;
			if (this.NodeId != temp.NodeId) return false;
			if (this.VersionId != temp.VersionId) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// NodeId hashes to its own value and is XORed with the Guid's hash, so both fields
			// must stay fixed while the instance is in a hash-based set. Xml and Timestamp do not
			// affect identity.
			int hash = 0;
			hash ^= this.NodeId.GetHashCode();
			hash ^= this.VersionId.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int NodeId
		{
			get { return _nodeId; }
			set { _nodeId = value; }
		}
		
		public virtual DateTime Timestamp
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public virtual Guid VersionId
		{
			get { return _versionId; }
			set { _versionId = value; }
		}

		public virtual string Xml
		{
			get { return _xml; }
			set { _xml = value; }
		}


		public virtual CmsContentVersion CmsContentVersion
		{
			get { return _cmsContentVersion; }
			set { _cmsContentVersion = value; }
		}


		#endregion
	}
}
