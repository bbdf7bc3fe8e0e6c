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
        // The create-dialog node types, as the package's installer adds them to the shipped ui.xml.
        var ui = new System.Xml.XmlDocument();
        ui.Load(IOHelper.MapPath("~/umbraco/config/create/ui.xml"));
        foreach (System.Xml.XmlNode node in Umbraco.Forms.Core.Installer.Resources.CreateNodes())
            ui.DocumentElement.AppendChild(ui.ImportNode(node, true));
        ui.Save(IOHelper.MapPath("~/umbraco/config/create/ui.xml"));
    }

    /// <summary>A request of the back office for that path and query.</summary>
    public static void Request(string path, string query = "")
    {
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost" + path, query), new HttpResponse(new StringWriter()));
    }
}

[CollectionDefinition("ui")]
public class UiCollection : ICollectionFixture<UiFixture> { }
