/*
 * Holds one stylesheet property, with its alias, its value and an optional editor flag. The
 * property is tied to an UmbracoNode and keyed by NodeId, which PkValue hands to the
 * EqualityAndHashCodeProvider base.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses {
    #pragma warning disable 1591

    public class CmsStylesheetProperty : EqualityAndHashCodeProvider<CmsStylesheetProperty, int> {
        private UmbracoNode _umbracoNode;
        private int _nodeId;
        private string _stylesheetPropertyAlias;
        /// <summary>
        /// The flag is nullable, so null means no value is stored, as distinct from false.
        /// </summary>
        private bool? _stylesheetPropertyEditor;
        private string _stylesheetPropertyValue;
        #region Constructors

        public CmsStylesheetProperty() {
        }
        #endregion

        #region Public Properties

        public virtual int NodeId {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public virtual string StylesheetPropertyAlias {
            get { return _stylesheetPropertyAlias; }
            set { _stylesheetPropertyAlias = value; }
        }

        public virtual bool? StylesheetPropertyEditor {
            get { return _stylesheetPropertyEditor; }
            set { _stylesheetPropertyEditor = value; }
        }

        public virtual string StylesheetPropertyValue {
            get { return _stylesheetPropertyValue; }
            set { _stylesheetPropertyValue = value; }
        }
        #endregion

        #region Public Methods

        #endregion
        /// <summary>
        /// Independent of NodeId: assigning a node here leaves NodeId, and therefore PkValue,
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

        /// <summary>
        /// Two instances with the same NodeId give the same key value to the base class, whatever
        /// their alias, value or editor flag.
        /// </summary>
        protected override int PkValue {
            get { return NodeId; }
        }
        #endregion
    }
}
