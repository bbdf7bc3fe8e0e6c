/*
 * Describes one tree inside an UmbracoApp: its alias, title, open and closed icons, handler
 * assembly and type names, an action string, a sort order and two flags. It has no id of its own
 * and compares by reference, so no field takes part in its identity.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoAppTree 
	{
		#region Private fields
		
		private string _action;
		private string _treeAlias;
		private string _treeHandlerAssembly;
		private string _treeHandlerType;
		private string _treeIconClosed;
		private string _treeIconOpen;
		private bool _treeInitialize;
		private bool _treeSilent;
		private byte _treeSortOrder;
		private string _treeTitle;
		
		/// <summary>
		/// Back-reference to the owning app. Setting it does not add this tree to that app's
		/// UmbracoAppTrees set, so code that wants both sides in step sets both.
		/// </summary>
		private UmbracoApp _umbracoApp;
		#endregion
	
		#region Constructors

		public UmbracoAppTree()
		{
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			// Two trees with identical fields are still unequal, and a HashedSet keeps both.
			return ReferenceEquals(this, obj);
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			// Object's hash matches the reference test and does not move when fields change, so
			// editing a tree already in a set does not break lookups.
			hash = base.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual string Action
		{
			get { return _action; }
			set { _action = value; }
		}

		public virtual string TreeAlias
		{
			get { return _treeAlias; }
			set { _treeAlias = value; }
		}

		public virtual string TreeHandlerAssembly
		{
			get { return _treeHandlerAssembly; }
			set { _treeHandlerAssembly = value; }
		}

		public virtual string TreeHandlerType
		{
			get { return _treeHandlerType; }
			set { _treeHandlerType = value; }
		}

		public virtual string TreeIconClosed
		{
			get { return _treeIconClosed; }
			set { _treeIconClosed = value; }
		}

		public virtual string TreeIconOpen
		{
			get { return _treeIconOpen; }
			set { _treeIconOpen = value; }
		}

		public virtual bool TreeInitialize
		{
			get { return _treeInitialize; }
			set { _treeInitialize = value; }
		}

		public virtual bool TreeSilent
		{
			get { return _treeSilent; }
			set { _treeSilent = value; }
		}

		public virtual byte TreeSortOrder
		{
			// Byte, so 0 to 255.
			get { return _treeSortOrder; }
			set { _treeSortOrder = value; }
		}

		public virtual string TreeTitle
		{
			get { return _treeTitle; }
			set { _treeTitle = value; }
		}

		public virtual UmbracoApp UmbracoApp
		{
			get { return _umbracoApp; }
			set { _umbracoApp = value; }
		}
		
		#endregion

	}

}
