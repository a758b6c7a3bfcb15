/*
 * Tests for the plugin service's device credential validation, credential fallback, SMTP settings,
 * network validation checks and the REST error notice. Each test writes rows through the shared
 * persistence manager, calls the service singleton, and then either asserts the reply or polls
 * with ServiceFixture.WaitFor until the asynchronous outcome appears. Assets, groups, contacts and
 * settings live in one shared store, so every test resets the state it relies on and removes what
 * it added.
 */
using System;
using System.Linq;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;
using Xunit;
using ContactUserType = Torritix.Services.PHome.Objects.Serviceable.UserType;

namespace Tests
{
    /// <summary>Device validation, SMTP settings, network checks, the REST error notice</summary>
    [Collection("Service")]
    public class ValidationTests
    {
        /// <summary>
        /// Both are process-wide singletons, so every test reads and writes the same service and
        /// store.
        /// </summary>
        private static readonly PhomePluginWCFService ourService = PhomePluginWCFService.Instance;
        private static readonly PersistenceManager ourPm = PersistenceManager.GetInstance();

        /// <summary>
        /// Taking the fixture makes xUnit build it before any test runs; the instance itself is not
        /// used.
        /// </summary>
        public ValidationTests(ServiceFixture fixture)
        {
        }

        /// <summary>
        /// Encrypts with the instance selected by Settings.DATA01. Passwords written directly to
        /// the store below go through here, in the same form the service reads back.
        /// </summary>
        private static string Enc(string text)
        {
            return PHomeEncryption.getInstance(Settings.DATA01).GetEncryptedString(text);
        }

        /// <summary>
        /// Each call persists a new Credential row and returns the stored instance.
        /// </summary>
        private static Credential Admin(string password)
        {
            return ourPm.Update(new Credential() { UserName = "admin", Password = Enc(password) });
        }

        /// <summary>
        /// Reuses the asset for the service tag if one exists, so reruns do not add duplicates.
        /// Clearing DiagnosticStatus keeps a later wait from passing on a stale outcome.
        /// </summary>
        private static Asset StoreAsset(string serviceTag, string address, CredentialType model)
        {
            Asset asset = ourPm.GetAssetForServiceTag(serviceTag) ?? new Asset() { ServiceTag = serviceTag };
            asset.IPAddress = address;
            asset.DeviceModel = ourPm.FindDevicModelByName(model.ToString());
            asset.DiagnosticStatus = null;
            return ourPm.Update(asset);
        }

        /// <summary>
        /// WaitFor's result is ignored; the assertion that follows reports the actual status if the
        /// wait timed out.
        /// </summary>
        private static void AssertStatus(string expected, Asset asset)
        {
            ServiceFixture.WaitFor(() => asset.DiagnosticStatus == expected);
            Assert.Equal(expected, asset.DiagnosticStatus);
        }

        /// <summary>ValidateDevice, waiting for every device; the asset's outcome</summary>
        private static string Validate(Asset asset)
        {
            // ValidateDevice processes every asset, so all statuses are cleared first. The wait
            // then ends only when each asset has a final status other than ValidatingCredentials.
            var assets = ourPm.Get<Asset>();
            assets.ForEach(item => item.DiagnosticStatus = null);
            // Persists any in-memory change the caller made to the asset, such as a new password,
            // before validation starts.
            ourPm.Update(asset);
            ourService.ValidateDevice();
            ServiceFixture.WaitFor(() => assets.All(item => item.DiagnosticStatus != null && item.DiagnosticStatus != "ValidatingCredentials"));
            return asset.DiagnosticStatus;
        }

        private static SmtpTestResult SetSmtp(string port)
        {
            // In these tests, port 2525 is the one expected to answer and 2599 is expected to
            // fail.
            return ourService.UpdateSmtpSettings(new SmtpSettings() { Domain = "127.0.0.1", Port = port });
        }

