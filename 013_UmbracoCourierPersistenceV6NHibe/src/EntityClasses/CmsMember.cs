/*
 * Stores a member's login name, email, password string and node, plus its group memberships, keyed
 * by the settable NodeId.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsMember : EqualityAndHashCodeProvider<CmsMember, int> {
        #region Constructors

        /// <summary>
        /// Only the membership set is initialised, so a new member starts with no groups rather
        /// than a null set. NodeId stays 0, which the base class treats as unset.
        /// </summary>
        public CmsMember()
        {
       
            _cmsMember2MemberGroups = new HashSet<CmsMember2MemberGroup>();
        }

        #endregion

        #region Properties

        public virtual string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        public virtual string LoginName
        {
            get
            {
                return _loginName;
            }
            set
            {
                _loginName = value;
            }
        }

        /// <summary>
        /// NodeId is stored on its own and, unlike CmsContent.NodeId, is not read from UmbracoNode,
        /// so both must be set for them to agree.
        /// </summary>
        public virtual int NodeId
        {
            get
            {
                return  _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }

        /// <summary>
        /// Kept and returned as the exact string assigned; this class does no hashing or checking
        /// of it.
        /// </summary>
        public virtual string Password
        {
            get
            {
                return  _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// A setter can replace the whole set.
        /// </summary>
        public virtual ISet<CmsMember2MemberGroup> CmsMember2MemberGroups
        {
            get
            {
                return _cmsMember2MemberGroups;
            }
            set
            {
                _cmsMember2MemberGroups = value;
            }
        }
        
        public virtual UmbracoNode UmbracoNode
        {
            get
            {
                return _umbracoNode;
            }
            set
            {
                _umbracoNode = value;
            }
        }

        protected override int PkValue
        {
            get { return NodeId; }
        }

        #endregion

       

        #region Privates

        private ISet<CmsMember2MemberGroup> _cmsMember2MemberGroups;
        private UmbracoNode _umbracoNode;
        private string _email;
        private string _loginName;

        private int _nodeId;
        private string _password;
        
      
        #endregion
    }
}
