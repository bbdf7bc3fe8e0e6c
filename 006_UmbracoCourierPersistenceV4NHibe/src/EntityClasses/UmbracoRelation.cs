/*
 * Joins two UmbracoNode objects as Parent and Child under one UmbracoRelationType, with a comment
 * and a timestamp. Equality and hashing use Id only, so the two nodes and the type play no part in
 * identity.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoRelation 
	{
		#region Private fields
		
		private string _comment;
		private DateTime _datetime;
		private int _id;
		
		/// <summary>
		/// Setting Parent or Child does not add this relation to either of the node's relation
		/// sets.
		/// </summary>
		private UmbracoNode _parent;
		private UmbracoNode _child;
		private UmbracoRelationType _umbracoRelationType;
		#endregion
	
		#region Constructors

		public UmbracoRelation()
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
			
			UmbracoRelation value;
			
			value = (obj as UmbracoRelation);
		
			// Two relations between the same nodes but with different Ids are unequal, while two
			// unsaved ones, both with Id 0, are equal.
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

		public virtual string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		public virtual DateTime Datetime
		{
			// A non-nullable DateTime, so it reads as DateTime.MinValue until set.
			get { return _datetime; }
			set { _datetime = value; }
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual UmbracoNode Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual UmbracoNode Child
		{
			get { return _child; }
			set { _child = value; }
		}

		public virtual UmbracoRelationType UmbracoRelationType
		{
			get { return _umbracoRelationType; }
			set { _umbracoRelationType = value; }
		}
		
		#endregion

	}

}
