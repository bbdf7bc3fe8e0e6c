/*
 * Describes a kind of task: an alias, a byte Id and the set of tasks of that kind. The set starts
 * empty, so callers can add to it without a null check.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // the type of a task into cmsTaskType
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [Obsolete("This should not be used anywhere in the code since Courier does not use this data, ensure this is not used!")]
    public class CmsTaskType : EqualityAndHashCodeProvider<CmsTaskType, int>
    {
        private byte _id;
        private string _alias;
        private ISet<CmsTask> _cmsTasks;

        public CmsTaskType()
        {
            _cmsTasks = new HashSet<CmsTask>();
            _id = 0;
        }

        public virtual string Alias 
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public virtual byte Id 
        {
            get { return _id; }
        }

        public virtual ISet<CmsTask> CmsTasks 
        {
            get { return _cmsTasks; }
            set { _cmsTasks = value; }
        }

        /// <summary>
        /// The byte Id widens to int here, so a type with Id 7 reports key 7, and ids above 255
        /// cannot be held.
        /// </summary>
        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
