using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NCrontab;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;

namespace Torritix.Services.PHome.Jobs.PhomePluginWindowsService
{
    /// <summary>
    /// The scheduled collections: each minute, every device model whose crontab has come due since
    /// the last tick queues a "Scheduled" collection of each of its devices
    /// </summary>
    public class ScheduleJob
    {
        #region Fields
        private static readonly TimeSpan ourTickInterval = TimeSpan.FromMinutes(1);
        private object myLock = new object();
        private Timer myTimer;
        private DateTime myLastTick;
        /// <summary>
        /// The CronString of each device model, by the model's name
        /// </summary>
        private Dictionary<string, string> myCronStrings = new Dictionary<string, string>();
        #endregion

        #region Properties
        public bool IsRunning
        {
            get { lock (myLock) { return myTimer != null; } }
        }

        /// <summary>
        /// The CronString the schedule holds for the device model, null for none
        /// </summary>
        public string GetCronString(string modelName)
        {
            lock (myLock)
            {
                string cronString;
                return myCronStrings.TryGetValue(modelName, out cronString) ? cronString : null;
            }
        }
        #endregion

        #region Start and stop
        /// <summary>
        /// Reads every model's CronString and ticks each minute from now on; no change when running
        /// </summary>
        public void Start()
        {
            lock (myLock)
            {
                if (myTimer != null)
                {
                    return;
                }
                foreach (DeviceModel deviceModel in PersistenceManager.GetInstance().Get<DeviceModel>())
                {
                    myCronStrings[deviceModel.Name] = deviceModel.SchedulePolicy.CronString;
                }
                myLastTick = DateTime.Now;
                myTimer = new Timer(Tick, null, ourTickInterval, ourTickInterval);
            }
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Schedule started");
        }

        public void Stop()
        {
            lock (myLock)
            {
                if (myTimer == null)
                {
                    return;
                }
                myTimer.Dispose();
                myTimer = null;
            }
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Schedule stopped");
        }

        /// <summary>
        /// Rereads the device model's CronString
        /// </summary>
        public void ReadCronString(string modelName)
        {
            DeviceModel deviceModel = PersistenceManager.GetInstance().FindDevicModelByName(modelName);
            lock (myLock)
            {
                myCronStrings[modelName] = deviceModel.SchedulePolicy.CronString;
            }
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Schedule of {0}: {1}", modelName, deviceModel.SchedulePolicy.CronString));
        }
        #endregion

        #region Tick
        /// <summary>
        /// Queues the collections of the models that came due since the last tick
        /// </summary>
        private void Tick(object state)
        {
            DateTime now = DateTime.Now;
            List<KeyValuePair<string, string>> cronStrings;
            DateTime lastTick;
            lock (myLock)
            {
                cronStrings = myCronStrings.ToList();
                lastTick = myLastTick;
                myLastTick = now;
            }
            foreach (var modelCronString in cronStrings)
            {
                try
                {
                    CrontabSchedule schedule = CrontabSchedule.TryParse(modelCronString.Value);
                    if (schedule == null || schedule.GetNextOccurrence(lastTick) > now)
                    {
                        continue;
                    }
                    foreach (Asset asset in PersistenceManager.GetInstance().Get<Asset>().Where(item => item.DeviceModel != null && item.DeviceModel.Name == modelCronString.Key))
                    {
                        DiagnosticThreadPoolManager.Instance.ExecutePendingDiagnostic(asset.ServiceTag, asset.DeviceModel.DeviceType.Name, "Scheduled");
                    }
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("Scheduled collection of {0} failed: {1}", modelCronString.Key, ex.Message));
                }
            }
        }
        #endregion
    }
}
