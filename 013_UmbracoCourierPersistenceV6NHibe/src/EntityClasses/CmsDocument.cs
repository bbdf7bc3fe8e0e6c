/*
 * Models a document version keyed by its VersionId Guid, with publish flags, release and expiry
 * dates, an optional template id, a text and the last update time. It reaches its content and node
 * through the ContentVersion reference: CmsContent and NodeId are read through that chain rather
 * than stored. Because the key is a Guid, an instance whose VersionId is still Guid.Empty compares
 * equal only to itself.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsDocument : EqualityAndHashCodeProvider<CmsDocument, Guid> {
    
        #region Constructors

        public CmsDocument()
        {
        }

        #endregion

        #region Properties

        public virtual int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public virtual Nullable<DateTime> ExpireDate
        {
            get
            {
                return _expireDate;
            }
            set
            {
                _expireDate = value;
            }
        }

        public virtual bool Newest
        {
            get
            {
                return _newest;
            }
            set
            {
                _newest = value;
            }
        }

        public virtual bool Published
        {
            get
            {
                return _published;
            }
            set
            {
                _published = value;
            }
        }

        public virtual Nullable<DateTime> ReleaseDate
        {
            get
            {
                return _releaseDate;
            }
            set
            {
                _releaseDate = value;
            }
        }

        public virtual Nullable<int> TemplateId
        {
            get
            {
                return _templateId;
            }
            set
            {
                _templateId = value;
            }
        }

        public virtual string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public virtual DateTime UpdateDate
        {
            get
            {
                return _updateDate;
            }
            set
            {
                _updateDate = value;
            }
        }

        /// <summary>
        /// VersionId is the equality key but is not taken from ContentVersion.VersionId; the two
        /// are set separately, and nothing here keeps them in step.
        /// </summary>
        public virtual Guid VersionId
        {
            get
            {
                return _versionId;
            }
            set
            {
                _versionId = value;
            }
        }

        /// <summary>
        /// Set this before reading CmsContent. The setter reads value.CmsContent, so assigning null
        /// throws a NullReferenceException.
        /// </summary>
        public virtual CmsContentVersion ContentVersion
        {
            get
            {
                return _contentVersion;
            }
            set
            {
                _contentVersion = value;
                _cmsContent = value.CmsContent;
            }
        }

        /// <summary>
        /// Reads through _contentVersion on each call, so it always mirrors the version's current
        /// CmsContent, and it throws a NullReferenceException while ContentVersion is null.
        /// </summary>
        public virtual CmsContent CmsContent
        {
            get
            {
                return _contentVersion.CmsContent;
            }
          
          
        }

        /// <summary>
        /// Null-safe: returns 0 if ContentVersion, its CmsContent or that content's UmbracoNode is
        /// null, otherwise the node's Id, for example 1050 when all three are present.
        /// </summary>
        public virtual int NodeId
        {
            get
            {
                return ((this.ContentVersion == null) || (this.ContentVersion.CmsContent == null) || (this.ContentVersion.CmsContent.UmbracoNode == null)) ? 0 : this.ContentVersion.CmsContent.UmbracoNode.Id;
            }

          
        
        }
    
        protected override Guid PkValue
        {
            get { return VersionId; }
        }

        #endregion

        
      
        #region Privates

        
        
        private Nullable<DateTime> _expireDate;
        private bool _newest;
        private bool _published;
        private Nullable<DateTime> _releaseDate;
        private Nullable<int> _templateId;
        private string _text;
        private DateTime _updateDate;
        private Guid _versionId;
        private CmsContentVersion _contentVersion;
        private CmsContent _cmsContent;

        private int _userId;
        #endregion
    }
}
