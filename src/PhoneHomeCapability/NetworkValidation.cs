using System;
using System.Collections.Generic;
using Torritix.Services.PHome.Objects.Persistable;

namespace PhoneHomeCapability
{
    public class NetworkValidation
    {
        public void InternetConnectivityValidation() { throw new NotImplementedException(); }
        public void SupportAssistServerValidation(bool justPingServer) { throw new NotImplementedException(); }
        public void UploadServerValidation() { throw new NotImplementedException(); }
        public void FtpValidation() { throw new NotImplementedException(); }
        public void SmtpValidation() { throw new NotImplementedException(); }
        public void ValidateSystemCredentials() { throw new NotImplementedException(); }
        public List<ConnectivityResult> GetNetworkValidationTestResults() { throw new NotImplementedException(); }
        /// <summary>
        /// Stores the outcome of one validation, in place of that type's last one (its LastNotifiedOn stays)
        /// </summary>
        public static void SaveResult(Torritix.Services.Ph.Ome.PhomePluginWCFService.NetworkValidationType validationType, bool isSuccessful, string message) { throw new NotImplementedException(); }
    }
}
