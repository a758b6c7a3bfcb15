using System.Linq;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;
using Torritix.Services.PHome.SharedLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The console side: user types, system credentials and the devices the console lists
    /// </summary>
    [Collection("Service")]
    public class ConsoleTests
    {
        private const string ADMIN_SID = "S-1-5-21-1001";
        private const string OPERATOR_SID = "S-1-5-21-1002";

        /// <summary>
        /// Takes the fixture only so that xUnit creates and starts it; nothing is kept from it.
        /// </summary>
        public ConsoleTests(ServiceFixture fixture)
        {
        }

        /// <summary>
        /// Saves credentials through the service as the settings page would, with PasswordModified
        /// set, and returns the OperationStatus and RestErrorCode that the tests check.
        /// </summary>
        private static SystemCredentialTestResult Save(string userName, string password)
        {
            return PhomePluginWCFService.Instance.UpdateSystemCredential(new SystemCredential() { UserName = userName, Password = password, PasswordModified = true }, false);
        }

        /// <summary>
        /// Single fails the test unless exactly one REST credential check result is stored. The
        /// asserts below show that the latest console call updates it.
        /// </summary>
        private static ConnectivityResult RestResult()
        {
            return PersistenceManager.GetInstance().Get<ConnectivityResult>().Single(result => result.ValidationType == NetworkValidationType.CredentialCheckRESTAPI.ToString());
        }

        [Fact]
        public void GetUserTypeFollowsTheConsolesPermissions()
        {
            Assert.Equal(OperationStatus.Succeeded, Save("admin", "Adm1n!Pass").OperationStatus);
            Assert.Equal(UserType.AdminUser, PhomePluginWCFService.Instance.GetUserType(ADMIN_SID));
            // The operator exists on the console but lacks the admin permissions, so the service
            // reports a normal user.
            Assert.Equal(UserType.NormalUser, PhomePluginWCFService.Instance.GetUserType(OPERATOR_SID));
        }

        [Fact]
        public void UpdateSystemCredentialSavesOnlyAnAdministrator()
        {
            // Forces the fresh-install state so the test can see a successful save clear it and
            // the first-time dialog turn off.
            Settings.GetInstance().IsFreshInstall = "1";
            Assert.True(PhomePluginWCFService.Instance.IsFreshInstall());
            SystemCredentialTestResult result = Save("admin", "Adm1n!Pass");
            Assert.Equal(OperationStatus.Succeeded, result.OperationStatus);
            Assert.Equal(RestErrorCode.Success, result.ResultCode);
            Assert.False(PhomePluginWCFService.Instance.IsFreshInstall());
            Assert.False(PhomePluginWCFService.Instance.ShowFirstTimeSetupDialog());
            SystemCredential saved = PhomePluginWCFService.Instance.GetSystemCredentials();
            // The password comes back masked as ten asterisks, never as the stored text.
            Assert.Equal("admin **********", saved.UserName + " " + saved.Password);

            // Valid console credentials without admin rights are refused with RestUserNonAdmin.
            result = Save("operator", "0per@tor");
            Assert.Equal(OperationStatus.Failed, result.OperationStatus);
            Assert.Equal(RestErrorCode.RestUserNonAdmin, result.ResultCode);

            result = Save("admin", "wrong");
            Assert.Equal(OperationStatus.Failed, result.OperationStatus);
            Assert.Equal(RestErrorCode.RestUserUnauthorised, result.ResultCode);
            // Failed saves leave the earlier admin credentials in place; the password is checked
            // after decryption.
            Assert.Equal("admin", ApplicationSettings.UserName);
            Assert.Equal("Adm1n!Pass", ApplicationSettings.Password.ConvertSecureStringToString());
        }

        [Fact]
        public void GetAllSupportedDevicesListsStoredDevicesTheConsoleKnows()
        {
            Assert.Equal(OperationStatus.Succeeded, Save("admin", "Adm1n!Pass").OperationStatus);
            var pm = PersistenceManager.GetInstance();
            // Assets are added only when missing, so repeated runs do not store duplicates. The
            // test expects the console to list CMC0009 but not GONE0099.
            if (pm.GetAssetForServiceTag("CMC0009") == null)
            {
                pm.Update(new Asset() { ServiceTag = "CMC0009", DeviceId = 109, IPAddress = "127.0.0.19", Model = "Chassis Controller 1000", DeviceType = "Chassis", DeviceModel = pm.FindDevicModelByName("CMCChassis") });
            }
            if (pm.GetAssetForServiceTag("GONE0099") == null)
            {
                pm.Update(new Asset() { ServiceTag = "GONE0099", DeviceId = 999, IPAddress = "127.0.0.99", Model = "Retired", DeviceType = "Server", DeviceModel = pm.FindDevicModelByName("Windows") });
            }

            var devices = PhomePluginWCFService.Instance.GetAllSupportedDevices();
            Device chassis = devices.Single(device => device.ServiceTag == "CMC0009");
            // The device name is expected to be the asset's IP address, not a name from the
            // console.
            Assert.Equal("127.0.0.19", chassis.DeviceName);
            Assert.DoesNotContain(devices, device => device.ServiceTag == "GONE0099");
            Assert.True(RestResult().IsSuccessful);
        }

        [Fact]
        public void AFailedConsoleCallIsStoredAndNotTakenAsAnAnswer()
        {
            Assert.Equal(OperationStatus.Succeeded, Save("admin", "Adm1n!Pass").OperationStatus);

            // An unknown SID: the console answers 404, the failure is stored and GetUserType falls back to a normal user
            Assert.Equal(UserType.NormalUser, PhomePluginWCFService.Instance.GetUserType("S-1-5-21-9999"));
            Assert.False(RestResult().IsSuccessful);

            // Saved credentials the console refuses: no devices, the failure is stored
            ApplicationSettings.Password = "stale".CreateSecureString();
            try
            {
                Assert.ThrowsAny<System.Exception>(() => PhomePluginWCFService.Instance.GetAllSupportedDevices());
                Assert.False(RestResult().IsSuccessful);
                Assert.Contains("401", RestResult().Message);
            }
            finally
            {
                // Restored even when an assert fails, so later tests still authenticate.
                ApplicationSettings.Password = "Adm1n!Pass".CreateSecureString();
            }
            Assert.Equal(UserType.NormalUser, PhomePluginWCFService.Instance.GetUserType(OPERATOR_SID));
            // A successful call after the restore replaces the stored failure.
            Assert.True(RestResult().IsSuccessful);
        }
    }
}
