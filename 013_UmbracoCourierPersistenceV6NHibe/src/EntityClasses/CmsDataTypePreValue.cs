/*
 * Stores one pre-value for a data type: an alias, a text value, a sort order and the owning data
 * type's node id, held as a plain int rather than an object reference. Equality is keyed on the
 * read-only Id.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
        public class CmsDataTypePreValue : EqualityAndHashCodeProvider<CmsDataTypePreValue, int> {
        #region Constructors

        /// <summary>
        /// Id starts at 0 and has no setter. While it is 0 the base class compares instances by
        /// reference, so two unsaved pre-values with identical fields are unequal.
        /// </summary>
        public CmsDataTypePreValue()
        {
            _id = 0;
        }

        #endregion

        #region Properties

        public virtual string Alias
        {
            get
            {
                return  _alias;
            }
            set
            {
                _alias = value;
            }
        }

        public virtual int DatatypeNodeId
        {
            get
            {
                return  _datatypeNodeId;
            }
            set
            {
                _datatypeNodeId = value;
            }
        }

        public virtual int Id
        {
            get
            {
                return  _id;
            }
        }

        /// <summary>
        /// Stored as given; nothing here checks its range or whether two pre-values share a sort
        /// order.
        /// </summary>
        public virtual int Sortorder
        {
            get
            {
                return  _sortorder;
            }
            set
            {
                _sortorder = value;
            }
        }

        public virtual string Value
        {
            get
            {
                return  _value;
            }
            set
            {
                _value = value;
            }
        }
    
        protected override int PkValue
        {
            get { return Id; }
        }

        #endregion

        #region Privates
        private string _alias;
        private int _datatypeNodeId;
        private int _id;
        private int _sortorder;
        private string _value;
        #endregion
    }
}
