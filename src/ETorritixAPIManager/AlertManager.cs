using System;
using PhoneHomeCapability.DataContracts;

namespace Torritix.Services.PHome.ETorritixAPIManager
{
    public class AlertManager
    {
        public static AlertManager Instance { get; } = new AlertManager();
        public static bool InManualMaintenanceMode { get; set; }
        public static bool InEventStormMaintenanceMode { get; set; }
        public static bool InMaintenanceMode { get { throw new NotImplementedException(); } }
        public static bool ShouldExitEventStormMaintenanceMode() { throw new NotImplementedException(); }
        public bool RegisterWithServer() { throw new NotImplementedException(); }
        public bool GetNewClientID() { throw new NotImplementedException(); }
        public ReturnMessagingType SendContactInfoToServer(CustomerHeaderType customer) { throw new NotImplementedException(); }
        public CustomerHeaderType GetDefaultCustomerData() { throw new NotImplementedException(); }
        public void DeregisterClientId(string message, string status) { throw new NotImplementedException(); }
        public string GetEntitlement(string serviceTag) { throw new NotImplementedException(); }
    }
}
