// Stand-in for the CMS host (v7 era): publishing and unpublishing a document, and content/media types
// by alias, as the host's IContentService / IContentTypeService offer them. Not the host itself; the
// plain work on the host's tables (cmsDocument, cmsContentXml, cmsContentType).
using System;
using System.Linq;
using Umbraco.Core.Models;

namespace Umbraco.Core.Models
{
    /// <summary>A row of cmsContentType with its node.</summary>
    public class ContentTypeRow : IContentType, IMediaType
    {
        public int Id { get; set; }
        public string Alias { get; set; }
    }
}

namespace Umbraco.Core.Services
{
    public static class ContentServicePublishing
    {
        private static Persistence.Database Db
        {
            get { return ApplicationContext.Current.DatabaseContext.Database; }
        }

        /// <summary>Marks the newest version of the document published and writes its cmsContentXml row; false when it has no version.</summary>
        public static bool Publish(this IContentService service, IContent content, int userId = 0)
        {
            Db.Execute("UPDATE cmsDocument SET published = 0 WHERE nodeId = @0", content.Id);
            if (Db.Execute("UPDATE cmsDocument SET published = 1, documentUser = @1 WHERE nodeId = @0 AND newest = 1", content.Id, userId) == 0)
                return false;
            NodeService.SaveXml(Db, content);
            return true;
        }

        /// <summary>Marks every version of the document unpublished and removes its cmsContentXml row.</summary>
        public static bool UnPublish(this IContentService service, IContent content, int userId = 0)
        {
            Db.Execute("UPDATE cmsDocument SET published = 0 WHERE nodeId = @0", content.Id);
            Db.Execute("DELETE FROM cmsContentXml WHERE nodeId = @0", content.Id);
            return true;
        }
    }

    public static class ContentTypeServiceByAlias
    {
        private static ContentTypeRow Find(string alias, Guid objectType)
        {
            return ApplicationContext.Current.DatabaseContext.Database.Fetch<ContentTypeRow>(
                "SELECT t.nodeId AS Id, t.alias AS Alias FROM cmsContentType t INNER JOIN umbracoNode n ON n.id = t.nodeId WHERE n.nodeObjectType = @0 AND t.alias = @1",
                objectType, alias).FirstOrDefault();
        }

        /// <summary>The document type with the alias, or null.</summary>
        public static IContentType GetContentType(this IContentTypeService service, string alias)
        {
            return Find(alias, NodeObjectTypes.DocumentType);
        }

        /// <summary>The media type with the alias, or null.</summary>
        public static IMediaType GetMediaType(this IContentTypeService service, string alias)
        {
            return Find(alias, new Guid("4EA4382B-2F5A-4C2B-9587-AE9B3CF3602E"));
        }
    }
}
