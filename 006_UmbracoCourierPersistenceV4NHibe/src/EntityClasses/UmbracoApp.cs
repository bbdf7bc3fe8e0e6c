/*
 * Describes one application section: alias, icon, name, sort order and the alias of the tree it
 * opens with. It owns its UmbracoAppTree entries and its UmbracoUser2app links to users. Unlike
 * the other id-keyed classes here, its identity is the string AppAlias.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoApp 
	{
		#region Private fields
		
		private string _appAlias;
		private string _appIcon;
		private string _appInitWithTreeAlias;
		private string _appName;
		private byte _sortOrder;
		
		private ISet<UmbracoAppTree> _umbracoAppTrees;
		private ISet<UmbracoUser2app> _umbracoUser2apps;
		#endregion
	
		#region Constructors

		/// <summary>
		/// Only the two sets are created; every string stays null until set.
		/// </summary>
		public UmbracoApp()
		{
			_umbracoAppTrees = new HashedSet<UmbracoAppTree>();
			_umbracoUser2apps = new HashedSet<UmbracoUser2app>();
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			
			UmbracoApp value;
			
			value = (obj as UmbracoApp);
		
			// String == compares ordinally and is case-sensitive, so "Content" and "content"
			// differ. Two apps whose AppAlias is null are equal.
			return value != null &&AppAlias == value.AppAlias;
		
		}
		
		/// <summary>
		/// Hashes AppAlias only, matching Equals; a null alias gives a hash of zero.
		/// </summary>
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			if (AppAlias != null)
			{
				hash ^= AppAlias.GetHashCode();
			}
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual string AppAlias
		{
			get { return _appAlias; }
			// AppAlias feeds the hash, so changing it while the app is in a HashedSet leaves the
			// app filed under its old hash and lookups stop finding it.
			set { _appAlias = value; }
		}

		public virtual string AppIcon
		{
			get { return _appIcon; }
			set { _appIcon = value; }
		}

		public virtual string AppInitWithTreeAlias
		{
			get { return _appInitWithTreeAlias; }
			set { _appInitWithTreeAlias = value; }
		}

		public virtual string AppName
		{
			get { return _appName; }
			set { _appName = value; }
		}

		public virtual byte SortOrder
		{
			// Byte, so values run from 0 to 255.
			get { return _sortOrder; }
			set { _sortOrder = value; }
		}
		
		public virtual ISet<UmbracoAppTree> UmbracoAppTrees
		{
			get { return _umbracoAppTrees; }
			set	{ _umbracoAppTrees = value; }
		}
		
		public virtual ISet<UmbracoUser2app> UmbracoUser2apps
		{
			get { return _umbracoUser2apps; }
			set	{ _umbracoUser2apps = value; }
		}
		
		#endregion

	}

}
