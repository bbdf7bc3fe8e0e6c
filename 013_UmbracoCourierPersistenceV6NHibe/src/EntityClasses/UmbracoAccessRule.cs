/*
 * Represents a single rule under an access record: a rule type and a rule value as strings, the
 * create and update times, and a reference back to the owning UmbracoAccess. Its Guid Id is
 * returned as PkValue.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;

    #pragma warning disable 1591

    public class UmbracoAccessRule : EqualityAndHashCodeProvider<UmbracoAccess, Guid> {
        private UmbracoAccess _umbracoAccess;
        private DateTime _createDate;
        private Guid _id;
        private string _ruleType;
        private string _ruleValue;
        private DateTime _updateDate;
        #region Constructors

        public UmbracoAccessRule() {
        }
        #endregion

        #region Public Properties

        public virtual DateTime CreateDate {
            get { return _createDate; }
            set { _createDate = value; }
        }

        /// <summary>
        /// Id has a public setter, so the caller supplies the Guid rather than the database.
        /// </summary>
        public virtual Guid Id {
            get { return _id; }
            set { _id = value; }
        }

        public virtual string RuleType {
            get { return _ruleType; }
            set { _ruleType = value; }
        }

        public virtual string RuleValue {
            get { return _ruleValue; }
            set { _ruleValue = value; }
        }

        public virtual DateTime UpdateDate {
            get { return _updateDate; }
            set { _updateDate = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        /// <summary>
        /// UmbracoAccessMap marks the rules collection Inverse, so the parent's set does not write
        /// the link to the owner. When adding a rule to the owner's UmbracoAccessRules, also point
        /// this reference at that owner.
        /// </summary>
        public virtual UmbracoAccess UmbracoAccess {
            get {
                return _umbracoAccess;
            }
            set {
                _umbracoAccess = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        /// <summary>
        /// The key depends only on Id, not on the rule type, the rule value or the owner.
        /// </summary>
        protected override Guid PkValue {
            get { return Id; }
        }
        #endregion
    }
}
