/*
 * Holds an access record for a node: the node it protects, the login and no-access node ids, the
 * create and update times, and the set of UmbracoAccessRule entities under it. Its key is a Guid
 * Id with a public setter, returned as PkValue to the EqualityAndHashCodeProvider base.
 * UmbracoAccessMap maps it with an assigned id and cascades saves and deletes to the rules.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;
    using System.Collections.Generic;

    #pragma warning disable 1591

    public class UmbracoAccess : EqualityAndHashCodeProvider<UmbracoAccess, Guid> {
        private ISet<UmbracoAccessRule> _umbracoAccessRules;
        private DateTime _createDate;
        private Guid _id;
        private int _loginNodeId;
        private int _noAccessNodeId;
        private int _nodeId;
        private DateTime _updateDate;
        #region Constructors

        public UmbracoAccess() {
            // The rule set starts empty, so a new access record can take rules before it is saved.
            _umbracoAccessRules = new HashSet<UmbracoAccessRule>();
        }
        #endregion

        #region Public Properties

        public virtual DateTime CreateDate {
            get { return _createDate; }
            set { _createDate = value; }
        }

        /// <summary>
        /// Id is settable because the mapping uses an assigned generator. The caller must give each
        /// new record its Guid before saving it.
        /// </summary>
        public virtual Guid Id {
            get { return _id; }
            set { _id = value; }
        }

        public virtual int LoginNodeId {
            get { return _loginNodeId; }
            set { _loginNodeId = value; }
        }

        public virtual int NoAccessNodeId {
            get { return _noAccessNodeId; }
            set { _noAccessNodeId = value; }
        }

        public virtual int NodeId {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public virtual DateTime UpdateDate {
            get { return _updateDate; }
            set { _updateDate = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        /// <summary>
        /// Removing a rule from this set makes it an orphan, and the mapping's delete-orphan
        /// cascade deletes it on flush.
        /// </summary>
        public virtual ISet<UmbracoAccessRule> UmbracoAccessRules {
            get {
                return _umbracoAccessRules;
            }
            set {
                _umbracoAccessRules = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        protected override Guid PkValue {
            get { return Id; }
        }
        #endregion
    }
}
