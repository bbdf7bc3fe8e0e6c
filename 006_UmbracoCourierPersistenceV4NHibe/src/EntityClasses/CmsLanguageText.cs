/*
 * Holds one translated value: the text, a language id, a Guid UniqueId and an integer Pk. Equals
 * and GetHashCode use only Pk, so UniqueId and LanguageId play no part in identity.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_LanguageText table.
	/// </summary>
	public class CmsLanguageText 
	{
		#region Fields

		private int _languageId;
		private int _pk;
		private Guid _uniqueId;
		private string _value;
	
		#endregion

		#region Constructors
		
		public CmsLanguageText() { _pk = 0; }

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsLanguageText temp = obj as CmsLanguageText;
			if (null == temp) return false;
			if (this.Pk != temp.Pk) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// 57 is XORed with Pk: Pk 1 gives 57 ^ 1 = 56, and Pk 0 gives 57, the hash every
			// instance has right after construction.
			int hash = 57;
			hash ^= this.Pk.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int LanguageId
		{
			get { return _languageId; }
			set { _languageId = value; }
		}

		public virtual int Pk { get { return _pk; } }

		public virtual Guid UniqueId
		{
			get { return _uniqueId; }
			set { _uniqueId = value; }
		}
		
		public virtual string Value
		{
			get { return _value; }
			set { _value = value; }
		}


		#endregion
	}
}
