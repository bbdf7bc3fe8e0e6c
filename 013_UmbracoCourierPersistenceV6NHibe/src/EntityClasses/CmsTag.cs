/*
 * Represents a tag with its text, group and optional parent id, plus the set of CmsTagRelationship
 * rows that use it. The integer Id is returned as PkValue to the EqualityAndHashCodeProvider base.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System.Collections.Generic;

    #pragma warning disable 1591

    public class CmsTag : EqualityAndHashCodeProvider<CmsTag, int> {
        private ISet<CmsTagRelationship> _cmsTagRelationships;
        private string _group;
        private int _id;
        private int? _parentId;
        private string _tag;
        #region Constructors

        public CmsTag() {
            // The relationship set starts empty and non-null, so relationships can be added at
            // once.
            _cmsTagRelationships = new HashSet<CmsTagRelationship>();
            _id = default(int);
        }

        #endregion

        #region Public Properties

        public virtual string Group {
            get { return _group; }
            set { _group = value; }
        }

        public virtual int Id {
            get { return _id; }
            // The setter is protected internal, so only code in this assembly or a derived type
            // can assign the key. Public callers can only read it.
            protected internal set { _id = value; }
        }

        /// <summary>
        /// ParentId is nullable, so null means no parent id is stored for the tag.
        /// </summary>
        public virtual int? ParentId {
            get { return _parentId; }
            set { _parentId = value; }
        }

        public virtual string Tag {
            get { return _tag; }
            set { _tag = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        public virtual ISet<CmsTagRelationship> CmsTagRelationships {
            get {
                return _cmsTagRelationships;
            }
            set {
                _cmsTagRelationships = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        protected override int PkValue {
            get { return Id; }
        }
        #endregion
    }
}
