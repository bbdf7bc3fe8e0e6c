/*
 * Pairs a user id with an app alias to record access, keyed by the tuple (UserId, AppAlias), which
 * is cached on the first read of PkValue.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // which user has access to which application
    public class UmbracoUser2app : EqualityAndHashCodeProvider<UmbracoUser2app, Tuple<int, string>>
    {
        //part of the PK
        private string _appAlias;
        //part of the PK
        private int _userId;
        private readonly Lazy<Tuple<int, string>> _pkValue;

        public UmbracoUser2app()
        {
            // Both values must be set before the key is first read; for example, reading it while
            // UserId is still 0 fixes the key at (0, AppAlias) for good.
            _pkValue = new Lazy<Tuple<int, string>>(() => new Tuple<int, string>(UserId, AppAlias), LazyThreadSafetyMode.None);
        }

        public virtual string AppAlias
        {
            get { return _appAlias; }
            set { _appAlias = value; }
        }

        public virtual int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        protected override Tuple<int, string> PkValue
        {
            get { return _pkValue.Value; }
        }
    }
}
