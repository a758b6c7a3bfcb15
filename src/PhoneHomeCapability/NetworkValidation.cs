/*
 * Runs one connectivity check per public method: HTTP GETs, an anonymous FTP listing, an SMTP
 * greeting, and a query of the system credentials against the console. Each check catches its own
 * failures, logs them and stores them as an unsuccessful result with the error text, so callers
 * get no exception. Callers read the outcomes later through GetNetworkValidationTestResults.
 * SaveResult keeps one ConnectivityResult per validation type, updating it in place. The HTTP
 * checks share GetUrl, and every network timeout comes from one appSetting given in minutes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Torritix.Services.Ph.Ome.ConnectorManager;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;

namespace PhoneHomeCapability
{
    /// <summary>
    /// Checks what the plug-in needs to reach (the internet, the Torritix servers, FTP, SMTP, the
    /// console's REST service) and keeps the last outcome of each check as a ConnectivityResult
    /// </summary>
    public class NetworkValidation
    {
        #region Fields
        /// <summary>
        /// Static, so checks running on different instances still take turns at the
        /// read-then-update in SaveResult.
        /// </summary>
        private static object ourResultLock = new object();
        #endregion

        #region Validations
        public void InternetConnectivityValidation()
        {
            string message;
            // Any response that HttpWebRequest does not raise as an error status counts as
            // success; the body is not inspected.
            bool isSuccessful = GetUrl(ConfigurationManager.AppSettings["TestInternetURL"], out message) != null;
            SaveResult(NetworkValidationType.InternetConnectivity, isSuccessful, message);
        }

        /// <summary>
        /// Checks that the Torritix server answers and, unless justPingServer, that it knows the client id
        /// </summary>
        public void SupportAssistServerValidation(bool justPingServer)
        {
            string message;
            string serverUrl = Settings.GetInstance().PhoneHomeURL;
            bool isSuccessful = GetUrl(serverUrl, out message) != null;
            // The registration query runs only after a successful ping; otherwise the ping's
            // message is saved.
            if (isSuccessful && !justPingServer)
            {
                string clientId = Settings.GetInstance().ID;
                // The client id is escaped so it stays one query value. The path is appended with
                // no separator of its own, so PhoneHomeURL is expected to end with one.
                string answer = GetUrl(serverUrl + "Registration?clientId=" + Uri.EscapeDataString(clientId), out message);
                try
                {
                    // The answer must be XML whose trimmed element text parses as a bool, such as
                    // <r>true</r>. Other text throws and is saved as a failure below. A null
                    // answer keeps GetUrl's message.
                    isSuccessful = answer != null && bool.Parse(XElement.Parse(answer).Value.Trim());
                    if (answer != null)
                    {
                        message = string.Format("The client id '{0}' is {1}registered with {2}", clientId, isSuccessful ? string.Empty : "not ", serverUrl);
                    }
                }
                catch (Exception ex)
                {
                    isSuccessful = false;
                    message = string.Format("{0} gave no registration status: {1}", serverUrl, ex.Message);
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                }
            }
            SaveResult(NetworkValidationType.SupportAssistServer, isSuccessful, message);
        }

        public void UploadServerValidation()
        {
            string message;
            bool isSuccessful = GetUrl(ConfigurationManager.AppSettings["UploadURL"], out message) != null;
            SaveResult(NetworkValidationType.UploadFileServer, isSuccessful, message);
        }

        /// <summary>
        /// Lists the FTP site's folder as an anonymous user
        /// </summary>
        public void FtpValidation()
        {
            string url = ConfigurationManager.AppSettings["FtpURL"];
            try
            {
                // A URL that does not create an FtpWebRequest fails this cast, which is caught and
                // saved as a failure.
                var request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential("anonymous", "anonymous@");
                request.Timeout = GetTimeout();
                using (var response = (FtpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // The listing is read to the end so the transfer completes; its content is not
                    // checked.
                    reader.ReadToEnd();
                    SaveResult(NetworkValidationType.TorritixFTPSite, true, string.Format("{0} was listed: {1}", url, response.StatusDescription.Trim()));
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("{0} could not be listed: {1}", url, ex.Message);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                SaveResult(NetworkValidationType.TorritixFTPSite, false, message);
            }
        }

        /// <summary>
        /// Checks that the saved SMTP server greets with 220
        /// </summary>
        public void SmtpValidation()
        {
            // Used only in messages; the connection takes the domain and the port separately.
            string server = string.Format("{0}:{1}", ApplicationSettings.SmtpDomain, ApplicationSettings.SmtpPortNumber);
            try
            {
                int timeout = GetTimeout();
                using (var client = new TcpClient())
                {
                    // ConnectAsync with Wait bounds the connect time. A refused connect surfaces
                    // from Wait as an AggregateException, which is why the catch reports the inner
                    // exception's message.
                    if (!client.ConnectAsync(ApplicationSettings.SmtpDomain, Convert.ToInt32(ApplicationSettings.SmtpPortNumber)).Wait(timeout))
                    {
                        throw new TimeoutException("no connection within " + timeout + " ms");
                    }
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = timeout;
                    stream.WriteTimeout = timeout;
                    var reader = new StreamReader(stream);
                    // An SMTP server sends a greeting line first. Null at end of stream becomes
                    // empty and fails the 220 check.
                    string greeting = reader.ReadLine() ?? string.Empty;
                    var writer = new StreamWriter(stream) { NewLine = "\r\n" };
                    // SMTP lines end in CRLF, hence the NewLine above. The reply to QUIT is not
                    // read.
                    writer.WriteLine("QUIT");
                    writer.Flush();
                    // 220 is the SMTP service-ready code: "220 mail ready" passes and "554 busy"
                    // fails.
                    bool isSuccessful = greeting.StartsWith("220");
                    SaveResult(NetworkValidationType.SMTPConfiguration, isSuccessful, string.Format("The SMTP server {0} {1}: {2}", server, isSuccessful ? "answered" : "did not greet", greeting));
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("The SMTP server {0} did not answer: {1}", server, (ex.InnerException ?? ex).Message);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                SaveResult(NetworkValidationType.SMTPConfiguration, false, message);
            }
        }

        /// <summary>
        /// Checks that the console takes the saved system credentials for an administrator's
        /// </summary>
        public void ValidateSystemCredentials()
        {
            try
            {
                SystemCredentialUserType userType = ConsoleConnector.Connector.GetSystemCredentialUserType(ApplicationSettings.UserName, ApplicationSettings.Password);
                // Only the three administrator kinds pass. Any other user type is saved as a
                // failure, with the type named in the message.
                bool isSuccessful = userType == SystemCredentialUserType.Administrator
                    || userType == SystemCredentialUserType.OverridenAdministrator
                    || userType == SystemCredentialUserType.OverridenByDomainAdministrator;
                SaveResult(NetworkValidationType.CredentialCheckRESTAPI, isSuccessful, string.Format("The console's REST service takes the system credentials of '{0}' as {1}", ApplicationSettings.UserName, userType));
            }
            catch (Exception ex)
            {
                string message = string.Format("The system credentials could not be checked with the console's REST service: {0}", ex.Message);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                SaveResult(NetworkValidationType.CredentialCheckRESTAPI, false, message);
            }
        }
        #endregion

        #region Results
        /// <summary>
        /// One entry per validation type that has been saved at least once; types never run are
        /// absent.
        /// </summary>
        public List<ConnectivityResult> GetNetworkValidationTestResults()
        {
            return PersistenceManager.GetInstance().Get<ConnectivityResult>();
        }

        /// <summary>
        /// Stores the outcome of one validation, in place of that type's last one (its LastNotifiedOn stays)
        /// </summary>
        public static void SaveResult(NetworkValidationType validationType, bool isSuccessful, string message)
        {
            lock (ourResultLock)
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                string typeName = validationType.ToString();
                // Looked up by the enum name. A type never saved before starts a new result, which
                // goes to the same Update call.
                ConnectivityResult result = pm.Get<ConnectivityResult>().FirstOrDefault(item => item.ValidationType == typeName)
                    ?? new ConnectivityResult() { ValidationType = typeName };
                result.IsSuccessful = isSuccessful;
                result.Message = message;
                // Local time of this run, replaced on every save.
                result.TestedOn = DateTime.Now;
                pm.Update<ConnectivityResult>(result);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// appSetting NetworkValidationTimeoutInMinutes in milliseconds
        /// </summary>
        private static int GetTimeout()
        {
            // For example, a setting of 2 gives 2 * 60 * 1000 = 120000 ms. A missing setting
            // converts to 0.
            return Convert.ToInt32(ConfigurationManager.AppSettings["NetworkValidationTimeoutInMinutes"]) * 60 * 1000;
        }

        /// <summary>
        /// GETs the url; the answer's text, or null when it did not answer with success
        /// </summary>
        private string GetUrl(string url, out string message)
        {
            try
            {
                // No method is set, so the request is a GET.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = GetTimeout();
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    message = string.Format("{0} answered {1} {2}", url, (int)response.StatusCode, response.StatusDescription);
                    // An empty body is returned as an empty string and still counts as success,
                    // since only null marks a failure.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Covers bad URLs, timeouts and error statuses, which GetResponse raises as
                // WebException.
                message = string.Format("{0} did not answer: {1}", url, ex.Message);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                return null;
            }
        }
        #endregion
    }
}
