/*
 * Holds one back-office user: login, name, email, password string, language, default permissions,
 * start ids for structure and media, several flags and its UmbracoUserType. It also owns the sets
 * of records that point at it: two sets of CmsTask, its UmbracoUser2app links to applications and
 * its per-node notification and permission records. Identity is the Id alone. The constructor
 * creates every set empty and leaves all strings and the user type null.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoUser 
	{
		#region Private fields
		
		private bool _defaultToLiveEditing;
		private int _id;
		/// <summary>
		/// Nullable, unlike StartStructureId, so an unset media start reads as null while an unset
		/// structure start reads as 0.
		/// </summary>
		private int? _startMediaId;
		private int _startStructureId;
		private string _userDefaultPermissions;
		private bool _userDisabled;
		private string _userEmail;
		private string _userLanguage;
		private string _userLogin;
		private string _userName;
		private bool _userNoConsole;
		private string _userPassword;
		
		private ISet<CmsTask> _cmsTasks;
		/// <summary>
		/// A second task set. CmsTask has both UmbracoUser and UmbracoUser_, and nothing here says
		/// which of them each set matches.
		/// </summary>
		private ISet<CmsTask> _cmsTasks_;
		private ISet<UmbracoUser2app> _umbracoUser2apps;
		private ISet<UmbracoUser2NodeNotify> _umbracoUser2NodeNotifies;
		private ISet<UmbracoUser2NodePermission> _umbracoUser2NodePermissions;
		private UmbracoUserType _umbracoUserType;
		#endregion
	
		#region Constructors

		public UmbracoUser()
		{
			_cmsTasks = new HashedSet<CmsTask>();
			_cmsTasks_ = new HashedSet<CmsTask>();
			_umbracoUser2apps = new HashedSet<UmbracoUser2app>();
			_umbracoUser2NodeNotifies = new HashedSet<UmbracoUser2NodeNotify>();
			_umbracoUser2NodePermissions = new HashedSet<UmbracoUser2NodePermission>();
			// Id has no setter, so this 0 stays until the field is written directly, and all
			// unsaved users therefore compare equal.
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
			
			UmbracoUser value;
			
			value = (obj as UmbracoUser);
		
			// Login, name and email play no part, so two objects with the same login but different
			// Ids are unequal.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Hashes Id alone, so equal Ids give equal hashes, matching Equals.
		/// </summary>
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			// Int32.GetHashCode is the value itself, so Id 0 hashes to 0 and Id 7 hashes to 7.
			hash ^= Id.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual bool DefaultToLiveEditing
		{
			get { return _defaultToLiveEditing; }
			set { _defaultToLiveEditing = value; }
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual int? StartMediaId
		{
			get { return _startMediaId; }
			set { _startMediaId = value; }
		}

		public virtual int StartStructureId
		{
			get { return _startStructureId; }
			set { _startStructureId = value; }
		}

		public virtual string UserDefaultPermissions
		{
			get { return _userDefaultPermissions; }
			set { _userDefaultPermissions = value; }
		}

		public virtual bool UserDisabled
		{
			get { return _userDisabled; }
			set { _userDisabled = value; }
		}

		public virtual string UserEmail
		{
			get { return _userEmail; }
			set { _userEmail = value; }
		}

		public virtual string UserLanguage
		{
			get { return _userLanguage; }
			set { _userLanguage = value; }
		}

		public virtual string UserLogin
		{
			get { return _userLogin; }
			set { _userLogin = value; }
		}

		public virtual string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public virtual bool UserNoConsole
		{
			get { return _userNoConsole; }
			set { _userNoConsole = value; }
		}

		public virtual string UserPassword
		{
			get { return _userPassword; }
			set { _userPassword = value; }
		}
		
		public virtual ISet<CmsTask> CmsTasks
		{
			get { return _cmsTasks; }
			// Like the other set properties, the setter swaps in the given collection as it is,
			// null included.
			set	{ _cmsTasks = value; }
		}
		
		public virtual ISet<CmsTask> CmsTasks_
		{
			get { return _cmsTasks_; }
			set	{ _cmsTasks_ = value; }
		}
		
		public virtual ISet<UmbracoUser2app> UmbracoUser2apps
		{
			get { return _umbracoUser2apps; }
			set	{ _umbracoUser2apps = value; }
		}
		
		public virtual ISet<UmbracoUser2NodeNotify> UmbracoUser2NodeNotifies
		{
			get { return _umbracoUser2NodeNotifies; }
			set	{ _umbracoUser2NodeNotifies = value; }
		}
		
		public virtual ISet<UmbracoUser2NodePermission> UmbracoUser2NodePermissions
		{
			get { return _umbracoUser2NodePermissions; }
			set	{ _umbracoUser2NodePermissions = value; }
		}

		public virtual UmbracoUserType UmbracoUserType
		{
			get { return _umbracoUserType; }
			// A single reference with no matching collection here; it stays null after
			// construction.
			set { _umbracoUserType = value; }
		}
		
		#endregion

	}

}
