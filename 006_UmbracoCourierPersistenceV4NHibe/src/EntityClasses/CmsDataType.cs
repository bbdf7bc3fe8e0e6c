/*
 * Holds a data type row: a control Guid, a database type string, an integer Pk and a link to its
 * node. Equality and hashing use only Pk, which no member here changes after the constructor sets
 * it to 0.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_DataType table.
	/// </summary>
	public class CmsDataType 
	{
		#region Fields

		private UmbracoNode _umbracoNode;
		private Guid _controlId;
		private string _dbType;
		private int _pk;
	
		#endregion

		#region Constructors
		
		public CmsDataType() { _pk = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsDataType temp = obj as CmsDataType;
			if (null == temp) return false;
			// ControlId, DbType and UmbracoNode are ignored, so a new instance equals any other
			// whose Pk is still 0.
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

		public virtual Guid ControlId
		{
			get { return _controlId; }
			set { _controlId = value; }
		}
		
		public virtual string DbType
		{
			get { return _dbType; }
			set { _dbType = value; }
		}

		public virtual int Pk { get { return _pk; } }

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}


		#endregion
	}
}
