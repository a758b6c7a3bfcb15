/*
 * Drives the jobs through the service singleton and the shared JobsService, then checks what they
 * leave in the persistence store, the settings and files on disk. Helpers save the system
 * credential, store Windows assets directly and read an asset's DiagnosticStatus back as a
 * ProgressDetail. Inventory, diagnostics, schedule and auto-update run on other threads, so most
 * checks poll with ServiceFixture.WaitFor instead of asserting at once. All tests share one store,
 * one settings object and one running JobsService through the "Service" collection, so tests that
 * change a setting restore it before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Linq;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Jobs.PhomePluginWindowsService;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;
using Xunit;
using static PhoneHomeCapability.DataContracts.ProgressDetail;
using Service = Torritix.Services.Ph.Ome.PhomePluginWCFService.PhomePluginWCFService;

namespace Tests
{
    /// <summary>The jobs of PHomeJobs, reached through the service's events</summary>
    [Collection("Service")]
    public class JobsTests
    {
        /// <summary>
        /// Service, store and settings are process-wide instances, so every test class in the
        /// collection sees the same data and each test's changes carry over into the next.
        /// </summary>
        private readonly Service myService = Service.Instance;
        private readonly PersistenceManager myStore = PersistenceManager.GetInstance();
        private readonly Settings mySettings = Settings.GetInstance();
        /// <summary>
        /// Read from the fixture on every use, so Stop and Start in one test act on the same jobs
        /// every other test relies on.
        /// </summary>
        private static JobsService Jobs => ServiceFixture.Jobs;

        /// <summary>
        /// Taking the fixture makes xUnit build the shared ServiceFixture before the first test;
        /// the instance itself is not kept.
        /// </summary>
        public JobsTests(ServiceFixture fixture)
        {
        }

        private void SaveSystemCredential(bool trigger)
        {
            // The settings are set first, so the credential update sees an install that is not
            // fresh and has inventory collection on.
            mySettings.IsFreshInstall = "0";
            mySettings.CollectInventory = true;
            var credential = new SystemCredential() { UserName = "admin", Password = "Adm1n!Pass", PasswordModified = true };
            // trigger is passed straight through; the tests pass false to save without starting
            // the inventory and true to have the update start it.
            Assert.Equal(OperationStatus.Succeeded, myService.UpdateSystemCredential(credential, trigger).OperationStatus);
        }

        // A Windows device at a console device's address
        private void StoreAsset(string tag, string address = "127.0.0.11", string password = "W1ndows!")
        {
            // The Windows device model supplies the asset's DeviceType name; a missing model would
            // make model.DeviceType throw.
            DeviceModel model = myStore.FindDevicModelByName("Windows");
            // The password is stored encrypted with the PHomeEncryption instance for
            // Settings.DATA01; a wrong plain password here leads to InvalidCredentials in
            // FailedCollectionsKeepWhereTheyFailed.
            var credential = new Credential() { UserName = "Administrator", Password = PHomeEncryption.getInstance(Settings.DATA01).GetEncryptedString(password) };
            // The starting status NoLogsAndCaseIsNotCreatedYet is one of the two states
            // WaitForCollections treats as unfinished.
            myStore.Update(new Asset()
            {
                ServiceTag = tag, IPAddress = address, DeviceModel = model, DeviceType = model.DeviceType.Name,
                DiagnosticStatus = NoLogsAndCaseIsNotCreatedYet.ToString(), Credentials = credential
            });
        }

        /// <summary>
        /// Parses the stored DiagnosticStatus text back into ProgressDetail; Enum.Parse throws if
        /// the text names no member, and an unknown tag gives a null asset and so a
        /// NullReferenceException.
        /// </summary>
        private ProgressDetail Status(string tag) => (ProgressDetail)Enum.Parse(typeof(ProgressDetail), myStore.GetAssetForServiceTag(tag).DiagnosticStatus);

        /// <summary>
        /// True once every tag has left both the not-started and the collecting state, whatever the
        /// outcome; false if WaitFor's default 30 seconds run out first.
        /// </summary>
        private bool WaitForCollections(params string[] tags) =>
            ServiceFixture.WaitFor(() => tags.All(tag => Status(tag) != NoLogsAndCaseIsNotCreatedYet && Status(tag) != CollectingTheLogs));

        [Fact]
        public void UpdateSystemCredentialRunsTheInventory()
        {
            // The first run fills the store without triggering, so the test can delete one device
            // and see the triggered run bring it back.
            SaveSystemCredential(false);
            Jobs.Inventory.Run();
            Asset removed = myStore.GetAssetForServiceTag("CMC0009");
            // The group mapping is deleted before the asset it refers to; it is looked up by the
            // asset id as a string.
            myStore.Delete(myStore.FindGroupAssetPropertyMapper(removed.AssetID.ToString()));
            myStore.Delete(removed);

            SaveSystemCredential(true);
            // Waits both for the deleted chassis to be stored again and for pre-fetching to end,
            // so the assertions below see a finished inventory.
            Assert.True(ServiceFixture.WaitFor(() => myStore.GetAssetForServiceTag("CMC0009") != null && !mySettings.IsPreFetching));
            var tags = new[] { "WIN0001", "LNX0002", "ESX0003", "DRC0004", "EQL0005", "CML0006", "MDS0007", "NET0008", "CMC0009" };
            // Each of the nine tags is expected under one model name, in the same order as the
            // tags array.
            Assert.Equal("Windows Linux VMWare IDrac7 EqualLogic Compellent MDSeries TorritixNetworking CMCChassis",
                string.Join(" ", tags.Select(tag => myStore.GetAssetForServiceTag(tag).DeviceModel.Name)));
            Asset chassis = myStore.GetAssetForServiceTag("CMC0009");
            var groupId = myStore.FindGroupAssetPropertyMapper(chassis.AssetID.ToString()).Group.GroupId;
            // Fields joined by spaces: device id, address, model, device type, warranty, case
            // status, and last the group id from the asset's group mapping.
            Assert.Equal("109 127.0.0.19 Chassis Controller 1000 Chassis ProSupport PROACTIVE 1", string.Join(" ", chassis.DeviceId, chassis.IPAddress, chassis.Model,
                chassis.DeviceType, chassis.WarrantyStatus, chassis.CaseStatus, groupId));
            // A tag the inventory never stores must stay absent.
            Assert.Null(myStore.GetAssetForServiceTag("UPS0010"));
        }

        [Fact]
        public void PreFetchStatusFollowsTheInventory()
        {
            SaveSystemCredential(false);
            Jobs.Inventory.Run();
            PreFetchStatus status = myService.GetPreFetchStatus();
            // Pre-fetching has ended and all nine assets were queried out of nine.
            Assert.Equal("False 9 9", string.Join(" ", status.IsPreFetching, status.QueriedAssets, status.TotalAssets));

            // A stored device is updated, keeping its case
            Asset networking = myStore.GetAssetForServiceTag("NET0008");
            // Model and CaseStatus are changed on the instance the store returned; the next
            // inventory run must restore the model but leave the case status.
            networking.Model = "Changed";
            networking.CaseStatus = "LOGS_UPLOADED";
            Jobs.Inventory.Run();
            // The local object is read after the run, so this holds only if the inventory updates
            // that same stored instance.
            Assert.Equal(new[] { "Switch 3048", "LOGS_UPLOADED" }, new[] { networking.Model, networking.CaseStatus });

            // With inventory disabled, the next run must leave the changed model alone.
            myService.SetInventoryEnabled(false);
            Assert.False(myService.IsInventoryEnabled());
            networking.Model = "Changed";
            Jobs.Inventory.Run();
            // CollectInventory is set back to true before the assertion, so a failure here does
            // not leave inventory off for later tests.
            mySettings.CollectInventory = true;
            Assert.Equal("Changed", networking.Model);
        }

        [Fact]
        public void RunDiagnosticsJobUploadsTheLogs()
        {
            // An upload needs a client id; when earlier tests left none, a customer update
            // registers one.
            if (string.IsNullOrEmpty(mySettings.ID))
            {
                var contact = new ContactType() { EmailAddress = "jobs@lab.test" };
                myService.UpdateCustomerInfo(new CustomerHeaderType() { CompanyName = "Jobs Inc", PrimaryContact = contact, SecondaryContact = contact });
            }
            StoreAsset("JOBS001");
            // The job runs on another thread, so its result is polled.
            myService.ExecuteRunDiagnosticsJob("JOBS001");
            Assert.True(WaitForCollections("JOBS001"));
            // Success shows in three places: the progress status, the case status and a file named
            // after the tag in the upload folder.
            Assert.Equal(LogsUploadedToTorritix, Status("JOBS001"));
            Assert.Equal("LOGS_UPLOADED", myStore.GetAssetForServiceTag("JOBS001").CaseStatus);
            Assert.NotEmpty(Directory.GetFiles(Stubs.TorritixServer.UploadDir, "JOBS001_*.txt"));
        }

        [Fact]
        public void FailedCollectionsKeepWhereTheyFailed()
        {
            // The current client id is kept for restoring; a made-up id makes the upload step fail
            // after the logs are collected.
            string clientId = mySettings.ID;
            mySettings.ID = "999999";
            StoreAsset("JOBS002");
            // Three assets, each failing at a different step: upload under the made-up id, a wrong
            // password, and an address nothing answers on.
            StoreAsset("JOBS003", password: "wrong");
            StoreAsset("JOBS004", "127.0.9.9");
            string[] tags = { "JOBS002", "JOBS003", "JOBS004" };
            tags.ToList().ForEach(tag => myService.ExecuteRunDiagnosticsJob(tag));
            bool collected = WaitForCollections(tags);
            // The real id is restored before any assertion, so a failing assert does not leave the
            // made-up id for later tests.
            mySettings.ID = clientId;
            Assert.True(collected);
            // Statuses in tag order; each collection stops at the step where it failed.
            Assert.Equal("FailedToUploadTheLogsToTorritix InvalidCredentials DeviceNotReachable", string.Join(" ", tags.Select(Status)));
            // An upload failure still leaves the case at LOGS_COLLECTED, since the logs were
            // gathered.
            Assert.Equal("LOGS_COLLECTED", myStore.GetAssetForServiceTag("JOBS002").CaseStatus);
        }

        [Fact]
        public void PendingDiagnosticsAreQueuedAgainOnStart()
        {
            string[] tags = { "JOBS005", "JOBS006", "JOBS007", "JOBS008" };
            foreach (var tag in tags)
            {
                // All four point at an unreachable address, so each ends in DeviceNotReachable.
                StoreAsset(tag, "127.0.9.9");
                myService.ExecutePendingDiagnostics(tag, "Server", "Manual");
            }
            // Persisting is called before Stop; the file is read afterwards and must hold at least
            // one tag.
            myService.PersistPendingDiagnostics();
            Jobs.Stop();
            string pendingFile = Path.Combine(Settings.DataDir, "PendingDiagnostics.xml");
            // Reads the ServiceTag attribute of each element under the root, giving the tags that
            // were saved.
            var pending = XDocument.Load(pendingFile).Root.Elements().Select(item => (string)item.Attribute("ServiceTag")).ToList();
            Assert.NotEmpty(pending);
            // The saved ones run again only after the start
            Assert.True(ServiceFixture.WaitFor(() => tags.All(tag => Status(tag) != CollectingTheLogs)));
            // Resets the saved tags to the starting status; otherwise WaitForCollections below
            // could pass on a status left from before the stop.
            pending.ForEach(tag => myStore.GetAssetForServiceTag(tag).DiagnosticStatus = NoLogsAndCaseIsNotCreatedYet.ToString());

            // Restarting must load the saved file and queue those tags again.
            Jobs.Start();
            Assert.True(WaitForCollections(pending.ToArray()));
            Assert.All(pending, tag => Assert.Equal(DeviceNotReachable, Status(tag)));
            // The file is gone once the restart has taken its entries.
            Assert.False(File.Exists(pendingFile));
        }

        [Fact]
        public void CronStringAndToggleReachTheSchedule()
        {
            // With IsLogFrequencyModified set, the cron string is expected to reach the MDSeries
            // schedule, which is then polled until it shows.
            var credential = new DiagnosticCredentials() { CredentialType = CredentialType.MDSeries, CronString = "30 2 * * 1", IsLogFrequencyModified = true };
            myService.UpdateCredentials(new[] { credential }.ToList());
            Assert.True(ServiceFixture.WaitFor(() => Jobs.Schedule.GetCronString("MDSeries") == "30 2 * * 1"));

            ApplicationSettings.EnableScheduleCollection = false;
            Preferences preferences = myService.GetPluginPreferences();
            // Turns scheduled diagnostics on and then off through the preferences, waiting each
            // time for the schedule's IsRunning to follow; the loop ends with it off.
            foreach (bool enabled in new[] { true, false })
            {
                preferences.EnableScheduledDiags = enabled;
                myService.UpdatePluginPreferences(preferences);
                Assert.True(ServiceFixture.WaitFor(() => Jobs.Schedule.IsRunning == enabled));
            }
        }

        [Fact]
        public void TriggerAutoUpdateStartsTheUpdater()
        {
            string log = Path.Combine(ServiceFixture.BaseDir, "autoupdate.log");
            // Counts the existing log lines, zero when there is no log, so the wait below needs a
            // new line rather than any earlier one.
            int runs = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            myService.TriggerAutoUpdate();
            Assert.True(ServiceFixture.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length > runs));
        }

        [Fact]
        public void TheEndpointAnswersAClient()
        {
            // Calls the contract over HTTP through a WCF channel rather than Service.Instance, so
            // the version must come back through the hosted endpoint; disposing the factory closes
            // it.
            using (var factory = new ChannelFactory<IPhomePluginWCFService>(new BasicHttpBinding(), "http://localhost:8733/PhomePluginWCFService"))
            {
                Assert.Equal("1.0.0.0", factory.CreateChannel().GetVersionNumber());
            }
        }

        [Fact]
        public void FaultDetailsCarryTheirMessage()
        {
            // A client reads a fault's detail as WCF sends it, through the DataContractSerializer
            foreach (Type faultType in new[] { typeof(InvalidOMEInstallation), typeof(WCGServerUnavailable), typeof(WarrantyServiceUnavailable), typeof(CaseServiceUnavailable) })
            {
                // Each fault type is built by reflection, given a Message, written with a
                // DataContractSerializer and read back.
                object detail = Activator.CreateInstance(faultType);
                faultType.GetProperty("Message").SetValue(detail, "No console found");
                var serializer = new DataContractSerializer(faultType);
                var stream = new MemoryStream();
                serializer.WriteObject(stream, detail);
                // Rewinds the stream; reading from the end would find no object.
                stream.Position = 0;
                // GetMessage on the deserialized copy must return the text set before writing, so
                // Message survives serialization.
                Assert.Equal("No console found", faultType.GetMethod("GetMessage").Invoke(serializer.ReadObject(stream), null));
            }
        }
    }
}
