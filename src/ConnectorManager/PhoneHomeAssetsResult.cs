namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    /// <summary>
    /// A device as the console lists it
    /// </summary>
    public class PhoneHomeAssetsResult
    {
        public int DeviceId { get; set; }

        public string ServiceTag { get; set; }

        /// <summary>
        /// The device's address
        /// </summary>
        public string DeviceName { get; set; }

        public string DeviceType { get; set; }

        public int DeviceTypeId { get; set; }

        public string Model { get; set; }

        public string OS { get; set; }

        public string OSRevision { get; set; }

        public bool isIDrac { get; set; }
    }
}
