/*
 * Records one relation between two items by their int ids, with a comment, a timestamp and a
 * relation type object, keyed by its own read-only Id.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // defines how objects are related to each other
    public class UmbracoRelation : EqualityAndHashCodeProvider<UmbracoNode, int>
    {
        /// <summary>
        /// Parent and child are held as raw ints, not UmbracoNode references, so loading a relation
        /// does not bring in the nodes themselves.
        /// </summary>
        private int _parentId;
        //child id
        private int _childId;
        /// <summary>
        /// The only object reference here; the matching collection on the type side is
        /// UmbracoRelationType.UmbracoRelations.
        /// </summary>
        private UmbracoRelationType _umbracoRelationType;
        private string _comment;
        private System.DateTime _datetime;
        //relation ID
        private int _id;

        public UmbracoRelation()
        {
            _id = 0;
        }

        public virtual string Comment 
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public virtual System.DateTime Datetime 
        {
            get { return _datetime; }
            set { _datetime = value; }
        }

        public virtual int Id
        {
            get { return _id; }
        }

        public virtual int ParentId 
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        public virtual int ChildId
        {
            get { return _childId; }
            set { _childId = value; }
        }

        public virtual UmbracoRelationType UmbracoRelationType 
        {
            get { return _umbracoRelationType; }
            set { _umbracoRelationType = value; }
        }

        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
