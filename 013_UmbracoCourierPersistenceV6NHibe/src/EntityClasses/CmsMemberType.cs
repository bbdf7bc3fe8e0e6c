/*
 * Holds two flags, MemberCanEdit and ViewOnProfile, for a property type id and a member type node,
 * keyed by the read-only Pk.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsMemberType : EqualityAndHashCodeProvider<CmsMemberType, int> {
        #region Constructors

        /// <summary>
        /// Pk starts at 0, which the base class treats as unset, so instances compare by reference
        /// until a key is present.
        /// </summary>
        public CmsMemberType()
        {
            _pk = 0;
        }

        #endregion

        #region Properties

        public virtual bool MemberCanEdit
        {
            get
            {
                return  _memberCanEdit;
            }
            set
            {
                _memberCanEdit = value;
            }
        }

        public virtual int Pk
        {
            get
            {
                return  _pk;
            }
        }

        /// <summary>
        /// A raw property type id, not an object reference; nothing here checks that it exists.
        /// </summary>
        public virtual int PropertytypeId
        {
            get
            {
                return  _propertytypeId;
            }
            set
            {
                _propertytypeId = value;
            }
        }

        public virtual bool ViewOnProfile
        {
            get
            {
                return  _viewOnProfile;
            }
            set
            {
                _viewOnProfile = value;
            }
        }
        
        /// <summary>
        /// The node link is separate from Pk and plays no part in equality.
        /// </summary>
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
            get { return Pk; }
        }



        #endregion

        #region Privates
        private UmbracoNode _umbracoNode;
        private bool _memberCanEdit;
        private int _pk;
        private int _propertytypeId;
        private bool _viewOnProfile;

        #endregion
    }
}
