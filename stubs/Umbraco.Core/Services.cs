// Stand-in for the CMS host (v7 era): the services and models the parts call, reading and writing the
// host's tables through the stand-in Database. Not the host itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Models.Rdbms;

namespace Umbraco.Core.Models
{
    /// <summary>Object type ids of umbracoNode rows.</summary>
    public static class NodeObjectTypes
    {
        public static readonly Guid Document = new Guid("C66BA18E-EAF3-4CFF-8A22-41B16D66A972");
        public static readonly Guid DocumentType = new Guid("A2CB7800-F571-4787-9638-BC48539A0EFB");
        public static readonly Guid Media = new Guid("B796F64C-1F99-4FFB-B886-4BF4BC011A9C");
    }

    public interface IContentBase
    {
        int Id { get; }
        Guid Key { get; }
        string Name { get; }
        int ParentId { get; }
        int Level { get; }
        string Path { get; }
        int SortOrder { get; }
        string ContentTypeAlias { get; }
        DateTime CreateDate { get; }
    }

    public interface IContent : IContentBase { bool Published { get; } }
    public interface IMedia : IContentBase { }
    public interface IPublishedContent { int Id { get; } string Name { get; } }

    /// <summary>A row of umbracoNode joined with its content type (and, for documents, its newest cmsDocument row).</summary>
    public class Content : IContent, IMedia, IPublishedContent
    {
        public int Id { get; set; }
        public Guid Key { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public int Level { get; set; }
        public string Path { get; set; }
        public int SortOrder { get; set; }
        public string ContentTypeAlias { get; set; }
        public DateTime CreateDate { get; set; }
        public bool Published { get; set; }
        public int ContentTypeId { get; set; }
        /// <summary>Property values of the newest version (alias, value as text).</summary>
        public List<KeyValuePair<string, string>> Properties { get; set; } = new List<KeyValuePair<string, string>>();
    }

    /// <summary>One cmsPropertyData row with its property type alias.</summary>
    public class PropertyValue
    {
        public string Alias { get; set; }
        public int? IntValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public DateTime? DateValue { get; set; }
        public string Text { get; set; }
        public string LongText { get; set; }

        public string Value
        {
            get
            {
                return LongText ?? Text ?? (IntValue.HasValue ? IntValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : DecimalValue.HasValue ? DecimalValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : DateValue.HasValue ? DateValue.Value.ToString("s") : "");
            }
        }
    }

    public static class ContentExtensions
    {
        /// <summary>The node's XML as the published cache stores it in cmsContentXml.</summary>
        public static XElement ToXml(this IContentBase content)
        {
            // Only these attributes are written; the host's XML also carries attributes such as
            // nodeType, updateDate, urlName, writerName and template, so code that reads this
            // cache will not find them here.
            return new XElement(content.ContentTypeAlias ?? "node",
                new XAttribute("id", content.Id), new XAttribute("key", content.Key),
                new XAttribute("parentID", content.ParentId), new XAttribute("level", content.Level),
                new XAttribute("sortOrder", content.SortOrder), new XAttribute("createDate", content.CreateDate.ToString("s")),
                new XAttribute("nodeName", content.Name ?? ""), new XAttribute("path", content.Path ?? ""),
                new XAttribute("isDoc", ""),
                (content as Content)?.Properties.Select(p => new XElement(p.Key, p.Value)));
        }
    }

    public interface IMacro { }
    public interface ITemplate { }
    public interface IDataTypeDefinition { }
    public interface IRelationType { }
    public interface IDictionaryItem { }
    public interface IContentType { int Id { get; } }
    public interface IMediaType { int Id { get; } }
    public interface ILanguage { }
    public interface IMemberType { }
    public interface IDomain { }
}

namespace Umbraco.Core.Models.Membership
{
    public interface IUser
    {
        int Id { get; }
        string Name { get; }
        string Email { get; }
    }

    public class User : IUser
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}

namespace Umbraco.Core.Services
{
    public partial class ServiceContext
    {
        public ServiceContext(DatabaseContext db)
        {
            ContentService = new ContentService(db);
            MediaService = new MediaService(db);
            ContentTypeService = new ContentTypeService(db);
            UserService = new UserService(db);
            FileService = new FileService();
            MigrationEntryService = new MigrationEntryService(db);
            MacroService = new MacroService(db);
        }

        public IContentService ContentService { get; private set; }
        public IMediaService MediaService { get; private set; }
        public IContentTypeService ContentTypeService { get; private set; }
        public IUserService UserService { get; private set; }
        public IFileService FileService { get; private set; }
    }

    public interface IContentService
    {
        IContent GetById(int id);
        IContent GetById(Guid key);
        IEnumerable<IContent> GetRootContent();
    }

    public partial interface IMediaService { }
    public interface IFileService { }
    public class FileService : IFileService { }

    public interface IContentTypeService
    {
        IEnumerable<string> GetAllContentTypeAliases(params Guid[] objectTypes);
    }

    public interface IUserService
    {
        IUser GetByEmail(string email);
    }

    /// <summary>Reads umbracoNode rows of one object type with their content type alias.</summary>
    public abstract class NodeService
    {
        protected readonly DatabaseContext Db;
        private readonly Guid _objectType;

        protected NodeService(DatabaseContext db, Guid objectType) { Db = db; _objectType = objectType; }

