using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Linq;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;
using ContactUserType = Torritix.Services.PHome.Objects.Serviceable.UserType;

namespace Torritix.Services.PHome.ETorritixAPIManager
{
    /// <summary>
    /// The client of the Torritix server at Settings.PhoneHomeURL: registration, contact updates,
    /// deregistration and entitlement. Its requests go through WebRequest.DefaultWebProxy, which the
    /// service's proxy settings set. Also keeps whether the plug-in is in maintenance mode.
    /// </summary>
    public class AlertManager
    {
        #region Fields
        private const string UNKNOWN_ENTITLEMENT = "Unknown";
        private static object ourEventStormLock = new object();
        private static bool ourInEventStormMaintenanceMode;
        private static DateTime ourEventStormMaintenanceModeSetOn;
        #endregion

        public static AlertManager Instance { get; } = new AlertManager();

        #region Maintenance mode
        /// <summary>
        /// Maintenance mode the user set, kept in Settings.MaintenanceMode
        /// </summary>
        public static bool InManualMaintenanceMode
        {
            get { return Settings.GetInstance().MaintenanceMode; }
            set { Settings.GetInstance().MaintenanceMode = value; }
        }

        /// <summary>
        /// Maintenance mode set on an event storm; remembers when it was set
        /// </summary>
        public static bool InEventStormMaintenanceMode
        {
            get
            {
                lock (ourEventStormLock)
                {
                    return ourInEventStormMaintenanceMode;
                }
            }
            set
            {
                lock (ourEventStormLock)
                {
                    ourInEventStormMaintenanceMode = value;
                    ourEventStormMaintenanceModeSetOn = DateTime.Now;
                }
            }
        }

        public static bool InMaintenanceMode
        {
            get { return InManualMaintenanceMode || InEventStormMaintenanceMode; }
        }

        /// <summary>
        /// True when event storm maintenance mode was set longer ago than appSetting EventStormMaintenanceModeHours
        /// </summary>
        public static bool ShouldExitEventStormMaintenanceMode()
        {
            lock (ourEventStormLock)
            {
                double hours = double.Parse(ConfigurationManager.AppSettings["EventStormMaintenanceModeHours"]);
                return ourInEventStormMaintenanceMode && DateTime.Now - ourEventStormMaintenanceModeSetOn > TimeSpan.FromHours(hours);
            }
        }
        #endregion

        #region Registration
        /// <summary>
        /// Registers the default group's contacts with the server and keeps the client id it gives in
        /// Settings.ID; false when the server refuses or does not answer
        /// </summary>
        public bool RegisterWithServer()
        {
            try
            {
                XElement answer = XElement.Parse(Send("POST", "Register", Serialize(GetDefaultCustomerData())));
                string clientId = (string)answer.Element("ClientId");
                Settings.GetInstance().ID = clientId;
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Registered with the server, client id " + clientId);
                return true;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Registration with the server failed: " + GetReason(ex));
                return false;
            }
        }

        /// <summary>
        /// Registers again and replaces the client id in Settings.ID
        /// </summary>
        public bool GetNewClientID()
        {
            return RegisterWithServer();
        }

        /// <summary>
        /// Tells the server to drop the client id in Settings.ID, then clears it
        /// </summary>
        public void DeregisterClientId(string message, string status)
        {
            string clientId = Settings.GetInstance().ID;
            try
            {
                Send("POST", string.Format("Deregister?clientId={0}&message={1}&status={2}", Uri.EscapeDataString(clientId),
                    Uri.EscapeDataString(message ?? string.Empty), Uri.EscapeDataString(status ?? string.Empty)), new byte[0]);
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Deregistered client id " + clientId);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Deregistration of client id " + clientId + " failed: " + GetReason(ex));
            }
            Settings.GetInstance().ID = string.Empty;
        }
        #endregion

