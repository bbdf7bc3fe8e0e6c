/*
 * Central tree entity. Each node has a parent reference and a set of child nodes, position fields
 * such as Level, Path and SortOrder, and sets of the records that point at it, from documents,
 * templates and tags to relations, domains, tasks and per-user permissions and notifications.
 * Identity is the Id alone, as in most classes here. The single references such as parent, member
 * and user stay null until assigned. Parent and child links are separate properties, so code that
 * builds a tree sets both sides itself.
 */
using System;

using Iesi.Collections.Generic;

namespace Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses
{
	public class UmbracoNode 
	{
		#region Private fields
		
		private DateTime _createDate;
		/// <summary>
		/// Read-only through the property and 0 for every new node, so all unsaved nodes equal each
		/// other and collapse to one entry in a HashedSet.
		/// </summary>
		private int _id;
		private short _level;
		private Guid? _nodeObjectType;
		private int? _nodeUser;
		private string _path;
		private int _sortOrder;
		private string _text;
		private bool _trashed;
		private Guid? _uniqueId;
		
		private CmsContent _cmsContent;
		private CmsContentType _cmsContentType;
		private ISet<CmsDataType> _cmsDataTypes;
		private ISet<CmsDocument> _cmsDocuments;
		private ISet<CmsDocumentType> _cmsDocumentTypes;
		private ISet<CmsStylesheetProperty> _cmsStylesheetPropertys;
		private CmsMember _cmsMember;
		private ISet<CmsMember2MemberGroup> _cmsMember2MemberGroups;
		private ISet<CmsMemberType> _cmsMemberTypes;
		private ISet<CmsPropertyData> _cmsPropertyDatas;
		/// <summary>
		/// Created in the constructor; may be replaced when assigned or loaded.
		/// </summary>
		private ISet<CmsStylesheet> _cmsStylesheets;
		private ISet<CmsTagRelationship> _cmsTagRelationships;
		private ISet<CmsTask> _cmsTasks;
		private ISet<CmsTemplate> _cmsTemplates;
		private ISet<UmbracoDomain> _umbracoDomains;
		private UmbracoNode _parentUmbracoNode;
		private ISet<UmbracoNode> _childUmbracoNodes;
		/// <summary>
		/// A second set of the same relation type. UmbracoRelation has both a Parent and a Child
		/// node, and nothing in this class says which set holds which side.
		/// </summary>
		private ISet<UmbracoRelation> _umbracoRelations;
		private ISet<UmbracoRelation> _umbracoRelations_;
		private ISet<UmbracoUser2NodeNotify> _umbracoUser2NodeNotifies;
		private ISet<UmbracoUser2NodePermission> _umbracoUser2NodePermissions;
		private UmbracoUser _user;
		#endregion
	
		#region Constructors

		/// <summary>
		/// Fills every dependent set.
		/// </summary>
		public UmbracoNode()
		{
			_cmsDocuments = new HashedSet<CmsDocument>();
			_cmsDocumentTypes = new HashedSet<CmsDocumentType>();
			_cmsDataTypes = new HashedSet<CmsDataType>();
			_cmsTemplates = new HashedSet<CmsTemplate>();
			_cmsStylesheetPropertys = new HashedSet<CmsStylesheetProperty>();
			_cmsStylesheets = new HashedSet<CmsStylesheet>();
			_cmsMember2MemberGroups = new HashedSet<CmsMember2MemberGroup>();
			_cmsMemberTypes = new HashedSet<CmsMemberType>();
			_cmsPropertyDatas = new HashedSet<CmsPropertyData>();
			_cmsTagRelationships = new HashedSet<CmsTagRelationship>();
			_cmsTasks = new HashedSet<CmsTask>();
			_umbracoDomains = new HashedSet<UmbracoDomain>();
			_childUmbracoNodes = new HashedSet<UmbracoNode>();
			_umbracoRelations = new HashedSet<UmbracoRelation>();
			_umbracoRelations_ = new HashedSet<UmbracoRelation>();
			_umbracoUser2NodeNotifies = new HashedSet<UmbracoUser2NodeNotify>();
			_umbracoUser2NodePermissions = new HashedSet<UmbracoUser2NodePermission>();
			// Id has no setter, so this line and direct writes to the field are the only ways it
			// gets a value.
			_id = 0;
		}
		#endregion
	
		#region Public methods
		
		public override Boolean Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			
			UmbracoNode value;
			
			value = (obj as UmbracoNode);
		
			// ChildUmbracoNodes is a HashedSet of nodes, so this test decides membership there:
			// adding two unsaved children, both with Id 0, keeps only the first.
			return value != null &&Id == value.Id;
		
		}
		
		/// <summary>
		/// Hashes by Id alone, matching Equals.
		/// </summary>
		public override Int32 GetHashCode()
		{
			Int32 hash;
			
			hash = 0;
			// Int32.GetHashCode returns the value itself, so a node with Id 1050 hashes to 1050.
			hash ^= Id.GetHashCode();
			
			return hash;
		}
		#endregion
	