        [Fact]
        public void ValidationReachesEachToolOutcome()
        {
            Asset asset = StoreAsset("LNX0002", "127.0.0.12", CredentialType.Linux);
            // Nothing is expected to answer at this address, so it should end up
            // DeviceNotReachable.
            Asset unknown = StoreAsset("UNR0099", "127.0.0.99", CredentialType.Linux);
            var credential = new DiagnosticCredentials() { CredentialType = CredentialType.Linux, UserName = "root", Password = "wrong", PasswordModified = true };
            ourService.UpdateDeviceCredentials(credential, "LNX0002");
            AssertStatus("InvalidCredentials", asset);

            credential.Password = "L1nux!";
            ourService.UpdateDeviceCredentials(credential, "LNX0002");
            AssertStatus("ValidCredentials", asset);

            // This writes straight to the stored credential, bypassing UpdateDeviceCredentials.
            // "L1nux" lacks the trailing "!", so the next run must fail.
            asset.Credentials.Password = Enc("L1nux");
            Assert.Equal("InvalidCredentials", Validate(asset));
            // The unknown asset was processed in the same ValidateDevice pass as the main asset.
            AssertStatus("DeviceNotReachable", unknown);
            ourPm.Delete(unknown);
        }

        [Fact]
        public void CredentialsFallBackFromDeviceToGroupToModel()
        {
            Asset asset = StoreAsset("NET0008", "127.0.0.18", CredentialType.TorritixNetworking);
            // Removes any device-level credentials, so the first check can resolve only from the
            // device model.
            ourPm.DeleteCustomCredentials(asset);
            DeviceModel model = asset.DeviceModel;
            model.Credentials = Admin("Sw1tch!");
            DeviceProperties modelEnable = ourPm.GetDeviceModelProperty(model, "EnablePassword");
            // Creates the model's EnablePassword property and its mapping only if the model does
            // not already have one.
            if (modelEnable == null)
            {
                modelEnable = ourPm.Update(new DeviceProperties() { Name = "EnablePassword", IsEncrypted = true });
                ourPm.Update(new DeviceModelPropertiesMapper() { DeviceModel = model, DeviceProperty = modelEnable });
            }
            modelEnable.Value = Enc("En@ble");
            ourPm.Update(model);
            Assert.Equal("ValidCredentials", Validate(asset));

            // The Guid keeps the group name unique across reruns.
            var group = ourPm.Update(new GroupInformation() { Name = "Fallback " + Guid.NewGuid() });
            ourPm.UpdateGroupAssetMapper(group.GroupId.ToString(), new[] { asset.AssetID.ToString() });
            var groupEnable = ourPm.Update(new DeviceProperties() { Name = "EnablePassword", IsEncrypted = true, Value = Enc("En@ble") });
            // The group credential has the wrong admin password. Validation now fails, which shows
            // the group takes precedence over the model.
            ourPm.Update(new GroupCredentialMapper() { GroupId = group, Name = model, DeviceProperty = groupEnable, Credential = Admin("wrong") });
            Assert.Equal("InvalidCredentials", Validate(asset));

            // The asset's own correct admin credential now overrides the wrong group one.
            asset.Credentials = Admin("Sw1tch!");
            Assert.Equal("ValidCredentials", Validate(asset));

            // With no asset-level enable password, the wrong group value is used and validation
            // fails again.
            groupEnable.Value = Enc("wrong");
            Assert.Equal("InvalidCredentials", Validate(asset));

            // An asset-level enable password overrides the group value.
            var assetEnable = ourPm.Update(new DeviceProperties() { Name = "EnablePassword", IsEncrypted = true, Value = Enc("En@ble") });
            ourPm.Update(new AssetPropertiesMapper() { Asset = asset, DeviceProperty = assetEnable });
            Assert.Equal("ValidCredentials", Validate(asset));

            // Moves the asset back to group "1" before the temporary group and its mappings are
            // deleted.
            ourPm.UpdateGroupAssetMapper("1", new[] { asset.AssetID.ToString() });
            ourPm.DeleteGroupDetailsCascade(group.GroupId.ToString());
            ourPm.Delete(group);
        }

