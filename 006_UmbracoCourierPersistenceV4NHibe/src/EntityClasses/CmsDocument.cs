/*
 * Holds one document version row: title text, alias, user id, update date, optional release and
 * expire dates, optional template and content type ids, Newest and Published flags, and a link to
 * the node. Identity rests on VersionId, since Equals and GetHashCode read only that Guid, so each
 * version of the same node is a separate instance.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Document table.
	/// </summary>
	public class CmsDocument 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private string _alias;
		private int _documentUser;
		/// <summary>
		/// Nullable dates and ids can hold no value, instead of a default such as DateTime.MinValue
		/// or 0.
		/// </summary>
		private DateTime? _expireDate;
		private bool _newest;
		private bool _published;
		private DateTime? _releaseDate;
		private int? _templateId;
		private string _text;
		private DateTime _updateDate;
		private Guid _versionId;
		private int? _ContentType;
	
		#endregion

		#region Constructors

		/// <summary>
		/// VersionId is left as Guid.Empty, so every document built here that has not been given a
		/// VersionId equals every other such document.
		/// </summary>
		public CmsDocument() { }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsDocument temp = obj as CmsDocument;
			if (null == temp) return false;
			if (this.VersionId != temp.VersionId) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			int hash = this.VersionId.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}
		
		public virtual int DocumentUser
		{
			get { return _documentUser; }
			set { _documentUser = value; }
		}

		public virtual DateTime? ExpireDate
		{
			get { return _expireDate; }
			set { _expireDate = value; }
		}


		public virtual int? ContentType
		{
			get { return _ContentType; }
			set { _ContentType = value; }
		}



		public virtual bool Newest
		{
			get { return _newest; }
			set { _newest = value; }
		}
		
		public virtual bool Published
		{
			get { return _published; }
			set { _published = value; }
		}

		public virtual DateTime? ReleaseDate
		{
			get { return _releaseDate; }
			set { _releaseDate = value; }
		}

		public virtual int? TemplateId
		{
			get { return _templateId; }
			set { _templateId = value; }
		}
		
		public virtual string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		
		public virtual DateTime UpdateDate
		{
			get { return _updateDate; }
			set { _updateDate = value; }
		}
		
		public virtual Guid VersionId
		{
			get { return _versionId; }
			set { _versionId = value; }
		}
		
		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