        #region Contact
        /// <summary>
        /// Sends the contacts for the client id in Settings.ID; the server's answer (Code 0 = accepted),
        /// null when it does not answer
        /// </summary>
        public ReturnMessagingType SendContactInfoToServer(CustomerHeaderType customer)
        {
            try
            {
                XElement answer = XElement.Parse(Send("POST", "Contact?clientId=" + Uri.EscapeDataString(Settings.GetInstance().ID), Serialize(customer)));
                return new ReturnMessagingType()
                {
                    Code = (int)answer.Element("Code"),
                    Message = (string)answer.Element("Message")
                };
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Sending the contact info to the server failed: " + GetReason(ex));
                return null;
            }
        }

        /// <summary>
        /// The default group's contacts and address with the company, country and language of ApplicationSettings
        /// </summary>
        public CustomerHeaderType GetDefaultCustomerData()
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            ShippingAddressDetails address = pm.GetDefaultAddress(1);
            return new CustomerHeaderType()
            {
                CompanyName = ApplicationSettings.CompanyName,
                CountryCodeISO = ApplicationSettings.Country,
                PrimaryContact = ToContactType(pm.GetDefaultContact(ContactUserType.Primary, 1)),
                SecondaryContact = ToContactType(pm.GetDefaultContact(ContactUserType.Secondary, 1)),
                ShippingContact = address == null ? null : new AddressType()
                {
                    AddressLine1 = address.Address1,
                    AddressLine2 = address.Address2,
                    AddressLine3 = address.Address3,
                    City = address.City,
                    State = address.State,
                    Zip = address.Zip,
                    Country = address.Country
                }
            };
        }

        private static ContactType ToContactType(ContactInformation contact)
        {
            if (contact == null)
            {
                return null;
            }
            return new ContactType()
            {
                FirstName = contact.FirstName,
                LastName = contact.LastName,
                EmailAddress = contact.EmailAddress,
                PhoneNumber1 = contact.PhoneNumber,
                PhoneNumber2 = contact.AlternatePhoneNumber,
                Country = ApplicationSettings.Country,
                PreferLanguage = ApplicationSettings.PreferredLanguage,
                PreferContactMethod = contact.PreferredContactMethod,
                PreferContactTimeframe = contact.PreferredContactTimeFrame,
                TimeZone = contact.PreferredContactTimeZone
            };
        }
        #endregion

        #region Entitlement
        /// <summary>
        /// The server's EntitlementType name for the service tag, "Unknown" when it does not answer
        /// </summary>
        public string GetEntitlement(string serviceTag)
        {
            try
            {
                return XElement.Parse(Send("GET", "Entitlement?serviceTag=" + Uri.EscapeDataString(serviceTag), null)).Value;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Getting the entitlement of " + serviceTag + " failed: " + GetReason(ex));
                return UNKNOWN_ENTITLEMENT;
            }
        }
        #endregion

        #region Requests
        // Query values are escaped with Uri.EscapeDataString, not HttpUtility.UrlEncode: under Mono the latter
        // loads System.Web's configuration system, after which ConfigurationManager.AppSettings reads as empty.

        /// <summary>
        /// Sends a request to the server (a relative address under PhoneHomeURL) and returns the answer's text;
        /// a status other than 2xx throws a WebException
        /// </summary>
        private string Send(string method, string relativeUrl, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Settings.GetInstance().PhoneHomeURL), relativeUrl));
            request.Method = method;
            if (body != null)
            {
                request.ContentType = "text/xml; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] Serialize(CustomerHeaderType customer)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(CustomerHeaderType)).WriteObject(stream, customer);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The server's reason for a refusal, else the exception's message
        /// </summary>
        private static string GetReason(Exception ex)
        {
            WebException webException = ex as WebException;
            if (webException != null && webException.Response != null)
            {
                using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
                {
                    return string.Format("{0} {1}", (int)((HttpWebResponse)webException.Response).StatusCode, reader.ReadToEnd());
                }
            }
            return ex.Message;
        }
        #endregion
    }
}
