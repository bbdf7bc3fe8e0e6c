/*
 * Models a row linking a node, a property type and a tag, with no key column of its own. The key
 * is the triple (NodeId, PropertyTypeId, TagId), built as a Tuple and handed to the
 * EqualityAndHashCodeProvider base through PkValue.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;
    using System.Collections.Generic;

    #pragma warning disable 1591

    public class CmsTagRelationship : EqualityAndHashCodeProvider<CmsTagRelationship, Tuple<int, int, int>> {
        private int _propertyTypeId;
        private int _tagId;
        private int _nodeId;
        private readonly Lazy<Tuple<int, int, int>> _pkValue;
        #region Constructors

        public CmsTagRelationship() {
            // The tuple is built on the first read of PkValue and then cached. For example, ids
            // 10, 4 and 7 give (10, 4, 7) for the life of the instance, even if the properties are
            // changed later, so all three ids must be set before that first read.
            // LazyThreadSafetyMode.None takes no lock, so that first read must not happen on two
            // threads at once.
            _pkValue = new Lazy<Tuple<int, int, int>>(() => new Tuple<int, int, int>(NodeId, PropertyTypeId, TagId), System.Threading.LazyThreadSafetyMode.None);
        }

        #endregion

        #region Public Properties

        public virtual int NodeId {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public virtual int PropertyTypeId {
            get { return _propertyTypeId; }
            set { _propertyTypeId = value; }
        }

        public virtual int TagId {
            get { return _tagId; }
            set { _tagId = value; }
        }
        #endregion

        #region Public Methods

        #endregion

        #region Override of EqualityAndHashCodeProvider

        protected override Tuple<int, int, int> PkValue {
            get { return _pkValue.Value; }
        }
        #endregion
    }
}
