/*
 * Holds a user's email, login and name, keyed by a read-only int Id that starts at 0.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // a user of the back office
    public class UmbracoUser : EqualityAndHashCodeProvider<UmbracoRelationType, int>
    {
        //user id
        private int _id;
        private string _userEmail;
        private string _userLogin;
        private string _userName;

        public UmbracoUser()
        {
            _id = 0;
        }

        /// <summary>
        /// There is no setter. CmsTask and UmbracoNode point at users by object reference, and this
        /// Id is what PkValue returns for them.
        /// </summary>
        public virtual int Id
        {
            get { return _id; }
        }

        public virtual string UserEmail 
        {
            get { return _userEmail; }
            set { _userEmail = value; }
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

        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
