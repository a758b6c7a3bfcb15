/*
 * Brings the stored devices in line with the console. It reads the console's devices, keeps those
 * whose type the device filter supports, and stores each one through PersistenceManager: a device
 * already stored under the same service tag is updated, and the rest are created. New devices get
 * a warranty status, a model chosen from the console's data and membership of the default group,
 * then one credential check for the whole batch. Progress counters on the WCF service are reset
 * and advanced as devices are stored, and Settings.IsPreFetching is true for the length of a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneHomeCapability;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.ConnectorManager;
using Torritix.Services.Ph.Ome.DeviceFiltering;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.Ph.Ome.PhomePluginWCFService.Enums;
using Torritix.Services.PHome.ETorritixAPIManager;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.Jobs.PhomePluginWindowsService
{
    /// <summary>
    /// The inventory: stores the console's devices of the supported types, and gives the new ones
    /// their warranty, the default group and a validation of their credentials
    /// </summary>
    public class InventoryJob
    {
        /// <summary>
        /// Serializes Run on this instance, so two runs never store devices or move the progress
        /// counters at the same time.
        /// </summary>
        private object myRunLock = new object();

        /// <summary>
        /// Runs the inventory, one at a time; skipped while Settings.CollectInventory is false
        /// </summary>
        public void Run()
        {
            Settings settings = Settings.GetInstance();
            lock (myRunLock)
            {
                // Checked inside the lock, so a run that waited behind another sees the setting as
                // it is when its turn comes.
                if (!settings.CollectInventory)
                {
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, "Inventory is disabled");
                    return;
                }
                try
                {
                    // Cleared in the finally block below, so it is reset even when the run fails.
                    settings.IsPreFetching = true;
                    // Both counters start at zero. TotalAssets is set once the devices are
                    // filtered, and QueriedAssets rises by one per stored device.
                    PhomePluginWCFService.QueriedAssets = 0;
                    PhomePluginWCFService.TotalAssets = 0;
                    // The DeviceType match uses List.Contains, so it is case-sensitive.
                    List<string> deviceTypes = DeviceFilter.Instance.DeviceTypes;
                    List<PhoneHomeAssetsResult> consoleAssets = ConsoleConnector.Connector.GetPhoneHomeAssets()
                        .Where(consoleAsset => deviceTypes.Contains(consoleAsset.DeviceType)).ToList();
                    PhomePluginWCFService.TotalAssets = consoleAssets.Count;

                    var newAssets = new List<Asset>();
                    foreach (PhoneHomeAssetsResult consoleAsset in consoleAssets)
                    {
                        // StoreAsset returns the device only when it was created just now, so only
                        // new devices are collected for validation.
                        Asset asset = StoreAsset(consoleAsset);
                        if (asset != null)
                        {
                            newAssets.Add(asset);
                        }
                        PhomePluginWCFService.QueriedAssets++;
                    }
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Info, string.Format("Inventory: {0} devices, {1} new", consoleAssets.Count, newAssets.Count));
                    // Devices already stored are not validated again, and an empty batch skips the
                    // call.
                    if (newAssets.Count > 0)
                    {
                        DeviceValidation.Instance.ValidateNewAddedDevices(newAssets);
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops the run where it is. Devices stored before it stay stored,
                    // and the new ones among them are not validated in this run.
                    Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Inventory failed: " + ex.Message);
                }
                finally
                {
                    settings.IsPreFetching = false;
                }
            }
        }

        /// <summary>
        /// Stores the console's device in place of the stored one with its service tag, or as a new
        /// device of the default group
        /// </summary>
        /// <returns>the device when it is new, else null</returns>
        private static Asset StoreAsset(PhoneHomeAssetsResult consoleAsset)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            // Matched by exact service tag. An existing device is updated in place and keeps its
            // id, group, case status and warranty.
            Asset asset = pm.GetAssetForServiceTag(consoleAsset.ServiceTag);
            bool isNew = asset == null;
            if (isNew)
            {
                // The warranty is fetched only here, so the inventory never fetches it again for a
                // stored device.
                asset = new Asset()
                {
                    ServiceTag = consoleAsset.ServiceTag,
                    CaseStatus = CaseStatusType.PROACTIVE.ToString(),
                    WarrantyStatus = AlertManager.Instance.GetEntitlement(consoleAsset.ServiceTag)
                };
            }
            // GetModelName returns a CredentialType whose name is also the name of a model seeded
            // by PersistenceManager, and the name match ignores case.
            DeviceModel deviceModel = pm.FindDevicModelByName(GetModelName(consoleAsset).ToString());
            asset.DeviceId = consoleAsset.DeviceId;
            // The console's device name is what is stored as the device's address.
            asset.IPAddress = consoleAsset.DeviceName;
            asset.Model = consoleAsset.Model;
            asset.DeviceModel = deviceModel;
            asset.DeviceType = deviceModel.DeviceType.Name;
            asset.DeviceTypeDescription = deviceModel.DeviceType.Description;
            // For a new device this stores it and assigns the next AssetID. The group step below
            // looks the device up by that id, so this order is required.
            pm.Update(asset);
            if (!isNew)
            {
                return null;
            }
            // Puts the new device in the default group, id 1.
            pm.UpdateGroupAssetMapper("1", new[] { asset.AssetID.ToString() });
            return asset;
        }

        /// <summary>
        /// The device model of a console device: an iDRAC; a server by its OS; a storage array by its model
        /// </summary>
        private static CredentialType GetModelName(PhoneHomeAssetsResult consoleAsset)
        {
            // A device flagged isIDrac maps to IDrac7 whatever its DeviceType.
            if (consoleAsset.isIDrac)
            {
                return CredentialType.IDrac7;
            }
            switch (consoleAsset.DeviceType)
            {
                // For a server the OS prefix decides, ignoring case. An OS matching neither
                // prefix, or a null OS, maps to Linux.
                case "Server":
                    if (StartsWith(consoleAsset.OS, "Windows"))
                    {
                        return CredentialType.Windows;
                    }
                    return StartsWith(consoleAsset.OS, "ESX") ? CredentialType.VMWare : CredentialType.Linux;
                // For storage a substring of the model decides, ignoring case. A model with
                // neither substring, or none at all, maps to MDSeries.
                case "Storage":
                    if (Contains(consoleAsset.Model, "EqualLogic"))
                    {
                        return CredentialType.EqualLogic;
                    }
                    return Contains(consoleAsset.Model, "Compellent") ? CredentialType.Compellent : CredentialType.MDSeries;
                case "Networking":
                    return CredentialType.TorritixNetworking;
                default: // Chassis, the last of the supported types
                    return CredentialType.CMCChassis;
            }
        }

        /// <summary>
        /// Both helpers treat a null value as no match and compare ordinally ignoring case, so
        /// "windows server" starts with "Windows".
        /// </summary>
        private static bool StartsWith(string value, string start)
        {
            return value != null && value.StartsWith(start, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Contains(string value, string part)
        {
            return value != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
