/*
 * Holds a macro parameter type: alias, base type, render assembly and render type strings, a short
 * Id, and a set of CmsMacroProperty items that use this type. Equals and GetHashCode compare only
 * Id, which has no setter and is 0 after the constructor. This set and
 * CmsMacroProperty.CmsMacroPropertyType are two separate links, and neither class keeps them in
 * step.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_MacroPropertyType table.
	/// </summary>
	public class CmsMacroPropertyType 
	{
		#region Fields

		private ISet<CmsMacroProperty> _cmsMacroProperties;
		/// <summary>
		/// As a short, Id ranges from -32768 to 32767, narrower than the int ids on the other
		/// classes.
		/// </summary>
		private short _id;
		private string _macroPropertyTypeAlias;
		private string _macroPropertyTypeBaseType;
		private string _macroPropertyTypeRenderAssembly;
		private string _macroPropertyTypeRenderType;
	
		#endregion

		#region Constructors
		
		public CmsMacroPropertyType() { _cmsMacroProperties = new HashedSet<CmsMacroProperty>(); _id = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsMacroPropertyType temp = obj as CmsMacroPropertyType;
			if (null == temp) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// A zero seed makes the XOR a no-op, so the hash is simply the short's own
			// GetHashCode.
			int hash = 0;
			hash ^= this.Id.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual short Id { get { return _id; } }

		public virtual string MacroPropertyTypeAlias
		{
			get { return _macroPropertyTypeAlias; }
			set { _macroPropertyTypeAlias = value; }
		}

		public virtual string MacroPropertyTypeBaseType
		{
			get { return _macroPropertyTypeBaseType; }
			set { _macroPropertyTypeBaseType = value; }
		}

		public virtual string MacroPropertyTypeRenderAssembly
		{
			get { return _macroPropertyTypeRenderAssembly; }
			set { _macroPropertyTypeRenderAssembly = value; }
		}
		
		public virtual string MacroPropertyTypeRenderType
		{
			get { return _macroPropertyTypeRenderType; }
			set { _macroPropertyTypeRenderType = value; }
		}


		public virtual ISet<CmsMacroProperty> CmsMacroProperties
		{
			get { return _cmsMacroProperties; }
			set { _cmsMacroProperties = value; }
		}


		#endregion
	}
}
