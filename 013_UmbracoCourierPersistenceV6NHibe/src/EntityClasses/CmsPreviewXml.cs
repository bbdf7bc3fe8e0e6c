/*
 * Holds preview XML for a node at a given version, with a timestamp and a reference to the content
 * version. It is keyed on the version Guid and node id together.
 */
using System;
using System.Threading;
using System.Collections.Generic;


namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsPreviewXml : EqualityAndHashCodeProvider<CmsPreviewXml, Tuple<Guid, int>> {
        #region Constructors

        public CmsPreviewXml()
        {
            // The (VersionId, NodeId) key is built on the first PkValue read and then kept, so
            // both must be set before comparing or hashing. Guid.Empty with node 0 still yields a
            // non-null tuple, so two such fresh instances are equal.
            Func<Tuple<Guid, int>> fpk = () => { return new Tuple<Guid, int>(VersionId, NodeId);};
            _pkValue = new Lazy<Tuple<Guid, int>>(fpk, LazyThreadSafetyMode.None);
        }

        #endregion

        #region Properties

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

        public virtual DateTime Timestamp
        {
            get
            {
                return  _timestamp;
            }
            set
            {
                _timestamp = value;
            }
        }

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

        /// <summary>
        /// Stored as raw text; the class does not parse or validate it.
        /// </summary>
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
    
        /// <summary>
        /// Independent of VersionId; setting the reference does not change the key.
        /// </summary>
        public virtual CmsContentVersion CmsContentVersion
        {
            get
            {
                return _cmsContentVersion;
            }
            set
            {
                _cmsContentVersion = value;
            }
        }
    
        protected override Tuple<Guid, int> PkValue
        {
            get { return _pkValue.Value; }
        }
     
        #endregion


        #region Privates
        private CmsContentVersion _cmsContentVersion;
        private int _nodeId;
        private DateTime _timestamp;
        private Guid _versionId;
        private string _xml;

        private readonly Lazy<Tuple<Guid,int>> _pkValue;

        #endregion
    }
}
