using System.Net.Mail;

namespace Umbraco.Forms.Core.Infrastructure
{
    /// <summary>
    /// Provides functionality to send emails using the default SmtpClient configuration defined in the web.config.
    /// </summary>
    public class EmailSender : IEmailSender
    {
        /// <summary>
        /// Sends an email using the specified MailMessage.
        /// </summary>
        /// <param name="mailMessage">The MailMessage representing the email to be sent.</param>
        public void Send(MailMessage mailMessage)
        {
            // A new client for each message, disposed afterwards. Exceptions from Send reach the
            // caller.
            using (var smtpClient = new SmtpClient())
            {
                smtpClient.Send(mailMessage);
            }
        }
    }
}
