using System;
using System.IO;
using System.Web;
using Umbraco.Core.IO;
using Xunit;

/// <summary>The stand-in host on a temp database and an empty forms data folder; a back-office request is made by
/// setting HttpContext.Current.</summary>
public class UiFixture : HostFixture
{
    public UiFixture()
    {
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>A request of the back office for that path and query.</summary>
    public static void Request(string path, string query = "")
    {
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost" + path, query), new HttpResponse(new StringWriter()));
    }
}

[CollectionDefinition("ui")]
public class UiCollection : ICollectionFixture<UiFixture> { }
