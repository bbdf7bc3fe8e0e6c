// Stand-in for the CMS host's legacy content API (umbraco.cms.businesslogic.web.Document/DocumentType/Property,
// propertytype.PropertyType) over the host tables umbracoNode, cmsContent, cmsContentVersion, cmsDocument,
// cmsPropertyData, cmsContentType, cmsPropertyType, cmsContentXml. Not the host itself; only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using umbraco.BusinessLogic;
using umbraco.cms.businesslogic.datatype;
using umbraco.cms.businesslogic.propertytype;
using Umbraco.Core;
using Umbraco.Core.Persistence;

namespace umbraco.cms.businesslogic.web
{
    /// <summary>A content node of a document type (newest version).</summary>
    public partial class Document
    {
        internal static readonly Guid ObjectType = Umbraco.Core.Models.NodeObjectTypes.Document;

        private static Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }

        /// <summary>Loads the node and its newest version.</summary>
        internal Document(int id)
        {
            var row = Db.Fetch<DocRow>("SELECT n.id AS Id, n.text AS Text, n.parentID AS ParentId, n.level AS Level, n.path AS Path, n.sortOrder AS SortOrder, " +
                "n.createDate AS CreateDate, c.contentType AS ContentType, d.versionId AS Version, d.documentUser AS UserId, d.updateDate AS UpdateDate " +
                "FROM umbracoNode n INNER JOIN cmsContent c ON c.nodeId = n.id INNER JOIN cmsDocument d ON d.nodeId = n.id " +
                "WHERE n.id = @0 AND d.newest = 1", id).FirstOrDefault();
            if (row == null) throw new ArgumentException("No document exists with id " + id);
            Id = row.Id;
            Text = row.Text;
            Version = row.Version;
            _row = row;
            ContentType = new DocumentType(row.ContentType);
        }

        private readonly DocRow _row;

        public int Id { get; private set; }
        internal string Text { get; private set; }
        internal Guid Version { get; private set; }
        internal DocumentType ContentType { get; private set; }

        /// <summary>A new unpublished document: node under the parent, content row, first version, empty property values.</summary>
        public static Document MakeNew(string Name, DocumentType dct, User u, int ParentId)
        {
            var parent = ParentId == -1 ? new NodeRow { path = "-1", level = 0 }
                : Db.Fetch<NodeRow>("SELECT path, level FROM umbracoNode WHERE id = @0", ParentId).FirstOrDefault();
            if (parent == null) throw new ArgumentException("No node exists with id " + ParentId);
            var now = DateTime.Now;
            var node = new NodeRow
            {
                parentID = ParentId, nodeUser = u.Id, level = parent.level + 1, path = parent.path,
                sortOrder = Db.ExecuteScalar<int>("SELECT COUNT(*) FROM umbracoNode WHERE parentID = @0", ParentId),
                uniqueID = Guid.NewGuid(), text = Name, nodeObjectType = ObjectType, createDate = now
            };
            // The node, content, version and property rows are written straight to the tables
            // here, and no document events are raised, unlike the host's MakeNew, which raises its
            // New event for the created document.
            Db.Insert(node);
            Db.Execute("UPDATE umbracoNode SET path = @0 WHERE id = @1", parent.path + "," + node.id, node.id);
            Db.Execute("INSERT INTO cmsContent (nodeId, contentType) VALUES (@0, @1)", node.id, dct.Id);
            var version = Guid.NewGuid();
            Db.Execute("INSERT INTO cmsContentVersion (ContentId, VersionId, VersionDate) VALUES (@0, @1, @2)", node.id, version, now);
            Db.Execute("INSERT INTO cmsDocument (nodeId, published, documentUser, versionId, text, updateDate, newest) VALUES (@0, 0, @1, @2, @3, @4, 1)",
                node.id, u.Id, version, Name ?? "", now);
            foreach (var pt in dct.PropertyTypes)
                Db.Execute("INSERT INTO cmsPropertyData (contentNodeId, versionId, propertytypeid) VALUES (@0, @1, @2)", node.id, version, pt.Id);
            return new Document(node.id);
        }

        /// <summary>The property of that alias on the newest version; throws when the type has no such property.</summary>
        public Property getProperty(string alias)
        {
            var pt = ContentType.PropertyTypes.FirstOrDefault(p => string.Equals(p.Alias, alias, StringComparison.OrdinalIgnoreCase));
            // An alias that the document type lacks throws here, unlike the host's getProperty,
            // which returns null, so callers written for the host may test the result for null
            // instead of catching.
            if (pt == null) throw new ArgumentException("The document type has no property " + alias);
            Property property;
            if (!_properties.TryGetValue(pt.Alias, out property)) _properties[pt.Alias] = property = new Property(this, pt);
            return property;
        }

        private readonly Dictionary<string, Property> _properties = new Dictionary<string, Property>();

        /// <summary>Writes the set property values and the update date.</summary>
        public void Save()
        {
            // Only values set since loading are written, and no BeforeSave or AfterSave events are
            // raised, which the host's Document.Save does raise around saving.
            foreach (var p in _properties.Values) p.Save();
            Db.Execute("UPDATE cmsDocument SET updateDate = @0 WHERE nodeId = @1 AND versionId = @2", DateTime.Now, Id, Version);
        }

        /// <summary>Marks the newest version published and writes its XML to cmsContentXml.</summary>
        public bool Publish(User u)
        {
            Db.Execute("UPDATE cmsDocument SET published = 0 WHERE nodeId = @0", Id);
            Db.Execute("UPDATE cmsDocument SET published = 1, documentUser = @0 WHERE nodeId = @1 AND versionId = @2", u.Id, Id, Version);
            WriteContentXml(Id);
            // This stub always reports success, while the host's Publish returns false when
            // publishing is cancelled or fails.
            return true;
        }

