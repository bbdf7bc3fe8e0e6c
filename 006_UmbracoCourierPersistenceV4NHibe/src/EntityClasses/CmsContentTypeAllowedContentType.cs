/*
 * Holds a pairing of two integers, Id and AllowedId, with no links to other objects. Equals and
 * GetHashCode treat the pair as a whole as the identity.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	/// <summary>
	/// Object representation of Cms_ContentTypeAllowedContentType table.
	/// </summary>
	public class CmsContentTypeAllowedContentType 
	{
		#region Fields

		private int _allowedId;
	
		#endregion

		#region Constructors
		
		public CmsContentTypeAllowedContentType()
		{}

		#endregion

		#region Methods
		
		public override bool Equals(object obj)
		{
			if (null == obj) return false;
			CmsContentTypeAllowedContentType temp = obj as CmsContentTypeAllowedContentType;
			if (null == temp) return false;
			if (this.AllowedId != temp.AllowedId) return false;
			if (this.Id != temp.Id) return false;
			return true;
		}
		
		public override int GetHashCode()
		{
			// XOR ignores order: AllowedId 3 with Id 5 gives 17 ^ 3 ^ 5 = 23, and the swapped pair
			// gives the same hash, though Equals tells the two apart.
			int hash = 17;
			hash ^= this.AllowedId.GetHashCode();
			hash ^= this.Id.GetHashCode();
			return hash;
		}
		
		#endregion

		#region Public Properties

		public virtual int AllowedId
		{
			get { return _allowedId; }
			set { _allowedId = value; }
		}

		private int _id;
		
		public virtual int Id
		{
			get { return _id; }
			set { _id = value; }
		}


		#endregion
	}
}
