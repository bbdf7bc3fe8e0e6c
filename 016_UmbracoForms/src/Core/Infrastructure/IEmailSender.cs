/*
 * Contract with a single method that sends a System.Net.Mail MailMessage.
 */
using System.Net.Mail;

namespace Umbraco.Forms.Core.Infrastructure
{
    public interface IEmailSender
    {
        void Send(MailMessage mailMessage);
    }
}
