/*
 * Tests the SendEmail workflow and the placeholder parsing it relies on. Workflows are attached
 * with ProvidersFixture.AddWorkflow and fired by a submission, and the sent mail is read through
 * the fixture's SMTP listener. Placeholder rules are also checked directly on
 * StringHelper.ParsePlaceHolders, and SendEmail's settings check and failure status are tested
 * without any submission.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers.WorkflowTypes;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

[Collection("providers")]
public class WorkflowTests
{
    private readonly ProvidersFixture _host;
    public WorkflowTests(ProvidersFixture host) { _host = host; }

    /// <summary>
    /// The id of the SendEmail workflow type, which AddWorkflow stores on each workflow.
    /// </summary>
    private static readonly Guid SendEmailType = new SendEmail().Id;

    [Fact]
    public void SubmittedRecordRunsEmailWorkflowWithRecordPlaceholdersParsed()
    {
        var form = _host.NewForm(false, "Name", "Message");
        var to = Guid.NewGuid().ToString("N") + "@example.test";
        // "{name}" and "{record.id}" come from the record; "{unknown}" matches nothing.
        ProvidersFixture.AddWorkflow(form, SendEmailType, FormState.Submitted,
            new Dictionary<string, string> { { "Email", to }, { "Subject", "Entry from {name} ({record.id}) {unknown}" } });

        var record = ProvidersFixture.Submit(form, "Ann", "Hello there");

        var mail = _host.Smtp.For(to);
        Assert.NotNull(mail);
        Assert.Equal(ProvidersFixture.Sender, mail.From);
        // A placeholder that matches nothing is left as written.
        Assert.Equal("Entry from Ann (" + record.Id + ") {unknown}", mail.Subject);
        // The body lists each field as "Caption: value" on its own CRLF-ended line.
        Assert.Contains("Name: Ann\r\nMessage: Hello there", mail.Data);
    }

    [Fact]
    public void DictionaryPlaceholderInWorkflowSettingComesFromHostDictionary()
    {
        var key = "subject" + Guid.NewGuid().ToString("N");
        var id = Guid.NewGuid();
        // The dictionary entry and its text are written straight into the host tables; the key
        // gets a Guid so it is unique in the shared database.
        ProvidersFixture.Db.Execute("INSERT INTO cmsDictionary (id, [key]) VALUES (@0, @1)", id, key);
        ProvidersFixture.Db.Execute("INSERT INTO cmsLanguageText (languageId, UniqueId, value) VALUES (1, @0, @1)", id, "Thanks from the dictionary");
        var form = _host.NewForm(false, "Name");
        var to = Guid.NewGuid().ToString("N") + "@example.test";
        // A leading "#" marks the setting as a dictionary key; the form has no manual approval,
        // and the mail still arrives, so Approved workflows run on submission here.
        ProvidersFixture.AddWorkflow(form, SendEmailType, FormState.Approved,
            new Dictionary<string, string> { { "Email", to }, { "Subject", "#" + key } });

        ProvidersFixture.Submit(form, "Bob");

        Assert.Equal("Thanks from the dictionary", _host.Smtp.For(to).Subject);
    }

    [Fact]
    public void RecordPlaceholderRules()
    {
        // Both fields have the caption "Name", so both feed "{name}".
        var form = _host.NewForm(false, "Name", "Name");
        var record = ProvidersFixture.Submit(form, "Ann", "Cy");

        // fields whose captions give the same name are joined; "{a}" is too short to match; a missing record leaves the text
        Assert.Equal("Ann, Cy {a} " + record.Id, StringHelper.ParsePlaceHolders(null, record, "{name} {a} {record.id}"));
        // With no record, record placeholders stay as written.
        Assert.Equal("{name}", StringHelper.ParsePlaceHolders(null, null, "{name}"));
        // A key with no dictionary text reads as the key without its "#".
        Assert.Equal("no-such-key", StringHelper.ParsePlaceHolders(null, null, "#no-such-key")); // a key without dictionary text reads as the key
    }

    [Fact]
    public void EmailWorkflowFailsWithoutThrowingOnABadAddressAndValidatesItsSettings()
    {
        var workflow = new SendEmail { Email = "not an address", Subject = "s" };
        var record = Record.Create();
        // A malformed address yields Failed rather than an exception; no form is passed in the
        // event arguments.
        Assert.Equal(WorkflowExecutionStatus.Failed, workflow.Execute(record, new RecordEventArgs(record, null, FormState.Submitted)));

        // A SendEmail with no settings reports two problems.
        Assert.Equal(2, new SendEmail().ValidateSettings().Count);
        Assert.Empty(workflow.ValidateSettings());
    }
}
