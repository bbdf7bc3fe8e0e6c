/*
 * Stores a stylesheet's file name and content, linked to an UmbracoNode. NodeId, rather than a
 * separate id column, is returned as PkValue to the EqualityAndHashCodeProvider base.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    #pragma warning disable 1591

    public class CmsStylesheet : EqualityAndHashCodeProvider<CmsStylesheet, int> {
        private UmbracoNode _umbracoNode;
        private string _content;
        private string _filename;
        private int _nodeId;
        #region Constructors

        public CmsStylesheet() {
        }

        #endregion

        #region Public Properties

        public virtual string Content {
            get { return _content; }
            set { _content = value; }
        }

        public virtual string Filename {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// NodeId has a public setter and is also the key, so changing it changes the value PkValue
        /// reports.
        /// </summary>
        public virtual int NodeId {
            get { return _nodeId; }
            set { _nodeId = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        /// <summary>
        /// The node reference and NodeId are separate fields, and setting one leaves the other
        /// unchanged.
        /// </summary>
        public virtual UmbracoNode UmbracoNode {
            get {
                return _umbracoNode;
            }
            set {
                _umbracoNode = value;
            }
        }

        #region Override of EqualityAndHashCodeProvider

        protected override int PkValue {
            get { return NodeId; }
        }
        #endregion
    }
}
