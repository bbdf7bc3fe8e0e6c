/*
 * Tests the UmbracoNodes data source, which turns a submitted form record into a document. Each
 * test first builds a document type straight into the host database through AddDataType and
 * AddDocumentType. It then either wires a stored form to the source through DataSourceStorage and
 * field-key mappings and submits it with ProvidersFixture.Submit, or calls the source's field,
 * prevalue, settings and insert methods directly. Results are read back with raw SQL against the
 * content tables, filtered by parent id and node name, because the shared providers fixture keeps
 * one database for all tests.
 */
using System;
using System.Linq;
using umbraco.cms.businesslogic.web;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers.DatasourceTypes;
using Umbraco.Forms.Data.Storage;
using Xunit;

[Collection("providers")]
public class NodeDataSourceTests
{
    /// <summary>
    /// Object type passed to AddNode for the node that AddDocumentType then gives a cmsContentType
    /// row.
    /// </summary>
    private static readonly Guid DocumentTypeObject = new Guid("A2CB7800-F571-4787-9638-BC48539A0EFB");
    /// <summary>
    /// Object type passed to AddNode for the nodes that AddDataType then gives cmsDataType rows.
    /// </summary>
    private static readonly Guid DataTypeObject = new Guid("30A2A501-1978-4DDB-A57B-F7EFED43BA3C");
    private readonly ProvidersFixture _host;
    public NodeDataSourceTests(ProvidersFixture host) { _host = host; }

    private int AddDataType(string editor, string dbType, params string[] prevalues)
    {
        // The node comes first because cmsDataType and cmsDataTypePreValues are keyed by its id.
        var id = _host.AddNode(DataTypeObject, -1, editor);
        ProvidersFixture.Db.Execute("INSERT INTO cmsDataType (nodeId, propertyEditorAlias, dbType) VALUES (@0, @1, @2)", id, editor, dbType);
        // Each prevalue's sort order is its argument position, so ("Red", "Blue") get 0 and 1;
        // that order is what GetPrevalues returns in the list test.
        for (var i = 0; i < prevalues.Length; i++)
            ProvidersFixture.Db.Execute("INSERT INTO cmsDataTypePreValues (datatypeNodeId, [value], sortorder, alias) VALUES (@0, @1, @2, '')", id, prevalues[i], i);
        return id;
    }

    /// <summary>A document type "entry" with a text property "comment" and a mandatory list property "colour"
    /// (the stand-in's text box and dropdown data types); returns (doc type id, list data type id).</summary>
    private Tuple<int, int> AddDocumentType()
    {
        // Stored as Nvarchar, so a submitted comment lands in cmsPropertyData.dataNvarchar, which
        // is the column the insert test reads.
        var text = AddDataType(new umbraco.editorControls.textfield.TextFieldDataType().Id.ToString(), "Nvarchar");
        // Stored as Integer with two prevalues, so a submitted "2" lands in dataInt, and the field
        // list reports the property as an int foreign key.
        var list = AddDataType(new umbraco.editorControls.dropdownlist.DropdownListDataType().Id.ToString(), "Integer", "Red", "Blue");
        var type = _host.AddNode(DocumentTypeObject, -1, "Entry");
        ProvidersFixture.Db.Execute("INSERT INTO cmsContentType (nodeId, alias, icon) VALUES (@0, 'entry', 'doc.gif')", type);
        ProvidersFixture.Db.Execute("INSERT INTO cmsPropertyType (dataTypeId, contentTypeId, Alias, Name, sortOrder, mandatory) VALUES (@0, @1, 'comment', 'Comment', 1, 0)", text, type);
        // The mandatory flag of 1 is what makes the source report the colour field as IsMandatory.
        ProvidersFixture.Db.Execute("INSERT INTO cmsPropertyType (dataTypeId, contentTypeId, Alias, Name, sortOrder, mandatory) VALUES (@0, @1, 'colour', 'Colour', 2, 1)", list, type);
        return Tuple.Create(type, list);
    }

