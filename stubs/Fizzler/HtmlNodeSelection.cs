// Stand-in for the CSS selector library over HtmlAgilityPack (Fizzler.Systems.HtmlAgilityPack), which no registry
// serves; not that library. Only what the callers use: single class selectors (".name") over the descendants.
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Fizzler.Systems.HtmlAgilityPack
{
    public static class HtmlNodeSelection
    {
        public static IEnumerable<HtmlNode> QuerySelectorAll(this HtmlNode node, string selector)
        {
            string cls = selector.TrimStart('.');
            var found = node.SelectNodes(".//*[contains(concat(' ',normalize-space(@class),' '),' " + cls + " ')]");
            return found == null ? Enumerable.Empty<HtmlNode>() : found.ToList();
        }

        public static HtmlNode QuerySelector(this HtmlNode node, string selector)
        {
            return node.QuerySelectorAll(selector).FirstOrDefault();
        }
    }
}
