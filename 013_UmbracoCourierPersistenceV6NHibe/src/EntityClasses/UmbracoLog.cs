/*
 * Declares a minimal log entity with an integer Id, a node id and a header, keyed through PkValue
 * for the EqualityAndHashCodeProvider base. Its attributes hide it from editor completion and make
 * any reference to the class produce a compiler warning.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// This is an OBSOLETE class, do not use, it is only here for compilation reasons
    /// of this legacy code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class UmbracoLog : EqualityAndHashCodeProvider<UmbracoDomain, int> {
        private int _nodeId;
        private string _logHeader;
        private int _id;
        #region Constructors

        public UmbracoLog() {
            _id = default(int);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Id is read-only and stays 0 unless _id is written directly, so PkValue is 0 for every
        /// new instance.
        /// </summary>
        public virtual int Id {
            get { return _id; }
        }

        public virtual int NodeId {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public virtual string LogHeader {
            get { return _logHeader; }
            set { _logHeader = value; }
        }
        #endregion

        #region Public Methods

        #endregion

        #region Override of EqualityAndHashCodeProvider

        /// <summary>
        /// The key comes from Id alone, so NodeId and LogHeader play no part in it.
        /// </summary>
        protected override int PkValue {
            get { return Id; }
        }
        #endregion
    }
}
