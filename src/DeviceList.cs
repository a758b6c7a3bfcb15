/*
 * Carries a list of devices and a record count between service and client as one data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System;
using PhoneHomeCapability.DataContracts;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    #region DeviceList
    /// <summary>
    /// This class will exchange devices data
    /// </summary>
    [DataContract]
    [Serializable]
    public class DeviceList
    {
        [DataMember]
        public List<Device> Devices { get; set; }

        /// <summary>
        /// Set independently of Devices, so it need not equal Devices.Count.
        /// </summary>
        [DataMember]
        public int TotalRecords { get; set; }
    }
    #endregion
}
