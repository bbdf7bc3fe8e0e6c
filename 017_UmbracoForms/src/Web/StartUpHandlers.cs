/*
 * Hooks the forms package into application startup. Once the application has started, it registers
 * routes on the global route table and subscribes to server-variables parsing. There it adds the
 * server's UTC offset in minutes under the "application" entry. The initializing and starting
 * hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Umbraco.Core;
using Umbraco.Core.Publishing;
using umbraco.interfaces;
using umbraco.businesslogic;
using System.Web;
using System.Web.Routing;
using System.Web.Http;
using System.Web.Mvc;
using Umbraco.Web.UI.JavaScript;
using Umbraco.Forms.Web.App_Start;

namespace Umbraco.Forms.Web
{
    public class StartUpHandlers : IApplicationEventHandler, IApplicationStartupHandler, IDiscoverable
    {
        public void OnApplicationInitialized(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {

        }

        public void OnApplicationStarted(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            ServerVariablesParser.Parsing += ServerVariablesParser_Parsing;
        }

        private void ServerVariablesParser_Parsing(object sender, Dictionary<string, object> dictionary)
        {
            if (dictionary.ContainsKey("application"))
            {
                // Assumes the "application" entry is a Dictionary<string, object>; any other type
                // throws InvalidCastException.
                var applicationDictionary = (Dictionary<string, object>)dictionary["application"];
                if (!applicationDictionary.ContainsKey("serverTimeOffset"))
                {
                    // The offset is whole minutes, e.g. UTC+02:00 gives 120 and UTC-05:30 gives
                    // -330. An existing value is left untouched, so a key set elsewhere wins.
                    applicationDictionary.Add("serverTimeOffset", Convert.ToInt32(DateTimeOffset.Now.Offset.TotalMinutes));
                }
            }
        }

        public void OnApplicationStarting(UmbracoApplicationBase umbracoApplication, ApplicationContext applicationContext)
        {

        }
    }
}
