/*
 * Holds one property type row as a persistence entity: scalar columns such as alias, data type id,
 * help text and validation pattern, plus links to its group, its content type and the set of tag
 * relationships that point at it. The integer Id is handed to the EqualityAndHashCodeProvider base
 * as the key through PkValue. Every member is virtual, so a lazy-loading proxy that derives from
 * the class can override them.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;
    using System.Collections.Generic;

    #pragma warning disable 1591

    public class CmsPropertyType : EqualityAndHashCodeProvider<CmsPropertyType, int> {
        private ISet<CmsTagRelationship> _cmsTagRelationships;
        private string _alias;
        private Guid _uniqueId;
        private int _dataTypeId;
        private string _description;
        private string _helpText;
        private int _id;
        private bool _mandatory;
        private string _name;
        private int _sortOrder;
        private string _validationRegExp;
        private CmsPropertyTypeGroup _cmsPropertyTypeGroup;
        private CmsContentType _cmsContentType;
        #region Constructors

        public CmsPropertyType() {
            // The tag set starts empty rather than null, so code can add to CmsTagRelationships on
            // a new instance without a null check. The setter can still replace the set with
            // another one, or with null.
            _cmsTagRelationships = new HashSet<CmsTagRelationship>();
            _id = default(int);
        }

        #endregion

        #region Public Properties

        public virtual Guid UniqueId {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public virtual string Alias {
            get { return _alias; }
            set { _alias = value; }
        }

        public virtual int DataTypeId {
            get { return _dataTypeId; }
            set { _dataTypeId = value; }
        }

        public virtual string Description {
            get { return _description; }
            set { _description = value; }
        }

        public virtual string HelpText {
            get { return _helpText; }
            set { _helpText = value; }
        }

        /// <summary>
        /// Id has no setter, so callers cannot assign it. It reads 0 on a new instance until code
        /// with access to _id writes the field.
        /// </summary>
        public virtual int Id {
            get { return _id; }
        }

        public virtual bool Mandatory {
            get { return _mandatory; }
            set { _mandatory = value; }
        }

        public virtual string Name {
            get { return _name; }
            set { _name = value; }
        }

        public virtual int SortOrder {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public virtual string ValidationRegExp {
            get { return _validationRegExp; }
            set { _validationRegExp = value; }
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

        /// <summary>
        /// The group reference and the content type reference are plain fields. Setting one does
        /// not update the other, or the group's own CmsPropertyTypes set.
        /// </summary>
        public virtual CmsPropertyTypeGroup CmsPropertyTypeGroup {
            get {
                return _cmsPropertyTypeGroup;
            }
            set {
                _cmsPropertyTypeGroup = value;
            }
        }

        public virtual CmsContentType CmsContentType {
            get {
                return _cmsContentType;
            }
            set {
                _cmsContentType = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        /// <summary>
        /// Supplies Id as the key to the base class. On a new instance that has not been given an
        /// id, this is 0, so every such instance reports the same key value.
        /// </summary>
        protected override int PkValue {
            get { return Id; }
        }
        #endregion
    }
}
