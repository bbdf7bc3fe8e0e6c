using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Mvc.Controllers;
using Xunit;

/// <summary>The stand-in host on a temp database with an empty forms data folder; requests with a session.</summary>
public class MvcFixture : HostFixture
{
    public static readonly Guid TextField = new Guid("3F92E01B-29E2-4a30-BF33-9DF5580ED52C");

    /// <summary>Before the host starts: the requests' site root is the test folder (Server.MapPath maps as
    /// IOHelper.MapPath does outside a host).</summary>
    static MvcFixture()
    {
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
    }

    public MvcFixture()
    {
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>A stored two-page form: page 1 "First Name" (mandatory), page 2 "Comment"; its record placeholder message.</summary>
    public Form NewForm(bool storeRecordsLocally = true)
    {
        var form = Form.Create();
        form.Name = "Contact " + Guid.NewGuid();
        form.StoreRecordsLocally = storeRecordsLocally;
        form.MessageOnSubmit = "Thanks {first_name}";
        form.RequiredErrorMessage = "{0} is required";
        foreach (var caption in new[] { "First Name", "Comment" })
        {
            var page = Page.CreatePage();
            var fieldset = FieldSet.Create();
            var field = Field.Create();
            field.Caption = caption;
            field.FieldTypeId = TextField;
            field.Mandatory = caption == "First Name";
            fieldset.Fields.Add(field);
            page.FieldSets.Add(fieldset);
            form.Pages.Add(page);
        }
        using (var storage = new FormStorage()) return storage.InsertForm(form, false);
    }

    /// <summary>A new current request (values as query string, as Request[key] reads them) with a session.</summary>
    public static HttpContextBase Request(NameValueCollection values = null)
    {
        var query = values == null ? "" : string.Join("&", Array.ConvertAll(values.AllKeys, k => k + "=" + HttpUtility.UrlEncode(values[k])));
        var http = new HttpContext(new WorkerRequest(query));
        SessionStateUtility.AddHttpSessionStateToContext(http, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = http;
        return new HttpContextWrapper(http);
    }

    public static FormRenderController Controller(HttpContextBase http, string formGuid)
    {
        var controller = new FormRenderController();
        controller.ControllerContext = new ControllerContext(http, new RouteData(), controller);
        controller.ViewData["UmbracoParameter"] = new Parameters { formGuid = formGuid };
        controller.ViewData["UmbracoNode"] = new Node { Id = 1050 };
        return controller;
    }

    /// <summary>A request outside a host whose paths map under the test folder.</summary>
    private class WorkerRequest : System.Web.Hosting.SimpleWorkerRequest
    {
        public WorkerRequest(string query) : base("/", AppDomain.CurrentDomain.BaseDirectory, "page", query, new StringWriter()) { }
        public override string MapPath(string virtualPath) { return IOHelper.MapPath(virtualPath); }
    }

    public class Parameters { public string formGuid { get; set; } }
    public class Node { public int Id { get; set; } }
}

[CollectionDefinition("mvc")]
public class MvcCollection : ICollectionFixture<MvcFixture> { }
