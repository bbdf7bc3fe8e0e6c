/*
 * Workflow that builds one mail from a record: recipients come from the Email setting, the subject
 * from Subject, and the body is one "caption: values" line per field in form order. Sending is
 * done by EmailSender. Any exception is logged and turned into a Failed status rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Umbraco.Core.Configuration;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Infrastructure;
using Umbraco.Forms.Data;

namespace Umbraco.Forms.Core.Providers.WorkflowTypes
{
    /// <summary>The standard workflow: mails the record's answers (caption: values, one per line) to the given
    /// addresses, from the host's notification address, over the configured SMTP server.</summary>
    public class SendEmail : WorkflowType
    {
        public SendEmail()
        {
            Id = new Guid("E96BADD7-05BE-4978-B8D9-B3D733DE70A5");
            Name = "Send email";
            Description = "Send the result of the form to an email address";
        }

        [Setting("Email", description = "Enter the receiver email (several separated by ';')")]
        public string Email { get; set; }

        [Setting("Subject", description = "Enter the subject")]
        public string Subject { get; set; }

        public override WorkflowExecutionStatus Execute(Record record, RecordEventArgs e)
        {
            try
            {
                using (var mail = new MailMessage())
                {
                    // The sender is the site's notification address from the Umbraco content
                    // settings.
                    mail.From = new MailAddress(UmbracoConfig.For.UmbracoSettings().Content.NotificationEmailAddress);
                    foreach (var to in Email.Split(';').Where(s => s.Trim().Length > 0)) mail.To.Add(new MailAddress(to.Trim()));
                    mail.Subject = Subject;
                    // Lines follow the field order of the form. A field not found there gets index
                    // -1 and sorts first; without a form every key is 0, and the stable OrderBy
                    // keeps record order.
                    mail.Body = string.Join(Environment.NewLine, record.RecordFields.Values
                        .OrderBy(f => e.Form != null ? e.Form.AllFields.FindIndex(x => x.Id == f.FieldId) : 0)
                        .Select(f => (f.Field != null ? f.Field.Caption : f.FieldId.ToString()) + ": " + f.ValuesAsString()));
                    new EmailSender().Send(mail);
                }
                return WorkflowExecutionStatus.Completed;
            }
            catch (Exception ex)
            {
                // Any failure, including an empty or malformed address rejected by MailAddress, is
                // logged and reported as Failed.
                LogHelper.Error<SendEmail>(ex);
                return WorkflowExecutionStatus.Failed;
            }
        }

        public override List<Exception> ValidateSettings()
        {
            var errors = new List<Exception>();
            // Both settings are required, and each missing one adds its own error, so up to two
            // errors are returned.
            if (string.IsNullOrEmpty(Email)) errors.Add(new Exception("'Email' setting has not been set"));
            if (string.IsNullOrEmpty(Subject)) errors.Add(new Exception("'Subject' setting has not been set"));
            return errors;
        }
    }
}
