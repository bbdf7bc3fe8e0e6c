/*
 * Resolves a page id to its URL through the current Umbraco context provider.
 */
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Managers;

namespace Umbraco.Forms.MVC.Helpers
{
    public class XsltLibrary
    {
        public static string NiceUrl(string pageId)
        {
            return ProviderManager.Instance.UmbracoContextProvider.GetPageUrl(pageId);
        }
    }
}
