/*
 * Holds one language as a culture name and an ISO code, keyed by a short Id, with no collections
 * or links to other entities. Equality and hashing use Id only.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoLanguage 
	{
		#region Private fields
		
		/// <summary>
		/// Short, so Id ranges from -32768 to 32767.
		/// </summary>
		private short _id;
		private string _languageCultureName;
		private string _languageIsocode;
		#endregion
	
		#region Constructors

		public UmbracoLanguage()
		{
			_id = 0;
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			
			UmbracoLanguage value;
			
			value = (obj as UmbracoLanguage);
		
			// Culture name and ISO code are ignored, so two languages with the same Id but
			// different codes are equal.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Derives the hash from Id alone, so equal Ids give equal hashes.
		/// </summary>
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			hash ^= Id.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual short Id
		{
			get { return _id;}
		}

		public virtual string LanguageCultureName
		{
			get { return _languageCultureName; }
			set { _languageCultureName = value; }
		}

		public virtual string LanguageIsocode
		{
			get { return _languageIsocode; }
			set { _languageIsocode = value; }
		}
		
		#endregion

	}

}
