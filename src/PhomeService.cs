/*
 * Declares the WCF contract that clients call on the service. It is one interface whose operations
 * read and change settings (proxy, SMTP, credentials, preferences), list and group devices, run
 * diagnostics and network checks, and report status. It also declares the data contract enums
 * those operations take and return. Every interface method carries [OperationContract], so all of
 * them are exposed, and the enums travel by their EnumMember names. Nothing here holds shared
 * state or requires a call order. Four operations declare a typed InvalidOMEInstallation fault.
 */
using Torritix.Services.PHome.Common.Enums;
using Torritix.Services.PHome.ETorritixAPIManager;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.SharedLibrary;
using Microsoft.Win32;
using PhoneHomeCapability.DataContracts;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Setting;
using Torritix.Services.PHome.Objects;


namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    /// <summary>
    /// WCF identifies operations by name, and no two methods here share one. An added overload
    /// would need a distinct Name in its OperationContract, or the service fails to open.
    /// </summary>
    [ServiceContract]
    public interface IPhomePluginWCFService
    {
        [OperationContract]
        UserType GetUserType(string SID);

        [OperationContract]
        string GetVersionNumber();

        [OperationContract]
        string GetOMEVersionNumber();

        [OperationContract]
        string GetClientId();

        [OperationContract]
        bool CheckConnectivity();

        /// <summary>
        /// The operation is not marked IsOneWay, so, like every void operation in this contract, it
        /// is request-reply: the caller waits until the service returns and receives any fault the
        /// service raises.
        /// </summary>
        [OperationContract]
        void DeRegisterClient(string message);

        [OperationContract]
        bool CheckOnlyInternetConnectivity();

        [OperationContract]
        string GetValueFromRegistry(RegistryEntry registryEntry);

        [OperationContract]
        void UpdateDiagsCollStatus(string diagsToolType, ProgressDetail progressDetail);

        [OperationContract]
        void PersistPendingDiagnostics();

        /// <summary>
        /// All three parameters are typed Object. The serializer can only send values whose runtime
        /// types are known to the contract, for example through KnownType or ServiceKnownType. A
        /// value of any other type fails to serialize before the call reaches the service.
        /// </summary>
        [OperationContract]
        void ExecutePendingDiagnostics(Object serviceTag, Object diagTool, Object queueType);

        [OperationContract]
        ProxyTestResult TestInternetConnectivity(Proxy proxy);

        [OperationContract]
        bool IsFreshInstall();

        [OperationContract]
        bool ShowFirstTimeSetupDialog();

        [OperationContract]
        OperationStatus UpdatePreferEmailLanguage(string selLanguage);

        /// <summary>
        /// This operation and the next three are the only ones declaring the InvalidOMEInstallation
        /// fault. Only their callers can catch it as FaultException&lt;InvalidOMEInstallation&gt;;
        /// for other operations that detail type is not part of the contract.
        /// </summary>
        [OperationContract]
        [FaultContractAttribute(typeof(InvalidOMEInstallation))]
        PreFetchStatus GetPreFetchStatus();

        [OperationContract]
        [FaultContractAttribute(typeof(InvalidOMEInstallation))]
        List<CaseOverview> GetAllCaseOverviews();

        [OperationContract]
        List<DeviceType> GetSupportedDeviceTypes();

        [FaultContractAttribute(typeof(InvalidOMEInstallation))]
        [OperationContract]
        List<Device> GetAllSupportedDevices();

        /// <summary>
        /// Both an offset pair (skip, take) and a page pair (page, pageSize) are sent. The contract
        /// fixes only their order and int type, so a client that swaps them still compiles and
        /// serializes. GetProcessedDevicesForGroup adds groupId as a fifth int after the same four.
        /// </summary>
        [OperationContract]
        [FaultContractAttribute(typeof(InvalidOMEInstallation))]
        DeviceList GetProcessedDevices(int skip, int take, int page, int pageSize);

        /// <summary>
        /// Dictionary results are serialized as a sequence of key/value pairs. A client generated
        /// from metadata may see them as a dictionary or as an array, depending on how its proxy
        /// was generated.
        /// </summary>
        [OperationContract]
        Dictionary<string, string> ExecuteRunDiagnosticsJob(string deviceServiceTag);

        [OperationContract]
        Dictionary<string, string> GetCollectionStatus(string deviceServiceTag);

        [OperationContract]
        List<string> GetProgressDetailOptions();

        [OperationContract]
        ProgressDetail GetProgressDetails();

        [OperationContract]
        DiagnosticCredentials GetDeviceCredentials(string deviceServiceTag);

        [OperationContract]
        OperationStatus UpdateDeviceCredentials(PhoneHomeCapability.DataContracts.DiagnosticCredentials diagnosticCredentials, string seviceTag);

        [OperationContract]
        bool ShowEditCredentialReminder();

        [OperationContract]
        OperationStatus SetShowEditCredentialReminder(bool newState);

        [OperationContract]
        OperationStatus ResetCredentials(string serviceTag);

        [OperationContract]
        CustomerHeaderType GetCustomerInfo();

        [OperationContract]
        OperationStatus UpdateCustomerInfo(CustomerHeaderType customerInfo);

        [OperationContract]
        List<DiagnosticCredentials> GetCredentials();

        [OperationContract]
        OperationStatus UpdateCredentials(List<DiagnosticCredentials> credentials);

        [OperationContract]
        SystemCredential GetSystemCredentials();

        /// <summary>
        /// Updates System Credentials in database
        /// </summary>
        /// <param name="credentials">credentials to update</param>
        /// <param name="triggerGetInventory">flag to trigger GetInventory Job</param>
        /// <returns>result of the system credential test</returns>
        [OperationContract]
        SystemCredentialTestResult UpdateSystemCredential(SystemCredential credentials, bool triggerGetInventory);

        [OperationContract]
        SmtpSettings GetSmtpSettings();

        [OperationContract]
        SmtpTestResult UpdateSmtpSettings(SmtpSettings creds);

        [OperationContract]
        Proxy GetProxySettings();

        [OperationContract]
        Proxy GetProxySettingsForConnection();

        [OperationContract]
        ProxyTestResult UpdateProxySettings(Proxy proxy);

        [OperationContract]
        int GetUICulture();

        [OperationContract]
        Preferences GetPluginPreferences();

        [OperationContract]
        bool GetTorritixUpdateSoftware();

        [OperationContract]
        void TriggerAutoUpdate();

        [OperationContract]
        OperationStatus UpdatePluginPreferences(Preferences preference);

        [OperationContract]
        bool InMaintenanceMode();

        [OperationContract]
        bool IsDiagnosticsEnabled();

        [OperationContract]
        OperationStatus SetDiagnosticsEnabled(bool enabled);

        [OperationContract]
        bool IsInventoryEnabled();

        [OperationContract]
        OperationStatus SetInventoryEnabled(bool enabled);

        [OperationContract]
        Torritix.Services.PHome.Objects.Serviceable.CloudUIEntity GetCloudUIInfo();

        /// <summary>
        /// Nothing is returned, so from this call alone the caller learns only whether it completed
        /// or faulted. Each requested NetworkValidationType is sent by its EnumMember name.
        /// </summary>
        [OperationContract]
        void ExecuteNetworkValidationTest(List<NetworkValidationType> validationType, bool justPingServer);

        [OperationContract]
        List<Torritix.Services.PHome.Objects.Persistable.ConnectivityResult> GetNetworkValidationTestReport();

        [OperationContract]
        List<Torritix.Services.PHome.Objects.Persistable.ConnectivityResult> GetRestException();

        [OperationContract]
        DeviceList GetProcessedDevicesForGroup(int skip, int take, int page, int pageSize, int groupId);

        [OperationContract]
        DeviceGroupTestResult SaveGroupDetails(string groupName, string groupDescription);

        [OperationContract]
        DeviceGroupTestResult UpdateGroupDetails(int groupId, string groupName, string groupDescription);

        [OperationContract]
        DeviceGroupTestResult DeleteGroup(int groupId);

        [OperationContract]
        List<Torritix.Services.PHome.Objects.Persistable.GroupInformation> GetAllGroups();

        /// <summary>
        /// The two arrays are serialized independently, and either one may arrive empty or null.
        /// The same service tag could appear in both, since the contract does not prevent it.
        /// </summary>
        [OperationContract]
        DeviceGroupTestResult ManageDevicesForGroup(int groupId, string[] devicesAddedToGroup, string[] devicesRemovedFromGroup);

        [OperationContract]
        DeviceGroupTestResult UpdateGroupContactDetails(long groupId, CustomerHeaderType customerInfo);

        [OperationContract]
        CustomerHeaderType GetContactDetailsForGroup(long groupId);

        [OperationContract]
        DeviceGroupTestResult UpdateGroupDeviceModelCredentials(long groupId, PhoneHomeCapability.DataContracts.DiagnosticCredentials credential);

        [OperationContract]
        List<PhoneHomeCapability.DataContracts.DiagnosticCredentials> GetGroupCredentalsForAllDeviceModels(long groupId);

        [OperationContract]
        List<GroupAssetsDeviceModel> GetDeviceTypesForDevicesinGroup(long groupId);

        [OperationContract]
        Dictionary<string, string> GetGroupAndDeviceCounts();

        [OperationContract]
        void ValidateDevice();

    }

    /// <summary>
    /// Members get values 0 to 5 in declaration order, but WCF sends them by name. Renaming a
    /// member breaks existing clients, while reordering changes only the numeric values used inside
    /// each process.
    /// </summary>
    [DataContract]
    public enum NetworkValidationType
    {
        [EnumMember]
        InternetConnectivity,
        [EnumMember]
        SMTPConfiguration,
        [EnumMember]
        TorritixFTPSite,
        [EnumMember]
        UploadFileServer,
        [EnumMember]
        CredentialCheckRESTAPI,
        [EnumMember]
        SupportAssistServer,
    }

    /// <summary>
    /// Status on an operation
    /// </summary>
    [DataContract]
    public enum OperationStatus
    {
        /// <summary>
        /// Unknown is the first member and so has value 0. An OperationStatus field that was never
        /// assigned therefore reads as Unknown rather than as Failed or Succeeded.
        /// </summary>
        [EnumMember]
        Unknown,
        [EnumMember]
        Failed,
        [EnumMember]
        Succeeded,
        [EnumMember]
        ValidationError,
        [EnumMember]
        AuthorisationError,
        [EnumMember]
        RegistrationError,
        [EnumMember]
        DeviceAuthenticationError
    }

    /// <summary>
    /// Group operation response codes
    /// </summary>
    [DataContract]
    public enum DeviceGroupErrorCode
    {
        /// <summary>
        /// Success is the first member and has value 0, so default(DeviceGroupErrorCode) and any
        /// unassigned field of this type read as Success.
        /// </summary>
        [EnumMember]
        Success,
        [EnumMember]
        UnknownError,
        [EnumMember]
        DuplicateGroupName

    }

    [DataContract]
    public enum RestErrorCode
    {
        /// <summary>
        /// Success is 0 here as well, so an unassigned RestErrorCode reads as Success. The
        /// remaining members count up to UserNotLocalAdmin at 6.
        /// </summary>
        [EnumMember]
        Success,
        [EnumMember]
        UnknownError,
        [EnumMember]
        InvalidSystemCredential,
        [EnumMember]
        RestError,
        [EnumMember]
        RestUserUnauthorised,
        [EnumMember]
        RestUserNonAdmin,
        [EnumMember]
        UserNotLocalAdmin
    }

    /// <summary>
    /// The enum has no success member. SmtpConnectFailure is 0, so default(SmtpTestResultCode)
    /// reads as a connect failure, and SmtpError is 2.
    /// </summary>
    [DataContract]
    public enum SmtpTestResultCode
    {
        /// <summary>
        /// Smtp connection failure
        /// </summary>
        [EnumMember]
        SmtpConnectFailure,
        /// <summary>
        /// No response from smtp server
        /// </summary>
        [EnumMember]
        SmtpNoResponse,
        /// <summary>
        /// Smtp credential validation error
        /// </summary>
        [EnumMember]
        SmtpError,

    }

    /// <summary>
    /// Proxy test result codes enum
    /// </summary>
    [DataContract]
    public enum ProxyTestResultCode
    {
        /// <summary>
        /// Values 0 to 7 and 15 are taken as well as the HTTP-matching ones, so a new member must
        /// avoid all of them. Casting an integer with no member, such as 500, yields an unnamed
        /// value that fails to serialize as a data contract enum.
        /// </summary>
        [EnumMember]
        InvalidProxySettings = -1,
        [EnumMember]
        ProxySettingsSaved = 0,
        [EnumMember]
        ProxySettingsApplied = 1,
        [EnumMember]
        ProxySettingsRevoked = 2,
        [EnumMember]
        WebRequestException = 3,
        [EnumMember]
        ErrorWhileApplyingProxy = 4,
        [EnumMember]
        ErrorWhileUpdatingProxy = 5,
        [EnumMember]
        ClientRegistrationFailed = 6,
        [EnumMember]
        ClientRegistrationSucceeded = 7,
        // Deliberately used the http status codes where http status codes are identical to the testResultCode. 
        // Any future additions to this enum, shouldn't use the existing Http status code as its values.
        [EnumMember]
        ProxyAuthenticationRequired = 407,
        [EnumMember]
        RequestTimeout = 408,
        [EnumMember]
        GatewayTimeout = 504,
        [EnumMember]
        OK = 200,
        [EnumMember]
        OtherHttpStatusCode = 201,

        /// <summary>
        /// 15 is set explicitly and sits outside the 0 to 7 run. The next free small values are 8
        /// to 14.
        /// </summary>
        [EnumMember]
        ProxyNameResolutionFailure = 15
    }

    [DataContract]
    public enum UserType
    {
        /// <summary>
        /// AdminUser is 0, so an unassigned UserType reads as AdminUser. OMESiteAdminUser is 3.
        /// </summary>
        [EnumMember]
        AdminUser,
        [EnumMember]
        NormalUser,
        [EnumMember]
        PowerUser,
        [EnumMember]
        OMESiteAdminUser
    }

    [DataContract]
    public enum EntitlementType
    {
        /// <summary>
        /// Only Unknown is numbered explicitly. The others follow it, so InvalidServiceTag is 1 and
        /// ProSupport is 5. Inserting a member shifts every later value, while their wire names
        /// stay the same.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        InvalidServiceTag,
        [EnumMember]
        NoWarranty,
        [EnumMember]
        ExpiredWarranty,
         /// <summary>
         /// Every member in this enum, including this one, needs [EnumMember]. A member without it
         /// cannot be serialized as part of the data contract.
         /// </summary>
         [EnumMember]
        BasicSupport,
        [EnumMember]
        ProSupport
    }

    [DataContract]
    public enum CaseStatus
    {
        /// <summary>
        /// NoCase is 0 and the default for an unassigned CaseStatus. The members count up to ReOpen
        /// at 5, in declaration order.
        /// </summary>
        [EnumMember]
        NoCase,
        [EnumMember]
        Open,
        [EnumMember]
        InProgress,
        [EnumMember]
        CustomerDeferred,
        [EnumMember]
        Submitted,
        [EnumMember]
        ReOpen
    }
}
