/*
 * Represents a node in a tree: it knows its parent node, its child nodes, and the relations in
 * which it is parent or child. It also carries a creation date, level, path, sort order, text,
 * trashed flag, owner user and two optional Guids. All three collections begin as empty HashSets
 * so they can be filled without null checks, and the read-only Id is what PkValue hands to the
 * base class.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    // a unique object in the umbraco tree
    public class UmbracoNode : EqualityAndHashCodeProvider<UmbracoNode, int>
    {
        private UmbracoNode _parentUmbracoNode;
        /// <summary>
        /// The parent link and this child set are separate properties, and setting one does not
        /// update the other, so only the caller keeps both sides in step when a node moves.
        /// </summary>
        private ISet<UmbracoNode> _childUmbracoNodes;
        /// <summary>
        /// ChildRelations and ParentRelations are plain sets; nothing links them to the ParentId
        /// and ChildId ints on UmbracoRelation.
        /// </summary>
        private ISet<UmbracoRelation> _childRelations;
        private ISet<UmbracoRelation> _parentRelations;
        private System.DateTime _createDate;
        //node ID
        private int _id;
        private short _level;
        /// <summary>
        /// Nullable Guid, so null means no object type is recorded.
        /// </summary>
        private System.Nullable<System.Guid> _nodeObjectType;
        private UmbracoUser _user;
        private string _path;
        private int _sortOrder;
        private string _text;
        private bool _trashed;
        /// <summary>
        /// Separate from Id: UniqueId is an optional Guid and plays no part in the key.
        /// </summary>
        private System.Nullable<System.Guid> _uniqueId;

        public UmbracoNode()
        {
            _childUmbracoNodes = new HashSet<UmbracoNode>();
            _childRelations = new HashSet<UmbracoRelation>();
            _parentRelations = new HashSet<UmbracoRelation>();
            _id = 0;
        }

        public virtual System.DateTime CreateDate 
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        /// <summary>
        /// Getter only, so a new node reports 0 until _id is written directly.
        /// </summary>
        public virtual int Id
        {
            get { return _id; }
        }

        public virtual short Level 
        {
            get { return _level; }
            set { _level = value; }
        }

        public virtual System.Nullable<System.Guid> NodeObjectType 
        {
            get { return _nodeObjectType; }
            set { _nodeObjectType = value; }
        }

        public virtual UmbracoUser User 
        {
            get { return _user; }
            set { _user = value; }
        }

        public virtual string Path 
        {
            get { return _path; }
            set { _path = value; }
        }

        public virtual int SortOrder 
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public virtual string Text 
        {
            get { return _text; }
            set { _text = value; }
        }

        public virtual bool Trashed 
        {
            get { return _trashed; }
            set { _trashed = value; }
        }

        public virtual System.Nullable<System.Guid> UniqueId 
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public virtual UmbracoNode ParentUmbracoNode
        {
            get { return _parentUmbracoNode; }
            set { _parentUmbracoNode = value; }
        }

        public virtual ISet<UmbracoNode> ChildUmbracoNodes
        {
            get { return _childUmbracoNodes; }
            set { _childUmbracoNodes = value; }
        }

        public virtual ISet<UmbracoRelation> ChildRelations
        {
            get { return _childRelations; }
            set { _childRelations = value; }
        }

        public virtual ISet<UmbracoRelation> ParentRelations
        {
            get { return _parentRelations; }
            set { _parentRelations = value; }
        }

        /// <summary>
        /// Equality uses the integer Id, not UniqueId; two new nodes with id 0 are equal, so adding
        /// both to a HashSet keeps only one.
        /// </summary>
        protected override int PkValue
        {
            get { return Id; }
        }
    }
}
