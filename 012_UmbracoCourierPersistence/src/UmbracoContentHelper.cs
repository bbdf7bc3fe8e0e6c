/*
 * Stores one content item's serialized XML in the content XML table, or passes sets of content and
 * media type ids to the services to regenerate their stored XML; the helpers are independent and
 * static.
 */
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Rdbms;
using Umbraco.Core.Persistence;
using Umbraco.Core.Services;

namespace Umbraco.Courier.Persistence
{
    using IContent = Umbraco.Core.Models.IContent;

    class UmbracoContentHelper
    {
        public static void SaveContentXmlToDb(Umbraco.Core.Persistence.Database db, IContent c, int userId = 0)
        {
            var xml = c.ToXml();

            using (var transaction = db.GetTransaction())
            {
                var contentXmlDto = new ContentXmlDto
                {
                    NodeId = c.Id,
                    Xml = xml.ToString()
                };

                // Upsert by node id: an update that touches zero rows means no XML row exists yet,
                // so the same DTO is inserted instead.
                var rowsUpdated = db.Update(contentXmlDto);
                if (rowsUpdated == 0)
                {
                    db.Insert(contentXmlDto);
                }
                // Without Complete, the transaction is rolled back when it is disposed.
                transaction.Complete();
            }
        }

        public static void UpdateContentXmlForDocumentTypes(int[] contentTypeIds)
        {

            var contentService = (ContentService)ApplicationContext.Current.Services.ContentService;
            contentService.RePublishAll(contentTypeIds);
        }

        public static void UpdateContentXmlForMediaTypes(int[] contentTypeIds)
        {
            var mediaService = (MediaService)ApplicationContext.Current.Services.MediaService;
            mediaService.RebuildXmlStructures(contentTypeIds);
        }
    }
}
