/*
 * Supplies page, user, cookie and XSLT services for Forms running on Umbraco 6 and above, keeping
 * no state between calls. Each member resolves IUmbracoApplicationContext from the MVC
 * DependencyResolver per call. Page lookups use a DefaultRoutingEngine built over
 * HttpContext.Current, and content or security reads happen inside Hive reader units disposed by
 * using blocks. GetCookieReference reads CurrentPageId, so cookie names depend on the current
 * request URL, and every member that touches HttpContext.Current needs a live request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Xsl;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Routing;
using Umbraco.Cms.Web.Security;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.MVC.Helpers;
using Umbraco.Framework;
using Umbraco.Framework.Persistence;
using Umbraco.Hive;
using Umbraco.Forms.Core;
using Umbraco.Hive.ProviderGrouping;
using Umbraco.Hive.RepositoryTypes;
using UmbracoVersion = Umbraco.Forms.Core.Enums.UmbracoVersion;
using Umbraco.Framework.Persistence.Model;
using Umbraco.Framework.Persistence.Model.Attribution;
using Umbraco.Framework.Persistence.Model.Constants;
using Umbraco.Framework.Persistence.Model.Constants.Entities;
using Umbraco.Framework.Persistence.Model.Versioning;

namespace Umbraco.Forms.MVC
{
    public class UmbracoContextProvider : Umbraco.Forms.Core.UmbracoContextProviderType
    {

        public override UmbracoVersion UmbracoVersion
        {
            get
            {
                return UmbracoVersion.SixAndAbove;
            }
        }


        public override object CurrentPageId
        {
            get
            {
                IUmbracoApplicationContext applicationContext = DependencyResolver.Current.GetService<IUmbracoApplicationContext>();
                var routingEngine = new DefaultRoutingEngine(applicationContext, new HttpContextWrapper(HttpContext.Current));
                // Only published entities are matched against the full request URL.
                var result = routingEngine.FindEntityByUrl(HttpContext.Current.Request.Url, FixedStatusTypes.Published);
                
                // When no published entity matches, the id is an empty string rather than null.
                if (result.RoutableEntity != null)
                {
                    return result.RoutableEntity.Id.ToString();
                }

                return string.Empty;
            }
        }

        public override string GetPageName(object pageId)
        {
            string name = string.Empty;
            // A null or empty id returns an empty name without opening a Hive reader or parsing a
            // HiveId.
            if (pageId != null && !string.IsNullOrEmpty(pageId.ToString()))
            {
                IUmbracoApplicationContext applicationContext = DependencyResolver.Current.GetService<IUmbracoApplicationContext>();

                // The id's string form is parsed, so the string returned by CurrentPageId can be
                // passed straight back in.
                HiveId hiveId = new HiveId(pageId.ToString());
                using (IReadonlyGroupUnit<IContentStore> uow = applicationContext.Hive.OpenReader<IContentStore>(null))
                {
                    Revision<TypedEntity> contentNode = uow.Repositories.Revisions.GetLatestRevision<TypedEntity>(hiveId, null);
                    // The node name is stored as a typed attribute with this alias, and its value
                    // sits in the attribute's "Name" field.
                    TypedAttribute nameAttr = contentNode.Item.Attributes.FirstOrDefault(y => y.AttributeDefinition.Alias == "system-internal-node-name");
                    // Casting to object makes this a plain reference check, bypassing any ==
                    // overload on TypedAttribute.
                    if ((object)nameAttr != null)
                    {
                        name = nameAttr.GetValueAsString("Name");
                    }
                }
            }
            return name;
        }

        public override string GetPageUrl(object pageId)
        {
            string link = string.Empty;

            if (pageId != null && !string.IsNullOrEmpty(pageId.ToString()))
            {
                IUmbracoApplicationContext applicationContext = DependencyResolver.Current.GetService<IUmbracoApplicationContext>();
                HiveId hiveId = new HiveId(pageId.ToString());
                using (IReadonlyGroupUnit<IContentStore> uow = applicationContext.Hive.OpenReader<IContentStore>(null))
                {
                    Revision<TypedEntity> node = uow.Repositories.Revisions.GetLatestRevision<TypedEntity>(hiveId, null);
                    var routingEngine = new DefaultRoutingEngine(applicationContext, new HttpContextWrapper(HttpContext.Current));

                    // The URL is built by the routing engine from the latest revision's entity.
                    link = routingEngine.GetUrlForEntity(node.Item).Url;
                }
            }

            return link;
        }

        public override string GetCurrentUserEmail()
        {
            // Get User email from User ID

            UmbracoBackOfficeIdentity umbracoBackOfficeIdentity = BackOfficeAuthenticationModule.GetUmbracoBackOfficeIdentity(new HttpContextWrapper(System.Web.HttpContext.Current));
            // The user is looked up by the Id of the back-office identity taken from the current
            // request.
            IUmbracoApplicationContext applicationContext = DependencyResolver.Current.GetService<IUmbracoApplicationContext>();

            using (IReadonlyGroupUnit<ISecurityStore> securityUnit = applicationContext.Hive.OpenReader<ISecurityStore>(null))
            {
                User user = securityUnit.Repositories.Get<User>(umbracoBackOfficeIdentity.Id);
                if (user != null)
                {
                    // User is cast to Member to reach its Email; no matching user falls through to
                    // an empty string.
                    return ((Member)user).Email;
                }
            }

            return string.Empty;
        }

        public override string GetCookieReference(Umbraco.Forms.Core.Form form)
        {
            // For example, with page id "p1" the result is "contour_p1_" followed by the form id;
            // with no resolved page it becomes "contour__" followed by the form id.
            return "contour_" + CurrentPageId + "_" + form.Id.ToString();
        }

        /// <summary>
        /// Gets the result of a dynamic xml transformation.
        /// </summary>
        /// <param name="macroXML">The macro XML.</param>
        /// <param name="xslt">The XSLT.</param>
        /// <param name="parameters">The parameters.</param>
        public override string GetXsltTransformResult(XmlDocument macroXML, XslCompiledTransform xslt, Dictionary<string, object> parameters)
        {
            System.IO.TextWriter tw = new System.IO.StringWriter();
            XsltArgumentList xslArgs = new XsltArgumentList();
            var helper = new XsltLibrary();
            // Stylesheets reach the helper's functions by binding a prefix to this namespace URI.
            xslArgs.AddExtensionObject("urn:umbraco.library", helper);
            if (parameters != null)
            {
                foreach (var kvp in parameters)
                {
                    // Each parameter is added with an empty namespace URI, so it only binds to an
                    // unqualified xsl:param of the same name.
                    xslArgs.AddParam(kvp.Key, string.Empty, kvp.Value);
                }
            }
            
            // Transform the doc.
            xslt.Transform(macroXML.CreateNavigator(), xslArgs, tw);
            
            // The StringWriter collects the whole transform output, returned as one string.
            return tw.ToString();
        }
    }
}
