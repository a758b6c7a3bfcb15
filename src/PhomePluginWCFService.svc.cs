/*
 * Exposes the plugin's WCF service. One shared instance answers UI calls that read and write
 * settings, contacts, proxy and SMTP configuration, device credentials, device groups and grid
 * data. Almost every call goes through the PersistenceManager singleton, the Settings and
 * ApplicationSettings stores, or the AlertManager, and most public methods pass any exception to
 * LogWCFServiceError before rethrowing it or turning it into a failed result object. Long-running
 * work such as diagnostics, inventory, schedule changes, auto update and device validation is not
 * done here: it is handed off through BeginInvoke, either to the first subscriber of one of the
 * Trigger events or to DeviceValidation. Proxy and SMTP changes are checked live before they are
 * saved, and a proxy that passes its check is applied process-wide.
 */
using Torritix.Services.Ph.Ome.ConnectorManager;
using EdellAPIManager = Torritix.Services.PHome.ETorritixAPIManager;
using ContactUserType = Torritix.Services.PHome.Objects.Serviceable.UserType;
using Torritix.Services.Ph.Ome.DeviceFiltering;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.Ph.Ome.PhomePluginWCFService.Enums;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Common.Enums;
using Torritix.Services.PHome.EmailManager;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;
using Torritix.Services.PHome.SharedLibrary;
using Torritix.Services.PHome.Setting;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Runtime.CompilerServices;
namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF send every client call to one service object, so
    /// instance state such as myAlertManager and the Trigger event subscriptions is shared by all
    /// callers and by concurrent calls. MaxItemsInObjectGraph is raised to Int32.MaxValue so that
    /// large replies, such as lists of every device or every case overview, are not rejected by the
    /// serializer's object-count limit.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, MaxItemsInObjectGraph = Int32.MaxValue)]
    public class PhomePluginWCFService : IPhomePluginWCFService
    {
        /// <summary>
        /// Guards the one-time creation of ourInstance in the Instance getter. It is a separate
        /// object from the two counter locks, so building the singleton never waits on
        /// progress-counter updates and the reverse.
        /// </summary>
        private static object ourInstanceLock = new object();
        /// <summary>
        /// Permission value that GetUserType looks for in the list the console connector returns
        /// for a user SID. Whether this value is present is the only thing that decides between
        /// AdminUser and NormalUser.
        /// </summary>
        private const int SUPPORTASSIST_ADMIN = 115;
        private const int IDRAC_DEVICE_TYPE_ID = 4;
        /// <summary>
        /// The only instance of our class variable
        /// </summary>
        private static PhomePluginWCFService ourInstance;
        /// <summary>
        /// Source of the device type names that GetSupportedDeviceTypes returns. It is captured
        /// once, when the class is first initialised.
        /// </summary>
        private static DeviceFilter ourDeviceFilter = DeviceFilter.Instance;
        /// <summary>
        /// Cached Settings object that many methods read and write: client ID, version, the
        /// fresh-install flag, the diagnostics and inventory switches, PII filtering and the log
        /// directory. Some methods call Settings.GetInstance() directly instead of using this
        /// field.
        /// </summary>
        private static Settings ourSettings = Settings.GetInstance();
        /// <summary>
        /// Shared logger. Every informational entry and every error entry from this class,
        /// including those written by LogWCFServiceError, goes through it.
        /// </summary>
        private static Logger ourLogger = Logger.GetInstance();
        /// <summary>
        /// Set once in the constructor and used for server registration, deregistration and sending
        /// contact data to the server. Static AlertManager members, such as the maintenance-mode
        /// flags, are reached through the type and not through this field.
        /// </summary>
        private EdellAPIManager.AlertManager myAlertManager;
        /// <summary>
        /// Pre-fetch progress: the number of assets already queried. It is only read or written
        /// through QueriedAssets, under ourQueriedAssetsLock.
        /// </summary>
        private static int ourQueriedAssets = 0;
        private static object ourQueriedAssetsLock = new object();
        /// <summary>
        /// Pre-fetch progress: the total number of assets expected. It is only read or written
        /// through TotalAssets, under ourTotalAssetsLock.
        /// </summary>
        private static int ourTotalAssets = 0;
        private static object ourTotalAssetsLock = new object();
        private readonly Guid ClientGuid = new Guid("73BBFD11-4A19-49A9-B077-D469B83D1876");

        /// <summary>
        ///  A private constructor to prevent external instantiations
        /// </summary>
        private PhomePluginWCFService()
        {
            // The constructor is private so that the only instance comes from the Instance
            // property. Its single job is to bind the AlertManager singleton for the instance
            // methods below.
            myAlertManager = EdellAPIManager.AlertManager.Instance;
        }

        /// <summary>
        /// Returns the version string from Settings. Like most public calls here, any exception is
        /// logged with the method name and then rethrown to the WCF caller, so the client still
        /// sees the failure.
        /// </summary>
        public string GetVersionNumber()
        {
            try
            {
                return Settings.GetInstance().Version;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Hooks for the hosting process. The service never runs scheduled diagnostics,
        /// log-frequency changes, diagnostics jobs, inventory or auto update itself. It raises
        /// these events through BeginInvoke and only on the first subscriber in each invocation
        /// list, so further subscribers are never called from this class.
        /// </summary>
        public event EventHandler TriggerScheduledDiags;
        public event EventHandler TriggerLogFrequency;
        public event EventHandler TriggerRunDiagnosticsJob;
        public event EventHandler TriggerGetInventoryJob;
        public event EventHandler TriggerAutoUpdateExe;

        #region IPhomePluginWCFService Members

        /// <summary>
        /// Returns the client ID from Settings and logs it at Info level. An empty value is what
        /// UpdateCustomerInfo and UpdateGroupContactDetails treat as not yet registered, which
        /// sends them down the first-registration path.
        /// </summary>
        public string GetClientId()
        {
            try
            {
                var id = ourSettings.ID;
                ourLogger.LogEvent(this.GetType().Name, LogLevel.Info, "Getting Client Id: " + id);
                return id;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Passes the caller's message to AlertManager.DeregisterClientId together with the fixed
        /// status text "Ok". Nothing local is changed by this method.
        /// </summary>
        public void DeRegisterClient(string message)
        {
            try
            {
                myAlertManager.DeregisterClientId(message, "Ok");
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Sends one GET to the TestURL app setting through the process default proxy and returns
        /// true only for HTTP 200. HttpWebRequest.GetResponse throws WebException for failed
        /// connections and for HTTP error statuses, and those exceptions are logged and rethrown
        /// here rather than returned as false.
        /// </summary>
        public bool CheckConnectivity()
        {
            try
            {
                bool connectStatus = false;
                HttpWebResponse myWebResponse = null;
                string url = ConfigurationManager.AppSettings["TestURL"];

                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "TestURL=" + url);
                // WebRequest.Create throws when TestURL is missing (null) or is not a valid URI.
                // The catch below then logs the exception and rethrows it.
                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(url);

                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Waiting for Response from testurl.");
                myWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Code=" + myWebResponse.StatusCode);
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Description=" + myWebResponse.StatusDescription);

                if (myWebResponse != null && myWebResponse.StatusCode == HttpStatusCode.OK)
                    connectStatus = true;
                // Closing the response returns its connection to the pool. This line is reached
                // only when GetResponse returned without throwing.
                myWebResponse.Close();

                return connectStatus;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Same probe as CheckConnectivity, but sent to TestInternetURL. Any failure, including an
        /// error status that makes GetResponse throw, is logged and turned into false instead of an
        /// exception.
        /// </summary>
        public bool CheckOnlyInternetConnectivity()
        {
            try
            {
                bool connectStatus = false;
                HttpWebResponse myWebResponse = null;
                string url = ConfigurationManager.AppSettings["TestInternetURL"];
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "TestInternetURL=" + url);
                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(url);
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Waiting for Response from TestInternetURL.");
                myWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Code=" + myWebResponse.StatusCode);
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Description=" + myWebResponse.StatusDescription);

                if (myWebResponse != null && myWebResponse.StatusCode == HttpStatusCode.OK)
                    connectStatus = true;
                myWebResponse.Close();

                return connectStatus;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return false; // returning false as EULA will not be shown side by side if preference is saved properly if its failed to connect to internet
            }
        }

        /// <summary>
        /// The fresh-install flag is stored as a string, and only the exact text "1" counts as
        /// true; null, "0" or any other value gives false. UpdateSystemCredential writes "0" once
        /// it has saved administrator credentials.
        /// </summary>
        public bool IsFreshInstall()
        {
            try
            {
                return ourSettings.IsFreshInstall == "1";
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the first-time dialog flag. UpdateSystemCredential clears it once it accepts
        /// administrator credentials.
        /// </summary>
        public bool ShowFirstTimeSetupDialog()
        {
            try
            {
                return ApplicationSettings.ShowFirstTimeDialog;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        #region //WCF Methods for Pre-fetching data

        /// <summary>
        /// Builds the snapshot from three separate reads: the IsPreFetching setting and the two
        /// locked counters. Each counter is read under its own lock, so the two can come from
        /// slightly different moments; for example, QueriedAssets may be 12 while TotalAssets has
        /// just moved from 40 to 45.
        /// </summary>
        public PreFetchStatus GetPreFetchStatus()
        {
            try
            {
                return new PreFetchStatus()
                {
                    IsPreFetching = Settings.GetInstance().IsPreFetching,
                    QueriedAssets = PhomePluginWCFService.QueriedAssets,
                    TotalAssets = PhomePluginWCFService.TotalAssets
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        #endregion //WCF Methods for Pre-fetching data

        #region //WCF Methods for Showing Grid Data

        #region Grid For all Devices

        /// <summary>
        /// Builds one grid row for each stored AssetOverview that either has a case or has an
        /// entitlement worth showing. Assets that match none of the three branches below are left
        /// out. Any exception aborts the whole list: it is logged and rethrown, so callers never
        /// receive a partial result.
        /// </summary>
        public List<CaseOverview> GetAllCaseOverviews()
        {
            Logger.GetInstance().LogEvent(this.GetType().Name, LogLevel.Info, "Invoked WCF GetCaseOverviews for all service tags...");
            List<CaseOverview> res = new List<CaseOverview>();
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                List<AssetOverview> dbAssets = pm.Get<AssetOverview>();

                foreach (AssetOverview dbAsset in dbAssets)
                {
                    bool isEntitlementEnumValid = true;
                    EntitlementType warrantyStatus = EntitlementType.Unknown;
                    // If the WarrantyStatus text does not name an EntitlementType member, TryParse
                    // returns false and leaves warrantyStatus at the enum's default value.
                    // isEntitlementEnumValid records the outcome so that the no-warranty branch
                    // fires only on a real parse.
                    isEntitlementEnumValid = Enum.TryParse<EntitlementType>(dbAsset.WarrantyStatus, out warrantyStatus);
                    CaseStatusType caseStatus = CaseStatusType.PROACTIVE;
                    // A missing or unparseable case status falls back to PROACTIVE. In the third
                    // branch, PROACTIVE produces the NoLogsAndCaseIsNotCreatedYet progress detail.
                    if (!Enum.TryParse<CaseStatusType>(dbAsset.CaseStatus, out caseStatus))
                    {
                        caseStatus = CaseStatusType.PROACTIVE;
                    }
                    // Branch order matters because the first match wins. A stored case ID shows
                    // the asset with its stored case data. Otherwise a parsed NoWarranty,
                    // ExpiredWarranty or InvalidServiceTag entitlement gives a row with empty case
                    // fields and NoCase. Example: CaseId "C1" lands here whatever the warranty is,
                    // while an empty CaseId with WarrantyStatus "ExpiredWarranty" falls through to
                    // the second branch.
                    if (!string.IsNullOrEmpty(dbAsset.CaseId) || warrantyStatus == EntitlementType.BasicSupport)//for basic support case id will be empty but we still want to show
                    {
                        CaseStatus caseOverviewCaseStatus = CaseStatus.NoCase;
                        // TryParse always writes its out argument, so a failed parse leaves
                        // caseOverviewCaseStatus at the enum's default value rather than at the
                        // NoCase initialiser.
                        Enum.TryParse<CaseStatus>(dbAsset.CaseOverviewCaseStatus, out caseOverviewCaseStatus);
                        res.Add(new CaseOverview()
                        {
                            ServiceTag = dbAsset.ServiceTag ?? string.Empty,
                            DeviceType = new Ph.Ome.PhomePluginWCFService.DeviceType() { Name = dbAsset.DeviceType, DisplayValue = dbAsset.DeviceType },
                            CaseId = dbAsset.CaseId ?? string.Empty,
                            CaseCreationDate = dbAsset.CaseCreationDate ?? DateTime.MinValue,
                            CaseStatus = caseOverviewCaseStatus,
                            CaseTitle = dbAsset.CaseTitle ?? string.Empty,
                            ProgressDetail = dbAsset.DiagnosticStatus == null ? string.Empty : dbAsset.DiagnosticStatus,
                            Entitlement = warrantyStatus
                        });
                    }
                    else if (isEntitlementEnumValid && (warrantyStatus == EntitlementType.NoWarranty || warrantyStatus == EntitlementType.ExpiredWarranty || warrantyStatus == EntitlementType.InvalidServiceTag))
                    {
                        //show proactive case with N/A details
                        res.Add(new CaseOverview()
                        {
                            ServiceTag = dbAsset.ServiceTag ?? string.Empty,
                            DeviceType = new Ph.Ome.PhomePluginWCFService.DeviceType() { Name = dbAsset.DeviceType, DisplayValue = dbAsset.DeviceType },
                            CaseId = string.Empty,
                            CaseCreationDate = DateTime.MinValue,
                            CaseStatus = CaseStatus.NoCase,
                            CaseTitle = string.Empty,
                            ProgressDetail = "",
                            Entitlement = warrantyStatus
                        });
                    }
                    else if (warrantyStatus == EntitlementType.BasicSupport || warrantyStatus == EntitlementType.ProSupport)
                    {
                        // Third branch: entitled assets with no case. Only LOGS_COLLECTED and
                        // PROACTIVE map to a progress text. Any other CaseStatusType leaves
                        // progressDetail empty, and the check below then skips the asset. Example:
                        // ProSupport with CaseStatus "LOGS_COLLECTED" gives
                        // FailedToUploadTheLogsToTorritix.
                        string progressDetail = "";
                        switch (caseStatus)
                        {
                            case CaseStatusType.LOGS_COLLECTED:
                                progressDetail = ProgressDetail.FailedToUploadTheLogsToTorritix.ToString();
                                break;
                            case CaseStatusType.PROACTIVE:
                                progressDetail = ProgressDetail.NoLogsAndCaseIsNotCreatedYet.ToString();
                                break;
                        }
                        if (!string.IsNullOrWhiteSpace(progressDetail))
                        {
                            //show proactive case with N/A details
                            res.Add(new CaseOverview()
                            {
                                ServiceTag = dbAsset.ServiceTag ?? string.Empty,
                                DeviceType = new Ph.Ome.PhomePluginWCFService.DeviceType() { Name = dbAsset.DeviceType, DisplayValue = dbAsset.DeviceType },
                                CaseId = string.Empty,
                                CaseCreationDate = DateTime.MinValue,
                                CaseStatus = CaseStatus.NoCase,
                                CaseTitle = string.Empty,
                                ProgressDetail = progressDetail,
                                Entitlement = warrantyStatus
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }

            // Reached only after every asset has been examined without an exception.
            return res;
        }

        /// <summary>
        /// Wraps each name from the device filter in a DeviceType whose Name and DisplayValue are
        /// the same string. The order follows DeviceFilter.DeviceTypes.
        /// </summary>
        public List<DeviceType> GetSupportedDeviceTypes()
        {
            try
            {
                List<DeviceType> res = new List<DeviceType>();
                foreach (var item in ourDeviceFilter.DeviceTypes)
                {
                    res.Add(new DeviceType() { Name = item, DisplayValue = item });
                }
                return res;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists every ProgressDetail member name. Enum.GetNames returns them sorted by their
        /// underlying values, which gives the grid its filter choices in a stable order.
        /// </summary>
        public List<string> GetProgressDetailOptions()
        {
            try
            {
                List<string> progressDetailOptions = new List<string>();

                foreach (string progressDetail in Enum.GetNames(typeof(ProgressDetail)))
                {
                    progressDetailOptions.Add(progressDetail);
                }
                return progressDetailOptions;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Always returns FailedToUploadTheLogsToTorritix and reads no state.
        /// </summary>
        public ProgressDetail GetProgressDetails()
        {
            try
            {
                return ProgressDetail.FailedToUploadTheLogsToTorritix;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        #endregion

        #region Grid For OMEs

        /// <summary>
        /// Joins stored AssetOverview rows with the console connector's current phone-home assets
        /// by DeviceId, so only devices known to both appear. OS and OS revision come from the
        /// connector; every other field comes from the database. Example: a stored row whose
        /// DeviceId is no longer returned by GetPhoneHomeAssets is dropped from the result.
        /// </summary>
        public List<Device> GetAllSupportedDevices()
        {
            try
            {
                Logger.GetInstance().LogEvent(this.GetType().Name, LogLevel.Info, "Getting list of supported devices...");
                var result = new List<Device>();
                var connector = ConsoleConnector.Connector;
                var assets = connector.GetPhoneHomeAssets();

                var dbAssets = PersistenceManager.GetInstance().Get<AssetOverview>();
                foreach (var dbAsset in dbAssets)
                {
                    // Find is a linear scan and is repeated below for OS and OSRevision, so each
                    // kept device costs three passes over assets. DeviceName is filled from the
                    // stored IP address, and null text fields become empty strings.
                    if (assets.Find(item => item.DeviceId == dbAsset.DeviceId) != null)
                    {
                        result.Add(new Device()
                        {
                            DeviceName = dbAsset.IPAddress ?? string.Empty,
                            DeviceType = new DeviceType() { Name = dbAsset.DeviceType, DisplayValue = dbAsset.DeviceTypeDescription },
                            Model = dbAsset.Model ?? string.Empty,
                            OSName = assets.Find(item => item.DeviceId == dbAsset.DeviceId).OS ?? string.Empty,
                            OSRevision = assets.Find(item => item.DeviceId == dbAsset.DeviceId).OSRevision ?? string.Empty,
                            ServiceTag = dbAsset.ServiceTag ?? string.Empty,
                            CollectionStatus = dbAsset.DiagnosticStatus ?? string.Empty
                        });
                    }
                }
                Logger.GetInstance().LogEvent(this.GetType().Name, LogLevel.Info, string.Format("Retrieved {0} devices.", result.Count));
                return result;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Starts a diagnostics run for one service tag without waiting for it. The status
        /// dictionary returned immediately afterwards is read from the database at that moment, so
        /// it usually shows the state from before the new run makes progress. With no subscriber,
        /// no job starts and only the status is returned.
        /// </summary>
        public Dictionary<string, string> ExecuteRunDiagnosticsJob(string deviceServiceTag)
        {
            try
            {
                if (this.TriggerRunDiagnosticsJob != null)
                {
                    // Only element 0 of the invocation list is called. Delegate.BeginInvoke runs
                    // it on a thread-pool thread with an AssetOverviewEventArgs carrying the tag.
                    // No EndInvoke is called, so the outcome of the handler is not observed here.
                    var eventHandler = TriggerRunDiagnosticsJob.GetInvocationList()[0];
                    eventHandler.BeginInvoke(this, new AssetOverviewEventArgs(deviceServiceTag), null, null);
                }
                return GetCollectionStatus(deviceServiceTag);
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Plain pass-through to PersistenceManager. It has no try/catch, so exceptions reach WCF
        /// without being logged by this class.
        /// </summary>
        public Dictionary<string, string> GetCollectionStatus(string deviceServiceTag)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            return pm.GetCollectionStatus(deviceServiceTag);
        }

        #endregion

        #endregion //WCF Methods for Showing Grid Data

        /// <summary>
        /// gets the saved contact details.
        /// </summary>
        /// <returns><see cref="CustomerHeaderType"/>CustomerHeaderType</returns>
        public CustomerHeaderType GetCustomerInfo()
        {
            try
            {
                var pm = PersistenceManager.GetInstance();


                // Both lookups use group 1 for the global contacts. The four branches below cover
                // every null combination: a missing contact is replaced by a ContactType whose
                // fields are all empty strings. A stored contact's Country and PreferLanguage
                // always come from ApplicationSettings, not from the stored contact.
                ContactInformation primaryContact = pm.GetDefaultContact(ContactUserType.Primary, 1);
                ContactInformation secondaryContact = pm.GetDefaultContact(ContactUserType.Secondary, 1);


                if (primaryContact != null && secondaryContact != null)
                {
                    return new CustomerHeaderType()
                    {
                        CompanyName = ApplicationSettings.CompanyName,
                        PrimaryContact = new ContactType()
                        {
                            FirstName = primaryContact.FirstName,
                            LastName = primaryContact.LastName,
                            EmailAddress = primaryContact.EmailAddress,
                            PhoneNumber1 = primaryContact.PhoneNumber,
                            PhoneNumber2 = primaryContact.AlternatePhoneNumber,
                            Country = ApplicationSettings.Country,
                            PreferLanguage = ApplicationSettings.PreferredLanguage
                        },
                        SecondaryContact = new ContactType()
                        {
                            FirstName = secondaryContact.FirstName,
                            LastName = secondaryContact.LastName,
                            EmailAddress = secondaryContact.EmailAddress,
                            PhoneNumber1 = secondaryContact.PhoneNumber,
                            PhoneNumber2 = secondaryContact.AlternatePhoneNumber,
                            Country = ApplicationSettings.Country,
                            PreferLanguage = ApplicationSettings.PreferredLanguage
                        },
                    };
                }
                else if (primaryContact != null && secondaryContact == null)
                {
                    return new CustomerHeaderType()
                    {
                        CompanyName = ApplicationSettings.CompanyName,
                        PrimaryContact = new ContactType()
                        {
                            FirstName = primaryContact.FirstName,
                            LastName = primaryContact.LastName,
                            EmailAddress = primaryContact.EmailAddress,
                            PhoneNumber1 = primaryContact.PhoneNumber,
                            PhoneNumber2 = primaryContact.AlternatePhoneNumber,
                            Country = ApplicationSettings.Country,
                            PreferLanguage = ApplicationSettings.PreferredLanguage
                        },
                        SecondaryContact = new ContactType()
                        {
                            FirstName = "",
                            LastName = "",
                            EmailAddress = "",
                            PhoneNumber1 = "",
                            PhoneNumber2 = "",
                            Country = "",
                            PreferLanguage = ""
                        },
                    };
                }
                else if (primaryContact == null && secondaryContact != null)
                {
                    return new CustomerHeaderType()
                    {
                        CompanyName = ApplicationSettings.CompanyName,
                        PrimaryContact = new ContactType()
                        {
                            FirstName = "",
                            LastName = "",
                            EmailAddress = "",
                            PhoneNumber1 = "",
                            PhoneNumber2 = "",
                            Country = "",
                            PreferLanguage = ""
                        },
                        SecondaryContact = new ContactType()
                        {
                            FirstName = secondaryContact.FirstName,
                            LastName = secondaryContact.LastName,
                            EmailAddress = secondaryContact.EmailAddress,
                            PhoneNumber1 = secondaryContact.PhoneNumber,
                            PhoneNumber2 = secondaryContact.AlternatePhoneNumber,
                            Country = ApplicationSettings.Country,
                            PreferLanguage = ApplicationSettings.PreferredLanguage
                        },
                    };
                }
                else
                {
                    // With neither contact stored, CompanyName is not set at all. The other three
                    // branches always copy ApplicationSettings.CompanyName.
                    return new CustomerHeaderType()
                    {
                        PrimaryContact = new ContactType() { FirstName = "", LastName = "", EmailAddress = "", PhoneNumber1 = "", PhoneNumber2 = "", Country = "", PreferLanguage = "" },
                        SecondaryContact = new ContactType() { FirstName = "", LastName = "", EmailAddress = "", PhoneNumber1 = "", PhoneNumber2 = "", Country = "", PreferLanguage = "" }
                    };
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the proxy settings.
        /// </summary>
        /// <returns><see cref="Proxy"/>Proxy</returns>
        public Proxy GetProxySettings()
        {
            try
            {
                // The stored password is never returned here. The caller gets a ten-asterisk mask
                // when authentication is on or a user name is stored, and an empty string
                // otherwise. UpdateProxySettings keeps the stored password unless PasswordModified
                // is set, so sending the mask back does not overwrite the real password.
                return new Proxy()
                {
                    Password = (ApplicationSettings.UseProxyAuthentication || !string.IsNullOrEmpty(ApplicationSettings.ProxyUserName)) ? "**********" : string.Empty,
                    PortNumber = ApplicationSettings.ProxyPortNumber,
                    ServerAddress = ApplicationSettings.ProxyServerAddress,
                    UseProxySettings = ApplicationSettings.UseProxySettings,
                    UserName = ApplicationSettings.ProxyUserName,
                    UseProxyAuthentication = ApplicationSettings.UseProxyAuthentication
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike GetProxySettings, this converts the stored SecureString password back to plain
        /// text, so callers receive working credentials to build their own connection.
        /// </summary>
        public Proxy GetProxySettingsForConnection()
        {
            try
            {
                return new Proxy
                {
                    Password = ApplicationSettings.ProxyPassword.ConvertSecureStringToString(),
                    PortNumber = ApplicationSettings.ProxyPortNumber,
                    ServerAddress = ApplicationSettings.ProxyServerAddress,
                    UseProxyAuthentication = ApplicationSettings.UseProxyAuthentication,
                    UseProxySettings = ApplicationSettings.UseProxySettings,
                    UserName = ApplicationSettings.ProxyUserName
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Tests the requested proxy first and saves it only when the test succeeds. A successful
        /// test has already made the proxy the process-wide default through configureProxy and
        /// applyProxy, so saving brings the stored settings in line with what is active. Exceptions
        /// from the inner block become an ErrorWhileUpdatingProxy result with the exception
        /// message, instead of propagating.
        /// </summary>
        public ProxyTestResult UpdateProxySettings(Proxy proxy)
        {
            try
            {
                ProxyTestResult result = null;
                try
                {
                    bool toBeSaved = false;
                    bool proxyWasInUse = ApplicationSettings.UseProxySettings;
                    bool proxyWillInUse = proxy.UseProxySettings;
                    result = TestInternetConnectivity(proxy);
                    if (result.OperationStatus == OperationStatus.Succeeded)
                    {
                        // The result code describes the on/off transition between the stored and
                        // the requested setting; GetSuccessResultCode derives it.
                        result.ResultCode = GetSuccessResultCode(proxyWasInUse, proxyWillInUse);
                        toBeSaved = true;
                    }

                    if (result.OperationStatus == OperationStatus.Succeeded)
                    {
                        if (toBeSaved)
                        {
                            // Fields arrive URL-encoded from the client and are decoded before
                            // they are stored. The password is replaced only when the UI reports
                            // it changed; otherwise the masked placeholder that GetProxySettings
                            // sent would overwrite the real one.
                            ApplicationSettings.ProxyUserName = HttpUtility.UrlDecode(proxy.UserName);
                            if (proxy.PasswordModified)
                            {
                                ApplicationSettings.ProxyPassword = HttpUtility.UrlDecode(proxy.Password).CreateSecureString();
                            }
                            ApplicationSettings.ProxyPortNumber = HttpUtility.UrlDecode(proxy.PortNumber);
                            ApplicationSettings.ProxyServerAddress = HttpUtility.UrlDecode(proxy.ServerAddress);
                            ApplicationSettings.UseProxySettings = proxy.UseProxySettings;
                            ApplicationSettings.UseProxyAuthentication = proxy.UseProxyAuthentication;
                            
                            // A client that already holds a numeric, non-zero ID asks the server
                            // for a new one after the proxy change. Example: ID "4711" requests a
                            // new ID, while "", "0" or a non-numeric value skips the request. A
                            // failed request is only logged and does not change the returned
                            // result.
                            long clientId = 0;
                            if (!string.IsNullOrEmpty(Settings.GetInstance().ID) && long.TryParse(Settings.GetInstance().ID, out clientId) && clientId!=0)
                            {
                                ourLogger.LogEvent(this.GetType().Name, LogLevel.Info, "Getting new client id...");
                                if (!EdellAPIManager.AlertManager.Instance.GetNewClientID())
                                {
                                    ourLogger.LogEvent(this.GetType().Name, LogLevel.Info, "Could not get new client id!");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    result = new ProxyTestResult()
                    {
                        ResultCode = ProxyTestResultCode.ErrorWhileUpdatingProxy,
                        Message = String.Format("{0}", e.Message),
                        OperationStatus = OperationStatus.Failed
                    };
                }
                return result;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Maps the before and after proxy switch to a result code. Traced: on and still on gives
        /// ProxySettingsApplied; off and turned on gives ProxySettingsApplied; on and turned off
        /// gives ProxySettingsRevoked; off and still off gives ProxySettingsSaved.
        /// </summary>
        private ProxyTestResultCode GetSuccessResultCode(bool proxyWasInUse, bool proxyWillInUse)
        {
            if ((proxyWasInUse && proxyWillInUse != false) || (proxyWasInUse == false && proxyWillInUse != false))
                return ProxyTestResultCode.ProxySettingsApplied;
            if (proxyWasInUse && proxyWillInUse == false)
                return ProxyTestResultCode.ProxySettingsRevoked;
            else
                return ProxyTestResultCode.ProxySettingsSaved;
        }

        public ProxyTestResult TestInternetConnectivity(Proxy proxy)
        {
            string windowUserName = "";
            string windowDomainName = "";
            if (proxy.UseProxyAuthentication)
            {
                string userName = HttpUtility.UrlDecode(proxy.UserName);
                int position = userName.IndexOf('\\');
                if (position == -1)
                {
                    windowUserName = userName;
                    windowDomainName = ".";
                }
                else
                {
                    windowDomainName = userName.Substring(0, position);
                    windowUserName = userName.Substring(position + 1);
                }
            }
            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "windowDomainName=" + windowDomainName + ";windowUserName=" + windowUserName);
            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Info, "Testing internet connectivity, trying to access " + Torritix.Services.PHome.Setting.Settings.GetInstance().PhoneHomeURL);
            return configureProxy(proxy, windowUserName, windowDomainName);
        }

        private void applyProxy(Proxy proxy, string windowUserName, string windowDomainName, string password)
        {
            Logger logger = Logger.GetInstance();
            logger.LogEvent(GetType().Name, LogLevel.Info, "Applying new proxy settings");
            IWebProxy webProxy = null;

            if (proxy.UseProxySettings && proxy.UseProxyAuthentication)
            {
                logger.LogEvent(GetType().Name, LogLevel.Verbose, "windowDomainName=" + windowDomainName + ";windowUserName=" + windowUserName);
                webProxy = new WebProxy("http://" + proxy.ServerAddress + ":" + proxy.PortNumber + "/", false, null, new NetworkCredential(windowUserName, password, windowDomainName));
            }
            else if (proxy.UseProxySettings)
            {
                webProxy = new WebProxy("http://" + proxy.ServerAddress + ":" + proxy.PortNumber + "/");
            }

            WebRequest.DefaultWebProxy = webProxy; // Proxy updated globally, so any existing WebRequest objects will be unaffected        
            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Proxy applied successfully.");
        }

        private void restoreProxy()
        {
            if (!ApplicationSettings.UseProxySettings)
            {
                WebRequest.DefaultWebProxy = null;
            }
            else if (ApplicationSettings.UseProxySettings && !ApplicationSettings.UseProxyAuthentication)
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://" + ApplicationSettings.ProxyServerAddress + ":" + ApplicationSettings.ProxyPortNumber + "/");
            }
            else if (ApplicationSettings.UseProxySettings && ApplicationSettings.UseProxyAuthentication)
            {
                string userName = ApplicationSettings.ProxyUserName;
                string windowUserName = null;
                string windowDomainName;
                int position = userName.IndexOf('\\');
                if (position == -1)
                {
                    windowUserName = userName;
                    windowDomainName = ".";
                }
                else
                {
                    windowDomainName = userName.Substring(0, position);
                    windowUserName = userName.Substring(position + 1);
                }
                WebRequest.DefaultWebProxy = new WebProxy("http://" + ApplicationSettings.ProxyServerAddress + ":" + ApplicationSettings.ProxyPortNumber + "/", false, null, new NetworkCredential(windowUserName, ApplicationSettings.ProxyPassword.ConvertSecureStringToString(), windowDomainName));
            }
            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Proxy restored successfully.");
        }

        /// <summary>
        /// Performs the live check. It builds a WebProxy from the decoded address and port, or none
        /// when UseProxySettings is off, and sends one request to TestURL through it with a 60,000
        /// ms (60 second) timeout. Every failure is mapped to a ProxyTestResultCode with
        /// OperationStatus Failed. Only a request that completes without error leads to the proxy
        /// being applied globally and the result being marked Succeeded. Unexpected exceptions
        /// become WebRequestException results instead of propagating.
        /// </summary>
        private ProxyTestResult configureProxy(Proxy proxy, string windowUserName, string windowDomainName)
        {
            ProxyTestResult result = new ProxyTestResult();

            string password = string.Empty;
            HttpWebResponse myWebResponse = null;
            try
            {
                // An unmodified password means the UI is still showing the mask, so the test uses
                // the stored password instead of the placeholder.
                password = HttpUtility.UrlDecode(proxy.PasswordModified ? proxy.Password : ApplicationSettings.ProxyPassword.ConvertSecureStringToString());

                WebProxy proxyObject = null;
                string serverAddress = HttpUtility.UrlDecode(proxy.ServerAddress);
                string portNumber = HttpUtility.UrlDecode(proxy.PortNumber);
                if (proxy.UseProxySettings && proxy.UseProxyAuthentication)
                {
                    proxyObject = new WebProxy("http://" + serverAddress + ":" + portNumber + "/", false, null, new NetworkCredential(windowUserName, password, windowDomainName));
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Enabling authentication for proxy");
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "proxyObject=" + proxyObject.Address);
                }
                else if (proxy.UseProxySettings)
                {
                    proxyObject = new WebProxy("http://" + serverAddress + ":" + portNumber + "/");
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "proxyObject=" + proxyObject.Address);
                }
                // Reading TestURL has its own try so that a configuration error is only logged.
                // url then stays null, and WebRequest.Create fails into the general catch below.
                string url = null;
                try
                {
                    url = ConfigurationManager.AppSettings["TestURL"];
                }
                catch (Exception e)
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Exception=" + e.Message);
                }
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "TestURL=" + url);

                HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // Setting Proxy on the request means the test uses the candidate settings without
                // touching the process default. A null proxyObject makes this one request go out
                // without any proxy.
                myWebRequest.Proxy = proxyObject;
                myWebRequest.Timeout = 60000;
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Waiting for Response from testurl.");
                myWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Code=" + myWebResponse.StatusCode);
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "myWebResponse Description=" + myWebResponse.StatusDescription);
            }
            catch (WebException webexception)
            {
                result.OperationStatus = OperationStatus.Failed;
                // HTTP error statuses arrive as a WebException with Response set, so a 407 from
                // the proxy is recognised by casting that response. Transport failures carry no
                // response and are told apart by WebException.Status.
                if ((webexception.Response != null) && (((HttpWebResponse)webexception.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Could not verify as ProxyAuthenticationRequired.");
                    result.ResultCode = ProxyTestResultCode.ProxyAuthenticationRequired;
                    result.Message = string.Format("Proxy authentication failed - {0}", webexception.Message);
                }
                else if ((WebExceptionStatus.Timeout == webexception.Status))
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Timeout occurred.");
                    result.ResultCode = ProxyTestResultCode.RequestTimeout;
                    result.Message = string.Format("Check network settings/Probable issue in reaching proxy server - {0}", webexception.Message);
                }
                else if ((WebExceptionStatus.ProxyNameResolutionFailure == webexception.Status))
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Proxy name resolution failed..");
                    result.ResultCode = ProxyTestResultCode.ProxyNameResolutionFailure;
                    result.Message = webexception.Message;
                }
                else if ((WebExceptionStatus.SecureChannelFailure == webexception.Status))
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Secure channel connection failed. Ensure all the relevant certificates are installed. Please refer to Troubleshooting section of Quick start guide.");
                    // A TLS failure is reported with ErrorWhileApplyingProxy, the same code used
                    // when applying the proxy fails further down.
                    result.ResultCode = ProxyTestResultCode.ErrorWhileApplyingProxy;
                    result.Message = string.Format("Secure channel connection failed - {0}", webexception.Message);
                }
                else
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Web Exception occurred");
                    result.ResultCode = ProxyTestResultCode.WebRequestException;
                    result.Message = webexception.Message;
                }
                return result;
            }
            catch (Exception ex)
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, string.Format("Exception occured while configuring Prox y: {0} {1}", ex.Message, ex.StackTrace));

                result.OperationStatus = OperationStatus.Failed;
                result.ResultCode = ProxyTestResultCode.WebRequestException;
                result.Message = ex.Message;
                return result;
            }
            finally
            {
                // The finally block also runs before each return in the catch blocks, so the
                // response is closed on every path that obtained one.
                if (myWebResponse != null)
                {
                    myWebResponse.Close();
                }
            }

            if (myWebResponse != null && myWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Could not verify as ProxyAuthenticationRequired.");
                result.OperationStatus = OperationStatus.Failed;
                result.ResultCode = ProxyTestResultCode.ProxyAuthenticationRequired;
                result.Message = "Proxy authentication failed";
                return result;
            }

            if ((myWebResponse != null && (myWebResponse.StatusCode == HttpStatusCode.RequestTimeout || myWebResponse.StatusCode == HttpStatusCode.GatewayTimeout)))
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "Could not verify as GatewayTimeout or RequestTimeout.");
                result.OperationStatus = OperationStatus.Failed;
                result.ResultCode = (myWebResponse.StatusCode == HttpStatusCode.RequestTimeout) ? ProxyTestResultCode.RequestTimeout : ProxyTestResultCode.GatewayTimeout;
                result.Message = "Check network settings/Probable issue in reaching proxy server";
                return result;
            }

            if ((myWebResponse != null && myWebResponse.StatusCode != HttpStatusCode.OK))
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, string.Format("Could not verify as {0}.", myWebResponse.StatusCode.ToString()));
                result.OperationStatus = OperationStatus.Failed;
                result.ResultCode = ProxyTestResultCode.OtherHttpStatusCode;
                result.Message = string.Format("Test Failed due to HttpStatusCode : {0}", myWebResponse.StatusCode.ToString());
                return result;
            }

            try
            {
                // The proxy is applied only after the test passed, so a proxy that cannot reach
                // TestURL never replaces the process default.
                applyProxy(proxy, windowUserName, windowDomainName, password);
                result.ResultCode = ProxyTestResultCode.OK;
            }
            catch (Exception e)
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, string.Format("Exception while applying proxy {0}, {1}", e.Message, e.StackTrace));
                result.OperationStatus = OperationStatus.Failed;
                result.ResultCode = ProxyTestResultCode.ErrorWhileApplyingProxy;
                result.Message = string.Format("Proxy could not be applied : {0}", e.Message);
                return result;
            }

            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Verbose, "New proxy details verified");
            result.OperationStatus = OperationStatus.Succeeded;
            result.Message = "Internet connectivity check succeeded. ";
            return result;
        }

        /// <summary>
        /// Updates the saved contact details.
        /// </summary>
        /// <param name="customerInfo"></param>
        /// <returns></returns>
        public OperationStatus UpdateCustomerInfo(CustomerHeaderType customerInfo)
        {
            try
            {
                // All contact strings arrive URL-encoded and are decoded in place on the caller's
                // object, which is then both saved and sent to the server. PrimaryContact and
                // SecondaryContact must be non-null; ShippingContact is optional and is skipped
                // when null.
                customerInfo.CompanyName = HttpUtility.UrlDecode(customerInfo.CompanyName);
                customerInfo.PrimaryContact.FirstName = HttpUtility.UrlDecode(customerInfo.PrimaryContact.FirstName);
                customerInfo.PrimaryContact.LastName = HttpUtility.UrlDecode(customerInfo.PrimaryContact.LastName);
                customerInfo.PrimaryContact.EmailAddress = HttpUtility.UrlDecode(customerInfo.PrimaryContact.EmailAddress);
                customerInfo.PrimaryContact.PhoneNumber1 = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PhoneNumber1);
                customerInfo.PrimaryContact.PhoneNumber2 = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PhoneNumber2);
                customerInfo.PrimaryContact.PreferContactTimeframe = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PreferContactTimeframe);
                customerInfo.PrimaryContact.PreferContactMethod = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PreferContactMethod);
                customerInfo.PrimaryContact.TimeZone = HttpUtility.UrlDecode(customerInfo.PrimaryContact.TimeZone);
                customerInfo.SecondaryContact.FirstName = HttpUtility.UrlDecode(customerInfo.SecondaryContact.FirstName);
                customerInfo.SecondaryContact.LastName = HttpUtility.UrlDecode(customerInfo.SecondaryContact.LastName);
                customerInfo.SecondaryContact.EmailAddress = HttpUtility.UrlDecode(customerInfo.SecondaryContact.EmailAddress);
                customerInfo.SecondaryContact.PhoneNumber1 = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PhoneNumber1);
                customerInfo.SecondaryContact.PhoneNumber2 = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PhoneNumber2);
                customerInfo.SecondaryContact.PreferContactTimeframe = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PreferContactTimeframe);
                customerInfo.SecondaryContact.PreferContactMethod = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PreferContactMethod);
                customerInfo.SecondaryContact.TimeZone = HttpUtility.UrlDecode(customerInfo.SecondaryContact.TimeZone);
                if (customerInfo.ShippingContact != null)
                {
                    customerInfo.ShippingContact.AddressLine1 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine1);
                    customerInfo.ShippingContact.AddressLine2 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine2);
                    customerInfo.ShippingContact.AddressLine3 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine3);
                    customerInfo.ShippingContact.City = HttpUtility.UrlDecode(customerInfo.ShippingContact.City);
                    customerInfo.ShippingContact.State = HttpUtility.UrlDecode(customerInfo.ShippingContact.State);
                    customerInfo.ShippingContact.Zip = HttpUtility.UrlDecode(customerInfo.ShippingContact.Zip);
                    customerInfo.ShippingContact.Country = HttpUtility.UrlDecode(customerInfo.ShippingContact.Country);
                }
                // Without a client ID, the contact data is saved locally first and then used to
                // register with the server. Once an ID exists the order flips: the server must
                // accept the data before the local copy is updated.
                if (string.IsNullOrEmpty(ourSettings.ID))//fresh url install save it directly
                {
                    if (SaveContactInfoToDB(customerInfo))
                    {
                        if (myAlertManager.RegisterWithServer())//send data to server
                        {
                            ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Successfully registered with server. ID is: " + Settings.GetInstance().ID);
                            return OperationStatus.Succeeded;
                        }
                        else
                        {
                            ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Could not send the updated contact info to the server as Registration is failed");
                            return OperationStatus.RegistrationError;
                        }
                    }
                    else
                    {
                        ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Could not save the contact details to DB for the first time");
                        return OperationStatus.Failed;
                    }
                }

                //if server accepts the info, then start saving in to DB
                ReturnMessagingType errorMessage = myAlertManager.SendContactInfoToServer(customerInfo);
                // Code 0 means the server accepted the data, and only then is the local copy
                // overwritten, so a rejected update leaves the database as it was. A null reply
                // means no answer and falls through to Failed below.
                if (errorMessage != null && errorMessage.Code == 0)
                {
                    ourLogger.LogEvent(this.GetType().Name, LogLevel.Info, String.Concat("code: ", errorMessage.Code, " message:", errorMessage.Message));
                    if (SaveContactInfoToDB(customerInfo))
                    {
                        return OperationStatus.Succeeded;
                    }
                    else
                    {
                        ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Could not update the contact details to DB");
                        return OperationStatus.Failed;
                    }
                }
                else if (errorMessage != null && errorMessage.Code != 0)//an error message was thrown from server, but there may not be any error happening in service, so dont update it as failed, instead should be notified that, server throw error and popup dialog should keep open or shud not be mandatory validated
                {
                    ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, String.Concat("ContactInfo error code: ", errorMessage.Code, " message:", errorMessage.Message));
                    return OperationStatus.AuthorisationError;
                }

                //if server didnt respond then notify user
                ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Could not send the updated contact info to the server");
                return OperationStatus.Failed;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Writes the global contact data into group 1. Company name and the optional ISO country
        /// go to ApplicationSettings. The primary and secondary contacts are each either updated in
        /// place or created, together with a GroupContactMapper that links them to the default
        /// group. Any exception is swallowed and reported as false, and writes made before the
        /// failure stay in place.
        /// </summary>
        private bool SaveContactInfoToDB(CustomerHeaderType customerInfo)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();

                ApplicationSettings.CompanyName = customerInfo.CompanyName;
                // An empty CountryCodeISO keeps the country that was saved before.
                if (!string.IsNullOrEmpty(customerInfo.CountryCodeISO))
                    ApplicationSettings.Country = customerInfo.CountryCodeISO;

                ShippingAddressDetails defaultShippingAddress = null;
                if (customerInfo.ShippingContact != null)
                {
                    // The existing default address of group 1 is reused when present; otherwise a
                    // new one is built. It is attached only to mappers created below.
                    defaultShippingAddress = pm.GetDefaultAddress(1);
                    if (defaultShippingAddress == null)
                        defaultShippingAddress = new ShippingAddressDetails();
                    defaultShippingAddress.Address1 = customerInfo.ShippingContact.AddressLine1;
                    defaultShippingAddress.Address2 = customerInfo.ShippingContact.AddressLine2;
                    defaultShippingAddress.Address3 = customerInfo.ShippingContact.AddressLine3;
                    defaultShippingAddress.City = customerInfo.ShippingContact.City;
                    defaultShippingAddress.Country = customerInfo.ShippingContact.Country;
                    defaultShippingAddress.State = customerInfo.ShippingContact.State;
                    defaultShippingAddress.Zip = customerInfo.ShippingContact.Zip;
                }

                if (pm.IsDefaultGroupContactPresent(ContactUserType.Primary, 1))
                {
                    ContactInformation primaryContactInformation = pm.GetDefaultContact(ContactUserType.Primary, 1);
                    primaryContactInformation.FirstName = customerInfo.PrimaryContact.FirstName;
                    primaryContactInformation.LastName = customerInfo.PrimaryContact.LastName;
                    primaryContactInformation.EmailAddress = customerInfo.PrimaryContact.EmailAddress;
                    primaryContactInformation.PhoneNumber = customerInfo.PrimaryContact.PhoneNumber1;
                    primaryContactInformation.AlternatePhoneNumber = customerInfo.PrimaryContact.PhoneNumber2;
                    primaryContactInformation.PreferredContactTimeFrame = customerInfo.PrimaryContact.PreferContactTimeframe;
                    primaryContactInformation.PreferredContactMethod = customerInfo.PrimaryContact.PreferContactMethod;
                    primaryContactInformation.PreferredContactTimeZone = customerInfo.PrimaryContact.TimeZone;
                    primaryContactInformation.IsAlias = false;
                    pm.Update<ContactInformation>(primaryContactInformation);
                }
                else
                {
                    ContactInformation primaryContactInformation = new ContactInformation()
                    {
                        FirstName = customerInfo.PrimaryContact.FirstName,
                        LastName = customerInfo.PrimaryContact.LastName,
                        EmailAddress = customerInfo.PrimaryContact.EmailAddress,
                        PhoneNumber = customerInfo.PrimaryContact.PhoneNumber1,
                        AlternatePhoneNumber = customerInfo.PrimaryContact.PhoneNumber2,
                        PreferredContactTimeFrame = customerInfo.PrimaryContact.PreferContactTimeframe,
                        PreferredContactMethod = customerInfo.PrimaryContact.PreferContactMethod,
                        PreferredContactTimeZone = customerInfo.PrimaryContact.TimeZone,
                        IsAlias = false
                    };

                    GroupContactMapper mapperEntity = new GroupContactMapper()
                    {
                        GroupId = pm.GetDefaultGroup(),
                        UserType = ContactUserType.Primary,
                        ContactInformation = primaryContactInformation,
                        ShippingAddress = defaultShippingAddress
                    };
                    // The new contact is saved before the mapper that references it.
                    pm.Update<ContactInformation>(primaryContactInformation);
                    pm.Update<GroupContactMapper>(mapperEntity);
                }

                if (pm.IsDefaultGroupContactPresent(ContactUserType.Secondary, 1))
                {
                    // An existing secondary contact is overwritten only when the fresh-install
                    // flag is "0". While the flag has any other value, the stored secondary
                    // contact is left as it is.
                    if (Settings.GetInstance().IsFreshInstall == "0")
                    {
                        ContactInformation secondaryContactInformation = pm.GetDefaultContact(ContactUserType.Secondary, 1);
                        secondaryContactInformation.FirstName = customerInfo.SecondaryContact.FirstName;
                        secondaryContactInformation.LastName = customerInfo.SecondaryContact.LastName;
                        secondaryContactInformation.EmailAddress = customerInfo.SecondaryContact.EmailAddress;
                        secondaryContactInformation.PhoneNumber = customerInfo.SecondaryContact.PhoneNumber1;
                        secondaryContactInformation.AlternatePhoneNumber = customerInfo.SecondaryContact.PhoneNumber2;
                        secondaryContactInformation.PreferredContactTimeFrame = customerInfo.SecondaryContact.PreferContactTimeframe;
                        secondaryContactInformation.PreferredContactMethod = customerInfo.SecondaryContact.PreferContactMethod;
                        secondaryContactInformation.PreferredContactTimeZone = customerInfo.SecondaryContact.TimeZone;
                        secondaryContactInformation.IsAlias = false;
                        pm.Update<ContactInformation>(secondaryContactInformation);
                    }
                }
                else
                {
                    ContactInformation secondaryContactInformation = new ContactInformation()
                    {
                        FirstName = customerInfo.SecondaryContact.FirstName,
                        LastName = customerInfo.SecondaryContact.LastName,
                        EmailAddress = customerInfo.SecondaryContact.EmailAddress,
                        PhoneNumber = customerInfo.SecondaryContact.PhoneNumber1,
                        AlternatePhoneNumber = customerInfo.SecondaryContact.PhoneNumber2,
                        PreferredContactTimeFrame = customerInfo.SecondaryContact.PreferContactTimeframe,
                        PreferredContactMethod = customerInfo.SecondaryContact.PreferContactMethod,
                        PreferredContactTimeZone = customerInfo.SecondaryContact.TimeZone,
                        IsAlias = false
                    };

                    GroupContactMapper mapperEntity = new GroupContactMapper()
                    {
                        GroupId = pm.GetDefaultGroup(),
                        UserType = ContactUserType.Secondary,
                        ContactInformation = secondaryContactInformation,
                        ShippingAddress = defaultShippingAddress
                    };
                    pm.Update<ContactInformation>(secondaryContactInformation);
                    pm.Update<GroupContactMapper>(mapperEntity);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the default credential settings for each device model in a fixed order: Windows,
        /// Linux, VMWare, TorritixNetworking, IDrac7, EqualLogic, Compellent, MDSeries, CMCChassis.
        /// Secrets are never returned: a stored password, enable password or community string shows
        /// as the asterisk mask, and a missing one as an empty string. Every model must exist and
        /// have a SchedulePolicy; otherwise the null dereference is logged and rethrown and no list
        /// is returned.
        /// </summary>
        public List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> GetCredentials()
        {
            List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> res = new List<PhoneHomeCapability.DataContracts.DiagnosticCredentials>();
            try
            {
                PersistenceManager dbManager = PersistenceManager.GetInstance();
                var windowsDeviceModel = dbManager.FindDevicModelByName(CredentialType.Windows.ToString());
                bool showOverwriteConfirmation = ApplicationSettings.ShowOverwriteConfirmation;
                // EnableScheduledDiags is set only on the Windows entry; the other entries carry
                // the bool default, false.
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.Windows,
                    UserName = windowsDeviceModel.Credentials == null ? string.Empty : windowsDeviceModel.Credentials.UserName,
                    Password = (windowsDeviceModel.Credentials == null || string.IsNullOrEmpty(windowsDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    EnableScheduledDiags = ApplicationSettings.EnableScheduleCollection,
                    CronString = windowsDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
                var linuxDeviceModel = dbManager.FindDevicModelByName(CredentialType.Linux.ToString());
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.Linux,
                    UserName = linuxDeviceModel.Credentials == null ? string.Empty : linuxDeviceModel.Credentials.UserName,
                    Password = (linuxDeviceModel.Credentials == null || string.IsNullOrEmpty(linuxDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    CronString = linuxDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
                var vmWareDeviceModel = dbManager.FindDevicModelByName(CredentialType.VMWare.ToString());
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.VMWare,
                    UserName = vmWareDeviceModel.Credentials == null ? string.Empty : vmWareDeviceModel.Credentials.UserName,
                    Password = (vmWareDeviceModel.Credentials == null || string.IsNullOrEmpty(vmWareDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    CronString = vmWareDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
                var torritixPowerConnectDeviceModel = dbManager.FindDevicModelByName(CredentialType.TorritixNetworking.ToString());
                // The enable password is an extra DeviceProperties entry named "EnablePassword" on
                // the model, separate from Credentials. A missing property or an empty value gives
                // an empty string instead of the mask.
                var enablePassForPc = dbManager.GetDeviceModelProperty(torritixPowerConnectDeviceModel, "EnablePassword");
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.TorritixNetworking,
                    UserName = torritixPowerConnectDeviceModel.Credentials == null ? string.Empty : torritixPowerConnectDeviceModel.Credentials.UserName,
                    Password = (torritixPowerConnectDeviceModel.Credentials == null || string.IsNullOrEmpty(torritixPowerConnectDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    PowerConnectEnablePassword = (enablePassForPc == null || string.IsNullOrEmpty(enablePassForPc.Value)) ? string.Empty : "**********",
                    CronString = torritixPowerConnectDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });

                var iDrac7DeviceModel = dbManager.FindDevicModelByName(CredentialType.IDrac7.ToString());
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.IDrac7,
                    UserName = iDrac7DeviceModel.Credentials == null ? string.Empty : iDrac7DeviceModel.Credentials.UserName,
                    Password = (iDrac7DeviceModel.Credentials == null || string.IsNullOrEmpty(iDrac7DeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    CronString = iDrac7DeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });

                var eqLogicDeviceModel = dbManager.FindDevicModelByName(CredentialType.EqualLogic.ToString());
                // EqualLogic and Compellent each keep a "CommunityString" property on their own
                // device model, read the same way as the enable password.
                var communityStringForEq = dbManager.GetDeviceModelProperty(eqLogicDeviceModel, "CommunityString");
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.EqualLogic,
                    UserName = eqLogicDeviceModel.Credentials == null ? string.Empty : eqLogicDeviceModel.Credentials.UserName,
                    Password = (eqLogicDeviceModel.Credentials == null || string.IsNullOrEmpty(eqLogicDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    CommunityString = (communityStringForEq == null || string.IsNullOrEmpty(communityStringForEq.Value)) ? string.Empty : "**********",
                    CronString = eqLogicDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
                var compellentDeviceModel = dbManager.FindDevicModelByName(CredentialType.Compellent.ToString());
                var communityStringForCo = dbManager.GetDeviceModelProperty(compellentDeviceModel, "CommunityString");
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.Compellent,
                    UserName = compellentDeviceModel.Credentials == null ? string.Empty : compellentDeviceModel.Credentials.UserName,
                    Password = (compellentDeviceModel.Credentials == null || string.IsNullOrEmpty(compellentDeviceModel.Credentials.Password)) ? string.Empty : "**********",
                    CommunityString = (communityStringForCo == null || string.IsNullOrEmpty(communityStringForCo.Value)) ? string.Empty : "**********",
                    CronString = compellentDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
                // The MDSeries entry carries only the schedule and the confirmation flag. No user
                // name or password is read for it, matching UpdateCredentials, which saves only
                // the schedule for this type.
                var powerVaultDeviceModel = dbManager.FindDevicModelByName(CredentialType.MDSeries.ToString());
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.MDSeries,
                    CronString = powerVaultDeviceModel.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });

                var CMCChassisDevice = dbManager.FindDevicModelByName(CredentialType.CMCChassis.ToString());
                res.Add(new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = CredentialType.CMCChassis,
                    UserName = CMCChassisDevice.Credentials == null ? string.Empty : CMCChassisDevice.Credentials.UserName,
                    Password = (CMCChassisDevice.Credentials == null || string.IsNullOrEmpty(CMCChassisDevice.Credentials.Password)) ? string.Empty : "**********",
                    CronString = CMCChassisDevice.SchedulePolicy.CronString,
                    ShowOverwriteConfirmation = showOverwriteConfirmation
                });
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// Saves each submitted credential onto its device model, records the new schedules in the
        /// configuration log when scheduled collection is on, and starts one asynchronous
        /// validation per credential. An exception for any credential stops the loop: earlier
        /// credentials stay saved, the log text is not written, and the error is logged and
        /// rethrown.
        /// </summary>
        public OperationStatus UpdateCredentials(List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> credentials)
        {
            try
            {
                //  upload configuration changes
                var pm = PersistenceManager.GetInstance();
                // The encryption helper is obtained once with Settings.DATA01; every secret
                // written below goes through its GetEncryptedString.
                var securityManager = PHomeEncryption.getInstance(Settings.DATA01);


                string comma = ",";
                // Log lines are "name,value" pairs. The header (a timestamp formatted yyyyMMdd
                // HH:mm:ss, the version, and the client ID or "Unregistered") is written only when
                // scheduled collection is enabled, and so are the per-type lines below. When
                // collection is disabled, sb stays empty and ConfigurationUploader appends
                // nothing.
                var timeFormat = "yyyyMMdd HH:mm:ss";
                var time = DateTime.Now.ToString(timeFormat);
                var sb = new StringBuilder();
                if (ApplicationSettings.EnableScheduleCollection)
                {
                    sb.AppendLine("Timestamp" + comma + time);
                    sb.AppendLine("Support Assist Version" + comma + ourSettings.Version);
                    if (!string.IsNullOrWhiteSpace(ourSettings.ID))
                        sb.AppendLine("Client ID" + comma + ourSettings.ID);
                    else
                        sb.AppendLine("Client ID" + comma + "Unregistered");
                }

                foreach (var credential in credentials)
                {
                    switch (credential.CredentialType)
                    {
                        case CredentialType.Windows:
                            DeviceModel windowsDevice = pm.FindDevicModelByName(CredentialType.Windows.ToString());

                            // The condition reduces to: the submitted cron is non-empty, or
                            // scheduled collection is enabled. Example: cron "" with collection
                            // disabled keeps the stored schedule, while cron "" with collection
                            // enabled overwrites it with the decoded empty value. The same rule is
                            // repeated for every type below.
                            if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                            {
                                windowsDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                            }
                            // If user is not using internal credentials, create a new record in the database.
                            if (windowsDevice.Credentials == null)
                            {
                                windowsDevice.Credentials = new Credential();
                            }
                            windowsDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                            // The stored password changes only when PasswordModified is set, so
                            // the masked value from GetCredentials is never saved back.
                            if (credential.PasswordModified)
                            {
                                windowsDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                            }
                            // The Credential and SchedulePolicy rows are saved before the
                            // DeviceModel that points to them; each type below keeps this order.
                            pm.Update<Credential>(windowsDevice.Credentials);
                            pm.Update<SchedulePolicy>(windowsDevice.SchedulePolicy);
                            pm.Update<DeviceModel>(windowsDevice);

                            // A schedule change is passed to the TriggerLogFrequency subscriber
                            // with the model name, asynchronously.
                            if (credential.IsLogFrequencyModified)
                            {
                                ToogleDiagsFrequency(CredentialType.Windows.ToString());
                            }

                            if (ApplicationSettings.EnableScheduleCollection)
                            {
                                sb.AppendLine("Group Name" + comma + "Windows");
                                sb.AppendLine("LogCollection_Frequency_Windows" + comma + windowsDevice.SchedulePolicy.CronString);
                            }
                            // RemoveCustomCredentials runs after the defaults are saved and only
                            // logs failures, so a failed removal does not stop the loop.
                            if (credential.RemoveCustomCredentials)
                            {
                                RemoveCustomCredentials(pm, windowsDevice);
                            }
                            break;
                        case CredentialType.Linux:
                            {
                                DeviceModel linuxDevice = pm.FindDevicModelByName(CredentialType.Linux.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    linuxDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                // If user is not using internal credentials, create a new record in the database.
                                if (linuxDevice.Credentials == null)
                                {
                                    linuxDevice.Credentials = new Credential();
                                }
                                linuxDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    linuxDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }

                                pm.Update<Credential>(linuxDevice.Credentials);
                                pm.Update<SchedulePolicy>(linuxDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(linuxDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.Linux.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "Linux");
                                    sb.AppendLine("LogCollection_Frequency_Linux" + comma + linuxDevice.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, linuxDevice);
                                }
                            }
                            break;
                        case CredentialType.VMWare:
                            {
                                DeviceModel vmWare = pm.FindDevicModelByName(CredentialType.VMWare.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    vmWare.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                // If user is not using internal credentials, create a new record in the database.
                                if (vmWare.Credentials == null)
                                {
                                    vmWare.Credentials = new Credential();
                                }
                                vmWare.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    vmWare.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }

                                pm.Update<Credential>(vmWare.Credentials);
                                pm.Update<SchedulePolicy>(vmWare.SchedulePolicy);
                                pm.Update<DeviceModel>(vmWare);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.VMWare.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "ESX/ESXi");
                                    sb.AppendLine("LogCollection_Frequency_VM" + comma + vmWare.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, vmWare);
                                }
                            }
                            break;
                        case CredentialType.TorritixNetworking:
                            {
                                DeviceModel powerConnectDevice = pm.FindDevicModelByName(CredentialType.TorritixNetworking.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    powerConnectDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                // If user is not using internal credentials, create a new record in the database.
                                if (powerConnectDevice.Credentials == null)
                                {
                                    powerConnectDevice.Credentials = new Credential();
                                }
                                powerConnectDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    powerConnectDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }
                                // The enable password lives in a separate "EnablePassword"
                                // DeviceProperties row, linked to the model through a
                                // DeviceModelPropertiesMapper. Both are created on first use and
                                // saved before the model itself is saved.
                                if (credential.PowerConnectEnablePasswordModified)
                                {
                                    var enablePass = pm.GetDeviceModelProperty(powerConnectDevice, "EnablePassword");
                                    if (enablePass == null)
                                    {
                                        enablePass = new DeviceProperties()
                                        {
                                            Name = "EnablePassword",
                                            IsEncrypted = true,
                                        };
                                    }
                                    enablePass.Value = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.PowerConnectEnablePassword));
                                    // The mapper is looked up by model name; when none exists, a
                                    // new one links this model to the property.
                                    DeviceModelPropertiesMapper deviceModelPropMapper = pm.FindDevicePropertyMapper(powerConnectDevice.Name);
                                    if (deviceModelPropMapper == null)
                                    {
                                        deviceModelPropMapper = new DeviceModelPropertiesMapper();
                                    }
                                    deviceModelPropMapper.DeviceModel = powerConnectDevice;
                                    deviceModelPropMapper.DeviceProperty = enablePass;
                                    pm.Update<DeviceProperties>(enablePass);
                                    pm.Update<DeviceModelPropertiesMapper>(deviceModelPropMapper);
                                }

                                pm.Update<Credential>(powerConnectDevice.Credentials);
                                pm.Update<SchedulePolicy>(powerConnectDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(powerConnectDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.TorritixNetworking.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "TorritixNetworking");
                                    sb.AppendLine("LogCollection_Frequency_TorritixNetworking" + comma + powerConnectDevice.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, powerConnectDevice);
                                }
                            }
                            break;
                        case CredentialType.IDrac7:
                            {
                                DeviceModel idrac7Device = pm.FindDevicModelByName(CredentialType.IDrac7.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    idrac7Device.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                // If user is not using internal credentials, create a new record in the database.
                                if (idrac7Device.Credentials == null)
                                {
                                    idrac7Device.Credentials = new Credential();
                                }
                                idrac7Device.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    idrac7Device.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }

                                pm.Update<Credential>(idrac7Device.Credentials);
                                pm.Update<SchedulePolicy>(idrac7Device.SchedulePolicy);
                                pm.Update<DeviceModel>(idrac7Device);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.IDrac7.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "IDrac7");
                                    sb.AppendLine("LogCollection_Frequency_IDrac7" + comma + idrac7Device.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, idrac7Device);
                                }
                            }
                            break;
                        case CredentialType.EqualLogic:
                            {
                                DeviceModel eqDevice = pm.FindDevicModelByName(CredentialType.EqualLogic.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    eqDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                if (eqDevice.Credentials == null)
                                {
                                    eqDevice.Credentials = new Credential();
                                }
                                eqDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    eqDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }
                                // Community strings follow the same property-and-mapper pattern as
                                // the enable password, under the name "CommunityString". They are
                                // re-encrypted only when CommunityStringModified is set.
                                if (credential.CommunityStringModified)
                                {
                                    var communityString = pm.GetDeviceModelProperty(eqDevice, "CommunityString");
                                    if (communityString == null)
                                    {
                                        communityString = new DeviceProperties()
                                        {
                                            Name = "CommunityString",
                                            IsEncrypted = true,
                                        };
                                    }
                                    communityString.Value = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.CommunityString));
                                    DeviceModelPropertiesMapper deviceModelPropMapper = pm.FindDevicePropertyMapper(eqDevice.Name);
                                    if (deviceModelPropMapper == null)
                                    {
                                        deviceModelPropMapper = new DeviceModelPropertiesMapper();
                                    }
                                    deviceModelPropMapper.DeviceModel = eqDevice;
                                    deviceModelPropMapper.DeviceProperty = communityString;
                                    pm.Update<DeviceProperties>(communityString);
                                    pm.Update<DeviceModelPropertiesMapper>(deviceModelPropMapper);
                                }

                                pm.Update<Credential>(eqDevice.Credentials);
                                pm.Update<SchedulePolicy>(eqDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(eqDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.EqualLogic.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "EqualLogic");
                                    sb.AppendLine("LogCollection_Frequency_EqualLogic" + comma + eqDevice.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, eqDevice);
                                }
                            }
                            break;
                        case CredentialType.Compellent:
                            {
                                DeviceModel coDevice = pm.FindDevicModelByName(CredentialType.Compellent.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    coDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                if (coDevice.Credentials == null)
                                {
                                    coDevice.Credentials = new Credential();
                                }
                                coDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    coDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }
                                if (credential.CommunityStringModified)
                                {
                                    var communityString = pm.GetDeviceModelProperty(coDevice, "CommunityString");
                                    if (communityString == null)
                                    {
                                        communityString = new DeviceProperties()
                                        {
                                            Name = "CommunityString",
                                            IsEncrypted = true,
                                        };
                                    }
                                    communityString.Value = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.CommunityString));
                                    DeviceModelPropertiesMapper deviceModelPropMapper = pm.FindDevicePropertyMapper(coDevice.Name);
                                    if (deviceModelPropMapper == null)
                                    {
                                        deviceModelPropMapper = new DeviceModelPropertiesMapper();
                                    }
                                    deviceModelPropMapper.DeviceModel = coDevice;
                                    deviceModelPropMapper.DeviceProperty = communityString;
                                    pm.Update<DeviceProperties>(communityString);
                                    pm.Update<DeviceModelPropertiesMapper>(deviceModelPropMapper);
                                }

                                pm.Update<Credential>(coDevice.Credentials);
                                pm.Update<SchedulePolicy>(coDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(coDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.Compellent.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "Compellent");
                                    sb.AppendLine("LogCollection_Frequency_Compellent" + comma + coDevice.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, coDevice);
                                }
                            }
                            break;
                        // MDSeries has no credentials in this flow; only its schedule is saved,
                        // signalled and logged, and no custom credentials are removed.
                        case CredentialType.MDSeries:
                            {
                                DeviceModel powerVaultDevice = pm.FindDevicModelByName(CredentialType.MDSeries.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    powerVaultDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                pm.Update<SchedulePolicy>(powerVaultDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(powerVaultDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.MDSeries.ToString());
                                }
                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "MDSeries");
                                    sb.AppendLine("LogCollection_Frequency_MDSeries" + comma + powerVaultDevice.SchedulePolicy.CronString);
                                }
                            }
                            break;

                        case CredentialType.CMCChassis:
                            {
                                DeviceModel CMCChassisDevice = pm.FindDevicModelByName(CredentialType.CMCChassis.ToString());
                                if (!string.IsNullOrEmpty(credential.CronString) || (string.IsNullOrEmpty(credential.CronString) && ApplicationSettings.EnableScheduleCollection))
                                {
                                    CMCChassisDevice.SchedulePolicy.CronString = HttpUtility.UrlDecode(credential.CronString);
                                }
                                if (CMCChassisDevice.Credentials == null)
                                {
                                    CMCChassisDevice.Credentials = new Credential();
                                }
                                CMCChassisDevice.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                                if (credential.PasswordModified)
                                {
                                    CMCChassisDevice.Credentials.Password = securityManager.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                                }

                                pm.Update<Credential>(CMCChassisDevice.Credentials);
                                pm.Update<SchedulePolicy>(CMCChassisDevice.SchedulePolicy);
                                pm.Update<DeviceModel>(CMCChassisDevice);

                                if (credential.IsLogFrequencyModified)
                                {
                                    ToogleDiagsFrequency(CredentialType.CMCChassis.ToString());
                                }

                                if (ApplicationSettings.EnableScheduleCollection)
                                {
                                    sb.AppendLine("Group Name" + comma + "CMC");
                                    sb.AppendLine("LogCollection_Frequency_CMC" + comma + CMCChassisDevice.SchedulePolicy.CronString);
                                }
                                if (credential.RemoveCustomCredentials)
                                {
                                    RemoveCustomCredentials(pm, CMCChassisDevice);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    // This is overwritten on every pass, so the value carried by the last
                    // credential in the list is the one that remains.
                    ApplicationSettings.ShowOverwriteConfirmation = credential.ShowOverwriteConfirmation;

                    // Each credential starts its own ValidateDefaultCredential run on a
                    // thread-pool thread. The method returns Succeeded without waiting for these
                    // validations, so their results are not part of the reply.
                    DeviceValidationAsyncCall validator = new DeviceValidationAsyncCall(DeviceValidation.Instance.ValidateDefaultCredential);
                    validator.BeginInvoke(credential, null, null);
                }
                // Written once after the loop, so the configuration log receives text only when
                // every credential was saved without an exception.
                ConfigurationUploader(sb);
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

       

        /// <summary>
        /// DeleteCustomCredentials reports problems through a returned message rather than an
        /// exception. A non-empty message is logged as an error and otherwise ignored.
        /// </summary>
        private static void RemoveCustomCredentials(PersistenceManager pm, DeviceModel deviceModel)
        {
            string errorMessage = pm.DeleteCustomCredentials(deviceModel);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Error, string.Format("Error occured while updating cedentials for {0}. More details are: {1} ", deviceModel.Name, errorMessage));
            }
        }

        /// <summary>
        /// Returns the UI language as a number. A missing or non-numeric UILanguage setting falls
        /// back to the default below.
        /// </summary>
        public int GetUICulture()
        {
            int val;
            if (!int.TryParse(ourSettings.UILanguage, out val))
            {
                val = 1033; //default value is EnglishUS
            }
            return val;
        }

        /// <summary>
        /// Collects the preference flags from Settings and ApplicationSettings. Filling
        /// MaintenenceMode calls InMaintenanceMode, which can also clear an expired event-storm
        /// maintenance state as a side effect.
        /// </summary>
        public Preferences GetPluginPreferences()
        {
            try
            {
                return new Preferences()
                {
                    EmailNotificationEnabled = ApplicationSettings.SendEmail,
                    EmailPreferredLanguage = ApplicationSettings.PreferredLanguage,
                    MaintenenceMode = InMaintenanceMode(),
                    FilterPII = ourSettings.FilterPII,
                    AutorunDiagnosticTools = ourSettings.RunDiagnostics,
                    EnableScheduledDiags = ApplicationSettings.EnableScheduleCollection,
                    AutoUpdateOption = ApplicationSettings.EnableAutoUpdate,
                    ReportingOptIn = ApplicationSettings.ReportingOptIn,


                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Shared error sink for the public methods. It writes one Error entry with the failing
        /// method's name, the exception message and the stack trace, and leaves rethrowing or
        /// result building to the caller.
        /// </summary>
        private void LogWCFServiceError(Exception ex, string functionName)
        {
            ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Error, string.Format("Error occured while client access {0}. Error message is: {1} and details are: {2} ", functionName, ex.Message, ex.StackTrace));

        }

        /// <summary>
        ///This is method to check whether to enable or disable AutoUpdate Control in UI(z-Panel) 
        /// </summary>
        /// <returns></returns>
        public bool GetTorritixUpdateSoftware()
        {
            return ApplicationSettings.EnableAutoUpdateIcon;

        }

        /// <summary>
        /// This method will trigger the event when AutoUpdate control is clicked on Z-panel.
        /// </summary>
        public void TriggerAutoUpdate()
        {
            // Starts the first TriggerAutoUpdateExe subscriber asynchronously and returns at once.
            // The invocation list is read without a null check, so at least one subscriber must be
            // attached before this is called.
            var eventHandler = TriggerAutoUpdateExe.GetInvocationList()[0];
            eventHandler.BeginInvoke(this, EventArgs.Empty, null, null);
        }

        /// <summary>
        /// Applies every preference in one pass, writes a full preference snapshot to the
        /// configuration log, and then resends the default customer data to the server. Scheduled
        /// collection is toggled only when its value actually changes, so the TriggerScheduledDiags
        /// subscriber is not woken for an unchanged setting.
        /// </summary>
        public OperationStatus UpdatePluginPreferences(Preferences preference)
        {
            try
            {
                ApplicationSettings.SendEmail = preference.EmailNotificationEnabled;
                ApplicationSettings.PreferredLanguage = preference.EmailPreferredLanguage;
                ApplicationSettings.ReportingOptIn = preference.ReportingOptIn;
                // Only the manual maintenance flag on AlertManager is set here.
                SetMaintenanceMode(preference.MaintenenceMode);
                ourSettings.FilterPII = preference.FilterPII;
                ourSettings.RunDiagnostics = preference.AutorunDiagnosticTools;

                if (ApplicationSettings.EnableScheduleCollection != preference.EnableScheduledDiags)
                {
                    ApplicationSettings.EnableScheduleCollection = preference.EnableScheduledDiags;
                    ToggleScheduleDiags();
                }
                if (ApplicationSettings.EnableAutoUpdate != preference.AutoUpdateOption)
                {
                    ApplicationSettings.EnableAutoUpdate = preference.AutoUpdateOption;
                }

                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Info, "User set to automatically run Troubleshooting to " + preference.AutorunDiagnosticTools);

                // Unlike UpdateCredentials, this snapshot is written whether or not scheduled
                // collection is enabled. The email language is logged as "NA" when email is off.
                string comma = ",";
                var timeFormat = "yyyyMMdd HH:mm:ss";
                var time = DateTime.Now.ToString(timeFormat);
                var sb = new StringBuilder();
                sb.AppendLine("Timestamp" + comma + time);
                sb.AppendLine("SupportAssist Version" + comma + ourSettings.Version);
                if (!string.IsNullOrWhiteSpace(ourSettings.ID))
                    sb.AppendLine("Client ID" + comma + ourSettings.ID);
                else
                    sb.AppendLine("Client ID" + comma + "Unregistered");

                sb.AppendLine("EmailNotificationEnabled" + comma + ApplicationSettings.SendEmail);
                if (ApplicationSettings.SendEmail)
                    sb.AppendLine("EmailPreferredLanguage" + comma + ApplicationSettings.PreferredLanguage);
                else
                    sb.AppendLine("EmailPreferredLanguage" + comma + "NA");
                sb.AppendLine("EnablePII" + comma + ourSettings.FilterPII);
                sb.AppendLine("EnableScheduleCollection" + comma + ApplicationSettings.EnableScheduleCollection);
                sb.AppendLine("AutorunDiagnosticTools" + comma + ourSettings.RunDiagnostics);
                sb.AppendLine("EnableMaintenanceMode" + comma + ourSettings.MaintenanceMode);
                ConfigurationUploader(sb);

                //update customer info server
                var customerInfo = myAlertManager.GetDefaultCustomerData();
                myAlertManager.SendContactInfoToServer(customerInfo);

                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Stores the language exactly as received; unlike the other setters, it does not
        /// URL-decode the value.
        /// </summary>
        public OperationStatus UpdatePreferEmailLanguage(string selLanguage)
        {
            try
            {
                ApplicationSettings.PreferredLanguage = selLanguage;

                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the stored console user name, and the asterisk mask whenever a user name exists.
        /// The stored password itself is never sent.
        /// </summary>
        public SystemCredential GetSystemCredentials()
        {
            try
            {
                return new SystemCredential()
                {
                    UserName = ApplicationSettings.UserName,
                    Password = string.IsNullOrEmpty(ApplicationSettings.UserName) ? string.Empty : "**********"
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw;
            }
        }

        /// <summary>
        /// The password is masked when the stored SecureString has any length, and is empty
        /// otherwise.
        /// </summary>
        public SmtpSettings GetSmtpSettings()
        {
            try
            {
                return new SmtpSettings()
                {
                    Domain = ApplicationSettings.SmtpDomain,
                    Port = ApplicationSettings.SmtpPortNumber,
                    UseSmtpAuthentication = ApplicationSettings.UseSmtpAuthentication,
                    UserName = ApplicationSettings.SmtpUserName,
                    Password = ApplicationSettings.SmtpPassword.Length == 0 ? string.Empty : "**********",
                    RequireSSL = ApplicationSettings.SmtpRequireSSL
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw;
            }
        }

        /// <summary>
        /// Saves SMTP settings only after ValidateSmtpSettings reaches the server and gets a 250
        /// reply to HELO. The preset Failed/SmtpError result is what the caller receives when
        /// validation throws; for example, a port value of "abc" makes Convert.ToInt32 throw before
        /// any socket is opened.
        /// </summary>
        public SmtpTestResult UpdateSmtpSettings(SmtpSettings creds)
        {
            SmtpTestResult testResult = new SmtpTestResult()
            {
                Message = string.Empty,
                OperationStatus = OperationStatus.Failed,
                ResultCode = SmtpTestResultCode.SmtpError
            };

            try
            {
                testResult = ValidateSmtpSettings(creds);

                if (testResult.OperationStatus == OperationStatus.Succeeded)
                {
                    ApplicationSettings.SmtpDomain = HttpUtility.UrlDecode(creds.Domain);
                    ApplicationSettings.SmtpPortNumber = HttpUtility.UrlDecode(creds.Port);
                    ApplicationSettings.UseSmtpAuthentication = creds.UseSmtpAuthentication;
                    ApplicationSettings.SmtpUserName = HttpUtility.UrlDecode(creds.UserName);
                    // PasswordModified protects the stored password in the same way as for the
                    // proxy: an unchanged mask is never saved.
                    if (creds.PasswordModified)
                    {
                        ApplicationSettings.SmtpPassword = HttpUtility.UrlDecode(creds.Password).CreateSecureString();
                    }
                    ApplicationSettings.SmtpRequireSSL = creds.RequireSSL;
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }

            return testResult;
        }

        /// <summary>
        /// Checks only that the server is reachable and answers. It opens a TCP connection, expects
        /// a 220 greeting, sends HELO with this machine's host name, and expects 250. No greeting
        /// gives SmtpConnectFailure, and no 250 gives SmtpNoResponse. Connection errors are logged
        /// and leave the preset Failed/SmtpError result.
        /// </summary>
        private SmtpTestResult ValidateSmtpSettings(SmtpSettings creds)
        {
            SmtpTestResult testResult = new SmtpTestResult()
            {
                Message = string.Empty,
                OperationStatus = OperationStatus.Failed,
                ResultCode = SmtpTestResultCode.SmtpError
            };

            string smtpDomain = HttpUtility.UrlDecode(creds.Domain);
            int smtpPortNumber = Convert.ToInt32(HttpUtility.UrlDecode(creds.Port));
            bool useSmtpAuthentication = creds.UseSmtpAuthentication;
            string smtpUserName = HttpUtility.UrlDecode(creds.UserName);
            string smtpPassword = creds.PasswordModified ? HttpUtility.UrlDecode(creds.Password) : ApplicationSettings.SmtpPassword.ConvertSecureStringToString();
            bool requireSSL = creds.RequireSSL;

            //We use sockets here to check if the requested IP/Port send data. This doesn't check the actual working of SMTP
            try
            {
                using (System.Net.Sockets.Socket clientSocket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                {
                    // The timeout setting is in minutes and is converted to milliseconds: "2"
                    // gives 2 × 60,000 = 120,000 ms. A missing setting converts to 0, and a Socket
                    // send or receive timeout of 0 means no limit.
                    int timeout = (Convert.ToInt32(ConfigurationManager.AppSettings["NetworkValidationTimeoutInMinutes"])) * (60 * 1000);
                    clientSocket.SendTimeout = timeout;
                    clientSocket.ReceiveTimeout = timeout; 
                    clientSocket.Connect(smtpDomain, smtpPortNumber);

                    // CheckResponse does its own polling for about 20 seconds, independently of
                    // the socket timeouts set above.
                    if (!CheckResponse(clientSocket, 220))
                    {
                        return new SmtpTestResult()
                        {
                            Message = string.Empty,
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = SmtpTestResultCode.SmtpConnectFailure
                        };
                    }

                    // SMTP commands end with CRLF; the host name sent with HELO comes from
                    // Dns.GetHostName.
                    SendData(clientSocket, string.Format("HELO {0}\r\n", Dns.GetHostName()));
                    if (!CheckResponse(clientSocket, 250))
                    {
                        return new SmtpTestResult()
                        {
                            Message = string.Empty,
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = SmtpTestResultCode.SmtpNoResponse
                        };
                    }

                    testResult = new SmtpTestResult()
                    {
                        Message = string.Empty,
                        OperationStatus = OperationStatus.Succeeded
                    };
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }
            return testResult;
        }

        /// <summary>
        /// Encodes the command as ASCII and sends the whole buffer in one call. Under
        /// Encoding.ASCII, characters outside ASCII become '?'.
        /// </summary>
        private static void SendData(System.Net.Sockets.Socket socket, string data)
        {
            byte[] dataArray = System.Text.Encoding.ASCII.GetBytes(data);
            socket.Send(dataArray, 0, dataArray.Length, System.Net.Sockets.SocketFlags.None);
        }

        /// <summary>
        /// Waits for the peer to send something, then reads what is buffered and compares the
        /// three-digit reply code at its start with expectedCode. Example: "250 Hello" parses to
        /// 250 and matches 250, while "550 ..." returns false. A reply whose first three characters
        /// are not digits makes Convert.ToInt32 throw to the caller.
        /// </summary>
        private static bool CheckResponse(System.Net.Sockets.Socket socket, int expectedCode)
        {
            // In case the network is slow, we will wait till the data is available
            int i;
            // A reply that is already buffered skips the loop entirely; otherwise data is checked
            // again at one-second steps.
            for (i = 0; i < 20 /*while maximum 20 seconds, normally 50 msecs*/ && socket.Available == 0; i++)
            {
                System.Threading.Thread.Sleep(1000);
            }
            if (socket.Available == 0) // In case the maximum timeout occurred and still no response
                return false; // Then return seen not to be responding

            byte[] responseArray = new byte[1024];

            // Only the bytes available now are read, and only the first three characters of the
            // decoded text are used for the code.
            socket.Receive(responseArray, 0, socket.Available, System.Net.Sockets.SocketFlags.None);

            string responseData = System.Text.Encoding.ASCII.GetString(responseArray);
            int responseCode = Convert.ToInt32(responseData.Substring(0, 3));

            return responseCode == expectedCode;
        }


        /// <summary>
        /// Verifies console credentials through the connector. For any administrator type, it saves
        /// them and finishes first-time setup. Non-admin, inaccessible and unknown results return a
        /// failure code and save nothing. Exceptions are logged and turned into RestError results
        /// that carry the message.
        /// </summary>
        public SystemCredentialTestResult UpdateSystemCredential(SystemCredential creds, bool triggerGetInventory)
        {
            try
            {
                string userName = HttpUtility.UrlDecode(creds.UserName);
                // With an unchanged password, the stored one is decrypted and used for the check,
                // so the UI can resubmit a form that still shows the mask.
                string password = creds.PasswordModified ? HttpUtility.UrlDecode(creds.Password) : ApplicationSettings.Password.ConvertSecureStringToString();


                IConnector connector = ConsoleConnector.Connector;
                var userType = connector.GetSystemCredentialUserType(userName, password.CreateSecureString());
                switch (userType)
                {
                    case SystemCredentialUserType.UnableToAccess:
                        return new SystemCredentialTestResult()
                        {
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = RestErrorCode.RestUserUnauthorised
                        };
                    case SystemCredentialUserType.None:
                        return new SystemCredentialTestResult()
                        {
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = RestErrorCode.RestError
                        };
                    case SystemCredentialUserType.Administrator:
                    case SystemCredentialUserType.OverridenAdministrator:
                    case SystemCredentialUserType.OverridenByDomainAdministrator:
                        // All three administrator variants are handled the same way: the user name
                        // is always stored, and the password only when it was changed.
                        ApplicationSettings.UserName = userName;
                        if (creds.PasswordModified)
                        {
                            ApplicationSettings.Password = password.CreateSecureString();
                        }
                        ApplicationSettings.ShowFirstTimeDialog = false;
                        if (triggerGetInventory && Settings.GetInstance().IsFreshInstall == "0") //as part of first time setup, get admin credentials saved and if its not a fresh install
                        {
                            var eventHandler = TriggerGetInventoryJob.GetInvocationList()[0];
                            eventHandler.BeginInvoke(this, EventArgs.Empty, null, null);
                        }

                        //as part of first time setup, get admin credentials saved and if its fresh install, update all this info, to the existing devices automatically
                        if (Settings.GetInstance().IsFreshInstall == "1")
                        {
                            var connection = ConsoleConnector.Connector;
                            var assets = connection.GetPhoneHomeAssets();

                            // Order matters here. First the devices get their DeviceId filled in
                            // from the connector's asset list. Then every stored asset is mapped
                            // to the default group. Finally all assets are validated synchronously
                            // before the call returns.
                            var pm = PersistenceManager.GetInstance();

                            //for existing asset collection, lets add its device id
                            pm.UpdateDevicesWithNullDeviceId(assets);

                            //as part of first time setup, for existing OME collection, lets create a default group for it and attach all these devices to it
                            List<Asset> dbAssets = pm.Get<Asset>();
                            if (dbAssets != null && dbAssets.Count > 0)
                            {
                                GroupAssetMapper mapperEntity = null;
                                GroupInformation defaultGroup = pm.GetDefaultGroup();
                                foreach (Asset dbAsset in dbAssets)
                                {
                                    // An existing group mapping for the asset is reused and
                                    // pointed at the default group, so running this again does not
                                    // create a second mapping per asset.
                                    mapperEntity = pm.FindGroupAssetPropertyMapper(dbAsset.AssetID.ToString()) ?? new GroupAssetMapper();
                                    mapperEntity.Asset = dbAsset;
                                    mapperEntity.Group = defaultGroup;
                                    pm.Update<GroupAssetMapper>(mapperEntity);
                                }
                            }

                            PhoneHomeCapability.DeviceValidation.Instance.ValidateNewAddedDevices(pm.Get<Asset>());//only validation is enough here, so calling directly, instead of async call
                        }

                        // The flag is cleared only after the fresh-install work above, so that
                        // work runs once. Later calls take the non-fresh path and can trigger
                        // inventory instead.
                        Settings.GetInstance().IsFreshInstall = "0";

                        // Auto update is raised through the first TriggerAutoUpdateExe subscriber
                        // when ApplicationSettings asks for it.
                        if (ApplicationSettings.TriggerAutoUpdate)
                        {
                            var eventHandler = TriggerAutoUpdateExe.GetInvocationList()[0];
                            eventHandler.BeginInvoke(this, EventArgs.Empty, null, null);
                        }
                        return new SystemCredentialTestResult()
                        {
                            OperationStatus = OperationStatus.Succeeded,
                            ResultCode = RestErrorCode.Success
                        };
                    case SystemCredentialUserType.NonAdministrator:
                    default:
                        return new SystemCredentialTestResult()
                        {
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = RestErrorCode.RestUserNonAdmin
                        };
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new SystemCredentialTestResult()
                {
                    OperationStatus = OperationStatus.Failed,
                    Message = ex.Message,
                    ResultCode = RestErrorCode.RestError
                };
            }
        }

        /// <summary>
        /// Appends the text to &lt;LogDir&gt;\&lt;ConfigurationFile&gt;, built from Settings.LogDir
        /// and the ConfigurationFile app setting. File.AppendAllText creates the file when it is
        /// missing and throws when the directory does not exist.
        /// </summary>
        private void ConfigurationUploader(StringBuilder sb)
        {
            string listFileName = ConfigurationManager.AppSettings["ConfigurationFile"];

            string strPath = string.Format("{0}\\{1}", ourSettings.LogDir, listFileName);
            File.AppendAllText(strPath, sb.ToString());
        }

        /// <summary>
        /// Fires the first TriggerScheduledDiags subscriber asynchronously with empty event
        /// arguments. With no subscriber, nothing happens.
        /// </summary>
        private void ToggleScheduleDiags()
        {
            if (this.TriggerScheduledDiags != null)
            {
                var eventHandler = TriggerScheduledDiags.GetInvocationList()[0];
                eventHandler.BeginInvoke(this, EventArgs.Empty, null, null);
            }
        }

        /// <summary>
        /// Same pattern as ToggleScheduleDiags, but it passes the device model name in
        /// ModelTypeEventArgs so the subscriber knows which model's schedule changed.
        /// </summary>
        private void ToogleDiagsFrequency(string modelType)
        {
            if (this.TriggerLogFrequency != null)
            {
                var eventHandler = TriggerLogFrequency.GetInvocationList()[0];
                ModelTypeEventArgs e = new ModelTypeEventArgs(modelType);
                eventHandler.BeginInvoke(this, e, null, null);
            }
        }

        public bool IsDiagnosticsEnabled()
        {
            try
            {
                return ourSettings.RunDiagnostics;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        public OperationStatus SetDiagnosticsEnabled(bool enabled)
        {
            try
            {
                // This is the same switch that UpdatePluginPreferences sets through
                // AutorunDiagnosticTools; the change is logged at Info level.
                ourSettings.RunDiagnostics = enabled;
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Info, "User set to automatically run Troubleshooting to " + enabled);
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }


        public bool IsInventoryEnabled()
        {
            try
            {
                return ourSettings.CollectInventory;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        public OperationStatus SetInventoryEnabled(bool enabled)
        {
            try
            {
                // Stores the inventory switch in Settings; GetPluginPreferences does not report
                // this switch.
                ourSettings.CollectInventory = enabled;
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Reading the state can also end it. When AlertManager says event-storm maintenance should
        /// end, that flag is cleared before InMaintenanceMode is returned, so callers see the
        /// change without any other trigger.
        /// </summary>
        public bool InMaintenanceMode()
        {
            try
            {
                if (EdellAPIManager.AlertManager.ShouldExitEventStormMaintenanceMode())
                {
                    EdellAPIManager.AlertManager.InEventStormMaintenanceMode = false;
                }
                return EdellAPIManager.AlertManager.InMaintenanceMode;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Sets only the manual maintenance flag; the event-storm flag is left to AlertManager and
        /// InMaintenanceMode.
        /// </summary>
        private void SetMaintenanceMode(bool maintenanceMode)
        {
            EdellAPIManager.AlertManager.InManualMaintenanceMode = maintenanceMode;
        }

        #endregion

        #region Singleton

        /// <summary>
        /// The public accessor for this class
        /// </summary>
        public static PhomePluginWCFService Instance
        {
            // Double-checked locking. The outer null test avoids taking ourInstanceLock on every
            // access, and the inner test stops two threads that both saw null from each building
            // an instance.
            get
            {
                if (ourInstance == null)
                {
                    lock (ourInstanceLock)
                    {
                        if (ourInstance == null)
                        {
                            ourInstance = new PhomePluginWCFService();
                        }
                    }
                }
                return ourInstance;
            }
        }

        #endregion Singleton

        /// <summary>
        /// Reads and writes go through ourQueriedAssetsLock, so a value written on one thread is
        /// seen whole by GetPreFetchStatus on another.
        /// </summary>
        public static int QueriedAssets
        {
            get
            {
                var tmpQueriedAssets = 0;
                lock (ourQueriedAssetsLock)
                {
                    tmpQueriedAssets = ourQueriedAssets;
                }
                return tmpQueriedAssets;
            }
            set
            {
                lock (ourQueriedAssetsLock)
                {
                    ourQueriedAssets = value;
                }
            }
        }

        /// <summary>
        /// Guarded by its own lock, so updating the total never blocks readers of QueriedAssets.
        /// </summary>
        public static int TotalAssets
        {
            get
            {
                var tmpTotalAssets = 0;
                lock (ourTotalAssetsLock)
                {
                    tmpTotalAssets = ourTotalAssets;
                }
                return tmpTotalAssets;
            }
            set
            {
                lock (ourTotalAssetsLock)
                {
                    ourTotalAssets = value;
                }
            }
        }

        /// <summary>
        /// Builds the credential view of a single device. The credential type comes from a
        /// case-insensitive match of the asset's device model name against CredentialType names;
        /// for example, model name "linux" matches Linux because both sides are upper-cased. A
        /// missing asset, a missing device model, or a model name that matches no type throws, and
        /// the exception is logged and rethrown.
        /// </summary>
        public PhoneHomeCapability.DataContracts.DiagnosticCredentials GetDeviceCredentials(string deviceServiceTag)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                Asset asset = pm.GetAssetForServiceTag(deviceServiceTag);
                if (asset == null)
                {
                    throw new Exception(string.Format("Asset for the serviceTag = {0} is null.", deviceServiceTag));
                }

                if (asset.DeviceModel == null)
                {
                    throw new Exception(string.Format("Device Model for the serviceTag = {0} is null.", deviceServiceTag));
                }

                PhoneHomeCapability.DataContracts.DiagnosticCredentials credential = null;

                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.Windows.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.Windows;
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.Linux.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.Linux;
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.VMWare.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.VMWare;
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.IDrac7.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.IDrac7;
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.MDSeries.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.MDSeries;
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.TorritixNetworking.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.TorritixNetworking;
                    // Extra secrets are read here from asset-level properties, not from the device
                    // model defaults that GetCredentials reads.
                    var enablePass = pm.GetAssetProperty(asset, "EnablePassword");
                    credential.PowerConnectEnablePassword = (enablePass == null || string.IsNullOrEmpty(enablePass.Value)) ? string.Empty : "**********";
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.EqualLogic.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.EqualLogic;
                    var communityString = pm.GetAssetProperty(asset, "CommunityString");
                    credential.CommunityString = (communityString == null || string.IsNullOrEmpty(communityString.Value)) ? string.Empty : "**********";
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.Compellent.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.Compellent;
                    var communityString = pm.GetAssetProperty(asset, "CommunityString");
                    credential.CommunityString = (communityString == null || string.IsNullOrEmpty(communityString.Value)) ? string.Empty : "**********";
                }
                if (asset.DeviceModel.Name.ToUpper().Equals(CredentialType.CMCChassis.ToString().ToUpper()))
                {
                    credential = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
                    credential.CredentialType = CredentialType.CMCChassis;
                }
                if (credential == null)
                {
                    throw new Exception(string.Format("Counld not initialize the credentials for requested serviceTag {0}", deviceServiceTag));
                }
                // DeviceType comes from the model's DeviceType name, which must be present.
                credential.DeviceType = asset.DeviceModel.DeviceType.Name;
                if (asset.Credentials != null)
                {
                    credential.UserName = asset.Credentials.UserName;
                    // The mask depends on whether a user name is stored, not on whether a password
                    // is stored.
                    credential.Password = string.IsNullOrEmpty(asset.Credentials.UserName) ? string.Empty : "**********";
                }
                else
                {
                    credential.UserName = string.Empty;
                    credential.Password = string.Empty;
                }
                return credential;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Stores per-device (custom) credentials on the asset, updates any type-specific secret,
        /// and starts an asynchronous validation for that one device.
        /// </summary>
        public OperationStatus UpdateDeviceCredentials(PhoneHomeCapability.DataContracts.DiagnosticCredentials credential, string deviceServiceTag)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                Asset asset = pm.GetAssetForServiceTag(deviceServiceTag);
                if (asset == null)
                {
                    throw new Exception(string.Format("Asset for the serviceTag = {0} is null.", deviceServiceTag));
                }

                if (asset.DeviceModel == null)
                {
                    throw new Exception(string.Format("Device Model for the serviceTag = {0} is null.", deviceServiceTag));
                }

                var dataProtection = PHomeEncryption.getInstance(Settings.DATA01);


                if (asset.Credentials == null)
                {
                    asset.Credentials = new Credential();
                }

                // The decoded user name is always written; the password is re-encrypted only when
                // PasswordModified is set.
                asset.Credentials.UserName = HttpUtility.UrlDecode(credential.UserName);
                if (credential.PasswordModified)
                {
                    asset.Credentials.Password = dataProtection.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                }

                // Both fields empty in the request means the custom credentials are cleared. The
                // asset is saved without the reference first and the Credential row is deleted
                // afterwards, so the asset never points at a deleted row. This test uses the raw
                // request values, before decoding.
                if (string.IsNullOrEmpty(credential.UserName) && string.IsNullOrEmpty(credential.Password))
                {
                    //remove asset credentials data
                    var oldCredential = asset.Credentials;
                    asset.Credentials = null;
                    pm.Update<Asset>(asset);
                    pm.Delete<Credential>(oldCredential);
                }
                else
                {
                    pm.Update<Credential>(asset.Credentials);
                    pm.Update<Asset>(asset);
                }

                switch (credential.CredentialType)
                {
                    case CredentialType.TorritixNetworking:
                        if (credential.PowerConnectEnablePasswordModified)
                        {
                            UpdateDeviceProperty(credential.PowerConnectEnablePassword, "EnablePassword", pm, asset, dataProtection);
                        }
                        break;

                    case CredentialType.EqualLogic:
                        if (credential.CommunityStringModified)
                        {
                            UpdateDeviceProperty(credential.CommunityString, "CommunityString", pm, asset, dataProtection);
                        }
                        break;

                    case CredentialType.Compellent:
                        if (credential.CommunityStringModified)
                        {
                            UpdateDeviceProperty(credential.CommunityString, "CommunityString", pm, asset, dataProtection);
                        }
                        break;

                    case CredentialType.IDrac7:
                        //no custom credentials availbale for idrac7
                        break;
                    default:
                        break;
                }

                // Validation runs on a thread-pool thread, so Succeeded only means the data was
                // stored.
                SingleDeviceValidationAsyncCall validator = new SingleDeviceValidationAsyncCall(PhoneHomeCapability.DeviceValidation.Instance.ValidateIndividualCredential);
                validator.BeginInvoke(credential, deviceServiceTag, null, null);
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Upserts or removes one encrypted asset property. An empty input removes the mapper first
        /// and then the property. Saving goes the other way: the property is stored before the
        /// mapper that links it to the asset.
        /// </summary>
        private void UpdateDeviceProperty(string newPropertyValue, string propertyName, PersistenceManager pm, Asset asset, PHomeEncryption dataProtection)
        {
            DeviceProperties deviceProperty = pm.GetAssetProperty(asset, propertyName);

            if (deviceProperty == null)
            {
                deviceProperty = new DeviceProperties()
                {
                    Name = propertyName,
                    IsEncrypted = true,
                };
            }
            deviceProperty.Value = dataProtection.GetEncryptedString(HttpUtility.UrlDecode(newPropertyValue));
            // The mapper is looked up by asset ID, then pointed at this asset and property.
            AssetPropertiesMapper propertyMapper = pm.FindAssetPropertyMapper(asset.AssetID.ToString());
            if (propertyMapper == null)
            {
                propertyMapper = new AssetPropertiesMapper();
            }
            propertyMapper.Asset = asset;
            propertyMapper.DeviceProperty = deviceProperty;
            if (string.IsNullOrEmpty(newPropertyValue))
            {
                pm.Delete<AssetPropertiesMapper>(propertyMapper);
                pm.Delete<DeviceProperties>(deviceProperty);
            }
            else
            {
                pm.Update<DeviceProperties>(deviceProperty);
                pm.Update<AssetPropertiesMapper>(propertyMapper);
            }

        }

        public bool ShowEditCredentialReminder()
        {
            try
            {
                return ApplicationSettings.ShowEditCredentialReminder;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        public OperationStatus SetShowEditCredentialReminder(bool newState)
        {
            try
            {
                ApplicationSettings.ShowEditCredentialReminder = newState;
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// This method is to remove the custom assigned credentials for Equallogic and compellent devices.
        /// </summary>
        /// <returns><see cref="OperationStatus"/></returns>
        public OperationStatus ResetCredentials(string deviceServiceTag)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                Asset asset = pm.GetAssetForServiceTag(deviceServiceTag);
                if (asset == null)
                {
                    throw new Exception(string.Format("Asset for the serviceTag = {0} is null.", deviceServiceTag));
                }
                // Removes the custom credentials from the asset. A returned error message becomes
                // Failed; a missing asset throws and is logged and rethrown.
                string errorMessage = pm.DeleteCustomCredentials(asset);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Error, string.Format("Error occured while updating cedentials for {0}. More details are: {1} ", asset.DeviceModel.Name, errorMessage));
                    return OperationStatus.Failed;
                }
                ourLogger.LogEvent(typeof(PhomePluginWCFService).Name, LogLevel.Info, string.Format("Custom credentials removed for ServiceTag {0} and of type {1} ", deviceServiceTag, asset.DeviceModel.Name));
                return OperationStatus.Succeeded;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }
        /// <summary>
        /// This method returns the user type based on users SID
        /// </summary>
        /// <param name="SID"></param>
        /// <returns><see cref="UserType"/></returns>
        public UserType GetUserType(string SID)
        {
            try
            {
                // The connector supplies the permission values for the SID. The user is treated as
                // an administrator exactly when SUPPORTASSIST_ADMIN is among them, whatever else
                // the list holds.
                var permissions = GetPermissions(SID);

                if (permissions.IndexOf(SUPPORTASSIST_ADMIN) != -1)
                {
                    ourLogger.LogEvent(string.Format("{0}.{1}", typeof(PhomePluginWCFService).Name, "GetUserType"), LogLevel.Info, string.Format("Requested user with SID : {0} , is an Administrator.", SID));
                    return UserType.AdminUser;
                }
                else
                {
                    ourLogger.LogEvent(string.Format("{0}.{1}", typeof(PhomePluginWCFService).Name, "GetUserType"), LogLevel.Info, string.Format("Requested user with SID : {0} , is Non-Administrator.", SID));
                    return UserType.NormalUser;
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return UserType.NormalUser; // In case we get an exception, the permissions are unknown: defaulting to a normal user.
            }
        }

        public string GetOMEVersionNumber()
        {
            return Settings.GetInstance().OMEVersion;
        }


        /// <summary>
        /// Copies the connector's permissions into a List so that IndexOf can be used on them.
        /// </summary>
        private List<int> GetPermissions(string userSID)
        {
            return ConsoleConnector.Connector.GetUserPermissionsBySid(userSID).ToList<int>();
        }

        private void RemoveUnsupportedIdracDevices(List<PhoneHomeAssetsResult> assets)
        {
            string supportedIdracModels = ConfigurationManager.AppSettings["SupportedIdracModelSecondLastNumber"];
            List<string> supIdracModelSecLastNumColl = supportedIdracModels.Split('|').ToList();
            assets.RemoveAll(item =>
            {
                bool existInSupIdracModels = false;
                if (item.DeviceTypeId == IDRAC_DEVICE_TYPE_ID && item.isIDrac)//if its an idrac device, then continue tthe check
                {
                    if (!supIdracModelSecLastNumColl.Contains((item.Model.Substring(item.Model.Length - 2, 2)).Substring(0, 1)))
                    {
                        existInSupIdracModels = true;
                    }
                }

                return existInSupIdracModels;
            });
        }
        #region Inventory Enhancements        

        private string GetMappedColumnName(string colName)
        {
            if (colName == "DeviceName")
                return "IPAddress";
            if (colName == "CollectionStatus")
                return "DiagnosticStatus";
            return colName;
        }

        /// <summary>
        /// Fetches rows from the database's filtered, sorted asset query with group 0 and converts
        /// each row to a Device. Skip and take are passed to the query and are also applied to the
        /// converted list, and TotalRecords counts the converted list. Example: when the query
        /// returns 10 rows with skip 0 and take 10, all 10 are returned with TotalRecords 10.
        /// </summary>
        public DeviceList GetProcessedDevices(int skip, int take, int page, int pageSize)
        {

            List<Device> res = new List<Device>();

            try
            {

                List<MyAssetOverview> myOverview = PersistenceManager.GetInstance().GetFilteredSortedAssets(skip, take, page, pageSize, 0);
                foreach (MyAssetOverview eachMyAssetOverview in myOverview)
                {
                    // A DiagnosticStatus that GetCollectionValidationStatus cannot map gives null.
                    // The row then shows CollectionStatus "Error" and the
                    // FoundErrorWhileGettingCollectionStatus code instead of the raw status.
                    CollectionToolErrorCode error = PersistenceManager.GetInstance().GetCollectionValidationStatus(eachMyAssetOverview.DiagnosticStatus);
                    res.Add(new Device()
                    {
                        AssetId = eachMyAssetOverview.AssetId.ToString(),
                        DeviceName = eachMyAssetOverview.IPAddress ?? string.Empty,
                        DeviceType = new DeviceType() { Name = eachMyAssetOverview.DeviceType, DisplayValue = eachMyAssetOverview.DeviceTypeDescription },
                        Model = eachMyAssetOverview.Model,
                        ServiceTag = eachMyAssetOverview.ServiceTag,
                        DiagnosticErrorCode = error != null ? eachMyAssetOverview.DiagnosticStatus : ProgressDetail.FoundErrorWhileGettingCollectionStatus.ToString(),
                        CollectionStatus = error != null ? error.ErrorStatus : "Error",
                        GroupId = eachMyAssetOverview.GroupId,
                        GroupName = eachMyAssetOverview.Name,
                        DeviceCredentialType = (PhoneHomeCapability.DataContracts.CredentialType)Enum.Parse(typeof(PhoneHomeCapability.DataContracts.CredentialType), eachMyAssetOverview.CredentialTypeName, true)
                    });
                }

            }
            catch (Exception ex)
            {
                // Enum.Parse on CredentialTypeName ignores case but throws for a name that is not
                // a CredentialType. That exception, or any other, is logged here, and the rows
                // converted so far are still returned.
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }

            return new DeviceList() { Devices = res.Skip(skip).Take(take).ToList(), TotalRecords = res.Count() };
        }

        /// <summary>
        /// Same conversion as GetProcessedDevices, with the requested group ID passed to the query
        /// instead of 0.
        /// </summary>
        public DeviceList GetProcessedDevicesForGroup(int skip, int take, int page, int pageSize, int groupId)
        {

            List<Device> res = new List<Device>();

            try
            {

                List<MyAssetOverview> myOverview = PersistenceManager.GetInstance().GetFilteredSortedAssets(skip, take, page, pageSize, groupId);
                foreach (MyAssetOverview eachMyAssetOverview in myOverview)
                {
                    CollectionToolErrorCode error = PersistenceManager.GetInstance().GetCollectionValidationStatus(eachMyAssetOverview.DiagnosticStatus);
                    res.Add(new Device()
                    {
                        AssetId = eachMyAssetOverview.AssetId.ToString(),
                        DeviceName = eachMyAssetOverview.IPAddress ?? string.Empty,
                        DeviceType = new DeviceType() { Name = eachMyAssetOverview.DeviceType, DisplayValue = eachMyAssetOverview.DeviceTypeDescription },
                        Model = eachMyAssetOverview.Model,
                        ServiceTag = eachMyAssetOverview.ServiceTag,
                        DiagnosticErrorCode = error != null ? eachMyAssetOverview.DiagnosticStatus : ProgressDetail.FoundErrorWhileGettingCollectionStatus.ToString(),
                        CollectionStatus = error != null ? error.ErrorStatus : "Error",
                        GroupId = eachMyAssetOverview.GroupId,
                        GroupName = eachMyAssetOverview.Name,
                        DeviceCredentialType = (PhoneHomeCapability.DataContracts.CredentialType)Enum.Parse(typeof(PhoneHomeCapability.DataContracts.CredentialType), eachMyAssetOverview.CredentialTypeName, true)
                    });
                }

            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }
            return new DeviceList() { Devices = res.Skip(skip).Take(take).ToList(), TotalRecords = res.Count() };
        }
        #endregion

        /// <summary>
        /// Returns the tabs ordered by TabOrder with their URLs decrypted, plus the client ID,
        /// cloud API key, company name, and the primary contact's email and phone. Decryption stops
        /// at the first failing tab: earlier tabs keep their decrypted URLs, later ones keep the
        /// stored values, and the error is only logged. Loading the tabs sits outside the try, so a
        /// database error there propagates without being logged.
        /// </summary>
        public CloudUIEntity GetCloudUIInfo()
        {
            CloudUIEntity cloudUIInfoEntity = new CloudUIEntity();
            cloudUIInfoEntity.CloudUITabs = PersistenceManager.GetInstance().Get<CloudUITabs>().OrderBy(item => item.TabOrder).ToList();
            try
            {
                foreach (var item in cloudUIInfoEntity.CloudUITabs)
                {
                    item.TabUrl = PHomeEncryption.getInstance(Settings.DATA01).GetDecryptedString(item.TabUrl);
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }
            cloudUIInfoEntity.ClientId = ourSettings.ID;
            cloudUIInfoEntity.CloudApiKey = ourSettings.CloudAPIKey;
            cloudUIInfoEntity.CompanyName = ApplicationSettings.CompanyName;
            PersistenceManager pm = PersistenceManager.GetInstance();

            // Without a primary contact in group 1, the email and phone fields stay unset and only
            // an Info entry is written.
            ContactInformation primaryContact = pm.GetDefaultContact(ContactUserType.Primary, 1);
            if (primaryContact != null)
            {
                cloudUIInfoEntity.PrimaryEmailAddress = primaryContact.EmailAddress;
                cloudUIInfoEntity.PrimaryPhoneNumber = primaryContact.PhoneNumber;
            }
            else
            {
                Logger.GetInstance().LogEvent(this.GetType().Name, LogLevel.Info, "Primary contact details not avilable while doing GetCloudUIInfo");
            }

            return cloudUIInfoEntity;
        }

        private string SortByForDeviceType(string sortBy)
        {
            if (sortBy == "DeviceType")
                return "DeviceTypeDescription";
            return sortBy;
        }

        /// <summary>
        /// Maps a RegistryEntry to the matching Settings directory. Any other member returns an
        /// empty string.
        /// </summary>
        public string GetValueFromRegistry(RegistryEntry registryEntry)
        {
            var val = "";
            switch (registryEntry)
            {
                case RegistryEntry.InstallDir:
                    val = Settings.GetInstance().InstallDir;
                    break;
                case RegistryEntry.LogDir:
                    val = Settings.GetInstance().LogDir;
                    break;
                case RegistryEntry.OMEInstallDir:
                    val = Settings.GetInstance().OMEInstallDir;
                    break;
                case RegistryEntry.ReportsDir:
                    val = Settings.GetInstance().ReportsDir;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Writes the same ProgressDetail name on every AssetOverview tied to the given diagnostics
        /// tool and saves each row separately. There is no try/catch, so a failure part-way leaves
        /// the earlier rows updated and reaches the caller.
        /// </summary>
        public void UpdateDiagsCollStatus(string diagsToolType, ProgressDetail progressDetail)
        {
            PersistenceManager.GetInstance().GetAssetForDiagsTool(diagsToolType)
                .ForEach(assetOverview =>
                {
                    assetOverview.DiagnosticStatus = progressDetail.ToString();
                    PersistenceManager.GetInstance().Update<AssetOverview>(assetOverview);
                });
        }

        /// <summary>
        /// Calls SavePendingDiagnosticsList on the DiagnosticThreadPoolManager singleton from
        /// PHomeJobs.dll in the install directory, reaching it by reflection through its public
        /// static Instance property. The install path is HTML-decoded before use. Any load, lookup
        /// or invocation failure is logged and swallowed, so the caller cannot tell whether
        /// anything was saved.
        /// </summary>
        public void PersistPendingDiagnostics()
        {
            const string dllName = "PHomeJobs.dll";
            const string typeName = "Torritix.Services.PHome.Jobs.PhomePluginWindowsService.DiagnosticThreadPoolManager";
            Type diagnosticThreadPoolManager = null;
            object diagnosticThreadPoolManagerInstance = null;
            try
            {
                string installDir = GetValueFromRegistry(Torritix.Services.PHome.Common.Enums.RegistryEntry.InstallDir);
                installDir = WebUtility.HtmlDecode(installDir);
                // Assembly.LoadFrom loads the DLL into this service process by path; a missing
                // file raises an exception that the catch below logs.
                Assembly phomePluginWindowsServiceAssembly = Assembly.LoadFrom(Path.Combine(installDir, dllName));
                if (phomePluginWindowsServiceAssembly == null)
                    throw new Exception("Could not find DiagnosticThreadPool Manager Assembly");
                diagnosticThreadPoolManager = phomePluginWindowsServiceAssembly.GetType(typeName);
                if (diagnosticThreadPoolManager == null)
                    throw new Exception("Could not Load DiagnosticThreadPool Manager Type");
                PropertyInfo instanceProperty = diagnosticThreadPoolManager.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                diagnosticThreadPoolManagerInstance = instanceProperty.GetValue(null);
                // A null Instance skips the call silently.
                if (diagnosticThreadPoolManagerInstance != null)
                {
                    diagnosticThreadPoolManager.InvokeMember("SavePendingDiagnosticsList", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, diagnosticThreadPoolManagerInstance, null);
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Uses the same reflection route as PersistPendingDiagnostics. The three arguments are
        /// passed untyped in the order service tag, diagnostics tool, queue type, so they must
        /// match the parameter order and types of ExecutePendingDiagnostic, or InvokeMember throws;
        /// that error is logged and swallowed.
        /// </summary>
        public void ExecutePendingDiagnostics(Object serviceTag, object diagTool, object queueType)
        {
            const string dllName = "PHomeJobs.dll";
            const string typeName = "Torritix.Services.PHome.Jobs.PhomePluginWindowsService.DiagnosticThreadPoolManager";
            Type diagnosticThreadPoolManager = null;
            object diagnosticThreadPoolManagerInstance = null;
            try
            {
                string installDir = GetValueFromRegistry(Torritix.Services.PHome.Common.Enums.RegistryEntry.InstallDir);
                Assembly phomePluginWindowsServiceAssembly = Assembly.LoadFrom(Path.Combine(WebUtility.HtmlDecode(installDir), dllName));
                if (phomePluginWindowsServiceAssembly == null)
                    throw new Exception("Could not find DiagnosticThreadPool Manager Assembly");
                diagnosticThreadPoolManager = phomePluginWindowsServiceAssembly.GetType(typeName);
                if (diagnosticThreadPoolManager == null)
                    throw new Exception("Could not Load DiagnosticThreadPool Manager Type");
                PropertyInfo instanceProperty = diagnosticThreadPoolManager.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                diagnosticThreadPoolManagerInstance = instanceProperty.GetValue(null);
                if (diagnosticThreadPoolManagerInstance != null)
                {
                    object[] methodArg = new object[] { serviceTag, diagTool, queueType };
                    diagnosticThreadPoolManager.InvokeMember("ExecutePendingDiagnostic", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, diagnosticThreadPoolManagerInstance, methodArg);
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the report cannot be read.
        /// </summary>
        public List<Torritix.Services.PHome.Objects.Persistable.ConnectivityResult> GetNetworkValidationTestReport()
        {
            try
            {
                return new NetworkValidation().GetNetworkValidationTestResults();
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return null;
        }

        /// <summary>
        /// Runs the requested checks in list order on one NetworkValidation object; justPingServer
        /// only affects the SupportAssistServer check. An exception from one check skips all
        /// remaining ones and is only logged. Enum values with no case here are ignored.
        /// </summary>
        public void ExecuteNetworkValidationTest(List<NetworkValidationType> validationType, bool justPingServer)
        {
            var networkValidation = new NetworkValidation();
            try
            {
                foreach (var type in validationType)
                {
                    switch (type)
                    {
                        case NetworkValidationType.CredentialCheckRESTAPI: networkValidation.ValidateSystemCredentials(); break;
                        case NetworkValidationType.TorritixFTPSite: networkValidation.FtpValidation(); break;
                        case NetworkValidationType.InternetConnectivity: networkValidation.InternetConnectivityValidation(); break;
                        case NetworkValidationType.SMTPConfiguration: networkValidation.SmtpValidation(); break;
                        case NetworkValidationType.SupportAssistServer: networkValidation.SupportAssistServerValidation(justPingServer); break;
                        case NetworkValidationType.UploadFileServer: networkValidation.UploadServerValidation(); break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the recorded REST errors, emails a RestFailure notice when there is at least one,
        /// and then updates their last-notification value; the update also runs for an empty list.
        /// On failure, the list read so far, or the initial empty list, is returned.
        /// </summary>
        public List<Torritix.Services.PHome.Objects.Persistable.ConnectivityResult> GetRestException()
        {
            var restError = new List<Torritix.Services.PHome.Objects.Persistable.ConnectivityResult>();
            var errorManager = new RestWebServiceErrorManagaer();
            try
            {
                restError = errorManager.GetRestErrorList();
                if (restError.Count > 0)
                {
                    new EmailManager().SendEmail(EmailSetupTemplate.RestFailure, restError);
                }
                errorManager.UpdateRestErrorLastNotificationValue(restError);
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            return restError;
        }

        /// <summary>
        /// Creates a group after decoding and trimming its name and description; for example, "
        /// Lab  " is stored as "Lab". A name reported as a duplicate is rejected before anything is
        /// written. Success is judged by a positive GroupId on the entity returned by Update.
        /// </summary>
        public DeviceGroupTestResult SaveGroupDetails(string groupName, string groupDescription)
        {
            try
            {
                groupName = HttpUtility.UrlDecode(groupName);
                if (!string.IsNullOrEmpty(groupName))
                {
                    groupName = groupName.Trim();
                }
                groupDescription = HttpUtility.UrlDecode(groupDescription);
                if (!string.IsNullOrEmpty(groupDescription))
                {
                    groupDescription = groupDescription.Trim();
                }
                if (PersistenceManager.GetInstance().IsDuplicateGroupName(groupName))
                {
                    return new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Failed,
                        ResultCode = DeviceGroupErrorCode.DuplicateGroupName
                    };
                }
                GroupInformation groupInfo = new GroupInformation
                {
                    Name = groupName,
                    Description = groupDescription
                };
                groupInfo = PersistenceManager.GetInstance().Update<GroupInformation>(groupInfo);
                return groupInfo.GroupId > 0 ? new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Succeeded,
                    ResultCode = DeviceGroupErrorCode.Success
                } : new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Renames or re-describes a group. The duplicate check applies only when the name changes,
        /// so saving a group under its own current name is not blocked by its own row. An unknown
        /// groupId produces a fresh GroupInformation, which is then passed to Update.
        /// </summary>
        public DeviceGroupTestResult UpdateGroupDetails(int groupId, string groupName, string groupDescription)
        {
            try
            {
                groupName = HttpUtility.UrlDecode(groupName);
                if (!string.IsNullOrEmpty(groupName))
                {
                    groupName = groupName.Trim();
                }
                groupDescription = HttpUtility.UrlDecode(groupDescription);
                if (!string.IsNullOrEmpty(groupDescription))
                {
                    groupDescription = groupDescription.Trim();
                }
                GroupInformation groupInfo = PersistenceManager.GetInstance().GetGroupInformationByGroupId(groupId) ?? new GroupInformation();
                bool isGroupNameAlreadyExist = PersistenceManager.GetInstance().IsDuplicateGroupName(groupName);
                if (groupInfo.Name != groupName)
                {
                    if (isGroupNameAlreadyExist)
                    {
                        return new DeviceGroupTestResult
                        {
                            OperationStatus = OperationStatus.Failed,
                            ResultCode = DeviceGroupErrorCode.DuplicateGroupName
                        };
                    }
                }

                groupInfo.Name = groupName;
                groupInfo.Description = groupDescription;
                PersistenceManager.GetInstance().Update<GroupInformation>(groupInfo);

                // GroupId is read from groupInfo after Update; the entity Update returns is not
                // used here.
                return groupInfo.GroupId > 0 ? new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Succeeded,
                    ResultCode = DeviceGroupErrorCode.Success
                } : new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Moves the group's assets to group 1 first, so no device is left without a group. Then it
        /// removes the group's dependent rows and finally the group itself. An unknown groupId
        /// returns Failed/UnknownError without changing anything.
        /// </summary>
        public DeviceGroupTestResult DeleteGroup(int groupId)
        {
            try
            {
                GroupInformation groupInfo = PersistenceManager.GetInstance().GetGroupInformationByGroupId(groupId);
                if (groupInfo != null)
                {
                    List<Asset> assets = PersistenceManager.GetInstance().GetAssetsForGroup(groupId.ToString());
                    List<string> assetIds = assets.Select(asset => asset.AssetID.ToString()).ToList();
                    if (assetIds.Count > 0)
                    {
                        PersistenceManager.GetInstance().UpdateGroupAssetMapper("1", assetIds.ToArray());
                    }

                    PersistenceManager.GetInstance().DeleteGroupDetailsCascade(groupId.ToString());
                    PersistenceManager.GetInstance().Delete<GroupInformation>(groupInfo);
                    return new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Succeeded,
                        ResultCode = DeviceGroupErrorCode.Success
                    };

                }
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Group 1 is removed from the list, so callers only see the other groups; MyGroupId
        /// mirrors GroupId on each entry. On failure, the list as it stood at that point is
        /// returned.
        /// </summary>
        public List<GroupInformation> GetAllGroups()
        {
            List<GroupInformation> res = new List<GroupInformation>();
            try
            {
                res = PersistenceManager.GetInstance().Get<GroupInformation>();
                res.RemoveAll(group => group.GroupId == 1);
                foreach (var item in res)
                {
                    item.MyGroupId = item.GroupId;
                }
                return res;
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return res;
            }
        }

        /// <summary>
        /// Adds devices to the group, moves removed devices to group 1, and then cleans up group
        /// credentials for device models the group no longer contains. Example: removing the
        /// group's only Linux device deletes the group's Linux credential mapping, its Credential
        /// and its property; if another Linux device stays, the mapping is kept.
        /// </summary>
        public DeviceGroupTestResult ManageDevicesForGroup(int groupId, string[] devicesAddedToGroup, string[] devicesRemovedFromGroup)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                pm.UpdateGroupAssetMapper(Convert.ToString(groupId), devicesAddedToGroup);
                pm.UpdateGroupAssetMapper("1", devicesRemovedFromGroup);
                var removedDeviceModels = pm.GetDeviceModelForAssetIdList(devicesRemovedFromGroup);
                if (removedDeviceModels != null && removedDeviceModels.Count > 0)
                {
                    //for each device model, check whether group has credentails for that device model type, if not revert to default 
                    var groupDeviceModels = pm.GetAllDeviceModelForGroup(groupId.ToString());
                    // A removed model is reverted only when no model of the same name remains
                    // among the group's devices.
                    List<DeviceModel> revertedDeviceModels = removedDeviceModels.Where(model => null == groupDeviceModels.Find(m => m.Name == model.Name)).ToList();
                    if (revertedDeviceModels.Count > 0)
                    {
                        foreach (var revertedDeviceModel in revertedDeviceModels)
                        {
                            var groupCredentialMapper = pm.GetGroupCredentailsByDeviceModel(groupId.ToString(), revertedDeviceModel.Name);
                            if (groupCredentialMapper != null)
                            {
                                var cred = groupCredentialMapper.Credential;
                                var prop = groupCredentialMapper.DeviceProperty;
                                // The mapper is deleted before the Credential and DeviceProperties
                                // rows it references.
                                pm.Delete<GroupCredentialMapper>(groupCredentialMapper);
                                if (cred != null)
                                {
                                    pm.Delete<Credential>(cred);
                                }
                                if (prop != null)
                                {
                                    pm.Delete<DeviceProperties>(prop);
                                }
                            }
                        }
                    }
                }

                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Succeeded,
                    ResultCode = DeviceGroupErrorCode.Success
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// These delegates exist only to call DeviceValidation methods through BeginInvoke, so
        /// validation runs on the thread pool and the calling WCF method returns at once.
        /// </summary>
        public delegate void DeviceValidationAsyncCall(PhoneHomeCapability.DataContracts.DiagnosticCredentials credential);
        public delegate void MultiDeviceValidationAsyncCall(List<Asset> assets);
        public delegate void SingleDeviceValidationAsyncCall(PhoneHomeCapability.DataContracts.DiagnosticCredentials credential, string serviceTag);
        /// <summary>
        /// Queues validation of every stored asset asynchronously and returns without waiting.
        /// </summary>
        public void ValidateDevice()
        {
            var assets = PersistenceManager.GetInstance().Get<Asset>();
            MultiDeviceValidationAsyncCall validator = new MultiDeviceValidationAsyncCall(PhoneHomeCapability.DeviceValidation.Instance.ValidateNewAddedDevices);
            validator.BeginInvoke(assets, null, null);
        }

        /// <summary>
        /// Saves contact data for any group. Group 1 follows the same server-first flow as
        /// UpdateCustomerInfo: register when there is no client ID, otherwise save only after the
        /// server returns code 0. Other groups are saved locally only. All failures come back as a
        /// DeviceGroupTestResult, never as an exception.
        /// </summary>
        public DeviceGroupTestResult UpdateGroupContactDetails(long groupId, CustomerHeaderType customerInfo)
        {
            try
            {
                customerInfo.CompanyName = HttpUtility.UrlDecode(customerInfo.CompanyName);
                customerInfo.PrimaryContact.FirstName = HttpUtility.UrlDecode(customerInfo.PrimaryContact.FirstName);
                customerInfo.PrimaryContact.LastName = HttpUtility.UrlDecode(customerInfo.PrimaryContact.LastName);
                customerInfo.PrimaryContact.EmailAddress = HttpUtility.UrlDecode(customerInfo.PrimaryContact.EmailAddress);
                customerInfo.PrimaryContact.PhoneNumber1 = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PhoneNumber1);
                customerInfo.PrimaryContact.PhoneNumber2 = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PhoneNumber2);
                customerInfo.PrimaryContact.PreferContactTimeframe = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PreferContactTimeframe);
                customerInfo.PrimaryContact.PreferContactMethod = HttpUtility.UrlDecode(customerInfo.PrimaryContact.PreferContactMethod);
                // '+' is swapped for '#' before URL decoding because UrlDecode turns '+' into a
                // space; SaveGroupContactDetailsToDB swaps it back. Example: "UTC+05:30" becomes
                // "UTC#05:30", passes through decoding unchanged, and is stored as "UTC+05:30". A
                // null TimeZone throws here and ends as Failed.
                customerInfo.PrimaryContact.TimeZone = HttpUtility.UrlDecode(customerInfo.PrimaryContact.TimeZone.Replace("+", "#"));
                customerInfo.SecondaryContact.FirstName = HttpUtility.UrlDecode(customerInfo.SecondaryContact.FirstName);
                customerInfo.SecondaryContact.LastName = HttpUtility.UrlDecode(customerInfo.SecondaryContact.LastName);
                customerInfo.SecondaryContact.EmailAddress = HttpUtility.UrlDecode(customerInfo.SecondaryContact.EmailAddress);
                customerInfo.SecondaryContact.PhoneNumber1 = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PhoneNumber1);
                customerInfo.SecondaryContact.PhoneNumber2 = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PhoneNumber2);
                customerInfo.SecondaryContact.PreferContactTimeframe = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PreferContactTimeframe);
                customerInfo.SecondaryContact.PreferContactMethod = HttpUtility.UrlDecode(customerInfo.SecondaryContact.PreferContactMethod);
                customerInfo.SecondaryContact.TimeZone = HttpUtility.UrlDecode(customerInfo.SecondaryContact.TimeZone.Replace("+", "#"));
                if (customerInfo.ShippingContact != null)
                {
                    customerInfo.ShippingContact.AddressLine1 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine1);
                    customerInfo.ShippingContact.AddressLine2 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine2);
                    customerInfo.ShippingContact.AddressLine3 = HttpUtility.UrlDecode(customerInfo.ShippingContact.AddressLine3);
                    customerInfo.ShippingContact.City = HttpUtility.UrlDecode(customerInfo.ShippingContact.City);
                    customerInfo.ShippingContact.State = HttpUtility.UrlDecode(customerInfo.ShippingContact.State);
                    customerInfo.ShippingContact.Zip = HttpUtility.UrlDecode(customerInfo.ShippingContact.Zip);
                    customerInfo.ShippingContact.Country = HttpUtility.UrlDecode(customerInfo.ShippingContact.Country);
                }
                // Only group 1 involves the server and the client ID; every other group takes the
                // local-only else branch.
                if (groupId == 1)
                {
                    if (string.IsNullOrEmpty(ourSettings.ID))//fresh url install save it directly
                    {
                        if (SaveGroupContactDetailsToDB(groupId, customerInfo))
                        {
                            if (myAlertManager.RegisterWithServer())//send data to server
                            {
                                ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Successfully registered with server. ID is: " + Settings.GetInstance().ID);
                                return new DeviceGroupTestResult
                                {
                                    OperationStatus = OperationStatus.Succeeded,
                                    ResultCode = DeviceGroupErrorCode.Success
                                };
                            }
                            else
                            {
                                ourLogger.LogEvent(this.GetType().Name, LogLevel.Error, "Could not send the updated contact info to the server as Registration is failed");
                                return new DeviceGroupTestResult
                                {
                                    OperationStatus = OperationStatus.RegistrationError,
                                    ResultCode = DeviceGroupErrorCode.UnknownError
                                };
                            }
                        }
                        else
                        {
                            ourLogger.LogEvent(GetType().Name, LogLevel.Error, "Could not save the contact details to DB for the first time");
                            return new DeviceGroupTestResult
                            {
                                OperationStatus = OperationStatus.Failed,
                                ResultCode = DeviceGroupErrorCode.UnknownError
                            };
                        }
                    }
                    //if server accepts the info, then start saving in to DB
                    ReturnMessagingType errorMessage = myAlertManager.SendContactInfoToServer(customerInfo);
                    if (errorMessage != null && errorMessage.Code == 0)
                    {
                        ourLogger.LogEvent(GetType().Name, LogLevel.Info, String.Concat("code: ", errorMessage.Code, " message:", errorMessage.Message));
                        if (SaveGroupContactDetailsToDB(groupId, customerInfo))
                        {
                            return new DeviceGroupTestResult
                            {
                                OperationStatus = OperationStatus.Succeeded,
                                ResultCode = DeviceGroupErrorCode.Success
                            };
                        }
                        else
                        {
                            ourLogger.LogEvent(GetType().Name, LogLevel.Error, "Could not update the contact details to DB");
                            return new DeviceGroupTestResult
                            {
                                OperationStatus = OperationStatus.Failed,
                                ResultCode = DeviceGroupErrorCode.UnknownError
                            };
                        }
                    }
                    else if (errorMessage != null && errorMessage.Code != 0)
                    {
                        //an error message was thrown from server, but there may not be any error happening in service, so dont update it as failed, instead should be notified that, server throw error and popup dialog should keep open or shud not be mandatory validated
                        ourLogger.LogEvent(GetType().Name, LogLevel.Error, String.Concat("ContactInfo error code: ", errorMessage.Code, " message:", errorMessage.Message));
                        return new DeviceGroupTestResult
                        {
                            OperationStatus = OperationStatus.AuthorisationError,
                            ResultCode = DeviceGroupErrorCode.UnknownError
                        };
                    }
                    //if server didnt respond then notify user
                    ourLogger.LogEvent(GetType().Name, LogLevel.Error, "Could not send the updated contact info to the server");
                    return new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Failed,
                        ResultCode = DeviceGroupErrorCode.UnknownError
                    };
                }
                else
                {
                    return SaveGroupContactDetailsToDB(groupId, customerInfo) ? new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Succeeded,
                        ResultCode = DeviceGroupErrorCode.Success
                    } :
                    new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Failed,
                        ResultCode = DeviceGroupErrorCode.UnknownError
                    };
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError
                };
            }
        }

        /// <summary>
        /// Upserts both contacts, the optional shipping address, and the two GroupContactMapper
        /// rows for a group. Company name and country are overwritten only when non-empty. Contacts
        /// are saved first, and the entities returned by Update are the ones placed in the mappers.
        /// Any exception returns false.
        /// </summary>
        private bool SaveGroupContactDetailsToDB(long groupId, CustomerHeaderType customerInfo)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                if (!string.IsNullOrEmpty(customerInfo.CompanyName))
                {
                    ApplicationSettings.CompanyName = customerInfo.CompanyName;
                }
                if (!string.IsNullOrEmpty(customerInfo.CountryCodeISO))
                {
                    ApplicationSettings.Country = customerInfo.CountryCodeISO;
                }

                ContactInformation primaryContactInformation = null;
                ContactInformation secondaryContactInformation = null;
                ShippingAddressDetails defaultShippingAddress = null;
                primaryContactInformation = pm.IsDefaultGroupContactPresent(ContactUserType.Primary, groupId) ? pm.GetDefaultContact(ContactUserType.Primary, groupId) : new ContactInformation();
                primaryContactInformation.FirstName = customerInfo.PrimaryContact.FirstName;
                primaryContactInformation.LastName = customerInfo.PrimaryContact.LastName;
                primaryContactInformation.EmailAddress = customerInfo.PrimaryContact.EmailAddress;
                primaryContactInformation.PhoneNumber = customerInfo.PrimaryContact.PhoneNumber1;
                primaryContactInformation.AlternatePhoneNumber = customerInfo.PrimaryContact.PhoneNumber2;
                primaryContactInformation.PreferredContactTimeFrame = customerInfo.PrimaryContact.PreferContactTimeframe;
                primaryContactInformation.PreferredContactMethod = customerInfo.PrimaryContact.PreferContactMethod;
                // Reverses the '#' substitution that UpdateGroupContactDetails made before URL
                // decoding.
                primaryContactInformation.PreferredContactTimeZone = customerInfo.PrimaryContact.TimeZone.Replace("#", "+");
                primaryContactInformation.IsAlias = false;

                if (customerInfo.ShippingContact != null)
                {
                    defaultShippingAddress = pm.GetDefaultAddress(groupId) ?? new ShippingAddressDetails();
                    defaultShippingAddress.Address1 = customerInfo.ShippingContact.AddressLine1;
                    defaultShippingAddress.Address2 = customerInfo.ShippingContact.AddressLine2;
                    defaultShippingAddress.Address3 = customerInfo.ShippingContact.AddressLine3;
                    defaultShippingAddress.City = customerInfo.ShippingContact.City;
                    defaultShippingAddress.Country = customerInfo.ShippingContact.Country;
                    defaultShippingAddress.State = customerInfo.ShippingContact.State;
                    defaultShippingAddress.Zip = customerInfo.ShippingContact.Zip;
                }

                secondaryContactInformation = pm.IsDefaultGroupContactPresent(ContactUserType.Secondary, groupId) ? pm.GetDefaultContact(ContactUserType.Secondary, groupId) : new ContactInformation();
                secondaryContactInformation.FirstName = customerInfo.SecondaryContact.FirstName;
                secondaryContactInformation.LastName = customerInfo.SecondaryContact.LastName;
                secondaryContactInformation.EmailAddress = customerInfo.SecondaryContact.EmailAddress;
                secondaryContactInformation.PhoneNumber = customerInfo.SecondaryContact.PhoneNumber1;
                secondaryContactInformation.AlternatePhoneNumber = customerInfo.SecondaryContact.PhoneNumber2;
                secondaryContactInformation.PreferredContactTimeFrame = customerInfo.SecondaryContact.PreferContactTimeframe;
                secondaryContactInformation.PreferredContactMethod = customerInfo.SecondaryContact.PreferContactMethod;
                secondaryContactInformation.PreferredContactTimeZone = customerInfo.SecondaryContact.TimeZone.Replace("#", "+");
                secondaryContactInformation.IsAlias = false;

                primaryContactInformation = pm.Update<ContactInformation>(primaryContactInformation);
                secondaryContactInformation = pm.Update<ContactInformation>(secondaryContactInformation);
                defaultShippingAddress = pm.Update<ShippingAddressDetails>(defaultShippingAddress);
                GroupInformation groupInfo = pm.GetGroupInformationByGroupId(Convert.ToInt32(groupId));
                List<GroupContactMapper> groupContactMappers = pm.FindAllContactsForGroup(groupId.ToString());
                GroupContactMapper mapperEntityPrimary = null;
                GroupContactMapper mapperEntitySecondary = null;
                // Existing Primary and Secondary mappers are found by UserType and reused, so
                // repeated saves keep one mapper per type; both mappers share the same shipping
                // address.
                if ((null == groupContactMappers) || (groupContactMappers.Count <= 0))
                {
                    mapperEntityPrimary = new GroupContactMapper();
                    mapperEntitySecondary = new GroupContactMapper();
                }
                else
                {
                    mapperEntityPrimary = groupContactMappers.Find(item => item.UserType == ContactUserType.Primary) ?? new GroupContactMapper();
                    mapperEntitySecondary = groupContactMappers.Find(item => item.UserType == ContactUserType.Secondary) ?? new GroupContactMapper();
                }
                mapperEntityPrimary.GroupId = groupInfo;
                mapperEntityPrimary.UserType = ContactUserType.Primary;
                mapperEntityPrimary.ContactInformation = primaryContactInformation;
                mapperEntityPrimary.ShippingAddress = defaultShippingAddress;
                pm.Update<GroupContactMapper>(mapperEntityPrimary);
                mapperEntitySecondary.GroupId = groupInfo;
                mapperEntitySecondary.UserType = ContactUserType.Secondary;
                mapperEntitySecondary.ContactInformation = secondaryContactInformation;
                mapperEntitySecondary.ShippingAddress = defaultShippingAddress;
                pm.Update<GroupContactMapper>(mapperEntitySecondary);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads both contacts and the shipping address for a group. A missing one yields an empty
        /// object whose fields are null rather than empty strings. Country and preferred language
        /// are filled only for group 1, from ApplicationSettings.
        /// </summary>
        public CustomerHeaderType GetContactDetailsForGroup(long groupId)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();

                ContactInformation primaryContact = pm.GetDefaultContact(ContactUserType.Primary, groupId);
                ContactInformation secondaryContact = pm.GetDefaultContact(ContactUserType.Secondary, groupId);
                ShippingAddressDetails shippingAddress = pm.GetDefaultAddress(groupId);
                ContactType primaryContactType = new ContactType();
                ContactType secondaryContactType = new ContactType();
                AddressType shippingAddressType = new AddressType();
                if (primaryContact != null)
                {
                    if (groupId == 1)
                    {
                        primaryContactType.Country = ApplicationSettings.Country;
                        primaryContactType.PreferLanguage = ApplicationSettings.PreferredLanguage;
                    }
                    primaryContactType.FirstName = primaryContact.FirstName;
                    primaryContactType.LastName = primaryContact.LastName;
                    primaryContactType.EmailAddress = primaryContact.EmailAddress;
                    primaryContactType.PhoneNumber1 = primaryContact.PhoneNumber;
                    primaryContactType.PhoneNumber2 = primaryContact.AlternatePhoneNumber;
                    primaryContactType.PreferContactMethod = primaryContact.PreferredContactMethod;
                    primaryContactType.PreferContactTimeframe = primaryContact.PreferredContactTimeFrame;
                    primaryContactType.TimeZone = primaryContact.PreferredContactTimeZone;
                }
                if (secondaryContact != null)
                {
                    if (groupId == 1)
                    {
                        secondaryContactType.Country = ApplicationSettings.Country;
                        secondaryContactType.PreferLanguage = ApplicationSettings.PreferredLanguage;
                    }
                    secondaryContactType.FirstName = secondaryContact.FirstName;
                    secondaryContactType.LastName = secondaryContact.LastName;
                    secondaryContactType.EmailAddress = secondaryContact.EmailAddress;
                    secondaryContactType.PhoneNumber1 = secondaryContact.PhoneNumber;
                    secondaryContactType.PhoneNumber2 = secondaryContact.AlternatePhoneNumber;
                    secondaryContactType.PreferContactMethod = secondaryContact.PreferredContactMethod;
                    secondaryContactType.PreferContactTimeframe = secondaryContact.PreferredContactTimeFrame;
                    secondaryContactType.TimeZone = secondaryContact.PreferredContactTimeZone;
                }
                if (shippingAddress != null)
                {
                    shippingAddressType.AddressLine1 = shippingAddress.Address1;
                    shippingAddressType.AddressLine2 = shippingAddress.Address2;
                    shippingAddressType.AddressLine3 = shippingAddress.Address3;
                    shippingAddressType.City = shippingAddress.City;
                    shippingAddressType.Country = shippingAddress.Country;
                    shippingAddressType.State = shippingAddress.State;
                    shippingAddressType.Zip = shippingAddress.Zip;
                }
                return new CustomerHeaderType()
                {
                    CompanyName = ApplicationSettings.CompanyName,
                    PrimaryContact = primaryContactType,
                    SecondaryContact = secondaryContactType,
                    ShippingContact = shippingAddressType
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
        }

        /// <summary>
        /// Stores group-level credentials for one device model, found by the credential type's
        /// name, and then queues validation for the group's assets of that model. An unknown model
        /// returns Failed before anything is written.
        /// </summary>
        public DeviceGroupTestResult UpdateGroupDeviceModelCredentials(long groupId, PhoneHomeCapability.DataContracts.DiagnosticCredentials credential)
        {

            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                DeviceModel deviceModel = pm.FindDevicModelByName(credential.CredentialType.ToString());
                if (null == deviceModel)
                {
                    return new DeviceGroupTestResult
                    {
                        OperationStatus = OperationStatus.Failed,
                        ResultCode = DeviceGroupErrorCode.UnknownError
                    };
                }
                GroupInformation groupInfo = pm.GetGroupInformationByGroupId(Convert.ToInt32(groupId));
                GroupCredentialMapper groupCredentialMapper = pm.GetGroupCredentailsByDeviceModel(groupId.ToString(), deviceModel.Name);
                var dataProtection = PHomeEncryption.getInstance(Settings.DATA01);
                // The first save for this group and model creates the mapper that links the group
                // to the device model.
                if (null == groupCredentialMapper)
                {
                    groupCredentialMapper = new GroupCredentialMapper()
                    {
                        GroupId = groupInfo,
                        Name = deviceModel
                    };
                }
                if (null == groupCredentialMapper.Credential)
                {
                    groupCredentialMapper.Credential = new Credential();
                }
                groupCredentialMapper.Credential.UserName = HttpUtility.UrlDecode(credential.UserName);
                if (credential.PasswordModified)
                {
                    groupCredentialMapper.Credential.Password = dataProtection.GetEncryptedString(HttpUtility.UrlDecode(credential.Password));
                }
                // deviceProperty starts as the current property and is replaced only when the UI
                // flags a change. For types without an extra secret, it stays as it is.
                DeviceProperties deviceProperty = groupCredentialMapper.DeviceProperty;
                switch (credential.CredentialType)
                {
                    case CredentialType.TorritixNetworking:
                        if (credential.PowerConnectEnablePasswordModified)
                        {
                            deviceProperty = UpdateDevicePropertyForGroup(credential.PowerConnectEnablePassword, "EnablePassword", deviceProperty, dataProtection);
                        }
                        break;

                    case CredentialType.EqualLogic:
                    case CredentialType.Compellent:
                        if (credential.CommunityStringModified)
                        {
                            deviceProperty = UpdateDevicePropertyForGroup(credential.CommunityString, "CommunityString", deviceProperty, dataProtection);
                        }
                        break;

                    case CredentialType.IDrac7:
                        //no custom credentials availbale for idrac7
                        break;
                }
                Credential groupCredential = groupCredentialMapper.Credential;
                DeviceProperties oldProperty = groupCredentialMapper.DeviceProperty;
                groupCredentialMapper.DeviceProperty = deviceProperty;
                // Both fields empty clears the group credentials. The mapper is saved without its
                // Credential before that row is deleted, and the old property is deleted only when
                // the new property also came back null.
                if (string.IsNullOrEmpty(credential.UserName) && string.IsNullOrEmpty(credential.Password))
                {
                    groupCredentialMapper.Credential = null;
                    pm.Update<GroupCredentialMapper>(groupCredentialMapper);
                    pm.Delete<Credential>(groupCredential);
                    if (null == deviceProperty && null != oldProperty)
                    {
                        pm.Delete<DeviceProperties>(oldProperty);
                    }
                }
                else
                {
                    // The property and credential rows are saved before the mapper that references
                    // them.
                    if (null != deviceProperty)
                        pm.Update<DeviceProperties>(deviceProperty);
                    pm.Update<Credential>(groupCredentialMapper.Credential);
                    pm.Update<GroupCredentialMapper>(groupCredentialMapper);
                }
                // groupInfo must exist at this point; a null group throws here and the result
                // becomes Failed after the writes above.
                List<Asset> assetTobeValidated = pm.GetAssetsInGroupForDeviceModel(groupInfo.GroupId.ToString(), deviceModel.Name);
                MultiDeviceValidationAsyncCall validator = new MultiDeviceValidationAsyncCall(DeviceValidation.Instance.ValidateNewAddedDevices);
                validator.BeginInvoke(assetTobeValidated, null, null);
                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Succeeded,
                    ResultCode = DeviceGroupErrorCode.Success
                };
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);

                return new DeviceGroupTestResult
                {
                    OperationStatus = OperationStatus.Failed,
                    ResultCode = DeviceGroupErrorCode.UnknownError
                };
            }
        }

        /// <summary>
        /// Returns nine entries in a fixed order, one per credential type. A failure in any of them
        /// is logged and rethrown, so no partial list is returned.
        /// </summary>
        public List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> GetGroupCredentalsForAllDeviceModels(long groupId)
        {
            List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> res = new List<PhoneHomeCapability.DataContracts.DiagnosticCredentials>();
            try
            {
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.Windows));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.Linux));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.VMWare));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.CMCChassis));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.IDrac7));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.EqualLogic));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.Compellent));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.MDSeries));
                res.Add(GetGroupCredentalsForDeviceModel(groupId, CredentialType.TorritixNetworking));
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// For an unknown device model, returns an entry whose fields are all left at their
        /// defaults. Secrets are masked: the extra property (EnablePassword or CommunityString) is
        /// re-read by name and ID and shown as the mask only when it holds a value. The password
        /// mask depends on a stored user name.
        /// </summary>
        private PhoneHomeCapability.DataContracts.DiagnosticCredentials GetGroupCredentalsForDeviceModel(long groupId, CredentialType credentialType)
        {
            DeviceProperties property = null;
            PhoneHomeCapability.DataContracts.DiagnosticCredentials res = new PhoneHomeCapability.DataContracts.DiagnosticCredentials();
            try
            {

                PersistenceManager pm = PersistenceManager.GetInstance();
                DeviceModel deviceModel = pm.FindDevicModelByName(credentialType.ToString());
                if (deviceModel == null)
                    return res;

                GroupCredentialMapper groupCredentialMapper = pm.GetGroupCredentailsByDeviceModel(groupId.ToString(), deviceModel.Name);
                if ((groupCredentialMapper != null) && (groupCredentialMapper.DeviceProperty != null))
                {
                    property = groupCredentialMapper.DeviceProperty;
                }

                res = new PhoneHomeCapability.DataContracts.DiagnosticCredentials()
                {
                    CredentialType = credentialType
                };
                string propertyName = "";
                string valueToReturnForProperty = "";
                switch (credentialType)
                {
                    case CredentialType.TorritixNetworking:
                        propertyName = "EnablePassword";
                        break;

                    case CredentialType.EqualLogic:
                    case CredentialType.Compellent:
                        propertyName = "CommunityString";
                        break;
                }

                if (property != null)
                {
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        // Re-reading by name and DevicePropertyID returns null when the linked
                        // property has a different name, and in that case nothing is masked.
                        property = pm.FindDeviceProperty(propertyName, Convert.ToString(property.DevicePropertyID));
                    }
                    if ((property != null) && (!string.IsNullOrEmpty(property.Value)))
                    {
                        valueToReturnForProperty = "**********";
                    }
                    switch (propertyName)
                    {
                        case "EnablePassword":
                            res.PowerConnectEnablePassword = valueToReturnForProperty;
                            break;

                        case "CommunityString":
                            res.CommunityString = valueToReturnForProperty;
                            break;
                    }
                }

                res.DeviceType = deviceModel.DeviceType.Name;
                if (null != groupCredentialMapper && null != groupCredentialMapper.Credential)
                {
                    res.UserName = groupCredentialMapper.Credential.UserName;
                    res.Password = string.IsNullOrEmpty(groupCredentialMapper.Credential.UserName) ? string.Empty : "**********";
                }
                else
                {
                    res.UserName = string.Empty;
                    res.Password = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.LogWCFServiceError(ex, MethodBase.GetCurrentMethod().Name);
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// Lists each distinct pair of credential type and device type description among the
        /// group's device models; for example, three Windows models with the same description give
        /// one entry. Model names must parse as a CredentialType (case is ignored), or Enum.Parse
        /// throws to the caller.
        /// </summary>
        public List<GroupAssetsDeviceModel> GetDeviceTypesForDevicesinGroup(long groupId)
        {
            List<GroupAssetsDeviceModel> res = new List<GroupAssetsDeviceModel>();
            PersistenceManager pm = PersistenceManager.GetInstance();
            List<DeviceModel> deviceModels = pm.GetAllDeviceModelForGroup(groupId.ToString());
            if (deviceModels != null && deviceModels.Count > 0)
            {
                foreach (var item in deviceModels)
                {
                    var credType = (PhoneHomeCapability.DataContracts.CredentialType)Enum.Parse(typeof(PhoneHomeCapability.DataContracts.CredentialType), item.Name, true);
                    var deviceType = item.DeviceType.Description;
                    GroupAssetsDeviceModel groupDeviceModel = res.Find(entry => (entry.CredentialType == credType && entry.DeviceType == deviceType));
                    if (null == groupDeviceModel)
                    {
                        groupDeviceModel = new GroupAssetsDeviceModel()
                        {
                            CredentialType = credType,
                            DeviceType = deviceType
                        };
                        res.Add(groupDeviceModel);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns null for an empty new value, which the caller treats as removing the property.
        /// Otherwise it reloads the existing property by name and ID, or creates a new encrypted
        /// one, and sets the encrypted value. Nothing is saved here; the caller saves the result.
        /// </summary>
        private DeviceProperties UpdateDevicePropertyForGroup(string newPropertyValue, string propertyName, DeviceProperties deviceProperties, PHomeEncryption dataProtection)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            if (string.IsNullOrEmpty(newPropertyValue))
            {
                return null;
            }
            if (null != deviceProperties)
            {
                deviceProperties = pm.FindDeviceProperty(propertyName, deviceProperties.DevicePropertyID.ToString());
            }
            if (null == deviceProperties)
            {
                deviceProperties = new DeviceProperties()
                {
                    Name = propertyName,
                    IsEncrypted = true
                };
            }
            deviceProperties.Value = dataProtection.GetEncryptedString(HttpUtility.UrlDecode(newPropertyValue));
            return deviceProperties;
        }


        /// <summary>
        /// Maps each group's name, group 1 included, to its asset count as a string. Dictionary.Add
        /// throws if two groups share a name.
        /// </summary>
        public Dictionary<string, string> GetGroupAndDeviceCounts()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            PersistenceManager pm = PersistenceManager.GetInstance();
            List<GroupInformation> infos = pm.Get<GroupInformation>();
            if (infos != null && infos.Count > 0)
            {
                int deviceCount;
                foreach (var item in infos)
                {
                    deviceCount = PersistenceManager.GetInstance().GetAssetsForGroup(item.GroupId.ToString()).Count;
                    res.Add(item.Name, deviceCount.ToString());
                }
            }

            return res;
        }
    }
}
