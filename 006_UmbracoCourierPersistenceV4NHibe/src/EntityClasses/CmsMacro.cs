/*
 * Holds a macro row: a name and alias, several flags, a refresh rate, script assembly and script
 * type strings, XSLT and other script strings, and a set of CmsMacroProperty items that starts
 * empty. Equals and GetHashCode use only Id, which has no setter and starts at 0. The property set
 * is the parent side of a link that CmsMacroProperty.CmsMacro holds on the child side. Nothing
 * here keeps the two sides in step, so adding to CmsMacroProperties does not set the child's
 * CmsMacro.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Macro table.
	/// </summary>
	public class CmsMacro 
	{
		#region Fields

		private ISet<CmsMacroProperty> _cmsMacroProperties;
		private int _id;
		private string _macroAlias;
		private bool _macroCacheByPage;
		private bool _macroCachePersonalized;
		private bool _macroDontRender;
		private string _macroName;
		private string _macroPython;
		private int _macroRefreshRate;
		private string _macroScriptAssembly;
		private string _macroScriptType;
		private bool _macroUseInEditor;
		private string _macroXslt;
	
		#endregion

		#region Constructors
		
		/// <summary>
		/// Creating the set up front means CmsMacroProperties is non-null unless a caller assigns
		/// null.
		/// </summary>
		public CmsMacro() { _cmsMacroProperties = new HashedSet<CmsMacroProperty>(); _id = 0; }
		
		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsMacro temp = obj as CmsMacro;
			if (null == temp) return false;
			// Only Id counts, so two macros with the same alias but different Ids are unequal.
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

		public virtual int Id { get { return _id; } }

		public virtual string MacroAlias
		{
			get { return _macroAlias; }
			set { _macroAlias = value; }
		}

		public virtual bool MacroCacheByPage
		{
			get { return _macroCacheByPage; }
			set { _macroCacheByPage = value; }
		}
		
		public virtual bool MacroCachePersonalized
		{
			get { return _macroCachePersonalized; }
			set { _macroCachePersonalized = value; }
		}
		
		public virtual bool MacroDontRender
		{
			get { return _macroDontRender; }
			set { _macroDontRender = value; }
		}
		
		public virtual string MacroName
		{
			get { return _macroName; }
			set { _macroName = value; }
		}
		
		public virtual string MacroPython
		{
			get { return _macroPython; }
			set { _macroPython = value; }
		}

		public virtual int MacroRefreshRate
		{
			get { return _macroRefreshRate; }
			set { _macroRefreshRate = value; }
		}
		
		public virtual string MacroScriptAssembly
		{
			get { return _macroScriptAssembly; }
			set { _macroScriptAssembly = value; }
		}
		
		public virtual string MacroScriptType
		{
			get { return _macroScriptType; }
			set { _macroScriptType = value; }
		}
		
		public virtual bool MacroUseInEditor
		{
			get { return _macroUseInEditor; }
			set { _macroUseInEditor = value; }
		}
		
		public virtual string MacroXslt
		{
			get { return _macroXslt; }
			set { _macroXslt = value; }
		}


		/// <summary>
		/// This set detects duplicates with CmsMacroProperty's Equals, which compares only Id.
		/// </summary>
		public virtual ISet<CmsMacroProperty> CmsMacroProperties
		{
			get { return _cmsMacroProperties; }
			set { _cmsMacroProperties = value; }
		}


		#endregion
	}
}
