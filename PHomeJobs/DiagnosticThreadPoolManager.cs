/*
 * Runs diagnostic collections one device at a time. Callers add requests to a thread-safe queue,
 * and a single background thread, started by the singleton's constructor, takes them in arrival
 * order and collects, then uploads, each device's logs. Each step is written to the stored device
 * through PersistenceManager, so DiagnosticStatus and CaseStatus show progress while the work
 * runs. Requests not yet taken can be written to an XML file and queued again later, or dropped. A
 * failed collection is logged, and the thread goes on with the next request.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService.Enums;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.Jobs.PhomePluginWindowsService
{
    /// <summary>
    /// The queue of diagnostic collections: one worker thread runs them in order. The service finds
    /// this class by reflection in PHomeJobs.dll (PersistPendingDiagnostics, ExecutePendingDiagnostics).
    /// </summary>
    public class DiagnosticThreadPoolManager
    {
        #region Fields
        private const string PENDING_DIAGNOSTICS_FILE = "PendingDiagnostics.xml";
        /// <summary>
        /// Shared by callers, who add or drop requests, and by the worker thread, which takes them.
        /// With no collection given, BlockingCollection uses a first-in, first-out queue, so
        /// requests run in the order they were added.
        /// </summary>
        private BlockingCollection<PendingDiagnostic> myQueue = new BlockingCollection<PendingDiagnostic>();
        #endregion

        /// <summary>
        /// A collection waiting in the queue
        /// </summary>
        private class PendingDiagnostic
        {
            /// <summary>
            /// Filled by ExecutePendingDiagnostic and saved as XML attributes of the same names;
            /// Collect uses only ServiceTag.
            /// </summary>
            public string ServiceTag;
            public string DiagTool;
            public string QueueType;
        }

        #region Singleton
        /// <summary>
        /// Created on first use of the class, which also starts the worker thread, so every caller
        /// shares this one queue.
        /// </summary>
        public static DiagnosticThreadPoolManager Instance { get; } = new DiagnosticThreadPoolManager();

        private DiagnosticThreadPoolManager()
        {
            // As a background thread it does not keep the process alive, so a collection still
            // running at shutdown ends with the process.
            new Thread(RunQueue) { IsBackground = true, Name = GetType().Name }.Start();
        }
        #endregion

        #region Queue
        private static string PendingDiagnosticsFile
        {
            // Settings.DataDir is read on each access rather than fixed at startup.
            get { return Path.Combine(Settings.DataDir, PENDING_DIAGNOSTICS_FILE); }
        }

        /// <summary>
        /// Queues a collection of the device
        /// </summary>
        /// <param name="serviceTag">the device's service tag</param>
        /// <param name="diagTool">the DeviceType name of the device's model</param>
        /// <param name="queueType">Manual or Scheduled</param>
        public void ExecutePendingDiagnostic(object serviceTag, object diagTool, object queueType)
        {
            // The object arguments are cast to string, so a non-string value throws
            // InvalidCastException before anything is queued. Add returns at once because the
            // queue has no bound.
            myQueue.Add(new PendingDiagnostic() { ServiceTag = (string)serviceTag, DiagTool = (string)diagTool, QueueType = (string)queueType });
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Queued a {0} collection of {1} ({2})", queueType, serviceTag, diagTool));
        }

        /// <summary>
        /// Writes the queued collections, not yet started, to PendingDiagnostics.xml in the data folder
        /// </summary>
        public void SavePendingDiagnosticsList()
        {
            // ToArray snapshots the requests still waiting; the one the worker is collecting has
            // already been taken and is not written. Save replaces any earlier file, and an empty
            // queue writes a root element with no children.
            new XDocument(new XElement("PendingDiagnostics", myQueue.ToArray().Select(pending => new XElement("PendingDiagnostic",
                new XAttribute("ServiceTag", pending.ServiceTag), new XAttribute("DiagTool", pending.DiagTool), new XAttribute("QueueType", pending.QueueType)))))
                .Save(PendingDiagnosticsFile);
        }

        /// <summary>
        /// Queues the collections that SavePendingDiagnosticsList wrote, and removes the file
        /// </summary>
        public void QueueSavedPendingDiagnostics()
        {
            if (!File.Exists(PendingDiagnosticsFile))
            {
                return;
            }
            // Each element is queued behind any request already waiting; a missing attribute casts
            // to a null string.
            foreach (XElement pending in XDocument.Load(PendingDiagnosticsFile).Root.Elements("PendingDiagnostic"))
            {
                ExecutePendingDiagnostic((string)pending.Attribute("ServiceTag"), (string)pending.Attribute("DiagTool"), (string)pending.Attribute("QueueType"));
            }
            // Reached only after every element was queued, so a failure while loading or queueing
            // leaves the file in place.
            File.Delete(PendingDiagnosticsFile);
        }

        /// <summary>
        /// Drops the queued collections, not yet started
        /// </summary>
        public void ClearQueue()
        {
            PendingDiagnostic pending;
            // TryTake returns false as soon as the queue is empty, so this loop ends instead of
            // waiting. A request the worker already took is not affected and its collection goes
            // on.
            while (myQueue.TryTake(out pending))
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Dropped the {0} collection of {1}", pending.QueueType, pending.ServiceTag));
            }
        }

        private void RunQueue()
        {
            // GetConsumingEnumerable blocks while the queue is empty and removes each request as
            // it yields it. Nothing in this class marks the queue complete, so the loop lasts as
            // long as the process.
            foreach (PendingDiagnostic pending in myQueue.GetConsumingEnumerable())
            {
                // Catching here stops one failed collection from ending the thread and every later
                // request. For example, a service tag with no stored device makes Collect throw on
                // its first status write.
                try
                {
                    Collect(pending.ServiceTag);
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("The collection of {0} failed: {1}", pending.ServiceTag, ex.Message));
                }
            }
        }
        #endregion

        #region Collection
        /// <summary>
        /// Collects the device's diagnostics with the diagnostic tool into the reports folder and
        /// uploads them to Torritix, keeping each step in the device's DiagnosticStatus and CaseStatus
        /// </summary>
        private void Collect(string serviceTag)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            Asset asset = pm.GetAssetForServiceTag(serviceTag);
            // Saved before the tool runs, so the device shows the collection in progress for its
            // whole length.
            asset.DiagnosticStatus = ProgressDetail.CollectingTheLogs.ToString();
            pm.Update(asset);

            // The name is the service tag, an underscore, local start time as yyyyMMddHHmmss, then
            // .txt. Repeated collections of one device get separate files unless they start within
            // the same second.
            string reportFile = Path.Combine(Settings.GetInstance().ReportsDir, string.Format("{0}_{1:yyyyMMddHHmmss}.txt", serviceTag, DateTime.Now));
            ProgressDetail result = DeviceValidation.Instance.RunDiagnosticTool(asset, "collect", reportFile);
            switch (result)
            {
                // ValidCredentials counts as a successful collection. LOGS_COLLECTED is saved
                // before the upload, so it stays recorded even when the upload fails.
                case ProgressDetail.ValidCredentials:
                    asset.CaseStatus = CaseStatusType.LOGS_COLLECTED.ToString();
                    pm.Update(asset);
                    if (Upload(reportFile, serviceTag))
                    {
                        // Only a successful upload moves the case on to LOGS_UPLOADED.
                        asset.DiagnosticStatus = ProgressDetail.LogsUploadedToTorritix.ToString();
                        asset.CaseStatus = CaseStatusType.LOGS_UPLOADED.ToString();
                    }
                    else
                    {
                        asset.DiagnosticStatus = ProgressDetail.FailedToUploadTheLogsToTorritix.ToString();
                    }
                    break;
                // These two outcomes are stored as they are, so the grid can tell a credential
                // problem or an unreachable device apart from other failures.
                case ProgressDetail.InvalidCredentials:
                case ProgressDetail.DeviceNotReachable:
                    asset.DiagnosticStatus = result.ToString();
                    break;
                // Every other outcome of the tool is recorded as a failed collection.
                default:
                    asset.DiagnosticStatus = ProgressDetail.FailedToCollectTheLogs.ToString();
                    break;
            }
            // This save records the outcome on every branch of the switch.
            pm.Update(asset);
            Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Collection of {0}: {1}", serviceTag, asset.DiagnosticStatus));
        }

        /// <summary>
        /// POSTs the file to appSetting UploadURL for this client and the device
        /// </summary>
        private bool Upload(string reportFile, string serviceTag)
        {
            // Both query values are percent-escaped, so a service tag "AB 12" is sent as AB%2012.
            // The UploadURL setting is used as it stands.
            string url = string.Format("{0}?clientId={1}&serviceTag={2}", ConfigurationManager.AppSettings["UploadURL"],
                Uri.EscapeDataString(Settings.GetInstance().ID), Uri.EscapeDataString(serviceTag));
            try
            {
                using (var client = new WebClient())
                {
                    // The whole report is read into memory and sent as the body. A missing file, a
                    // network error or a non-success HTTP status throws into the catch below.
                    client.UploadData(url, "POST", File.ReadAllBytes(reportFile));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure becomes false after logging, so Collect records a failed upload
                // instead of throwing.
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("Could not upload {0}: {1}", reportFile, ex.Message));
                return false;
            }
        }
        #endregion
    }
}
