/*
 * Pairs a content type id with an allowed content type id and derives equality from the pair.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class CmsContentTypeAllowedContentType : EqualityAndHashCodeProvider<CmsContentTypeAllowedContentType, Tuple<int, int>> {
    
        #region Constructors

        public CmsContentTypeAllowedContentType()
        {
            // The (AllowedId, Id) tuple is computed once, on the first PkValue read, and then
            // kept. Since the tuple is never null, the base class never sees an unset key, so two
            // fresh instances with both ids at 0 are equal.
            Func<Tuple<int, int>> fpk = () => { return new Tuple<int, int>(AllowedId, Id);};
            _pkValue = new Lazy<Tuple<int, int>>(fpk, LazyThreadSafetyMode.None);
        }

        #endregion

        #region Properties

        public virtual int AllowedId
        {
            get
            {
                return  _allowedId;
            }
            set
            {
                _allowedId = value;
            }
        }

        public virtual int Id
        {
            get
            {
                return  _id;
            }
            set
            {
                _id = value;
            }
        }
    
        protected override Tuple<int, int> PkValue
        {
            get { return _pkValue.Value; }
        }

        #endregion

        #region Privates
        private int _allowedId;
        private int _id;

        private readonly Lazy<Tuple<int, int>> _pkValue;

        
        #endregion
    }
}
