/*
 * Names one kind of task by Alias and holds the set of CmsTask objects of that kind. Equality and
 * hashing go by Id, which is a byte.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class CmsTaskType 
	{
		#region Private fields
		
		private string _alias;
		/// <summary>
		/// Byte, so only values 0 to 255 can exist.
		/// </summary>
		private byte _id;
		
		private ISet<CmsTask> _cmsTasks;
		#endregion
	
		#region Constructors

		public CmsTaskType()
		{
			_cmsTasks = new HashedSet<CmsTask>();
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
			
			CmsTaskType value;
			
			value = (obj as CmsTaskType);
		
			return value != null &&Id == value.Id;
		
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			// Byte.GetHashCode returns the value itself, so Id 3 hashes to 3.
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

		public virtual byte Id
		{
			get { return _id;}
		}
		
		public virtual ISet<CmsTask> CmsTasks
		{
			get { return _cmsTasks; }
			set	{ _cmsTasks = value; }
		}
		
		#endregion

	}

}
