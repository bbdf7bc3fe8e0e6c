/*
 * Holds one stored property value, with a slot for each kind: a nullable date, a nullable int,
 * long text and short text. It also holds a nullable version Guid and links to the property type
 * and the node. Equals and GetHashCode use only Id, which is read-only here and 0 after
 * construction.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_PropertyData table.
	/// </summary>
	public class CmsPropertyData 
	{
		#region Fields

		private CmsPropertyType _cmsPropertyType;
		private UmbracoNode _umbracoNode;
		/// <summary>
		/// Each value slot is set separately. The nullable types let the date and int slots hold no
		/// value, just as the strings can be null.
		/// </summary>
		private DateTime? _dataDate;
		private int? _dataInt;
		private string _dataNtext;
		private string _dataNvarchar;
		private int _id;
		private Guid? _versionId;
	
		#endregion

		#region Constructors
		
		public CmsPropertyData() { _id = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsPropertyData temp = obj as CmsPropertyData;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			int hash = 0;
			// A zero seed leaves the hash equal to Id, so Id 300 hashes to 300.
			hash ^= this.Id.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual DateTime? DataDate
		{
			get { return _dataDate; }
			set { _dataDate = value; }
		}

		public virtual int? DataInt
		{
			get { return _dataInt; }
			set { _dataInt = value; }
		}

		public virtual string DataNtext
		{
			get { return _dataNtext; }
			set { _dataNtext = value; }
		}

		public virtual string DataNvarchar
		{
			get { return _dataNvarchar; }
			set { _dataNvarchar = value; }
		}
		
		public virtual int Id { get { return _id; } }

		public virtual Guid? VersionId
		{
			get { return _versionId; }
			set { _versionId = value; }
		}

		public virtual CmsPropertyType CmsPropertyType
		{
			get { return _cmsPropertyType; }
			set { _cmsPropertyType = value; }
		}


		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
