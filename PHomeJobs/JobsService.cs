using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.Jobs.PhomePluginWindowsService
{
    /// <summary>
    /// The plug-in's service with its jobs: hosts PhomePluginWCFService at the endpoint of the
    /// application's configuration and runs the jobs that the service's events ask for
    /// </summary>
    public class JobsService
    {
        #region Fields
        private ServiceHost myServiceHost;
        private Timer myInventoryTimer;
        #endregion

        #region Properties
        public InventoryJob Inventory { get; } = new InventoryJob();

        public ScheduleJob Schedule { get; } = new ScheduleJob();
        #endregion

        #region Start and stop
        /// <summary>
        /// Subscribes the service's events, opens the service, queues the saved pending diagnostics, starts the
        /// schedule and runs the inventory now and then every InventoryIntervalInMinutes
        /// </summary>
        public void Start()
        {
            PhomePluginWCFService service = PhomePluginWCFService.Instance;
            service.TriggerGetInventoryJob += OnGetInventoryJob;
            service.TriggerRunDiagnosticsJob += OnRunDiagnosticsJob;
            service.TriggerScheduledDiags += OnScheduledDiags;
            service.TriggerLogFrequency += OnLogFrequency;
            service.TriggerAutoUpdateExe += OnAutoUpdateExe;
            myServiceHost = new ServiceHost(service);
            myServiceHost.Open();

            DiagnosticThreadPoolManager.Instance.QueueSavedPendingDiagnostics();
            OnScheduledDiags(this, EventArgs.Empty);
            TimeSpan interval = TimeSpan.FromMinutes(double.Parse(ConfigurationManager.AppSettings["InventoryIntervalInMinutes"]));
            myInventoryTimer = new Timer(state => Inventory.Run(), null, TimeSpan.Zero, interval);
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Started at " + myServiceHost.Description.Endpoints[0].Address);
        }

        /// <summary>
        /// Closes the service, then unsubscribes its events and stops the jobs; diagnostics still queued are dropped
        /// </summary>
        public void Stop()
        {
            myServiceHost.Close();
            PhomePluginWCFService service = PhomePluginWCFService.Instance;
            service.TriggerGetInventoryJob -= OnGetInventoryJob;
            service.TriggerRunDiagnosticsJob -= OnRunDiagnosticsJob;
            service.TriggerScheduledDiags -= OnScheduledDiags;
            service.TriggerLogFrequency -= OnLogFrequency;
            service.TriggerAutoUpdateExe -= OnAutoUpdateExe;

            myInventoryTimer.Dispose();
            Schedule.Stop();
            DiagnosticThreadPoolManager.Instance.ClearQueue();
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Stopped");
        }
        #endregion

        #region Event handlers
        private void OnGetInventoryJob(object sender, EventArgs e)
        {
            Inventory.Run();
        }

        /// <summary>
        /// Queues a manual collection of the device
        /// </summary>
        private void OnRunDiagnosticsJob(object sender, EventArgs e)
        {
            string serviceTag = ((AssetOverviewEventArgs)e).deviceServiceTag;
            try
            {
                Asset asset = PersistenceManager.GetInstance().GetAssetForServiceTag(serviceTag);
                DiagnosticThreadPoolManager.Instance.ExecutePendingDiagnostic(serviceTag, asset.DeviceModel.DeviceType.Name, "Manual");
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("Could not queue the collection of {0}: {1}", serviceTag, ex.Message));
            }
        }

        /// <summary>
        /// Starts or stops the schedule as EnableScheduleCollection says
        /// </summary>
        private void OnScheduledDiags(object sender, EventArgs e)
        {
            if (ApplicationSettings.EnableScheduleCollection)
            {
                Schedule.Start();
            }
            else
            {
                Schedule.Stop();
            }
        }

        private void OnLogFrequency(object sender, EventArgs e)
        {
            Schedule.ReadCronString(((ModelTypeEventArgs)e).modelType);
        }

        /// <summary>
        /// Starts the updater at appSetting AutoUpdateExe
        /// </summary>
        private void OnAutoUpdateExe(object sender, EventArgs e)
        {
            try
            {
                string updater = Settings.GetFullPath(ConfigurationManager.AppSettings["AutoUpdateExe"]);
                Process.Start(new ProcessStartInfo(updater) { UseShellExecute = false }).Dispose();
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Could not start the updater: " + ex.Message);
            }
        }
        #endregion
    }
}
