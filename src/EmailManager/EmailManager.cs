/*
 * Mails notices about connectivity results to the default group's primary contact, using the SMTP
 * settings in ApplicationSettings and the sender address in appSettings. Only the RestFailure
 * template has a message, and its body lists one line per result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Text;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.EmailManager
{
    /// <summary>
    /// Mails notices to the default group's primary contact through the saved SMTP server
    /// </summary>
    public class EmailManager
    {
        #region Fields
        /// <summary>
        /// Group 1 is the default group that PersistenceManager seeds.
        /// </summary>
        private const long DEFAULT_GROUP_ID = 1;
        #endregion

        /// <summary>
        /// When e-mail is enabled, mails the template's message with the text of each result. A failure
        /// to send escapes, so that the caller does not count the results as notified.
        /// </summary>
        public void SendEmail(EmailSetupTemplate template, List<ConnectivityResult> results)
        {
            if (!ApplicationSettings.SendEmail)
            {
                return;
            }
            ContactInformation contact = PersistenceManager.GetInstance().GetDefaultContact(UserType.Primary, DEFAULT_GROUP_ID);
            // A missing contact or address is logged and returned from rather than thrown.
            if (contact == null || string.IsNullOrEmpty(contact.EmailAddress))
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("No primary contact e-mail in the default group to send {0} to.", template));
                return;
            }

            string subject;
            var body = new StringBuilder();
            switch (template)
            {
                case EmailSetupTemplate.RestFailure:
                    subject = "Torritix plug-in: the console's REST service failed";
                    body.AppendLine("The plug-in could not check its system credentials with the console's REST service, so it cannot read the devices the console manages:");
                    break;
                default:
                    // An unknown template throws before anything is sent.
                    throw new ArgumentOutOfRangeException("template", template, "No e-mail message for this template");
            }
            body.AppendLine();
            foreach (var result in results)
            {
                // One line per result in the form ValidationType (TestedOn): Message, using each
                // value's own ToString.
                body.AppendLine(string.Format("{0} ({1}): {2}", result.ValidationType, result.TestedOn, result.Message));
            }

            using (var message = new MailMessage(ConfigurationManager.AppSettings["EmailFromAddress"], contact.EmailAddress, subject, body.ToString()))
            using (var client = new SmtpClient(ApplicationSettings.SmtpDomain, Convert.ToInt32(ApplicationSettings.SmtpPortNumber)))
            {
                client.EnableSsl = ApplicationSettings.SmtpRequireSSL;
                if (ApplicationSettings.UseSmtpAuthentication)
                {
                    // Set only when authentication is on; otherwise the client sends without
                    // credentials.
                    client.Credentials = new NetworkCredential(ApplicationSettings.SmtpUserName, ApplicationSettings.SmtpPassword);
                }
                client.Send(message);
            }
            // Logged only after Send returns, so the log lists only mails handed to the server.
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Mailed {0} to {1}.", template, contact.EmailAddress));
        }
    }
}
