/*
 * Builds a Hashtable of a page's elements for forms, either for the page being served or for a
 * given page id. The page is first read from the published cache to find its culture from domains,
 * which is set on the shared variation context. The content service then supplies the content item
 * that PublishedContentHashtableConverter turns into elements.
 */
using System;
using System.Collections;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.Services;
using Umbraco.Forms.Core.Converters;
using Umbraco.Web;
using Umbraco.Web.PublishedCache;

namespace Umbraco.Forms.Core.Services
{
    /// <summary>
    /// Core service for working with nodes on the page
    /// </summary>
    [Obsolete("Replaced by PublishedPageService.")]
    internal class PageService : IPageService
    {
        private readonly IUmbracoContextAccessor _contextAccessor;
        private readonly IContentService _contentService;
        private readonly IVariationContextAccessor _variationContextAccessor;

        public PageService(
            IUmbracoContextAccessor contextAccessor, 
            IContentService contentService, 
            IVariationContextAccessor variationContextAccessor)
        {
            _contextAccessor = contextAccessor;
            _contentService = contentService;
            _variationContextAccessor = variationContextAccessor;
        }


        public Hashtable GetPageElements()
        {            
            // Any missing link in the chain (no context, no published request, no content) yields
            // null and so an empty table.
            var currentPageId = _contextAccessor.UmbracoContext?.PublishedRequest?.PublishedContent?.Id;
            if (currentPageId != null)
            {
                return GetPageElements(currentPageId.Value);
            }
            else
            {
                return new Hashtable();
            }

        }


        public Hashtable GetPageElements(int umbracoPageId)
        {
            // The true argument asks the published cache for preview content, so unpublished
            // changes can still resolve a culture.
            var page = _contextAccessor.UmbracoContext.Content.GetById(true, umbracoPageId);
            var culture = page.GetCultureFromDomains();
            // This replaces the variation context on the shared accessor, so the converter and any
            // later reads in the same context use this culture.
            _variationContextAccessor.VariationContext = new VariationContext(culture);

            // Elements come from the content service item, not the published cache entry read
            // above.
            var content = _contentService.GetById(umbracoPageId);
            var converter = new PublishedContentHashtableConverter(content, _variationContextAccessor);
            return converter.Elements;
        }
    }
}
