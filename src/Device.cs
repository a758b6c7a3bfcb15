using System.Runtime.Serialization;
using System.ServiceModel;
using PhoneHomeCapability.DataContracts;
using System.Xml.Serialization;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    #region Device
    /// <summary>
    /// This class stores details of devices like Systems,Storages,Switch, Fans etc
    /// </summary>
    [DataContract]
    public class Device
    {
        [DataMember]
        public string AssetId { get; set; }

        [DataMember]
        public DeviceType DeviceType { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string ServiceTag { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string OSName { get; set; }

        [DataMember]
        public string OSRevision { get; set; }

        [DataMember]
        public string CollectionStatus { get; set; }

        [DataMember]
        public string DiagnosticErrorCode { get; set; }

        /// <summary>
        /// Paired with GroupName; both describe the group the device was listed under.
        /// </summary>
        [DataMember]
        public long GroupId { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string NodeId { get; set; }

        [DataMember]
        public CredentialType DeviceCredentialType { get; set; }

        #region Methods

        /// <summary>
        /// This method used to return string formatted in CSV style
        /// </summary>
        /// <returns>device info in CSV format</returns>
        public string GetCSVFormattedString()
        {
            // A null DeviceType throws. Values are not quoted, so any comma in a field shifts the
            // columns.
            return string.Format("{0},{1},{2},{3},{4},{5},{6}", DeviceType.DisplayValue, Model, ServiceTag, DeviceName, OSName, OSRevision, CollectionStatus);
        }

        #endregion

    }
    #endregion Device

    #region PreFetchStatus
    [DataContractAttribute]
    public class PreFetchStatus
    {  
        [DataMemberAttribute]
        public bool IsPreFetching { get; set; }

        /// <summary>
        /// A progress fraction is QueriedAssets / TotalAssets, for example 30 of 120 is 25%. Check
        /// TotalAssets for zero before dividing.
        /// </summary>
        [DataMemberAttribute]
        public int QueriedAssets { get; set; }

        [DataMemberAttribute]
        public int TotalAssets { get; set; }
    }
    #endregion PreFetchStatus
}