		#region Public properties

		public virtual DateTime CreateDate
		{
			get { return _createDate; }
			set { _createDate = value; }
		}

		public virtual int Id
		{
			get { return _id;}
		}

		public virtual short Level
		{
			// Short, so values run up to 32767.
			get { return _level; }
			set { _level = value; }
		}

		public virtual Guid? NodeObjectType
		{
			get { return _nodeObjectType; }
			set { _nodeObjectType = value; }
		}

		/// <summary>
		/// The trailing underscore keeps this number apart from the User property; it is backed by
		/// _nodeUser, and assigning one of them never changes the other.
		/// </summary>
		public virtual int? NodeUser_
		{
			get { return _nodeUser; }
			set { _nodeUser = value; }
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

		public virtual Guid? UniqueId
		{
			get { return _uniqueId; }
			set { _uniqueId = value; }
		}
		
		public virtual ISet<CmsDataType> CmsDataTypes
		{
			get { return _cmsDataTypes; }
			// Each set setter replaces the collection object outright, null included, and later
			// reads return whatever was assigned instead of the set made in the constructor.
			set	{ _cmsDataTypes = value; }
		}
		
		public virtual ISet<CmsDocument> CmsDocuments
		{
			get { return _cmsDocuments; }
			set	{ _cmsDocuments = value; }
		}
		
		public virtual ISet<CmsDocumentType> CmsDocumentTypes
		{
			get { return _cmsDocumentTypes; }
			set	{ _cmsDocumentTypes = value; }
		}

		public virtual CmsMember CmsMember
		{
			get { return _cmsMember; }
			set { _cmsMember = value; }
		}
		
		public virtual ISet<CmsMember2MemberGroup> CmsMember2MemberGroups
		{
			get { return _cmsMember2MemberGroups; }
			set	{ _cmsMember2MemberGroups = value; }
		}
		
		public virtual ISet<CmsMemberType> CmsMemberTypes
		{
			get { return _cmsMemberTypes; }
			set	{ _cmsMemberTypes = value; }
		}
		
		public virtual ISet<CmsPropertyData> CmsPropertyDatas
		{
			get { return _cmsPropertyDatas; }
			set	{ _cmsPropertyDatas = value; }
		}
		
		/// <summary>
		/// Can return null only if null has been assigned.
		/// </summary>
		public virtual ISet<CmsStylesheet> CmsStylesheets
		{
			get { return _cmsStylesheets; }
			set	{ _cmsStylesheets = value; }
		}
		
		public virtual ISet<CmsStylesheetProperty> CmsStylesheetPropertys
		{
			get { return _cmsStylesheetPropertys; }
			set	{ _cmsStylesheetPropertys = value; }
		}
		
		public virtual ISet<CmsTagRelationship> CmsTagRelationships
		{
			get { return _cmsTagRelationships; }
			set	{ _cmsTagRelationships = value; }
		}
		
		public virtual ISet<CmsTask> CmsTasks
		{
			get { return _cmsTasks; }
			set	{ _cmsTasks = value; }
		}
		
		public virtual ISet<CmsTemplate> CmsTemplates
		{
			get { return _cmsTemplates; }
			set	{ _cmsTemplates = value; }
		}
		
		public virtual ISet<UmbracoDomain> UmbracoDomains
		{
			get { return _umbracoDomains; }
			set	{ _umbracoDomains = value; }
		}

		/// <summary>
		/// Setting this does not add the node to the parent's ChildUmbracoNodes, and adding to that
		/// set does not set this field.
		/// </summary>
		public virtual UmbracoNode ParentUmbracoNode
		{
			get { return _parentUmbracoNode; }
			set { _parentUmbracoNode = value; }
		}
		
		/// <summary>
		/// Membership uses the Id-based Equals above, so children need distinct Ids to sit side by
		/// side here.
		/// </summary>
		public virtual ISet<UmbracoNode> ChildUmbracoNodes
		{
			get { return _childUmbracoNodes; }
			set	{ _childUmbracoNodes = value; }
		}
		
		public virtual ISet<UmbracoRelation> UmbracoRelations
		{
			get { return _umbracoRelations; }
			set	{ _umbracoRelations = value; }
		}
		
		public virtual ISet<UmbracoRelation> UmbracoRelations_
		{
			get { return _umbracoRelations_; }
			set	{ _umbracoRelations_ = value; }
		}
		
		public virtual ISet<UmbracoUser2NodeNotify> UmbracoUser2NodeNotifies
		{
			get { return _umbracoUser2NodeNotifies; }
			set	{ _umbracoUser2NodeNotifies = value; }
		}
		
		public virtual ISet<UmbracoUser2NodePermission> UmbracoUser2NodePermissions
		{
			get { return _umbracoUser2NodePermissions; }
			set	{ _umbracoUser2NodePermissions = value; }
		}
		
		#endregion

	}

}
