using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;
using PhoneHomeCapability;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Setting;
using Torritix.Services.PHome.SharedLibrary;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;

namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    /// <summary>
    /// The client of the console's REST service at appSetting OMEServiceURL. Every request carries
    /// HTTP basic credentials: the ones being tested, else the saved system credentials; each call
    /// made with the saved ones stores its outcome as the CredentialCheckRESTAPI connectivity result.
    /// </summary>
    public class ConsoleConnector : IConnector
    {
        #region Fields
        private const string CURRENT_USER = "CurrentUser";
        private const string DEVICES = "Devices";
        private const string USER_PERMISSIONS = "Users/{0}/Permissions";
        #endregion

        #region Singleton
        public static IConnector Connector { get; } = new ConsoleConnector();

        private ConsoleConnector()
        {
        }
        #endregion

        #region IConnector
        /// <summary>
        /// The devices the console manages, asked with the saved system credentials
        /// </summary>
        public List<PhoneHomeAssetsResult> GetPhoneHomeAssets()
        {
            XElement devices = GetWithSavedCredentials(DEVICES);
            return devices.Elements("Device").Select(device => new PhoneHomeAssetsResult()
            {
                DeviceId = (int)device.Attribute("DeviceId"),
                ServiceTag = (string)device.Attribute("ServiceTag"),
                DeviceName = (string)device.Attribute("DeviceName"),
                DeviceType = (string)device.Attribute("DeviceType"),
                DeviceTypeId = (int)device.Attribute("DeviceTypeId"),
                Model = (string)device.Attribute("Model"),
                OS = (string)device.Attribute("OS"),
                OSRevision = (string)device.Attribute("OSRevision"),
                isIDrac = (bool)device.Attribute("IsIDrac")
            }).ToList();
        }

        /// <summary>
        /// What the console makes of the given credentials: UnableToAccess when it refuses them,
        /// None when it does not answer, else the role it names
        /// </summary>
        public SystemCredentialUserType GetSystemCredentialUserType(string userName, SecureString password)
        {
            try
            {
                XElement user = Get(CURRENT_USER, userName, password);
                return (SystemCredentialUserType)Enum.Parse(typeof(SystemCredentialUserType), (string)user.Element("Role"));
            }
            catch (Exception ex)
            {
                if (ReadStatusCode(ex as WebException) == HttpStatusCode.Unauthorized)
                {
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("The console refused the credentials of {0}.", userName));
                    return SystemCredentialUserType.UnableToAccess;
                }
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("No usable answer from the console for the credentials of {0}: {1}", userName, ex.Message));
                return SystemCredentialUserType.None;
            }
        }

        /// <summary>
        /// The permission ids the console grants the user with that SID, asked with the saved system credentials
        /// </summary>
        public IEnumerable<int> GetUserPermissionsBySid(string sid)
        {
            XElement permissions = GetWithSavedCredentials(string.Format(USER_PERMISSIONS, Uri.EscapeDataString(sid ?? string.Empty)));
            return permissions.Elements("Permission").Select(permission => (int)permission).ToList();
        }
        #endregion

        #region Requests
        /// <summary>
        /// Asks the console with the saved system credentials and stores the outcome; a failure is
        /// logged and thrown to the caller
        /// </summary>
        private XElement GetWithSavedCredentials(string resource)
        {
            XElement answer;
            try
            {
                answer = Get(resource, ApplicationSettings.UserName, ApplicationSettings.Password);
            }
            catch (Exception ex)
            {
                HttpStatusCode? status = ReadStatusCode(ex as WebException);
                string message = status.HasValue
                    ? string.Format("The console's REST service answered {0} ({1}) to {2} with the saved system credentials.", (int)status.Value, status.Value, resource)
                    : string.Format("The console's REST service did not answer {0}: {1}", resource, ex.Message);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, message);
                NetworkValidation.SaveResult(NetworkValidationType.CredentialCheckRESTAPI, false, message);
                throw;
            }
            NetworkValidation.SaveResult(NetworkValidationType.CredentialCheckRESTAPI, true, string.Format("The console's REST service answered {0} with the saved system credentials.", resource));
            return answer;
        }

        /// <summary>
        /// GET {OMEServiceURL}{resource} with basic credentials, sent with the first request; the
        /// answer's root element
        /// </summary>
        private static XElement Get(string resource, string userName, SecureString password)
        {
            var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["OMEServiceURL"] + resource);
            request.Method = "GET";
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName, password.ConvertSecureStringToString())));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + token;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// The HTTP status the console answered with, or null when it did not answer; closes the answer
        /// </summary>
        private static HttpStatusCode? ReadStatusCode(WebException ex)
        {
            var response = ex == null ? null : ex.Response as HttpWebResponse;
            if (response == null)
            {
                return null;
            }
            using (response)
            {
                return response.StatusCode;
            }
        }
        #endregion
    }
}
