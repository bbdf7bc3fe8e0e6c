/*
 * Holds a property definition: alias, name, description, help text, a validation pattern, sort
 * order, a mandatory flag, a database type string, content type and data type ids, a link to its
 * CmsTab, and a set of CmsPropertyData values that starts empty. Equals and GetHashCode use only
 * Id, which has no setter and starts at 0. The content type and data type are held as integers,
 * while the tab is an object link. CmsTab.CmsPropertyTypes holds the other side of that link, and
 * neither class updates the other.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_PropertyType table.
	/// </summary>
	public class CmsPropertyType 
	{
		#region Fields

		private ISet<CmsPropertyData> _cmsPropertyDatas;
		private CmsTab _cmsTab;
		private string _alias;
		private int _contentTypeId;
		private int _dataTypeId;
		private string _description;
		private string _helpText;
		private int _id;
		private bool _mandatory;
		private string _name;
		private int _sortOrder;
		private string _validationRegExp;
		private string _dbType;
	
		#endregion

		#region Constructors
		
		/// <summary>
		/// Only the data set is built here; CmsTab and every string property stay null until
		/// assigned.
		/// </summary>
		public CmsPropertyType() { _cmsPropertyDatas = new HashedSet<CmsPropertyData>(); _id = 0; }
		
		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsPropertyType temp = obj as CmsPropertyType;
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

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}
		
		public virtual int ContentTypeId
		{
			get { return _contentTypeId; }
			set { _contentTypeId = value; }
		}
		
		public virtual int DataTypeId
		{
			get { return _dataTypeId; }
			set { _dataTypeId = value; }
		}
		
		public virtual string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		
		public virtual string HelpText
		{
			get { return _helpText; }
			set { _helpText = value; }
		}

		public virtual int Id { get { return _id; } }

		public virtual bool Mandatory
		{
			get { return _mandatory; }
			set { _mandatory = value; }
		}
		
		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		
		public virtual int SortOrder
		{
			get { return _sortOrder; }
			set { _sortOrder = value; }
		}
		
		/// <summary>
		/// Stored only as a string; no member here compiles or applies it.
		/// </summary>
		public virtual string ValidationRegExp
		{
			get { return _validationRegExp; }
			set { _validationRegExp = value; }
		}


		public virtual ISet<CmsPropertyData> CmsPropertyDatas
		{
			get { return _cmsPropertyDatas; }
			set { _cmsPropertyDatas = value; }
		}


		public virtual CmsTab CmsTab
		{
			get { return _cmsTab; }
			set { _cmsTab = value; }
		}
		
		public virtual string DbType
		{
			get { return _dbType; }
			set { _dbType = value; }
		}


		#endregion
	}
}
