/*
 * Serves the children of a lazy-loading tree as a JSON array written by hand. The id query value
 * names either a provider, as a GUID, or an item of a provider, as an identifier containing an
 * underscore. The item provider collection then supplies the matching available systems, and each
 * one is written as an object with title, key, lazy flag, icon flag, CSS class and parent key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.UI.CourierTasks;

namespace Umbraco.Courier.UI.Webservices
{
    public class TreeData : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("[");
            var id = context.Request.QueryString["id"];
            var parentId = "";
            var items = new List<SystemItem>();
                // An id with an underscore is treated as an item identifier, and its Id becomes
                // the parent key of every returned node. Otherwise the id must be a GUID,
                // Guid.Parse throws on anything else, and parent stays empty.
                if (id.Contains('_'))
                {
                    var identifier = new ItemIdentifier(id);
                    parentId = identifier.Id.ToString();
                    if (identifier != null)
                    {
                        items =
                            ItemProviderCollection.Instance.GetProviderAvailableSystems(
                                identifier.ProviderId, identifier)
                                .ToList();
                    }
                }
                else
                {
                    items =
                        ItemProviderCollection.Instance.GetProviderAvailableSystems(Guid.Parse(id))
                            .ToList();
                }
            var itemString = "";
            foreach (var systemItem in items)
            {
                // Every object ends with a comma, so the whole string ends with one.
                itemString += @"{
                            ""title"": " + JsonString(systemItem.Name) + @",
                            ""key"": " + JsonString(systemItem.ItemId) + @", 
                            ""isLazy"": true, 
                            ""icon"": false, 
                            ""addClass"": " + JsonString(systemItem.Icon) + @",
                            ""parent"": " + JsonString(parentId) + @"    
                            },";
            }
            // Trimming commas removes the trailing one; with no items the output is just "[]".
            context.Response.Write(itemString.Trim(new char[]{','}));
            context.Response.Write("]");
        }

        /// <summary>
        /// Serializing the converted string yields a quoted, escaped JSON literal, so a name like
        /// a"b becomes "a\"b", and a null value becomes "".
        /// </summary>
        private static string JsonString(object value)
        {
            return new JavaScriptSerializer().Serialize(Convert.ToString(value));
        }


        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
