/*
 * Defines a kind of relation: alias, name, a Dual flag, the object types allowed at the parent and
 * child ends, an optional unique Guid, and the set of relations of this kind. The set starts
 * empty, and the int Id is the key passed to the base class.
 */
using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // defines the relation type
    public class UmbracoRelationType : EqualityAndHashCodeProvider<UmbracoRelationType, int>
    {
        private ISet<UmbracoRelation> _umbracoRelations;
        private string _alias;
        /// <summary>
        /// ChildObjectType and ParentObjectType are non-nullable Guids, so an unset one reads as
        /// Guid.Empty rather than null, unlike UniqueId.
        /// </summary>
        private System.Guid _childObjectType;
        private bool _dual;
        private int _id;
        private System.Nullable<System.Guid> _uniqueId;
        private string _name;
        private System.Guid _parentObjectType;

        public UmbracoRelationType()
        {
            // Starting with an empty set lets relations be added before any save; assigning the
            // property replaces the whole set.
            _umbracoRelations = new HashSet<UmbracoRelation>();
            _id = 0;
        }

        public virtual string Alias 
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public virtual System.Guid ChildObjectType 
        {
            get { return _childObjectType; }
            set { _childObjectType = value; }
        }

        public virtual bool Dual 
        {
            get { return _dual; }
            set { _dual = value; }
        }

        public virtual int Id
        {
            get { return _id; }
        }

        public virtual System.Nullable<System.Guid> UniqueId 
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public virtual string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual System.Guid ParentObjectType 
        {
            get { return _parentObjectType; }
            set { _parentObjectType = value; }
        }

        public virtual ISet<UmbracoRelation> UmbracoRelations
        {
            get { return _umbracoRelations; }
            set { _umbracoRelations = value; }
        }

        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
