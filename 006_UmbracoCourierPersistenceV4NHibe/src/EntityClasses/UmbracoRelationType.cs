/*
 * Defines a kind of relation by alias and name, with the object-type Guids for the parent and
 * child ends and a Dual flag. It holds the set of UmbracoRelation objects of this kind. Equality
 * and hashing use Id only.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoRelationType 
	{
		#region Private fields
		
		private string _alias;
		/// <summary>
		/// Non-nullable Guid, so it reads as Guid.Empty until set; the same holds for
		/// _parentObjectType.
		/// </summary>
		private Guid _childObjectType;
		private bool _dual;
		private int _id;
		private string _name;
		private Guid _parentObjectType;
		
		private ISet<UmbracoRelation> _umbracoRelations;
		#endregion
	
		#region Constructors

		public UmbracoRelationType()
		{
			// Created before Id is set; the order does not matter, since neither step reads the
			// other.
			_umbracoRelations = new HashedSet<UmbracoRelation>();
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
			
			UmbracoRelationType value;
			
			value = (obj as UmbracoRelationType);
		
			// Alias, Name and the Guids are not compared, so two types with the same alias but
			// different Ids are unequal.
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

		public virtual string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}

		public virtual Guid ChildObjectType
		{
			get { return _childObjectType; }
			set { _childObjectType = value; }
		}

		public virtual bool Dual
		{
			get { return _dual; }
			set { _dual = value; }
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public virtual Guid ParentObjectType
		{
			get { return _parentObjectType; }
			set { _parentObjectType = value; }
		}
		
		public virtual ISet<UmbracoRelation> UmbracoRelations
		{
			get { return _umbracoRelations; }
			set	{ _umbracoRelations = value; }
		}
		
		#endregion

	}

}
