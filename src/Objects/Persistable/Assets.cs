using System;
using System.Runtime.Serialization;

namespace Torritix.Services.PHome.Objects.Persistable
{
    #region AssetOverview
    /// <summary>
    /// A device as the grids and the case overview show it. The case fields come from case
    /// handling outside this code and are kept as given.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Asset))]
    public class AssetOverview
    {
        [DataMember]
        public string ServiceTag { get; set; }

        /// <summary>
        /// The console's id of the device
        /// </summary>
        [DataMember]
        public int? DeviceId { get; set; }

        [DataMember]
        public string IPAddress { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string DeviceTypeDescription { get; set; }

        /// <summary>
        /// A ProgressDetail name
        /// </summary>
        [DataMember]
        public string DiagnosticStatus { get; set; }

        /// <summary>
        /// An EntitlementType name
        /// </summary>
        [DataMember]
        public string WarrantyStatus { get; set; }

        [DataMember]
        public string CaseId { get; set; }

        [DataMember]
        public string CaseTitle { get; set; }

        [DataMember]
        public DateTime? CaseCreationDate { get; set; }

        /// <summary>
        /// A CaseStatusType name
        /// </summary>
        [DataMember]
        public string CaseStatus { get; set; }

        [DataMember]
        public string CaseOverviewCaseStatus { get; set; }
    }
    #endregion

    #region Asset
    /// <summary>
    /// The stored record of a device, one per device
    /// </summary>
    [DataContract]
    public class Asset : AssetOverview
    {
        [DataMember]
        public long AssetID { get; set; }

        [DataMember]
        public DeviceModel DeviceModel { get; set; }

        /// <summary>
        /// The device's own credentials; null when it uses its group's or its model's
        /// </summary>
        [DataMember]
        public Credential Credentials { get; set; }
    }
    #endregion

    #region MyAssetOverview
    /// <summary>
    /// A row of the device grid, computed from a device and its group
    /// </summary>
    [DataContract]
    public class MyAssetOverview
    {
        [DataMember]
        public long AssetId { get; set; }

        [DataMember]
        public string IPAddress { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string DeviceTypeDescription { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string ServiceTag { get; set; }

        [DataMember]
        public string DiagnosticStatus { get; set; }

        [DataMember]
        public long GroupId { get; set; }

        /// <summary>
        /// The group's name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The device model's name
        /// </summary>
        [DataMember]
        public string CredentialTypeName { get; set; }
    }
    #endregion
}
