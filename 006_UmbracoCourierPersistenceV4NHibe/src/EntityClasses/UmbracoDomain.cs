/*
 * Maps one domain name to an UmbracoNode, with an optional default language number. Equality and
 * hashing use Id only.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoDomain 
	{
		#region Private fields
		
		/// <summary>
		/// A plain nullable number rather than an UmbracoLanguage reference; nothing here checks
		/// that it matches one.
		/// </summary>
		private int? _domainDefaultLanguage;
		private string _domainName;
		private int _id;
		
		private UmbracoNode _umbracoNode;
		#endregion
	
		#region Constructors

		public UmbracoDomain()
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
			
			UmbracoDomain value;
			
			value = (obj as UmbracoDomain);
		
			// DomainName is not compared, so two domains with equal Id but different names are
			// equal, and two unsaved domains with Id 0 are equal too.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Derived from Id alone, so equal Ids give equal hashes.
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

		public virtual int? DomainDefaultLanguage
		{
			get { return _domainDefaultLanguage; }
			set { _domainDefaultLanguage = value; }
		}

		public virtual string DomainName
		{
			get { return _domainName; }
			set { _domainName = value; }
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}
		
		#endregion

	}

}