        [Fact]
        public void UpdateSmtpSettingsKeepsOnlyAServerThatAnswers()
        {
            // After a failed update, the settings from the last successful update must still be
            // returned.
            Assert.Equal(OperationStatus.Succeeded, SetSmtp("2525").OperationStatus);
            Assert.Equal(OperationStatus.Failed, SetSmtp("2599").OperationStatus);
            SmtpSettings settings = ourService.GetSmtpSettings();
            Assert.Equal("127.0.0.1", settings.Domain);
            Assert.Equal("2525", settings.Port);
        }

        [Fact]
        public void NetworkValidationReportsEveryCheck()
        {
            SetSmtp("2525");
            ourService.UpdateSystemCredential(new SystemCredential() { UserName = "admin", Password = "Adm1n!Pass", PasswordModified = true }, false);
            // Starting one second early tolerates TestedOn values stamped with coarse time
            // resolution.
            DateTime start = DateTime.Now.AddSeconds(-1);
            var types = Enum.GetValues(typeof(NetworkValidationType)).Cast<NetworkValidationType>().ToList();
            ourService.ExecuteNetworkValidationTest(types, true);
            var report = ourService.GetNetworkValidationTestReport();
            foreach (var type in types)
            {
                var result = report.Single(item => item.ValidationType == type.ToString());
                Assert.True(result.IsSuccessful, result.Message);
                Assert.True(result.TestedOn >= start);
            }

            string clientId = Settings.GetInstance().ID;
            // The real ID is restored before the assertion, so a failing assert cannot leave the
            // changed ID in place.
            Settings.GetInstance().ID = "999999";
            ourService.ExecuteNetworkValidationTest(new[] { NetworkValidationType.SupportAssistServer }.ToList(), false);
            Settings.GetInstance().ID = clientId;
            Assert.False(ourService.GetNetworkValidationTestReport().Single(item => item.ValidationType == "SupportAssistServer").IsSuccessful);
        }

        [Fact]
        public void GetRestExceptionMailsThePrimaryContactOnce()
        {
            SetSmtp("2525");
            // Turns on email sending, which the notice check below depends on.
            ApplicationSettings.SendEmail = true;
            // Adds a primary contact to the default group only if group 1 has none.
            if (ourPm.GetDefaultContact(ContactUserType.Primary, 1) == null)
            {
                ourPm.Update(new GroupContactMapper() { GroupId = ourPm.GetDefaultGroup(), UserType = ContactUserType.Primary,
                    ContactInformation = ourPm.Update(new ContactInformation() { FirstName = "Rest", LastName = "Notice", EmailAddress = "rest.notice@example.com" }) });
            }
            // A unique marker lets the captured server output be searched for this run's notice
            // only.
            string marker = "rest-" + Guid.NewGuid();
            NetworkValidation.SaveResult(NetworkValidationType.CredentialCheckRESTAPI, false, marker);
            ConnectivityResult stored = ourPm.Get<ConnectivityResult>().Single(item => item.ValidationType == "CredentialCheckRESTAPI");
            // Clearing LastNotifiedOn makes the stored failure eligible for a notice again.
            stored.LastNotifiedOn = null;
            ourPm.Update(stored);

            Assert.Single(ourService.GetRestException());
            // The server output buffer is written from another thread, so reads take its lock.
            Func<string> output = () => { lock (ServiceFixture.ServerOutput) return ServiceFixture.ServerOutput.ToString(); };
            Assert.True(ServiceFixture.WaitFor(() => output().Contains(marker)));
            Assert.Contains(ourPm.GetDefaultContact(ContactUserType.Primary, 1).EmailAddress, output());
            // Output after this length is checked later to show the second call sent no repeat
            // notice.
            int length = output().Length;

            Assert.Empty(ourService.GetRestException());
            // Allows one second for any unexpected mail to reach the output.
            System.Threading.Thread.Sleep(1000);
            Assert.DoesNotContain(marker, output().Substring(length));
        }
    }
}
