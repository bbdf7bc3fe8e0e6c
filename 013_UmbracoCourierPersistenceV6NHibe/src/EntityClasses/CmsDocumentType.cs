/*
 * Links a content type node to a template node, with a flag marking the default template, and keys
 * equality on the pair.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
     public class CmsDocumentType : EqualityAndHashCodeProvider<CmsDocumentType, Tuple<int, int>> {
        #region Constructors

        public CmsDocumentType()
        {
            #region PKSETUP
            // The (NodeId, TemplateNodeId) tuple is created on the first PkValue read and then
            // cached, so both ids must be set before the object is compared or hashed. For
            // example, node 1060 with template 1070 gives the key string "CmsDocumentType(1060,
            // 1070)".
            Func<Tuple<int, int>> fpk = () => { return new Tuple<int, int>(NodeId, TemplateNodeId);};
            // No locking is used for that first read.
            _pkValue = new Lazy<Tuple<int, int>>(fpk, LazyThreadSafetyMode.None);
            #endregion
        }

        #endregion

        #region Properties

        public virtual bool IsDefault
        {
            get
            {
                return  _isDefault;
            }
            set
            {
                _isDefault = value;
            }
        }

        public virtual int TemplateNodeId
        {
            get
            {
                return  _templateNodeId;
            }
            set
            {
                _templateNodeId = value;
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
    
        protected override Tuple<int, int> PkValue
        {
            get { return _pkValue.Value; }
        }

        #endregion

        #region Privates

        private int _nodeId;
        private bool _isDefault;
        private int _templateNodeId;

        private readonly Lazy<Tuple<int,int>> _pkValue;
        #endregion
    }
}
