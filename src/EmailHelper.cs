/*
 * Sends one plain-text message through an SMTP server, as SmtpSettingsForm's Test button does.
 * SSL follows the stored UseSSL setting, since no caller passes it. A failure throws, and each
 * caller shows its own message.
 */
using System.Net;
using System.Net.Mail;

namespace PrinterTonerMonitor
{
    public static class EmailHelper
    {
        public static void SendAlert(string server, int port, string username, string password,
            string from, string to, string subject, string body)
        {
            using (var smtp = new SmtpClient(server, port)
            {
                Credentials = new NetworkCredential(username, password),
                EnableSsl = Settings.Default.UseSSL,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Timeout = 20000
            })
            using (var mail = new MailMessage(from, to) { Subject = subject, Body = body })
            {
                smtp.Send(mail);
            }
        }
    }
}