    [Fact]
    public void SubmittedRecordIsSavedAsPublishedDocumentOfTheConfiguredType()
    {
        var type = AddDocumentType().Item1;
        // A real parent document, so the source has an existing node id to create its documents
        // under.
        var parent = Document.MakeNew("Entries", new DocumentType(type), new umbraco.BusinessLogic.User(0), -1);
        var form = _host.NewForm(false, "Name", "Comment", "Colour");
        using (var sources = new DataSourceStorage())
        {
            // The Settings keys are the source's setting names; PublishOnSubmit "True" is what
            // makes the document published and written to cmsContentXml.
            var ds = sources.InsertDataSource(new FormDataSource { Name = "Nodes", FormDataSourceTypeId = new UmbracoNodes().Id,
                Settings = { { "DocType", type.ToString() }, { "Parent", parent.Id.ToString() }, { "PublishOnSubmit", "True" } } });
            form.DataSource = ds.Id;
        }
        // Keys pair with the form's fields by position: Name to "_nodeName", Comment to "comment",
        // Colour to "colour".
        var keys = new[] { "_nodeName", "comment", "colour" };
        for (var i = 0; i < keys.Length; i++)
        {
            form.AllFields[i].DataSourceFieldKey = keys[i];
            // Each key needs both the field's DataSourceFieldKey and a mapping on the form before
            // the source copies the value.
            form.DataSourceMappings.Add(new FormDataSourceMapping { DataFieldKey = keys[i], FormId = form.Id });
        }
        // The form is saved again because Submit reloads it from storage, and the mappings must be
        // stored by then.
        using (var storage = new FormStorage()) storage.UpdateForm(form);

        // The third value, "2", is stored as the integer 2 in the colour property.
        ProvidersFixture.Submit(form, "Ann", "Hello", "2");

        var id = ProvidersFixture.Db.ExecuteScalar<int>("SELECT id FROM umbracoNode WHERE parentID = @0 AND text = 'Ann'", parent.Id);
        Assert.Equal("Hello", ProvidersFixture.Db.ExecuteScalar<string>(
            "SELECT d.dataNvarchar FROM cmsPropertyData d INNER JOIN cmsPropertyType t ON t.id = d.propertytypeid WHERE d.contentNodeId = @0 AND t.Alias = 'comment'", id));
        Assert.Equal(2, ProvidersFixture.Db.ExecuteScalar<int>(
            "SELECT d.dataInt FROM cmsPropertyData d INNER JOIN cmsPropertyType t ON t.id = d.propertytypeid WHERE d.contentNodeId = @0 AND t.Alias = 'colour'", id));
        // The document is published, and its cached XML carries the mapped node name.
        Assert.True(ProvidersFixture.Db.ExecuteScalar<bool>("SELECT published FROM cmsDocument WHERE nodeId = @0", id));
        Assert.Contains("nodeName=\"Ann\"", ProvidersFixture.Db.ExecuteScalar<string>("SELECT xml FROM cmsContentXml WHERE nodeId = @0", id));

        // A mapped field left empty leaves its property empty.
        ProvidersFixture.Submit(form, "Bea", "", "2");
        // Reads the second document, "Bea", which sits under the same parent.
        id = ProvidersFixture.Db.ExecuteScalar<int>("SELECT id FROM umbracoNode WHERE parentID = @0 AND text = 'Bea'", parent.Id);
        Assert.Null(ProvidersFixture.Db.ExecuteScalar<string>(
            "SELECT d.dataNvarchar FROM cmsPropertyData d INNER JOIN cmsPropertyType t ON t.id = d.propertytypeid WHERE d.contentNodeId = @0 AND t.Alias = 'comment'", id));
    }

    [Fact]
    public void FieldListComesFromTheDocumentTypeAndListPropertiesOfferTheirPrevalues()
    {
        var created = AddDocumentType();
        // A Parent of "-1" is the root, the same parent AddNode uses.
        var source = new UmbracoNodes { DocType = created.Item1.ToString(), Parent = "-1" };

        var fields = source.GetAvailableFields();

        // "_nodeName" comes ahead of the document type's own property aliases.
        Assert.Equal(new object[] { "_nodeName", "comment", "colour" }, fields.Keys.ToArray());
        Assert.True(fields["_nodeName"].IsMandatory);
        Assert.Equal(typeof(string), fields["comment"].Type);
        Assert.False(fields["comment"].IsForeignKey);
        var colour = fields["colour"];
        Assert.Equal(typeof(int), colour.Type);
        Assert.True(colour.IsMandatory);
        Assert.True(colour.IsForeignKey);
        // The list property's prevalue source is the id of its data type, and GetPrevalues reads
        // that id from the mapping's PrevalueTable.
        Assert.Equal(created.Item2.ToString(), colour.PrevalueSource);

        var form = Form.Create();
        var field = Field.Create();
        field.DataSourceFieldKey = "colour";
        form.DataSourceMappings.Add(new FormDataSourceMapping { DataFieldKey = "colour", PrevalueTable = colour.PrevalueSource });
        // Values come back in sortorder, 0 then 1.
        Assert.Equal(new[] { "Red", "Blue" }, source.GetPrevalues(field, form).Values.ToArray());
    }

    [Fact]
    public void MissingSettingsAreReportedAndAnUnknownMappingAbortsTheInsert()
    {
        // An unconfigured source reports two setting problems.
        Assert.Equal(2, new UmbracoNodes().ValidateSettings().Count);

        var type = AddDocumentType().Item1;
        var form = _host.NewForm(false, "Name");
        // This alias exists on no property of the document type.
        form.AllFields[0].DataSourceFieldKey = "nosuchalias";
        form.DataSourceMappings.Add(new FormDataSourceMapping { DataFieldKey = "nosuchalias", DefaultValue = "x" });
        using (var storage = new FormStorage()) storage.UpdateForm(form);
        var record = ProvidersFixture.Submit(form, "Zed");
        // Counts the published XML rows before the insert, so the later comparison shows that
        // nothing was published.
        var published = ProvidersFixture.Db.ExecuteScalar<int>("SELECT COUNT(*) FROM cmsContentXml");

        // Called directly rather than through a submission, so the outcome can be compared with
        // the record that was passed in.
        var returned = new UmbracoNodes { DocType = type.ToString(), Parent = "-1", PublishOnSubmit = "True" }.InsertRecord(record);

        // The same record instance comes back, not a copy or null.
        Assert.Same(record, returned);
        Assert.Equal(published, ProvidersFixture.Db.ExecuteScalar<int>("SELECT COUNT(*) FROM cmsContentXml"));
    }
}
