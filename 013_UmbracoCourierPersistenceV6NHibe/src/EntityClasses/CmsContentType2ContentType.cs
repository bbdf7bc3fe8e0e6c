/*
 * Links a child content type to a parent content type, holding both the raw ids and the object
 * references, with a composite key built from the two ids. Setting a reference does not update the
 * matching id, or the other way round.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContentType2ContentType : EqualityAndHashCodeProvider<CmsContentType2ContentType, Tuple<int, int>> {
    
        #region Constructors

        public CmsContentType2ContentType()
        {
            // The key is built from (ChildId, ParentId) on the first read of PkValue and is then
            // frozen, so both ids must be set before Equals or GetHashCode runs. For example, ids
            // 5 and 3 give the tuple (5, 3) and the base key string "CmsContentType2ContentType(5,
            // 3)".
            Func<Tuple<int, int>> fpk = () => {return new Tuple<int,int>(ChildId, ParentId);};

            // LazyThreadSafetyMode.None does no locking, so the first PkValue read must not happen
            // on two threads at once.
            _pkValue = new Lazy<Tuple<int,int>>(fpk, LazyThreadSafetyMode.None);

        }

        #endregion

        #region Properties

        public virtual CmsContentType ChildContentType
        {
            get
            {
                return _childContentType;
            }
            set
            {
                _childContentType = value;
            }
        }
    
    
    
        public virtual CmsContentType ParentContentType
        {
            get
            {
                return _parentContentType;
            }
            set
            {
                _parentContentType = value;
            }
        }

        public virtual int ChildId
        {
            get
            {
                return _childId;
            }
            set
            {
                _childId = value;
            }
        }

        public virtual int ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }
    
        protected override Tuple<int, int> PkValue
        {
            get { return _pkValue.Value; }
        }

        #endregion

        #region Privates
        private int _childId;
        private int _parentId;
        private CmsContentType _childContentType;
        private CmsContentType _parentContentType;

        private readonly Lazy<Tuple<int,int>> _pkValue;
        #endregion
    }
}
