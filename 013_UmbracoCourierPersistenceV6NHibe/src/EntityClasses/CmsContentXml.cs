/*
 * Holds the XML text for one content node, keyed by the settable NodeId and linked back to its
 * CmsContent row.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContentXml : EqualityAndHashCodeProvider<CmsContentXml, int> {
        #region Constructors

        public CmsContentXml()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// NodeId is both the stored value and the equality key, and at 0 instances compare by
        /// reference. It is set separately from the CmsContent reference, and nothing here keeps
        /// the two in step.
        /// </summary>
        public virtual int NodeId
        {
            get
            {
                return  _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }

        public virtual string Xml
        {
            get
            {
                return  _xml;
            }
            set
            {
                _xml = value;
            }
        }
    
    
    
        public virtual CmsContent CmsContent
        {
            get
            {
                return _cmsContent;
            }
            set
            {
                _cmsContent = value;
            }
        }
    
        protected override int PkValue
        {
            get { return NodeId; }
        }

        #endregion

        #region Privates
        private CmsContent _cmsContent;
        private int _nodeId;
        private string _xml;

        #endregion
    }
}