        /// <summary>Writes the published XML of the node to cmsContentXml (the published cache), as the host's content service does.</summary>
        internal static void WriteContentXml(int id)
        {
            Umbraco.Core.Services.NodeService.SaveXml(Db, ApplicationContext.Current.Services.ContentService.GetById(id));
        }

        [TableName("umbracoNode"), PrimaryKey("id")]
        public class NodeRow
        {
            public int id { get; set; }
            public bool trashed { get; set; }
            public int parentID { get; set; }
            public int nodeUser { get; set; }
            public int level { get; set; }
            public string path { get; set; }
            public int sortOrder { get; set; }
            public Guid uniqueID { get; set; }
            public string text { get; set; }
            public Guid nodeObjectType { get; set; }
            public DateTime createDate { get; set; }
        }

        public class DocRow
        {
            public int Id { get; set; }
            public string Text { get; set; }
            public int ParentId { get; set; }
            public int Level { get; set; }
            public string Path { get; set; }
            public int SortOrder { get; set; }
            public DateTime CreateDate { get; set; }
            public int ContentType { get; set; }
            public Guid Version { get; set; }
            public int UserId { get; set; }
            public DateTime UpdateDate { get; set; }
        }
    }

    /// <summary>One property value of a document version (cmsPropertyData, column by the data type's db type).</summary>
    public partial class Property
    {
        private readonly Document _document;
        private readonly PropertyType _type;
        private object _value;
        private bool _loaded, _changed;

        internal Property(Document document, PropertyType type) { _document = document; _type = type; }

        private string Column
        {
            get
            {
                switch (_type.DataTypeDefinition.DBType)
                {
                    case DBTypes.Integer: return "dataInt";
                    case DBTypes.Date: return "dataDate";
                    case DBTypes.Ntext: return "dataNtext";
                    default: return "dataNvarchar";
                }
            }
        }

        public object Value
        {
            get
            {
                if (!_loaded)
                {
                    _value = ApplicationContext.Current.DatabaseContext.Database.ExecuteScalar<object>(
                        "SELECT " + Column + " FROM cmsPropertyData WHERE contentNodeId = @0 AND versionId = @1 AND propertytypeid = @2",
                        _document.Id, _document.Version, _type.Id);
                    if (_value is DBNull) _value = null;
                    _loaded = true;
                }
                return _value;
            }
            set { _value = value; _loaded = _changed = true; }
        }

        internal void Save()
        {
            if (!_changed) return;
            object stored = _value;
            switch (_type.DataTypeDefinition.DBType)
            {
                case DBTypes.Integer: int i; stored = stored == null ? null : int.TryParse(stored.ToString(), out i) ? (object)i : null; break;
                case DBTypes.Date: DateTime d; stored = stored is DateTime ? stored : stored != null && DateTime.TryParse(stored.ToString(), out d) ? (object)d : null; break;
                default: stored = stored == null ? null : stored.ToString(); break;
            }
            ApplicationContext.Current.DatabaseContext.Database.Execute(
                "UPDATE cmsPropertyData SET " + Column + " = @0 WHERE contentNodeId = @1 AND versionId = @2 AND propertytypeid = @3",
                stored, _document.Id, _document.Version, _type.Id);
            _changed = false;
        }
    }

    /// <summary>A document type (cmsContentType) with its property types (cmsPropertyType, compositions included).</summary>
    public partial class DocumentType
    {
        public DocumentType(int id)
        {
            var db = ApplicationContext.Current.DatabaseContext.Database;
            var alias = db.Fetch<string>("SELECT alias FROM cmsContentType WHERE nodeId = @0", id);
            if (alias.Count == 0) throw new ArgumentException("No document type exists with id " + id);
            Id = id;
            Alias = alias[0];
            PropertyTypes = db.Fetch<PropertyType.Row>(
                "SELECT id AS Id, Name, Alias, mandatory AS Mandatory, sortOrder AS SortOrder, dataTypeId AS DataTypeId FROM cmsPropertyType " +
                "WHERE contentTypeId = @0 OR contentTypeId IN (SELECT parentContentTypeId FROM cmsContentType2ContentType WHERE childContentTypeId = @0) " +
                "ORDER BY sortOrder, id", id).Select(r => new PropertyType(r)).ToList();
        }

        public int Id { get; private set; }
        internal string Alias { get; private set; }
        public List<PropertyType> PropertyTypes { get; private set; }
    }
}

namespace umbraco.cms.businesslogic.propertytype
{
    /// <summary>A property of a document type (cmsPropertyType).</summary>
    public partial class PropertyType
    {
        internal PropertyType(Row row)
        {
            Id = row.Id;
            Name = row.Name;
            Alias = row.Alias;
            Mandatory = row.Mandatory;
            SortOrder = row.SortOrder;
            _dataTypeId = row.DataTypeId;
        }

        private readonly int _dataTypeId;
        private DataTypeDefinition _definition;

        internal int Id { get; private set; }
        public string Name { get; private set; }
        public string Alias { get; private set; }
        public bool Mandatory { get; private set; }
        public int SortOrder { get; private set; }
        public DataTypeDefinition DataTypeDefinition { get { return _definition ?? (_definition = new DataTypeDefinition(_dataTypeId)); } }

        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Alias { get; set; }
            public bool Mandatory { get; set; }
            public int SortOrder { get; set; }
            public int DataTypeId { get; set; }
        }
    }
}
