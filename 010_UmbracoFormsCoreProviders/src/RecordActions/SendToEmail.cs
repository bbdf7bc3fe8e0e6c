/*
 * Emails a submitted form record as XML to the addresses set on this action. Execute uses the
 * site's notification address as sender, and SendMail builds and sends the message. Any exception
 * inside SendMail is logged and swallowed, so a failed send still reports Completed.
 */
using System;
using System.Net.Mail;
using System.Xml;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Infrastructure;

namespace Umbraco.Forms.Core.Providers.RecordActions
{
    public sealed class SendToEmail : RecordActionType
    {
        public SendToEmail()
        {
            Description = "Sends the record data to an email addresse of your choice";
            Icon = "email.png";
            Id = new Guid("cdb3fa20-9e2f-11df-981c-0800200c9a66");
            Name = "Email record";
        }

        /// <summary>
        /// May hold several addresses separated by semicolons; SendMail splits and trims them.
        /// </summary>
        [Setting("Email",
           Description = "What email would you like to send the record to",
           View = "TextField")]
        public string Email { get; set; }

        public override RecordActionStatus Execute(Record record, Form form)
        {
            // The body is the record's raw XML sent as plain text, since isHtml is false.
            SendMail(UmbracoConfig.For.UmbracoSettings().Content.NotificationEmailAddress, Email, "Forms Record", record.ToXml(new XmlDocument()).OuterXml, false);

            return RecordActionStatus.Completed;
        }

        public static void SendMail(string fromMail, string toMail, string subject, string body, bool isHtml)
        {
            try
            {
                EmailSender emailSender = new EmailSender();

                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(fromMail.Trim());



                    foreach (string s in toMail.Split(';'))
                    {
                        mail.To.Add(new MailAddress(s.Trim()));
                    }

                    mail.Subject = subject;
                    mail.IsBodyHtml = isHtml;
                    mail.Body = body;
                    emailSender.Send(mail);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error<SendToEmail>("Error sending mail.", exception);
            }
        }
    }
}
