/*
 * Links one UmbracoUser to one UmbracoApp and carries no other data. It compares by reference, so
 * the same user and app pair can appear twice in a set as two objects.
 */
using System;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoUser2app 
	{
		#region Private fields
		
		private UmbracoApp _umbracoApp;
		private UmbracoUser _umbracoUser;
		#endregion
	
		#region Constructors

		public UmbracoUser2app()
		{
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			return ReferenceEquals(this, obj);
		}
		
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = base.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual UmbracoApp UmbracoApp
		{
			// Assigning here does not add the link to the app's UmbracoUser2apps set or to the
			// user's set of the same name.
			get { return _umbracoApp; }
			set { _umbracoApp = value; }
		}

		public virtual UmbracoUser UmbracoUser
		{
			get { return _umbracoUser; }
			set { _umbracoUser = value; }
		}
		
		#endregion

	}

}
