/*
 * Defines WCF data contracts for a device's type and a support case summary. CaseOverview nests a
 * DeviceType and carries status and entitlement enums from the shared data contracts namespace,
 * and every member marked for serialization travels to clients.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using PhoneHomeCapability.DataContracts;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    #region DeviceType
    /// <summary>
    /// This class stores the device type details
    /// </summary>
    [DataContractAttribute]
    public class DeviceType
    {
        [DataMember]
        public string Name;

        /// <summary>
        /// Device.GetCSVFormattedString writes this value as the first CSV column.
        /// </summary>
        [DataMember]
        public string DisplayValue;
    }
    #endregion

    #region CaseOverview
    [DataContractAttribute]
    public class CaseOverview
    {
        public CaseOverview()
        {
            // MinValue equals default(DateTime), so a deserialized case without a date holds the
            // same value even though the data contract serializer skips constructors.
            CaseCreationDate = DateTime.MinValue;
        }

        [DataMemberAttribute]
        public string ServiceTag { get; set; }

        [DataMemberAttribute]
        public DeviceType DeviceType { get; set; }

        [DataMemberAttribute]
        public string ProgressDetail { get; set; }

        [DataMemberAttribute]
        public string CaseId { get; set; }

        [DataMemberAttribute]
        public string CaseTitle { get; set; }

        [DataMember]
        public DateTime CaseCreationDate { get; set; }

        [DataMemberAttribute]
        public CaseStatus CaseStatus { get; set; }

        [DataMemberAttribute]
        public EntitlementType Entitlement { get; set; }
    }
    #endregion
}
