/*
 * Holds one user type row for persistence: an alias, a default permissions string, a display name,
 * the set of users belonging to it, and a read-only short Id. Equality and hashing both depend
 * only on Id, so two instances with the same Id compare equal even when their other fields differ.
 */
using System.Collections.Generic;
using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoUserType 
	{
		private Iesi.Collections.Generic.ISet<UmbracoUser> _umbracoUsers;
		private short _id;
		private string _userTypeAlias;
		private string _userTypeDefaultPermissions;
		private string _userTypeName;
	
	    public UmbracoUserType()
	    {
			// Starts with an empty set, so UmbracoUsers is non-null on a new instance until its
			// setter replaces it.
			_umbracoUsers = new HashedSet<UmbracoUser>();
			_id = default(short);
		}
	
	    
	    public override bool Equals(object obj)
	    {
	        if (obj == null)
	        {
	        	return false;
	        }
	        UmbracoUserType t = obj as UmbracoUserType;
	        if (t == null)
	        {
	        	return false;
	        }
	        // Example: two freshly constructed instances both have Id 0, so they compare equal
	        // here.
	        if (Id == t.Id)
	           return true;
	        	
	        return false;
		}
	
		public override int GetHashCode()
		{
	        // Hashes only Id, matching Equals, so instances that are equal also share a hash in
	        // sets such as HashedSet.
	        int hash = Id.GetHashCode();
	        return hash;
		}
		
		/// <summary>
		/// Has no setter, so the value comes only from _id, which the constructor sets to 0.
		/// </summary>
		public virtual short Id
	    {
	        get
	        {
	            return _id;
	        }
	    }
	    
		public virtual string UserTypeAlias
	    {
	        get
	        {
	            return _userTypeAlias;
	        } 
	        set
	        {
	             _userTypeAlias = value;
	        }
	    }

		public virtual string UserTypeDefaultPermissions
	    {
	        get
	        {
	            return _userTypeDefaultPermissions;
	        } 
	        set
	        {
	             _userTypeDefaultPermissions = value;
	        }
	    }

		public virtual string UserTypeName
	    {
	        get
	        {
	            return _userTypeName;
	        } 
	        set
	        {
	             _userTypeName = value;
	        }
	    }

	    public virtual Iesi.Collections.Generic.ISet<UmbracoUser> UmbracoUsers
	    {
	        get
	        {
	            return _umbracoUsers;
	        } 
	        set
	        {
	             _umbracoUsers = value; 
	        }
	    }


	}
}
