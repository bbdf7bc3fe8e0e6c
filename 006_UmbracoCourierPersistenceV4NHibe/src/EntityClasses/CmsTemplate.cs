/*
 * Holds one template: an alias, its design text, an optional Master number and the UmbracoNode it
 * belongs to. The key is Pk rather than an Id, and Equals and GetHashCode read only Pk.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class CmsTemplate 
	{
		#region Private fields
		
		private string _alias;
		private string _design;
		/// <summary>
		/// A plain nullable number, not an object reference; nothing in this class resolves it to
		/// another CmsTemplate.
		/// </summary>
		private int? _master;
		private int _pk;
		
		private UmbracoNode _umbracoNode;
		#endregion
	
		#region Constructors

		public CmsTemplate()
		{
			_pk = 0;
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			
			CmsTemplate value;
			
			value = (obj as CmsTemplate);
		
			// Alias and Design play no part, so two templates with equal Pk but different text are
			// equal.
			return value != null &&Pk == value.Pk;
		
		}
		
		/// <summary>
		/// Derived from Pk alone, so equal Pk values give equal hashes.
		/// </summary>
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			hash ^= Pk.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}

		public virtual string Design
		{
			get { return _design; }
			set { _design = value; }
		}

		public virtual int? Master
		{
			get { return _master; }
			set { _master = value; }
		}

		public virtual int Pk
		{
			// Read-only here; it stays 0 for a new template, so any two unsaved templates are
			// equal.
			get { return _pk;}
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}
		
		#endregion

	}

}
