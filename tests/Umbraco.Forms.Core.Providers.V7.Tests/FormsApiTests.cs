/*
 * Tests the V7 Forms API controller and the host adapters on a fixture that clears the forms data
 * folder and stores forms with one field per caption. FormsApiTests call GetAll both through an
 * in-memory Web API server built from UmbracoApplication.MapApiRoutes and directly on the
 * controller, checking which forms are listed and how the caption summary reads. HostAdapterTests
 * check that TypeFinder finds the adapter types and that a CacheDispatcher refresh makes
 * FormStorage reread a form file that changed on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Providers.V7;
using Umbraco.Forms.Core.Providers.V7.PropertyEditors;
using Umbraco.Forms.Data.Storage;
using Umbraco.Web;
using Xunit;

/// <summary>The stand-in host on a temp database and an empty forms data folder.</summary>
public class FormsHostFixture : HostFixture
{
    public FormsHostFixture()
    {
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        // Forms stored by an earlier run would otherwise be listed by GetAll too.
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>A stored form with one field per caption (one page, one fieldset).</summary>
    public Form NewForm(bool archived, params string[] captions)
    {
        var form = Form.Create();
        form.Name = "Form " + Guid.NewGuid();
        form.Archived = archived;
        var page = Page.CreatePage();
        var fieldset = FieldSet.Create();
        foreach (var caption in captions)
        {
            var field = Field.Create();
            field.Caption = caption;
            // Each field's sort order is its position, so captions keep the order they were given
            // in.
            field.SortOrder = fieldset.Fields.Count;
            fieldset.Fields.Add(field);
        }
        page.FieldSets.Add(fieldset);
        form.Pages.Add(page);
        // Returns the stored form, whose Id the tests look for in GetAll's output.
        using (var storage = new FormStorage()) return storage.InsertForm(form, false);
    }
}

[CollectionDefinition("forms")]
public class FormsCollection : ICollectionFixture<FormsHostFixture> { }

[Collection("forms")]
public class FormsApiTests
{
    private readonly FormsHostFixture _host;
    public FormsApiTests(FormsHostFixture host) { _host = host; }

    [Fact]
    public async Task GetAllAnswersAtTheContourRouteWithTheUnarchivedFormsAndTheirCaptionSummary()
    {
        var form = _host.NewForm(false, "Name", "Email", "Message");
        var archived = _host.NewForm(true, "Old");

        // HttpServer handles requests in memory, so the route is exercised without any network
        // listener.
        var config = new HttpConfiguration();
        UmbracoApplication.MapApiRoutes(config);
        using (var server = new HttpServer(config))
        using (var client = new HttpClient(server))
        {
            var response = await client.GetAsync("http://localhost/umbraco/Contour/FormsApi/GetAll");
            Assert.True(response.IsSuccessStatusCode, response.ToString());
            var forms = JArray.Parse(await response.Content.ReadAsStringAsync());

            var item = (JObject)forms.Single(f => (Guid)f["id"] == form.Id);
            // The property names are put in a fixed order, so the item must have exactly id, name
            // and fields in any order.
            Assert.Equal(new[] { "id", "name", "fields" }, item.Properties().Select(p => p.Name).OrderBy(n => n == "id" ? 0 : n == "name" ? 1 : 2));
            Assert.Equal(form.Name, (string)item["name"]);
            // Captions are joined with " ," and the last one with " and ".
            Assert.Equal("Name ,Email and Message", (string)item["fields"]);
            // Archived forms are left out of the list.
            Assert.DoesNotContain(forms, f => (Guid)f["id"] == archived.Id);
        }
    }

    /// <summary>
    /// Up to four captions are listed; for more, "one" or "two additional field(s)" is added, and
    /// with fifteen captions "a lot more".
    /// </summary>
    [Theory]
    [InlineData(0, "")]
    [InlineData(5, "F1 ,F2 ,F3 ,F4 and one additional field")]
    [InlineData(6, "F1 ,F2 ,F3 ,F4 and two additional fields")]
    [InlineData(15, "F1 ,F2 ,F3 ,F4 and a lot more")]
    public void CaptionSummaryListsUpToFourCaptionsThenCountsTheRest(int count, string expected)
    {
        var form = _host.NewForm(false, Enumerable.Range(1, count).Select(i => "F" + i).ToArray());

        var item = new FormsApiController().GetAll().Single(f => f.Id == form.Id);

        Assert.Equal(expected, item.Fields);
    }
}

[Collection("forms")]
public class HostAdapterTests
{
    private readonly FormsHostFixture _host;
    public HostAdapterTests(FormsHostFixture host) { _host = host; }

    [Fact]
    public void TypeFinderFindsTheAdaptersAndCacheRefreshDropsTheCachedForms()
    {
        ITypeFinder finder = new TypeFinder();
        // CacheDispatcher and FormsApiController are found through the interface and base type
        // they implement.
        Assert.Contains(typeof(CacheDispatcher), finder.FindClassesOfType<ICacheDispatcher>());
        Assert.Contains(typeof(FormsApiController), finder.FindClassesOfType<Umbraco.Web.WebApi.UmbracoApiController>());

        var form = _host.NewForm(false, "A");
        using (var storage = new FormStorage())
        {
            Assert.Equal("A", storage.GetForm(form.Id).AllFields.Single().Caption);
            // A change of the stored file made behind the storage's back (another server) ...
            var file = Directory.GetFiles(IOHelper.MapPath("~/App_Data/UmbracoForms"), form.Id + ".json", SearchOption.AllDirectories).Single();
            // Changes the caption in the stored JSON file directly, without going through the
            // storage.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Caption\": \"A\"", "\"Caption\": \"B\""));
            // The storage still returns the cached form, so the change is not seen yet.
            Assert.Equal("A", storage.GetForm(form.Id).AllFields.Single().Caption);

            // ... is read once the refresh reaches this server.
            ICacheDispatcher dispatcher = new CacheDispatcher();
            // A refresh naming the form id drops that form from the cache, so the next read loads
            // the file again.
            dispatcher.Refresh(Guid.NewGuid(), form.Id);
            Assert.Equal("B", storage.GetForm(form.Id).AllFields.Single().Caption);
        }
    }
}
