/*
 * Represents a group of property types: its own columns (content type node id, sort order, text,
 * an optional unique id and an optional parent group id) and the set of CmsPropertyType entities
 * in it. The read-only integer Id is handed to the EqualityAndHashCodeProvider base as the key
 * through PkValue.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;
    using System.Collections.Generic;

    #pragma warning disable 1591

    public class CmsPropertyTypeGroup : EqualityAndHashCodeProvider<CmsPropertyTypeGroup, int> {
        private ISet<CmsPropertyType> _cmsPropertyTypes;
        private int _contenttypeNodeId;
        private int _id;
        private int _sortorder;
        private string _text;
        /// <summary>
        /// UniqueId and ParentGroupId are nullable, so null marks that no value is stored, which is
        /// distinct from any real Guid or group id.
        /// </summary>
        private Guid? _uniqueId;
        private int? _parentGroupId;
        #region Constructors

        public CmsPropertyTypeGroup() {
            // Starts the member set empty, so property types can be added right after construction
            // without a null check.
            _cmsPropertyTypes = new HashSet<CmsPropertyType>();
            _id = default(int);
        }

        #endregion

        #region Public Properties

        public virtual int ContenttypeNodeId {
            get { return _contenttypeNodeId; }
            set { _contenttypeNodeId = value; }
        }

        public virtual int Id {
            get { return _id; }
        }

        public virtual int Sortorder {
            get { return _sortorder; }
            set { _sortorder = value; }
        }

        public virtual string Text {
            get { return _text; }
            set { _text = value; }
        }

        public virtual Guid? UniqueId {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public virtual int? ParentGroupId {
            get { return _parentGroupId; }
            set { _parentGroupId = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        public virtual ISet<CmsPropertyType> CmsPropertyTypes {
            get {
                return _cmsPropertyTypes;
            }
            set {
                _cmsPropertyTypes = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        /// <summary>
        /// Id has no setter, so this key stays 0 until _id is written directly.
        /// </summary>
        protected override int PkValue {
            get { return Id; }
        }
        #endregion
    }
}
