/*
 * Checks that provider discovery under the shared "providers" fixture finds the field types,
 * prevalue sources, workflows, data sources, record actions and placeholder parsers the code
 * defines. It then drives single field types as the Web Forms renderer would: set AssociatedField
 * and Rendered, read Editor, then call ProcessValue. PostedContext supplies a request whose Files
 * collection holds one posted file under a single name, so the upload field type can run without a
 * web server.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Data.PrevalueSourceStorage;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Providers.FieldPreValueSourceTypes;
using Xunit;

[Collection("providers")]
public class DiscoveryTests
{
    private readonly ProvidersFixture _host;
    public DiscoveryTests(ProvidersFixture host) { _host = host; }

    [Fact]
    public void DiscoveryFindsTheProvidersTheCodeNames()
    {
        // Every field type id the later tests use is in this list, so a discovery gap for any of
        // them fails here.
        foreach (var id in new[] { "3F92E01B-29E2-4a30-BF33-9DF5580ED52C", "023F09AC-1445-4bcb-B8FA-AB49F33BD046", "D5C0C390-AE9A-11DE-A69E-666455D89593",
            "F8B4C3B8-AF28-11DE-9DD8-EF5956D89593", "0DD29D42-A6A5-11DE-A2F2-222256D89593", "84A17CF8-B711-46a6-9840-0E4A072AD000", "4A2E8E12-9613-4720-9BCD-F9871262D6AC" })
            Assert.NotNull(FieldTypeProviderCollection.Instance.GetProvider(new Guid(id)));
        Assert.NotNull(FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(FieldPreValueSource.GetDefaultProvider().FieldPreValueSourceTypeId));
        Assert.NotNull(FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(new Guid("35C2053E-CBF7-4793-B27C-6E97B7671A2D")));
        Assert.Contains(WorkflowTypeProviderCollection.Instance.GetProviders(), w => w.Name == "Send email");
        // The counts are exact, so adding or removing a data source or record action type changes
        // these numbers.
        Assert.Equal(3, FormDataSourceTypeProviderCollection.Instance.GetProviders().Count);
        Assert.Equal(4, RecordActionTypeProviderCollection.Instance.GetProviders().Count);
        // Only names starting with "Parse " are compared, in discovery order, so other parsers do
        // not affect the check.
        Assert.Equal(new[] { "Parse special params", "Parse dictionary items" },
            PlaceHolderParserTypeCollection.Instance.GetProviders().Select(p => p.Name).Where(n => n.StartsWith("Parse ")).ToArray());
    }

    [Fact]
    public void ListFieldOffersTheFieldsOwnValuesThroughTheDefaultSource()
    {
        var field = Field.Create();
        field.FieldTypeId = new Guid("0DD29D42-A6A5-11DE-A2F2-222256D89593");
        field.PreValueSourceId = FieldPreValueSource.GetDefaultProvider().Id;
        field.PreValues.Add(new PreValue { Id = "r", Value = "Red" });
        field.PreValues.Add(new PreValue { Id = "b", Value = "Blue" });
        // The stored answer holds the text "Blue", not the prevalue id "b"; the list selects it
        // and returns it by that text.
        field.Values = new System.Collections.Generic.List<object> { "Blue" };   // a stored answer, as RenderForm hands it on
        field.FieldType.AssociatedField = field;
        // The field type is given the field and its values directly, before its editor is built.
        field.FieldType.Values = field.Values;
        field.FieldType.Rendered = true;

        var list = (ListControl)field.FieldType.Editor;

        Assert.Equal(new[] { "Red", "Blue" }, list.Items.Cast<ListItem>().Select(i => i.Text));
        Assert.Equal("Blue", list.SelectedValue);
        // ProcessValue with a null context reads the list control, giving "Blue" rather than "b".
        Assert.Equal(new object[] { "Blue" }, field.FieldType.ProcessValue(null));   // the answer is the text, as on the MVC form
        Assert.Empty(new FieldPreValues().GetPreValues(null));
    }

    [Fact]
    public void TextFileSourceGivesOneValuePerNonEmptyLine()
    {
        var storage = new PreValueTextFileStorage();
        var path = storage.GenerateFilePath("colours.txt", Guid.NewGuid());
        // The empty middle line is written too; GetPreValues skips it, giving two values from
        // three lines.
        storage.SaveValuesIntoFile(new System.Collections.Generic.List<string> { "Red", "", "Blue" }, path);

        var values = new GetValuesFromTextFile { TextFile = path }.GetPreValues(null);

        Assert.Equal(new[] { "Red", "Blue" }, values.Select(v => v.Value));
        // A source with no TextFile set reports exactly one settings error.
        Assert.Single(new GetValuesFromTextFile().ValidateSettings());
    }

    [Fact]
    public void CheckboxAndTextareaEditorsGiveTheirValues()
    {
        var checkbox = FieldTypeProviderCollection.Instance.GetProvider(new Guid("D5C0C390-AE9A-11DE-A69E-666455D89593"));
        checkbox.AssociatedField = Field.Create();
        checkbox.Rendered = true;
        ((CheckBox)checkbox.Editor).Checked = true;
        // ProcessValue reads Checked from the editor, giving the single value true.
        Assert.Equal(new object[] { true }, checkbox.ProcessValue(null));

        var textarea = FieldTypeProviderCollection.Instance.GetProvider(new Guid("023F09AC-1445-4bcb-B8FA-AB49F33BD046"));
        Assert.Equal(TextBoxMode.MultiLine, ((TextBox)textarea.Editor).TextMode);
    }

    [Fact]
    public void UploadOnTheWebFormsFormIsSavedUnderTheSettingAndItsPathIsTheValue()
    {
        var upload = FieldTypeProviderCollection.Instance.GetProvider(new Guid("84A17CF8-B711-46a6-9840-0E4A072AD000"));
        upload.AssociatedField = Field.Create();
        upload.Rendered = true;
        // The editor's ID is the field id with dashes as underscores. Adding it under a control
        // named "form" makes its UniqueID include that parent, and the file is posted under that
        // name.
        upload.Editor.ID = upload.AssociatedField.Id.ToString().Replace("-", "_");   // as RenderForm names it, inside the form's control
        new System.Web.UI.UserControl { ID = "form" }.Controls.Add(upload.Editor);

        // Under any other name the Files lookup returns null, and no value comes back.
        Assert.Empty(upload.ProcessValue(new PostedContext("no file")));
        // Posted under the editor's UniqueID, the file is saved below the UploadStorageDirectory
        // setting, and the value is the path appended to that setting, ending in /notes.txt.
        var value = (string)upload.ProcessValue(new PostedContext(upload.Editor.UniqueID)).Single();

        Assert.EndsWith("/notes.txt", value);
        Assert.Equal("hello", File.ReadAllText(Umbraco.Core.IO.IOHelper.MapPath(Configuration.GetSetting("UploadStorageDirectory") + value)));
        // With the stored path handed back as the field's values, a post without a file keeps the
        // earlier path as the answer.
        upload.AssociatedField.Values = upload.Values;   // as RecordService.Resume gives the stored answer back
        Assert.Equal(new object[] { value }, upload.ProcessValue(new PostedContext("no file")));   // posted again without a file
    }

    /// <summary>A request that posts the file notes.txt under one name.</summary>
    private class PostedContext : System.Web.HttpContextBase
    {
        private readonly PostedRequest _request;
        public PostedContext(string name) { _request = new PostedRequest(name); }
        public override System.Web.HttpRequestBase Request { get { return _request; } }

        private class PostedRequest : System.Web.HttpRequestBase
        {
            private readonly Files _files;
            public PostedRequest(string name) { _files = new Files(name); }
            public override System.Web.HttpFileCollectionBase Files { get { return _files; } }
        }

        private class Files : System.Web.HttpFileCollectionBase
        {
            private readonly string _name;
            public Files(string name) { _name = name; }
            /// <summary>
            /// Gives a new Notes file only for the one name; every other name gets null, as for a
            /// post without that upload.
            /// </summary>
            public override System.Web.HttpPostedFileBase this[string name] { get { return name == _name ? new Notes() : null; } }
        }

        private class Notes : System.Web.HttpPostedFileBase
        {
            /// <summary>
            /// 5 is the length of "hello", the text SaveAs writes.
            /// </summary>
            public override int ContentLength { get { return 5; } }
            public override string FileName { get { return "notes.txt"; } }
            /// <summary>
            /// Writes "hello" at the path the field type chooses, which the upload test reads back.
            /// </summary>
            public override void SaveAs(string filename) { File.WriteAllText(filename, "hello"); }
        }
    }
}
