/*
 * Resolves form text through the Umbraco dictionary when it is marked with a leading '#'. Null and
 * unmarked text are returned as given.
 */
using System;
using System.Web.Mvc;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Dictionary;
using Umbraco.Forms.Core;
using Umbraco.Framework.Localization;

namespace Umbraco.Forms.MVC
{
    public class DictionaryProvider : DictionaryProviderType
    {
        public override string GetText(string text)
        {
            if (text != null && text.Trim().StartsWith("#"))
            {
                // All leading '#' characters are removed after trimming, so " ##Submit" becomes
                // "Submit", which is passed as both arguments of the lookup.
                var strippedText = text.Trim().TrimStart(new char[] { '#' });
                DictionaryHelper helper = new DictionaryHelper(((IUmbracoApplicationContext)DependencyResolver.Current.GetService(typeof(IUmbracoApplicationContext))));
                return helper.GetDictionaryItemValue(strippedText, strippedText); 
            }
            else
            {
                return text;
            }
        }
    }
}
