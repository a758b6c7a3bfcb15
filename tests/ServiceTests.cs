/*
 * Covers service calls that work from the persistence store and the settings: versions and
 * folders, case overviews, device grids, credentials at default, device and group level, groups
 * and their contacts, and reloading the store from disk. StoreAsset puts a device straight into
 * the store and into a group, so tests need no console inventory. The store is shared with the
 * rest of the collection, so tests use their own tags and groups and assert on what they added,
 * except where a total is compared with the store's own count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Common.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;
using Torritix.Services.PHome.SharedLibrary;
using Xunit;
using Service = Torritix.Services.Ph.Ome.PhomePluginWCFService.PhomePluginWCFService;

namespace Tests
{
    /// <summary>
    /// The jobs that rest on the data store and the settings alone, and the rules of both
    /// </summary>
    [Collection("Service")]
    public class ServiceTests
    {
        /// <summary>
        /// Shared singletons; whatever a test stores here stays for later tests.
        /// </summary>
        private readonly Service myService = Service.Instance;
        private readonly PersistenceManager myStore = PersistenceManager.GetInstance();

        public ServiceTests(ServiceFixture fixture)
        {
        }

        /// <summary>
        /// Stores a device that no console lists, of the given model, in the given group
        /// </summary>
        private Asset StoreAsset(string serviceTag, CredentialType model, string groupId = "1")
        {
            // The model is looked up by the CredentialType member's name, so enum names and stored
            // model names must match; a missing model makes deviceModel.DeviceType throw.
            DeviceModel deviceModel = myStore.FindDevicModelByName(model.ToString());
            // Update returns the stored asset with its AssetID set. The address's last part is the
            // tag's hash code masked with 0x7f, so 0 to 127; string hash codes can differ between
            // runs, so the address is not fixed.
            Asset asset = myStore.Update(new Asset()
            {
                ServiceTag = serviceTag,
                IPAddress = "127.0.1." + (serviceTag.GetHashCode() & 0x7f),
                Model = "Test " + model,
                DeviceModel = deviceModel,
                DeviceType = deviceModel.DeviceType.Name,
                DeviceTypeDescription = deviceModel.DeviceType.Description
            });
            // Maps the new asset into the group by id string; callers default to group 1.
            myStore.UpdateGroupAssetMapper(groupId, new[] { asset.AssetID.ToString() });
            return asset;
        }

        /// <summary>
        /// Both contacts take the same time zone, so a test can check it survives storage.
        /// </summary>
        private static CustomerHeaderType Customer(string firstName, string timeZone)
        {
            return new CustomerHeaderType()
            {
                CompanyName = "Lab Inc",
                PrimaryContact = new ContactType() { FirstName = firstName, LastName = "One", EmailAddress = firstName + "@lab.test", TimeZone = timeZone },
                SecondaryContact = new ContactType() { FirstName = "Sam", LastName = "Two", EmailAddress = "sam@lab.test", TimeZone = timeZone },
                ShippingContact = new AddressType() { AddressLine1 = "1 Main St", City = "Austin" }
            };
        }

        [Fact]
        public void VersionsAndFolders()
        {
            Assert.Equal("1.0.0.0", myService.GetVersionNumber());
            Assert.Equal("2.5", myService.GetOMEVersionNumber());
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, myService.GetValueFromRegistry(RegistryEntry.InstallDir));
            Assert.Equal(Path.Combine(ServiceFixture.BaseDir, "TestData", "Reports"), myService.GetValueFromRegistry(RegistryEntry.ReportsDir));
            Assert.Equal(1033, myService.GetUICulture());
        }

        [Fact]
        public void CaseOverviewsFollowWarrantyAndCaseStatus()
        {
            // Four assets, one per case: an open case with an id, no warranty, logs collected and
            // logs uploaded.
            var withCase = StoreAsset("CASE001", CredentialType.Windows);
            withCase.CaseId = "C-1";
            withCase.WarrantyStatus = "ProSupport";
            withCase.CaseOverviewCaseStatus = "Open";
            myStore.Update(withCase);
            var noWarranty = StoreAsset("CASE002", CredentialType.Linux);
            noWarranty.WarrantyStatus = "NoWarranty";
            myStore.Update(noWarranty);
            var collected = StoreAsset("CASE003", CredentialType.Linux);
            collected.WarrantyStatus = "ProSupport";
            collected.CaseStatus = "LOGS_COLLECTED";
            myStore.Update(collected);
            var uploaded = StoreAsset("CASE004", CredentialType.Linux);
            uploaded.WarrantyStatus = "ProSupport";
            uploaded.CaseStatus = "LOGS_UPLOADED";
            myStore.Update(uploaded);

            // Keyed by service tag; ToDictionary throws if any tag appears twice.
            var overviews = myService.GetAllCaseOverviews().ToDictionary(item => item.ServiceTag);

            Assert.Equal("C-1", overviews["CASE001"].CaseId);
            Assert.Equal(CaseStatus.Open, overviews["CASE001"].CaseStatus);
            Assert.Equal(EntitlementType.NoWarranty, overviews["CASE002"].Entitlement);
            // No warranty gives an empty progress detail rather than a status name.
            Assert.Equal("", overviews["CASE002"].ProgressDetail);
            // A case left at LOGS_COLLECTED is reported as a failed upload.
            Assert.Equal(ProgressDetail.FailedToUploadTheLogsToTorritix.ToString(), overviews["CASE003"].ProgressDetail);
            // An uploaded case is left out of the overviews entirely.
            Assert.False(overviews.ContainsKey("CASE004"));
            Assert.Contains(ProgressDetail.LogsUploadedToTorritix.ToString(), myService.GetProgressDetailOptions());
        }

        [Fact]
        public void DeviceGridsPageAndShowStatus()
        {
            // Supported device types come back in this fixed order.
            Assert.Equal(new[] { "Server", "Storage", "Networking", "Chassis" }, myService.GetSupportedDeviceTypes().Select(item => item.Name));
            var group = myStore.Update(new GroupInformation() { Name = "Grid group" });
            foreach (var tag in new[] { "GRID001", "GRID002", "GRID003" })
            {
                StoreAsset(tag, CredentialType.EqualLogic, group.GroupId.ToString());
            }
            // Setting the Storage collection status to ValidCredentials is what the EqualLogic
            // devices below report as Success.
            myService.UpdateDiagsCollStatus("Storage", ProgressDetail.ValidCredentials);

            // Pages over all stored devices and over the group; only the counts and the single
            // group row are asserted.
            DeviceList all = myService.GetProcessedDevices(0, 2, 1, 2);
            DeviceList groupPage = myService.GetProcessedDevicesForGroup(1, 1, 2, 1, (int)group.GroupId);

            Assert.Equal(2, all.Devices.Count);
            // TotalRecords counts every stored asset, not just the page, and is compared with the
            // store's own count since other tests add assets.
            Assert.Equal(myStore.Get<Asset>().Count, all.TotalRecords);
            Assert.Equal(3, groupPage.TotalRecords);
            // The group page holds exactly one device, the second of the three group members.
            Device device = Assert.Single(groupPage.Devices);
            Assert.Equal("GRID002", device.ServiceTag);
            Assert.Equal("Grid group", device.GroupName);
            Assert.Equal(CredentialType.EqualLogic, device.DeviceCredentialType);
            Assert.Equal("Success", device.CollectionStatus);
            // The CSV row runs device type, model, tag, device name, two empty fields and the
            // collection status.
            Assert.Equal("Storage,Test EqualLogic,GRID002," + device.DeviceName + ",,,Success", device.GetCSVFormattedString());
            var status = myService.GetCollectionStatus("GRID003");
            Assert.Equal("Success", status["CollectionStatus"]);
            Assert.Equal("ValidCredentials", status["DiagnosticErrorCode"]);
        }

        [Fact]
        public void DefaultCredentialsAreStoredMaskedAndScheduled()
        {
            // Schedule collection is on only around the update so the cron string is applied, then
            // turned off again for later tests.
            ApplicationSettings.EnableScheduleCollection = true;
            myService.UpdateCredentials(new List<DiagnosticCredentials>()
            {
                new DiagnosticCredentials() { CredentialType = CredentialType.Compellent, UserName = "Admin", Password = "C0mp%21", PasswordModified = true,
                    CommunityString = "cmlpublic", CommunityStringModified = true, CronString = "0 3 * * 1" }
            });
            ApplicationSettings.EnableScheduleCollection = false;

            var compellent = myService.GetCredentials().Single(item => item.CredentialType == CredentialType.Compellent);
            Assert.Equal("Admin", compellent.UserName);
            // Stored secrets come back masked as ten asterisks, while the user name and cron
            // string come back as given.
            Assert.Equal("**********", compellent.Password);
            Assert.Equal("**********", compellent.CommunityString);
            Assert.Equal("0 3 * * 1", compellent.CronString);
            // The cron string is also written to Configuration.csv in the log folder as a
            // name,value line.
            Assert.Contains("LogCollection_Frequency_Compellent,0 3 * * 1", File.ReadAllText(Path.Combine(Settings.GetInstance().LogDir, "Configuration.csv")));

            // The reminder flag is set and then cleared to check both directions.
            myService.SetShowEditCredentialReminder(true);
            Assert.True(myService.ShowEditCredentialReminder());
            myService.SetShowEditCredentialReminder(false);
            Assert.False(myService.ShowEditCredentialReminder());
        }

        [Fact]
        public void DeviceCredentialsAreStoredAndReset()
        {
            StoreAsset("CRED001", CredentialType.Compellent);

            myService.UpdateDeviceCredentials(new DiagnosticCredentials() { CredentialType = CredentialType.Compellent, UserName = "Admin", Password = "x", PasswordModified = true,
                CommunityString = "cmlpublic", CommunityStringModified = true }, "CRED001");
            var stored = myService.GetDeviceCredentials("CRED001");
            Assert.Equal("Admin", stored.UserName);
            Assert.Equal("**********", stored.CommunityString);
            // The device type is taken from the asset's model, here Storage for Compellent.
            Assert.Equal("Storage", stored.DeviceType);

            Assert.Equal(OperationStatus.Succeeded, myService.ResetCredentials("CRED001"));
            var reset = myService.GetDeviceCredentials("CRED001");
            // Reset leaves empty strings, not null.
            Assert.Equal("", reset.UserName);
            Assert.Equal("", reset.CommunityString);
            // Assert.Throws needs exactly Exception, so the unknown tag must raise the base type
            // and not a subclass.
            Assert.Throws<Exception>(() => myService.GetDeviceCredentials("NOSUCHTAG"));
        }

        [Fact]
        public void CloudUIInfoDecryptsTabsInOrder()
        {
            // The result of the second call is checked, so the tabs must still come out once each
            // and in tab order after a repeated call.
            myService.GetCloudUIInfo();
            var info = myService.GetCloudUIInfo();

            Assert.Equal(new[] { "http://localhost:8090/cloud/cases", "http://localhost:8090/cloud/devices" }, info.CloudUITabs.Select(tab => tab.TabUrl));
            Assert.Equal("test-cloud-key", info.CloudApiKey);
            var stored = myStore.Get<CloudUITabs>().Single(tab => tab.TabOrder == 1);
            // The stored tab URL is encrypted and decrypts with the DATA01 key instance to the URL
            // returned above.
            Assert.Equal("http://localhost:8090/cloud/cases", PHomeEncryption.getInstance(Settings.DATA01).GetDecryptedString(stored.TabUrl));
        }

        [Fact]
        public void GroupsHoldDevicesUntilDeleted()
        {
            // The name is URL-decoded on saving, and a name differing only in case counts as a
            // duplicate.
            Assert.Equal(OperationStatus.Succeeded, myService.SaveGroupDetails("Rack%20A", "first").OperationStatus);
            Assert.Equal(DeviceGroupErrorCode.DuplicateGroupName, myService.SaveGroupDetails("rack a", "again").ResultCode);
            var group = myService.GetAllGroups().Single(item => item.Name == "Rack A");
            // GroupId and MyGroupId hold the same value.
            Assert.Equal(group.GroupId, group.MyGroupId);
            // Group 1, where devices go by default, is not listed among the groups.
            Assert.DoesNotContain(myService.GetAllGroups(), item => item.GroupId == 1);
            // Renaming keeps the id; later counts are looked up under the new name.
            Assert.Equal(OperationStatus.Succeeded, myService.UpdateGroupDetails((int)group.GroupId, "Rack B", "moved").OperationStatus);
            var first = StoreAsset("GRP001", CredentialType.Windows);
            var second = StoreAsset("GRP002", CredentialType.CMCChassis);

            // The second array adds devices and the third removes them: both assets are added
            // here, and one is removed further down.
            myService.ManageDevicesForGroup((int)group.GroupId, new[] { first.AssetID.ToString(), second.AssetID.ToString() }, new string[0]);

            Assert.Equal("2", myService.GetGroupAndDeviceCounts()["Rack B"]);
            Assert.Equal(new[] { CredentialType.Windows, CredentialType.CMCChassis }, myService.GetDeviceTypesForDevicesinGroup(group.GroupId).Select(item => item.CredentialType).ToArray());
            myService.ManageDevicesForGroup((int)group.GroupId, new string[0], new[] { second.AssetID.ToString() });
            Assert.Equal("1", myService.GetGroupAndDeviceCounts()["Rack B"]);
            // After the delete, the remaining device is mapped back to group 1, and a second
            // delete of the same id fails.
            Assert.Equal(OperationStatus.Succeeded, myService.DeleteGroup((int)group.GroupId).OperationStatus);
            Assert.False(myService.GetGroupAndDeviceCounts().ContainsKey("Rack B"));
            Assert.Equal("1", myStore.FindGroupAssetPropertyMapper(first.AssetID.ToString()).Group.GroupId.ToString());
            Assert.Equal(OperationStatus.Failed, myService.DeleteGroup((int)group.GroupId).OperationStatus);
        }

        [Fact]
        public void GroupContactsKeepTheirTimeZone()
        {
            var group = myStore.Update(new GroupInformation() { Name = "Contacts group" });

            // An id with no contacts gives an object with empty fields, not null, as the last
            // assertion shows.
            var result = myService.UpdateGroupContactDetails(group.GroupId, Customer("Ann", "GMT+05:30"));

            Assert.Equal(OperationStatus.Succeeded, result.OperationStatus);
            var contacts = myService.GetContactDetailsForGroup(group.GroupId);
            Assert.Equal("Ann", contacts.PrimaryContact.FirstName);
            Assert.Equal("GMT+05:30", contacts.PrimaryContact.TimeZone);
            Assert.Equal("Austin", contacts.ShippingContact.City);
            Assert.Null(myService.GetContactDetailsForGroup(group.GroupId + 100).PrimaryContact.FirstName);
        }

        [Fact]
        public void GroupCredentialsAreStoredAndCleared()
        {
            var group = myStore.Update(new GroupInformation() { Name = "Credentials group" });
            var credential = new DiagnosticCredentials() { CredentialType = CredentialType.EqualLogic, UserName = "grpadmin", Password = "Gr0up!", PasswordModified = true,
                CommunityString = "eqlpublic", CommunityStringModified = true };

            // Group credentials are stored per device model; a later update with only the type set
            // clears the user name to an empty string.
            myService.UpdateGroupDeviceModelCredentials(group.GroupId, credential);

            var stored = myService.GetGroupCredentalsForAllDeviceModels(group.GroupId).Single(item => item.CredentialType == CredentialType.EqualLogic);
            Assert.Equal("grpadmin", stored.UserName);
            Assert.Equal("**********", stored.CommunityString);
            myService.UpdateGroupDeviceModelCredentials(group.GroupId, new DiagnosticCredentials() { CredentialType = CredentialType.EqualLogic });
            Assert.Equal("", myService.GetGroupCredentalsForAllDeviceModels(group.GroupId).Single(item => item.CredentialType == CredentialType.EqualLogic).UserName);
        }

        [Fact]
        public void StoreSurvivesReloadWithReferencesIdsAndSeed()
        {
            var group = myStore.Update(new GroupInformation() { Name = "Reload group" });
            var asset = StoreAsset("LOAD001", CredentialType.IDrac7, group.GroupId.ToString());
            var next = StoreAsset("LOAD002", CredentialType.Linux);
            // Asset ids are issued consecutively.
            Assert.Equal(asset.AssetID + 1, next.AssetID);

            // A second PersistenceManager, built through its non-public constructor, reads the
            // store back from disk apart from the shared instance.
            var reloaded = (PersistenceManager)Activator.CreateInstance(typeof(PersistenceManager), true);

            var mapper = reloaded.FindGroupAssetPropertyMapper(asset.AssetID.ToString());
            Assert.Equal("Reload group", mapper.Group.Name);
            // Assert.Same checks that references resolve to the reloaded store's own model and
            // group objects.
            Assert.Same(reloaded.FindDevicModelByName("IDrac7"), mapper.Asset.DeviceModel);
            Assert.Same(reloaded.GetGroupInformationByGroupId((int)group.GroupId), mapper.Group);
            // Seed data survives too: the default group, the MDSeries schedule and one collection
            // tool error code per ProgressDetail name.
            Assert.Equal("Default", reloaded.GetDefaultGroup().Name);
            Assert.Equal("0 0 1 * *", reloaded.FindDevicModelByName("MDSeries").SchedulePolicy.CronString);
            Assert.Equal(Enum.GetNames(typeof(ProgressDetail)).Length, reloaded.Get<CollectionToolErrorCode>().Count);
        }

        [Fact]
        public void SettingsFallBackToAppSettingsAndEncryptPasswords()
        {
            Assert.Equal(1033, myService.GetUICulture());
            // UILanguage is text parsed into the culture number; it is set back afterwards since
            // settings are shared.
            Settings.GetInstance().UILanguage = "1031";
            Assert.Equal(1031, myService.GetUICulture());
            Settings.GetInstance().UILanguage = "1033";

            // The SMTP password is set as a SecureString and reads back as text, yet the plain
            // text must not appear in Settings.xml.
            ApplicationSettings.SmtpPassword = "S3cret!".CreateSecureString();

            Assert.Equal("S3cret!", ApplicationSettings.SmtpPassword.ConvertSecureStringToString());
            Assert.DoesNotContain("S3cret!", File.ReadAllText(Path.Combine(Settings.DataDir, "Settings.xml")));
        }
    }
}
