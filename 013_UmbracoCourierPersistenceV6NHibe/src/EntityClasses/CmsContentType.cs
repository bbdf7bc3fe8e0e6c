/*
 * Describes a content type: its alias, description, icon and thumbnail, flags for root placement
 * and container use, and the sets that connect it to property groups, property types, allowed
 * types, document templates and parent/child type relations. The constructor fills every set with
 * an empty HashSet, so a new instance can be added to without null checks. Any setter can later
 * replace a set with another instance or with null. NodeId is read through the UmbracoNode
 * reference rather than stored, and equality and hashing come from the base class, keyed on Pk.
 */
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContentType : EqualityAndHashCodeProvider<CmsContentType, int> {
        #region Constructors

        /// <summary>
        /// Pk starts at 0, which the base class treats as an unset key. Such an instance compares
        /// equal only to itself, and a hash code taken at that point is cached and kept even after
        /// a key appears.
        /// </summary>
        public CmsContentType()
        {
            _pk = 0;
            _nodeId = 0;
            _allowAtRoot = false;
            _isContainer = false;
            _propertyGroups = new HashSet<CmsPropertyTypeGroup>();
            _propertyTypes = new HashSet<CmsPropertyType>();
            _allowedContentTypes = new HashSet<CmsContentTypeAllowedContentType>();
            _cmsDocumentTypes = new HashSet<CmsDocumentType>();
            _parentRelations = new HashSet<CmsContentType2ContentType>();
            _childRelations = new HashSet<CmsContentType2ContentType>();
        }

        #endregion

        #region Properties

        public virtual string Alias
        {
            get
            {
                return  _alias;
            }
            set
            {
                _alias = value;
            }
        }

        public virtual string Description
        {
            get
            {
                return  _description;
            }
            set
            {
                _description = value;
            }
        }

        public virtual string Icon
        {
            get
            {
                return  _icon;
            }
            set
            {
                _icon = value;
            }
        }
 
        /// <summary>
        /// Read-only key; the class writes _pk only in the constructor.
        /// </summary>
        public virtual int Pk
        {
            get
            {
                return  _pk;
            }
        }

        /// <summary>
        /// Returns 0 when UmbracoNode is null, otherwise that node's Id; for example, a node with
        /// Id 1045 gives 1045.
        /// </summary>
        public virtual int NodeId
        {
            get
            {
                return (this.UmbracoNode == null) ? 0 : this.UmbracoNode.Id;
            }
        }


        public virtual string Thumbnail
        {
            get
            {
                return  _thumbnail;
            }
            set
            {
                _thumbnail = value;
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
    
        public virtual bool AllowAtRoot
        {
            get
            {
                return _allowAtRoot;
            }
            set
            {
                _allowAtRoot = value;
            }
        }

        public virtual bool IsContainer
        {
            get
            {
                return _isContainer;
            }
            set
            {
                _isContainer = value;
            }
        }
    
        /// <summary>
        /// A setter swaps the whole collection object, so code that held the old set keeps a
        /// collection this entity no longer exposes.
        /// </summary>
        public virtual ISet<CmsPropertyTypeGroup> PropertyGroups
        {
            get
            {
                return _propertyGroups;
            }
            set
            {
                _propertyGroups = value;
            }
        }
    
        public virtual ISet<CmsPropertyType> PropertyTypes
        {
            get
            {
                return _propertyTypes;
            }
            set
            {
                _propertyTypes = value;
            }
        }
    
        public virtual ISet<CmsContentTypeAllowedContentType> AllowedContentTypes
        {
            get
            {
                return _allowedContentTypes;
            }
            set
            {
                _allowedContentTypes = value;
            }
        }
    
        public virtual ISet<CmsDocumentType> CmsDocumentTypes
        {
            get
            {
                return _cmsDocumentTypes;
            }
            set
            {
                _cmsDocumentTypes = value;
            }
        }
    
        /// <summary>
        /// ParentRelations and ChildRelations both hold CmsContentType2ContentType rows. Which side
        /// of each row points back at this type is decided by whoever fills the set, not by this
        /// class.
        /// </summary>
        public virtual ISet<CmsContentType2ContentType> ParentRelations
        {
            get
            {
                return _parentRelations;
            }
            set
            {
                _parentRelations = value;
            }
        }
    
        public virtual ISet<CmsContentType2ContentType> ChildRelations
        {
            get
            {
                return _childRelations;
            }
            set
            {
                _childRelations = value;
            }
        }
    
        protected override int PkValue
        {
            get { return Pk; }
        }

        #endregion

    


        #region Privates

        private UmbracoNode _umbracoNode;
        private ISet<CmsPropertyTypeGroup> _propertyGroups;
        private ISet<CmsPropertyType> _propertyTypes;
        private ISet<CmsContentTypeAllowedContentType> _allowedContentTypes;
        private ISet<CmsDocumentType> _cmsDocumentTypes;
        private ISet<CmsContentType2ContentType> _parentRelations;
        private ISet<CmsContentType2ContentType> _childRelations;
        private string _alias;
        private string _description;
        private string _icon;
        private int _pk;
        private int _nodeId;
        private string _thumbnail;
        private bool _allowAtRoot;
        private bool _isContainer;

        #endregion
    }
}
