// Stand-in for the CMS host's MVC back-office controller base and its back-office server variables event.
// Not the host itself; only the members the parts call.
using System;
using System.Collections.Generic;

namespace Umbraco.Web.Mvc
{
    /// <summary>Base of MVC controllers that only back-office users reach. Sign-in is not rebuilt: the back-office
    /// user is the fixed administrator, so every request is authorised.</summary>
    public abstract class UmbracoAuthorizedController : System.Web.Mvc.Controller
    {
    }
}

namespace Umbraco.Web.UI.JavaScript
{
    /// <summary>The back office's server variables; handlers may add entries while they are built. The stand-in's
    /// legacy back office builds no server variables, so nothing raises the event.</summary>
    public static class ServerVariablesParser
    {
        public static event EventHandler<Dictionary<string, object>> Parsing;
    }
}
