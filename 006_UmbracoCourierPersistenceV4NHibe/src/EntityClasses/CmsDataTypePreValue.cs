/*
 * Holds one pre-value row: an alias, a value string, a sort order, an integer data type node id
 * and a read-only Id. Equals and GetHashCode compare only Id. The data type is kept as a bare
 * integer, not as an object link.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_DataTypePreValue table.
	/// </summary>
	public class CmsDataTypePreValue 
	{
		#region Fields

		private string _alias;
		private int _datatypeNodeId;
		private int _id;
		private int _sortorder;
		private string _value;
	
		#endregion

		#region Constructors
		
		public CmsDataTypePreValue() { _id = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsDataTypePreValue temp = obj as CmsDataTypePreValue;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// An int's hash is the value itself, so Id 7 hashes to 7, and instances with equal Ids
			// always share a hash, as Equals requires.
			return this.Id.GetHashCode();
		}
		
		#endregion

		#region Public Properties

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}
		
		public virtual int DatatypeNodeId
		{
			get { return _datatypeNodeId; }
			set { _datatypeNodeId = value; }
		}

		public virtual int Id { get { return _id; } }

		public virtual int Sortorder
		{
			get { return _sortorder; }
			set { _sortorder = value; }
		}
		
		public virtual string Value
		{
			get { return _value; }
			set { _value = value; }
		}


		#endregion
	}
}
