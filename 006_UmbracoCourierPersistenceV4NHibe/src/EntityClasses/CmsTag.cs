/*
 * Holds one tag row with a group, its text and an optional parent number, plus the set of
 * CmsTagRelationship objects that link it to nodes. Identity rests on Id alone: Equals and
 * GetHashCode both read only that field.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class CmsTag 
	{
		#region Private fields
		
		private string _group;
		private int _id;
		private int? _parentId;
		private string _tag;
		
		private ISet<CmsTagRelationship> _cmsTagRelationships;
		#endregion
	
		#region Constructors

		public CmsTag()
		{
			// Starts the relationship set empty so callers can add to it at once.
			_cmsTagRelationships = new HashedSet<CmsTagRelationship>();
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
			
			CmsTag value;
			
			value = (obj as CmsTag);
		
			// The as-cast also accepts subclasses, so a derived instance with the same Id is
			// equal. Two unsaved tags both have Id 0, so they compare equal.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Hashes on Id alone, so two distinct instances with the same Id will
		/// hash the same.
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

		public virtual string Group
		{
			get { return _group;}
			set { _group = value;}
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual int? ParentId
		{
			get { return _parentId;}
			set { _parentId = value;}
		}

		public virtual string Tag
		{
			get { return _tag;}
			set { _tag = value;}
		}
		
		public virtual ISet<CmsTagRelationship> CmsTagRelationships
		{
			get { return _cmsTagRelationships; }
			set	{ _cmsTagRelationships = value; }
		}
		
		#endregion

	}

}