        protected List<Content> Query(string where, params object[] args)
        {
            var published = _objectType == NodeObjectTypes.Document
                ? "(SELECT COUNT(*) FROM cmsDocument d WHERE d.nodeId = n.id AND d.published = 1)"
                : "0";
            var nodes = Db.Database.Fetch<Content>(
                "SELECT n.id AS Id, n.uniqueID AS [Key], n.text AS Name, n.parentID AS ParentId, n.level AS Level, n.path AS Path, " +
                "n.sortOrder AS SortOrder, n.createDate AS CreateDate, t.alias AS ContentTypeAlias, t.nodeId AS ContentTypeId, " + published + " AS Published " +
                "FROM umbracoNode n LEFT JOIN cmsContent c ON c.nodeId = n.id LEFT JOIN cmsContentType t ON t.nodeId = c.contentType " +
                "WHERE n.nodeObjectType = @objectType AND n.trashed = 0" + (where == null ? "" : " AND " + where) + " ORDER BY n.level, n.sortOrder",
                args.Concat(new object[] { new { objectType = _objectType } }).ToArray());
            foreach (var node in nodes)
                node.Properties = Db.Database.Fetch<PropertyValue>(
                    "SELECT pt.Alias AS Alias, pd.dataInt AS IntValue, pd.dataDecimal AS DecimalValue, pd.dataDate AS DateValue, pd.dataNvarchar AS Text, pd.dataNtext AS LongText " +
                    "FROM cmsPropertyData pd INNER JOIN cmsPropertyType pt ON pt.id = pd.propertytypeid WHERE pd.contentNodeId = @0 " +
                    "AND pd.versionId = (SELECT TOP 1 VersionId FROM cmsContentVersion WHERE ContentId = @0 ORDER BY id DESC) ORDER BY pt.sortOrder",
                    node.Id).Select(v => new KeyValuePair<string, string>(v.Alias, v.Value)).ToList();
            return nodes;
        }

        /// <summary>Rewrites the cmsContentXml rows of the given nodes.</summary>
        protected void SaveXml(IEnumerable<IContentBase> nodes)
        {
            foreach (var node in nodes) SaveXml(Db.Database, node);
        }

        /// <summary>Writes the node's cmsContentXml row (the published cache).</summary>
        public static void SaveXml(Persistence.Database db, IContentBase node)
        {
            var dto = new ContentXmlDto { NodeId = node.Id, Xml = node.ToXml().ToString() };
            if (db.Update(dto) == 0) db.Insert(dto);
        }
    }

    public class ContentService : NodeService, IContentService
    {
        public ContentService(DatabaseContext db) : base(db, NodeObjectTypes.Document) { }

        /// <summary>
        /// Here a trashed document gives null because Query filters it out, whereas the host's
        /// GetById also returns documents in the recycle bin.
        /// </summary>
        public IContent GetById(int id) { return Query("n.id = @0", id).FirstOrDefault(); }
        /// <summary>
        /// The same trashed filter applies to the lookup by key.
        /// </summary>
        public IContent GetById(Guid key) { return Query("n.uniqueID = @0", key).FirstOrDefault(); }
        public IEnumerable<IContent> GetRootContent() { return Query("n.parentID = -1"); }

        /// <summary>Re-publishes every published document (of the given types, or all): rewrites its cmsContentXml row.</summary>
        public void RePublishAll(params int[] contentTypeIds)
        {
            SaveXml(Query(null).Where(c => c.Published && (contentTypeIds.Length == 0 || contentTypeIds.Contains(c.ContentTypeId))));
        }
    }

    public partial class MediaService : NodeService, IMediaService
    {
        public MediaService(DatabaseContext db) : base(db, NodeObjectTypes.Media) { }

        /// <summary>Rewrites the cmsContentXml rows of the media (of the given types, or all).</summary>
        public void RebuildXmlStructures(params int[] contentTypeIds)
        {
            SaveXml(Query(null).Where(c => contentTypeIds.Length == 0 || contentTypeIds.Contains(c.ContentTypeId)));
        }
    }

    public class ContentTypeService : IContentTypeService
    {
        private readonly DatabaseContext _db;
        public ContentTypeService(DatabaseContext db) { _db = db; }

        /// <summary>Aliases of the document types (or of the given object types).</summary>
        public IEnumerable<string> GetAllContentTypeAliases(params Guid[] objectTypes)
        {
            // With no object types, this stub returns only document type aliases; the host's
            // method then returns the aliases of all content types, media and member types
            // included.
            var types = objectTypes.Length == 0 ? new[] { NodeObjectTypes.DocumentType } : objectTypes;
            return types.SelectMany(t => _db.Database.Fetch<string>(
                "SELECT t.alias FROM cmsContentType t INNER JOIN umbracoNode n ON n.id = t.nodeId WHERE n.nodeObjectType = @0", t)).ToList();
        }
    }

    public class UserService : IUserService
    {
        private readonly DatabaseContext _db;
        public UserService(DatabaseContext db) { _db = db; }

        public IUser GetByEmail(string email)
        {
            return _db.Database.Fetch<User>("SELECT id AS Id, userName AS Name, userEmail AS Email FROM umbracoUser WHERE userEmail = @0", email).FirstOrDefault();
        }
    }
}
