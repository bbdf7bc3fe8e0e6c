/*
 * Holds a node id and tag id pair. Equality is by reference, so two instances with identical
 * NodeId and TagId still count as distinct keys in sets and dictionaries.
 */
using Iesi.Collections.Generic;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Hacks
{
	public class CmsTagRelationshipHack 
	{
		private int _nodeId;
		private int _tagId;
	
	    
	    public override bool Equals(object obj)
	    {
			return ReferenceEquals(this, obj);
		}
	
		public override int GetHashCode()
		{
	        // Uses object's reference-based hash, which stays consistent with ReferenceEquals in
	        // Equals.
	        int hash = base.GetHashCode();
	        return hash;
		}
		
		public virtual int NodeId
	    {
	        get
	        {
	            return _nodeId;
	        } 
	        set
	        {
	             _nodeId = value;
	        }
	    }

		public virtual int TagId
	    {
	        get
	        {
	            return _tagId;
	        } 
	        set
	        {
	             _tagId = value;
	        }
	    }
	}
}
