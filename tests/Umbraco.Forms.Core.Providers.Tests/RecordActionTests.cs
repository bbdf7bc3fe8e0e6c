/*
 * Tests the ApproveRecord, DeleteRecord and SendToEmail record actions, each run against a record
 * made by ProvidersFixture.Submit on a stored form. Records are reloaded through RecordStorage
 * before and after an action, so the assertions see stored state rather than the in-memory record.
 * Mail effects are checked through the fixture's SMTP listener, with a fresh recipient for each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers.RecordActions;
using Umbraco.Forms.Core.Providers.WorkflowTypes;
using Umbraco.Forms.Data.Storage;
using Xunit;

[Collection("providers")]
public class RecordActionTests
{
    private readonly ProvidersFixture _host;
    public RecordActionTests(ProvidersFixture host) { _host = host; }

    [Fact]
    public void ApproveActionApprovesWaitingRecordAndRunsApprovedWorkflows()
    {
        // Manual approval is on, so the submission leaves the record waiting instead of approved.
        var form = _host.NewForm(true, "Name");
        var to = Guid.NewGuid().ToString("N") + "@example.test";
        // The workflow runs only when a record reaches Approved; "{name}" is filled from the field
        // captioned "Name".
        ProvidersFixture.AddWorkflow(form, new SendEmail().Id, FormState.Approved, new Dictionary<string, string> { { "Email", to }, { "Subject", "approved {name}" } });
        var record = ProvidersFixture.Submit(form, "Ann");
        Assert.Equal(FormState.WaitingForApproval, new RecordStorage().GetRecord(record.Id).State);

        // The action is given freshly loaded copies of the record and the form.
        var status = new ApproveRecord().Execute(new RecordStorage().GetRecord(record.Id), new FormStorage().GetForm(form.Id));

        Assert.Equal(RecordActionStatus.Completed, status);
        Assert.Equal(FormState.Approved, new RecordStorage().GetRecord(record.Id).State);
        // The mail arriving shows that approving the record ran the workflows tied to Approved.
        Assert.Equal("approved Ann", _host.Smtp.For(to).Subject);
    }

    [Fact]
    public void DeleteActionRemovesTheRecord()
    {
        var form = _host.NewForm(false, "Name");
        var record = ProvidersFixture.Submit(form, "Ann");

        var status = new DeleteRecord().Execute(new RecordStorage().GetRecord(record.Id), form);

        Assert.Equal(RecordActionStatus.Completed, status);
        // A deleted record is read back as a record whose Id is Guid.Empty rather than as null.
        Assert.Equal(Guid.Empty, new RecordStorage().GetRecord(record.Id).Id);
    }

    [Fact]
    public void SendToEmailActionMailsTheRecordXmlFromTheHostAddress()
    {
        var form = _host.NewForm(false, "Name");
        var record = ProvidersFixture.Submit(form, "Ann");
        var to = Guid.NewGuid().ToString("N") + "@example.test";
        var action = new SendToEmail();
        action.LoadSettings(new Dictionary<string, string> { { "Email", to } });

        var status = action.Execute(new RecordStorage().GetRecord(record.Id), form);

        Assert.Equal(RecordActionStatus.Completed, status);
        var mail = _host.Smtp.For(to);
        Assert.Equal(ProvidersFixture.Sender, mail.From);
        Assert.Equal("Forms Record", mail.Subject);
        var body = new XmlDocument();
        // The mail text before "<uformrecord" is skipped, and the rest is parsed as the record's
        // XML.
        body.LoadXml(mail.Data.Substring(mail.Data.IndexOf("<uformrecord", StringComparison.Ordinal)).Trim());
        Assert.Equal(record.Id.ToString(), body.DocumentElement.GetAttribute("id"));
        Assert.Equal("Ann", body.SelectSingleNode("//field/values/value").InnerText);
    }

    [Fact]
    public void SendToEmailWithAnEmptyAddressPartSendsNothingAndStillCompletes()
    {
        var form = _host.NewForm(false, "Name");
        var record = ProvidersFixture.Submit(form, "Ann");
        var to = Guid.NewGuid().ToString("N") + "@example.test";

        // The address list ends in an empty part after the ";".
        var status = new SendToEmail { Email = to + ";" }.Execute(record, form);

        Assert.Equal(RecordActionStatus.Completed, status);
        // For waits its full five seconds here before returning null.
        Assert.Null(_host.Smtp.For(to));
    }
}
