using System.Runtime.Serialization;
using System.ServiceModel;
using PhoneHomeCapability.DataContracts;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    /// <summary>
    /// This class stores the Update information
    /// </summary>
    #region TorritixUpdateSoftware
    [DataContractAttribute]
    public class TorritixUpdateSoftware
    {
        [DataMember]
        public string UpdateLinkUrl { get; set; }

        /// <summary>
        /// UpdateLinkUrl matters only when this is true.
        /// </summary>
        [DataMember]
        public bool IsUpdateAvailable { get; set; }

    }
    #endregion

    /// <summary>
    /// This class stores the information while device discovery happen 
    /// </summary>
    #region SystemCredentialTestResult
    [DataContractAttribute]
    public class SystemCredentialTestResult
    {

        [DataMemberAttribute]
        public OperationStatus OperationStatus;
        [DataMemberAttribute]
        public string Message;


        /// <summary>
        /// Uses RestErrorCode, unlike the SMTP and proxy results, so the codes are not
        /// interchangeable.
        /// </summary>
        [DataMemberAttribute]
        public RestErrorCode ResultCode;

    }
    #endregion SystemCredentialTestResult

    /// <summary>
    /// This class stores the device information while device group creation, update or delete
    /// </summary>
    #region DeviceGroupTestResult
    [DataContractAttribute]
    public class DeviceGroupTestResult
    {

        [DataMemberAttribute]
        public OperationStatus OperationStatus;
        [DataMemberAttribute]
        public string Message;


        /// <summary>
        /// Each result type carries its own code enum; client handling has to switch on the
        /// matching type.
        /// </summary>
        [DataMemberAttribute]
        public DeviceGroupErrorCode ResultCode;
    }
    #endregion DeviceGroupTestResult

    #region GroupAssetsDeviceModel
    [DataContractAttribute]
    public class GroupAssetsDeviceModel
    {
        /// <summary>
        /// A plain string here, unlike the DeviceType class used on Device and CaseOverview.
        /// </summary>
        [DataMemberAttribute]
        public string DeviceType;

        [DataMemberAttribute]
        public CredentialType CredentialType;
    }
    #endregion
}
