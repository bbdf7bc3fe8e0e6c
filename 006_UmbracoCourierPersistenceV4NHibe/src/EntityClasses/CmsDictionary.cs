/*
 * Holds a dictionary entry: a Guid Id, a string Key, a Guid Parent, an integer Pk, and a set of
 * CmsLanguageText values that the constructor creates empty. Identity rests on Pk, not on the Guid
 * Id, so two entries with different Guids but the same Pk are equal.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_Dictionary table.
	/// </summary>
	public class CmsDictionary 
	{
		#region Fields

		private Guid _id;
		private string _key;
		private Guid _parent;
		private int _pk;
		/// <summary>
		/// A HashedSet drops an added item that Equals one already present, which for
		/// CmsLanguageText means an item with the same Pk.
		/// </summary>
		private ISet<CmsLanguageText> _cmsLanguageTexts;
	
		#endregion

		#region Constructors
		
		public CmsDictionary() { _pk = 0; _cmsLanguageTexts = new HashedSet<CmsLanguageText>(); }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsDictionary temp = obj as CmsDictionary;
			if (null == temp) return false;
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

		public virtual Guid Id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		public virtual string Key
		{
			get { return _key; }
			set { _key = value; }
		}
		
		public virtual Guid Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual int Pk { get { return _pk; } }


		public virtual ISet<CmsLanguageText> CmsLanguageTexts
		{
			get { return _cmsLanguageTexts; }
			set { _cmsLanguageTexts = value; }
		}


		#endregion
	}
}
