/*
 * Stores a media item's path and node id for one version, keyed by the VersionId Guid, with a
 * reference to the matching content version.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsMedia : EqualityAndHashCodeProvider<CmsMedia, Guid> {
    
        

        #region Constructors

        public CmsMedia()
        {
            // default(Guid) is Guid.Empty, which the base class treats as an unset key, so the
            // instance compares only to itself until VersionId gets a nonempty value.
            _versionId = default(Guid);
        }

        #endregion

        #region Properties

        public virtual Guid VersionId
        {
            get
            {
                return  _versionId;
            }
            set
            {
                _versionId = value;
            }
        }

        public virtual string MediaPath
        {
            get
            {
                return  _mediaPath;
            }
            set
            {
                _mediaPath = value;
            }
        }
        public virtual int NodeId
        {
            get
            {
                return _nodeId;
            }
            set
            {
                _nodeId = value;
            }
        }
    
        protected override Guid PkValue
        {
            get { return VersionId; }
        }

        #endregion

        #region Relations
    

        /// <summary>
        /// Independent of VersionId: setting ContentVersion does not change the key, and the two
        /// are not checked against each other.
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
            }
        }
    
    

        #endregion

        #region Privates
        private Guid _versionId;
        private int _nodeId;
        private string _mediaPath;
        private CmsContentVersion _contentVersion;

        #endregion
    }
}
