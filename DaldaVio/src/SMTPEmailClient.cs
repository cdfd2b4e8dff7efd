/*
 * Sends HTML mail over SMTP using account settings stored in the database. SendMail looks up one
 * configuration row by a fixed server name, then sends from that row's EmailID with its password
 * over SSL.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace DaldaVio
{
    public class SMTPEmailClient
    {
        public int AutoID { get; set; }
        public string ServerName { get; set; }
        public string EmailID { get; set; }
        public string Password { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public DateTime DateTime { get; set; }


        /// <summary>
        /// Any exception thrown while building or sending returns Failed. Exceptions from the
        /// settings lookup happen before the try block and reach the caller.
        /// </summary>
        public static EmailStatus SendMail(string to, string subject, string body)
        {
            EmailStatus sendStatus = EmailStatus.Success;
            SMTPEmailClient client = smtpClient("DorteLix");
            String User = client.EmailID;
            String Password = client.Password;
            try
            {
                // Timeout is in milliseconds, so 30 * 1000 allows 30 seconds per send.
                using (SmtpClient smtpClient = new SmtpClient
                {
                    Host = client.Host,
                    Port = client.Port,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Credentials = new NetworkCredential(User, Password),
                    Timeout = (30 * 1000)
                })
                using (MailMessage MyMailMessage = new MailMessage(User, to, subject, body))
                {
                    smtpClient.EnableSsl = true;
                    MyMailMessage.IsBodyHtml = true;
                    smtpClient.Send(MyMailMessage);
                }

            }
            catch (Exception)
            {
                sendStatus = EmailStatus.Failed;
            }
            return sendStatus;
        }


        /// <summary>
        /// Returns the first row whose ServerName matches exactly, or null when none does.
        /// </summary>
        private static SMTPEmailClient smtpClient(string SMTPServer)
        {
            DataAccessLayer dl = new DataAccessLayer();
            return dl.SMTPClients().Where(c => c.ServerName == SMTPServer).FirstOrDefault();

        }
    }
}
