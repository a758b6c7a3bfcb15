using System;
using System.Collections.Generic;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.PHome.Objects.Persistable;

namespace PhoneHomeCapability
{
    public class DeviceValidation
    {
        public static DeviceValidation Instance { get; } = new DeviceValidation();
        public void ValidateNewAddedDevices(List<Asset> assets) { throw new NotImplementedException(); }
        public void ValidateDefaultCredential(DiagnosticCredentials credential) { throw new NotImplementedException(); }
        public void ValidateIndividualCredential(DiagnosticCredentials credential, string serviceTag) { throw new NotImplementedException(); }
        /// <summary>
        /// Runs the diagnostic tool ("validate" or "collect") for the device with the credentials it uses.
        /// Exit 0 gives ValidCredentials, 1 InvalidCredentials, 2 DeviceNotReachable, anything else FailedToCollectTheLogs.
        /// </summary>
        public ProgressDetail RunDiagnosticTool(Asset asset, string mode, string outputFile) { throw new NotImplementedException(); }
    }
}
