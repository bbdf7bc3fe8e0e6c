/*
 * Holds one macro parameter: an alias, a name, a hidden flag, a byte sort order, and links to its
 * owning CmsMacro and to its CmsMacroPropertyType. Equals compares only Id, and GetHashCode falls
 * back to the default object hash while Id is 0.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_MacroProperty table.
	/// </summary>
	public class CmsMacroProperty 
	{
		#region Fields

		private CmsMacro _cmsMacro;
		private CmsMacroPropertyType _cmsMacroPropertyType;
		private int _id;
		private string _macroPropertyAlias;
		private bool _macroPropertyHidden;
		private string _macroPropertyName;
		/// <summary>
		/// As a byte, the sort order runs from 0 to 255. Assigning an int needs an explicit cast,
		/// which wraps out-of-range values (256 becomes 0) unless checked arithmetic is on.
		/// </summary>
		private byte _macroPropertySortOrder;
	
		#endregion

		#region Constructors
		
		public CmsMacroProperty() { _id = 0; }
		
		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsMacroProperty temp = obj as CmsMacroProperty;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// Unsaved rows (Id 0) keep the object hash, so several new parameters fit in one set.
			return this.Id == 0 ? base.GetHashCode() : this.Id.GetHashCode();
		}
		
		#endregion

		#region Public Properties

		/// <summary>
		/// Read-only here. Once Id is nonzero, GetHashCode returns its own value, so Id 12 hashes
		/// to 12.
		/// </summary>
		public virtual int Id { get { return _id; } }

		public virtual string MacroPropertyAlias
		{
			get { return _macroPropertyAlias; }
			set { _macroPropertyAlias = value; }
		}

		public virtual bool MacroPropertyHidden
		{
			get { return _macroPropertyHidden; }
			set { _macroPropertyHidden = value; }
		}
		
		public virtual string MacroPropertyName
		{
			get { return _macroPropertyName; }
			set { _macroPropertyName = value; }
		}
		
		public virtual byte MacroPropertySortOrder
		{
			get { return _macroPropertySortOrder; }
			set { _macroPropertySortOrder = value; }
		}


		public virtual CmsMacro CmsMacro
		{
			get { return _cmsMacro; }
			set { _cmsMacro = value; }
		}


		public virtual CmsMacroPropertyType CmsMacroPropertyType
		{
			get { return _cmsMacroPropertyType; }
			set { _cmsMacroPropertyType = value; }
		}



		#endregion
	}
}
