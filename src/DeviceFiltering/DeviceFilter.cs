using System.Collections.Generic;
using System.Linq;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Objects.Persistable;

namespace Torritix.Services.Ph.Ome.DeviceFiltering
{
    /// <summary>
    /// The device types that the plug-in supports: the inventory keeps only console devices of these
    /// </summary>
    public class DeviceFilter
    {
        public static DeviceFilter Instance { get; } = new DeviceFilter();

        private DeviceFilter()
        {
        }

        /// <summary>
        /// The names of the stored device types
        /// </summary>
        public List<string> DeviceTypes
        {
            get { return PersistenceManager.GetInstance().Get<DeviceType>().Select(deviceType => deviceType.Name).ToList(); }
        }
    }
}
