/*
 * Records one version of a content item: a numeric Id used as the key, a version Guid, a date,
 * optional links to the content and media rows, and the property values stored for that version.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContentVersion : EqualityAndHashCodeProvider<CmsContentVersion, int> {
    
        #region Constructors

        /// <summary>
        /// _cmsPropertyData starts as an empty set so values can be added straight away. Id starts
        /// at 0, which the base class treats as unset, so such instances compare by reference.
        /// </summary>
        public CmsContentVersion()
        {
            _id = 0;
            _cmsPropertyData = new HashSet<CmsPropertyData>();
        }

        #endregion

        #region Properties

        public virtual int Id
        {
            get
            {
                return  _id;
            }
        }

        public virtual DateTime VersionDate
        {
            get
            {
                return  _versionDate;
            }
            set
            {
                _versionDate = value;
            }
        }

        /// <summary>
        /// VersionId is a plain value and is not part of equality; two versions with the same Guid
        /// but different Id are unequal.
        /// </summary>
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
    
        /// <summary>
        /// CmsContent and CmsMedia are independent references; the class does not require either
        /// one or keep them consistent.
        /// </summary>
        public virtual CmsMedia CmsMedia
        {
            get
            {
                return _cmsMedia;
            }
            set
            {
                _cmsMedia = value;
            }
        }

        
        
        public virtual ISet<CmsPropertyData> CmsPropertyData
        {
            get
            {
                return _cmsPropertyData;
            }
            set
            {
                _cmsPropertyData = value;
            }
        }

        protected override int PkValue
        {
            get { return Id; }
        }

        #endregion

       


        #region Privates
        private int _id;
        private DateTime _versionDate;
        private Guid _versionId;
        private CmsContent _cmsContent;
        private CmsMedia _cmsMedia;
        private ISet<CmsPropertyData> _cmsPropertyData;
   
        
        #endregion
    }
}
