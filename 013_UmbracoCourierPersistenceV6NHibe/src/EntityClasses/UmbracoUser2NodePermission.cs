/*
 * Grants one permission string to a user on a node, keyed by the tuple (UserId, NodeId,
 * Permission), which is built on the first read of PkValue and then cached.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    public class UmbracoUser2NodePermission : EqualityAndHashCodeProvider<UmbracoUser2NodeNotify, Tuple<int, int, string>>
    {
        //null | part of the PK
        private int _nodeId;
        //null | part of the PK
        private int _userId;
        //part of the PK
        private string _permission;
        private readonly Lazy<Tuple<int, int, string>> _pkValue;

        public UmbracoUser2NodePermission()
        {
            // Tuple equality compares element values, so two rows for user 5, node 10 and the same
            // permission string give equal keys; values set after the first read are not
            // reflected.
            _pkValue = new Lazy<Tuple<int, int, string>>(() => new Tuple<int, int, string>(UserId, NodeId, Permission), LazyThreadSafetyMode.None);
        }

        public virtual string Permission
        {
            get { return _permission; }
            set { _permission = value; }
        }

        public virtual int NodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        public virtual int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        protected override Tuple<int, int, string> PkValue
        {
            get { return _pkValue.Value; }
        }
    }
}
