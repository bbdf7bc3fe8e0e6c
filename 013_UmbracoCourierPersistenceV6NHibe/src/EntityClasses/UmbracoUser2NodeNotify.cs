/*
 * Links a user to a node for one action. The three-part key (UserId, NodeId, Action) is built into
 * a Tuple the first time PkValue is read and reused afterwards.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // association between a user and a node for notifications
    public class UmbracoUser2NodeNotify : EqualityAndHashCodeProvider<UmbracoUser2NodeNotify, Tuple<int, int, string>>
    {
        //part of the PK
        private int _nodeId;
        //part of the PK
        private int _userId;
        //part of the PK
        private string _action;
        private readonly Lazy<Tuple<int, int, string>> _pkValue;

        public UmbracoUser2NodeNotify()
        {
            // The order is UserId, NodeId, Action. Changes to any of the three after the tuple is
            // built do not alter it, and no locking guards the first build.
            _pkValue = new Lazy<Tuple<int, int, string>>(() => new Tuple<int, int, string>(UserId, NodeId, Action), LazyThreadSafetyMode.None);
        }

        public virtual string Action 
        {
            get { return _action; }
            set { _action = value; }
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
