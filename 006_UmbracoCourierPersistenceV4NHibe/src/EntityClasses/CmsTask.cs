/*
 * Holds one task: a closed flag, a comment, a timestamp, its CmsTaskType, the UmbracoNode it
 * concerns and two UmbracoUser references. Equality and hashing use Id only, so the same task
 * loaded twice with the same Id counts once in a set.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class CmsTask 
	{
		#region Private fields
		
		private bool _closed;
		private string _comment;
		private DateTime _dateTime;
		private int _id;
		
		private CmsTaskType _cmsTaskType;
		private UmbracoNode _umbracoNode;
		private UmbracoUser _umbracoUser;
		/// <summary>
		/// A second, separate user reference; nothing in this class ties it to UmbracoUser or says
		/// which of the user's two task sets it belongs to.
		/// </summary>
		private UmbracoUser _umbracoUser_;
		#endregion
	
		#region Constructors

		public CmsTask()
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
			
			CmsTask value;
			
			value = (obj as CmsTask);
		
			// Two new tasks both carry Id 0, so they compare equal until one gets a stored Id.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Hash is derived from Id alone, so equal Ids give equal hashes.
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

		public virtual bool Closed
		{
			get { return _closed; }
			set { _closed = value; }
		}

		public virtual string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		public virtual DateTime DateTime
		{
			get { return _dateTime; }
			set { _dateTime = value; }
		}

		public virtual int Id
		{
			// No setter: the constructor sets 0, and only a direct write to _id changes it, so the
			// hash does not change through this class's own members.
			get { return _id;}
		}

		public virtual CmsTaskType CmsTaskType
		{
			get { return _cmsTaskType; }
			set { _cmsTaskType = value; }
		}

		public virtual UmbracoNode UmbracoNode
		{
			get { return _umbracoNode; }
			set { _umbracoNode = value; }
		}

		public virtual UmbracoUser UmbracoUser
		{
			get { return _umbracoUser; }
			set { _umbracoUser = value; }
		}

		public virtual UmbracoUser UmbracoUser_
		{
			get { return _umbracoUser_; }
			set { _umbracoUser_ = value; }
		}
		
		#endregion

	}

}
