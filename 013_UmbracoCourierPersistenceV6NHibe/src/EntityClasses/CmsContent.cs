/*
 * Represents a content row that links a node, a content type and its cached XML, and derives two
 * ids from those references. Equality comes from the base class and is keyed on Pk; because Pk
 * starts at 0, instances compare by reference until a nonzero key is present.
 */
namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContent : EqualityAndHashCodeProvider<CmsContent, int> {
    
        

        #region Constructors

        public CmsContent()
        {
            _pk = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only. Within this class _pk is only set to 0, by the constructor, and a value of 0
        /// makes the base class fall back to reference identity.
        /// </summary>
        public virtual int Pk
        {
            get
            {
                return  _pk;
            }
        }

        /// <summary>
        /// Derived, not stored: it is 0 when CmsContentType is null, otherwise that type's NodeId,
        /// which is itself 0 when the type has no UmbracoNode.
        /// </summary>
        public virtual int CmsContentTypeId
        {
            get
            {
                return (this.CmsContentType == null) ? 0 : this.CmsContentType.NodeId;
            }
 
        }
 
        public virtual CmsContentType CmsContentType
        {
            get
            {
                return _cmsContentType;
            }
            set
            {
                _cmsContentType = value;
            }
        }
  
  
        public virtual CmsContentXml CmsContentXml
        {
            get
            {
                return _cmsContentXml;
            }
            set
            {
                _cmsContentXml = value;
            }
        }

        public virtual UmbracoNode UmbracoNode
        {
            get
            {
                return _umbracoNode;
            }
            set
            {
                _umbracoNode = value;
            }
        }

        public virtual int NodeId
        {
            get
            {
                return (this.UmbracoNode == null) ? 0 : this.UmbracoNode.Id;
            }
       
        }
    
        protected override int PkValue
        {
            get { return Pk; }
        }

        #endregion

        
        #region Privates

        private CmsContentXml _cmsContentXml;
        private UmbracoNode _umbracoNode;
        private CmsContentType _cmsContentType;
        
        private int _pk;
        #endregion
    }
}
