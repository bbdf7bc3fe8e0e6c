/*
 * Joins a member id to a member group node id, with equality keyed on the pair.
 */
using System;
using System.Threading;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
     public class CmsMember2MemberGroup : EqualityAndHashCodeProvider<CmsMember2MemberGroup, Tuple<int, int>> {
    
        #region Constructors

        public CmsMember2MemberGroup()
        {
            // The (MemberId, NodeId) tuple is built on the first PkValue read and then kept, so
            // set both ids first. For example, member 1100 in group 1200 gives the key string
            // "CmsMember2MemberGroup(1100, 1200)".
            Func<Tuple<int, int>> fpk = () => {return new Tuple<int,int>(MemberId, NodeId);};

            // No locking is used, so the first read must not race across threads.
            _pkValue = new Lazy<Tuple<int, int>>(fpk, LazyThreadSafetyMode.None);
        }

        #endregion

        #region Properties

        public virtual int MemberId
        {
            get
            {
                return  _memberId;
            }
            set
            {
                _memberId = value;
            }
        }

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
    
        protected override Tuple<int, int> PkValue
        {
            get { return _pkValue.Value; }
        }

        #endregion


        #region Privates
        private int _memberId;
        private int _nodeId;

        private readonly Lazy<Tuple<int,int>> _pkValue;

        #endregion
    }
}
