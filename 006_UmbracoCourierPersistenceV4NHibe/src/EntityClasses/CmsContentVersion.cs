/*
 * Holds one content version: an integer Id, the version date and Guid, a content node id and a
 * link to its CmsContent. Equals and GetHashCode compare only Id, which has no setter here and is
 * 0 after the constructor.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_ContentVersion table.
	/// </summary>
	public class CmsContentVersion 
	{
		#region Fields

		private CmsContent _cmsContent;
		private int _contentNodeId;
		private int _id;
		private DateTime _versionDate;
		private Guid _versionId;
	
		#endregion

		#region Constructors
		
		public CmsContentVersion() { _id = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsContentVersion temp = obj as CmsContentVersion;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// A zero seed makes the XOR a no-op, so the hash equals Id; Id 42 hashes to 42.
			int hash = 0;
			hash ^= this.Id.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int Id { get { return _id; } }

		public virtual DateTime VersionDate
		{
			get { return _versionDate; }
			set { _versionDate = value; }
		}

		public virtual int ContentNodeId_
		{
			get { return _contentNodeId; }
			set { _contentNodeId = value; }
		}

		public virtual Guid VersionId
		{
			get { return _versionId; }
			set { _versionId = value; }
		}

		public virtual CmsContent CmsContent
		{
			get { return _cmsContent; }
			set { _cmsContent = value; }
		}


		#endregion
	}
}
