/*
 * Describes a user type: alias, name, a default-permissions string and the set of users of that
 * type, keyed by a short Id.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // the type of a user
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class UmbracoUserType : EqualityAndHashCodeProvider<UmbracoUserType, int>
    {
        /// <summary>
        /// Starts empty in the constructor. UmbracoUser has no property pointing back to its type,
        /// so this set is the only link between the two.
        /// </summary>
        private ISet<UmbracoUser> _umbracoUsers;
        //user type id of a user
        private short _id;
        private string _userTypeAlias;
        /// <summary>
        /// Kept as a single string; nothing in this class parses it.
        /// </summary>
        private string _userTypeDefaultPermissions;
        private string _userTypeName;

        public UmbracoUserType()
        {
            _umbracoUsers = new HashSet<UmbracoUser>();
            _id = 0;
        }

        public virtual short Id
        {
            get { return _id; }
        }

        public virtual string UserTypeAlias 
        {
            get { return _userTypeAlias; }
            set { _userTypeAlias = value; }
        }

        public virtual string UserTypeDefaultPermissions 
        {
            get { return _userTypeDefaultPermissions; }
            set { _userTypeDefaultPermissions = value; }
        }

        public virtual string UserTypeName 
        {
            get { return _userTypeName; }
            set { _userTypeName = value; }
        }

        public virtual ISet<UmbracoUser> UmbracoUsers
        {
            get { return _umbracoUsers; }
            set { _umbracoUsers = value; }
        }

        /// <summary>
        /// The short Id widens to int, so Id 1 reports key 1.
        /// </summary>
        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
