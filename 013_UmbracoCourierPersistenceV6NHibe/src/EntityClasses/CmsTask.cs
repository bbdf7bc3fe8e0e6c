/*
 * Holds one task row as a plain data object: a closed flag, a comment and a timestamp, plus
 * references to a task type, a node and two user objects. Each member is a virtual property over a
 * private field. The read-only Id is also the key handed to the base class through PkValue.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    /// <summary>
    /// Obsolete with only a message makes each use compile with that warning rather than an error,
    /// and EditorBrowsable Never hides the type from editor completion lists.
    /// </summary>
    [Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class CmsTask : EqualityAndHashCodeProvider<CmsTask, int>
    {
        private int _id;
        private System.DateTime _dateTime;
        private bool _closed;
        private string _comment;
        private CmsTaskType _cmsTaskType;
        private UmbracoNode _umbracoNode;
        private UmbracoUser _umbracoUser;
        private UmbracoUser _umbracoUser_;

        public CmsTask() 
        {
            _id = 0;
        }

        public virtual bool Closed
        {
            get { return _closed; }
            set { _closed = value; }
        }

        public virtual string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public virtual System.DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        /// <summary>
        /// There is no setter, so a new instance keeps the 0 set in the constructor, and only code
        /// that writes _id directly can change it.
        /// </summary>
        public virtual int Id
        {
            get { return _id; }
        }

        public virtual CmsTaskType CmsTaskType
        {
            get { return _cmsTaskType; }
            set { _cmsTaskType = value; }
        }

        public virtual UmbracoNode UmbracoNode
        {
            get { return _umbracoNode; }
            set { _umbracoNode = value; }
        }

        public virtual UmbracoUser UmbracoUser
        {
            get { return _umbracoUser; }
            set { _umbracoUser = value; }
        }

        public virtual UmbracoUser UmbracoUser_
        {
            get { return _umbracoUser_; }
            set { _umbracoUser_ = value; }
        }

        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
