/*
 * Keeps every record in one in-memory list, serialized whole as a List<object> with object
 * references preserved, so mappers and devices point at the same model, group and contact
 * instances after a reload. Public members take myLock, and every change rewrites the whole file
 * through a temporary file. Lookups scan the list by type. Returned records are the stored objects
 * themselves, except cloud UI tabs, so a caller edits one and passes it to Update to persist it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Objects.Serviceable;
using Torritix.Services.PHome.Setting;
using Torritix.Services.Ph.Ome.ConnectorManager;

namespace Torritix.Services.Ph.Ome.Persistence
{
    /// <summary>
    /// The plug-in's database: every record in one object graph, kept in PhomeData.xml in the data
    /// folder with its references, so that a mapper holds the records it joins. Loaded at first use,
    /// seeded when the file is absent, written after every change.
    /// </summary>
    public class PersistenceManager
    {
        #region Fields
        private const string DATA_FILE = "PhomeData.xml";
        /// <summary>
        /// In cron form, minute 0 of hour 0 on day 1 of every month; each seeded model gets its own
        /// policy with this value.
        /// </summary>
        private const string DEFAULT_CRON_STRING = "0 0 1 * *";
        private static PersistenceManager ourInstance;
        private static object ourInstanceLock = new object();
        /// <summary>
        /// The serializer's known types. Any record type added to the list must be named here, or
        /// writing or reading the file fails.
        /// </summary>
        private static Type[] ourRecordTypes = new Type[]
        {
            typeof(AssetOverview), typeof(Asset), typeof(DeviceType), typeof(DeviceModel), typeof(Credential), typeof(SchedulePolicy),
            typeof(DeviceProperties), typeof(DeviceModelPropertiesMapper), typeof(AssetPropertiesMapper), typeof(GroupInformation),
            typeof(GroupAssetMapper), typeof(GroupContactMapper), typeof(GroupCredentialMapper), typeof(ContactInformation),
            typeof(ShippingAddressDetails), typeof(CloudUITabs), typeof(CollectionToolErrorCode), typeof(ConnectivityResult)
        };
        /// <summary>
        /// Guards myRecords and every write of the file.
        /// </summary>
        private object myLock = new object();
        /// <summary>
        /// Records of all types in insertion order, so FirstOrDefault lookups return the earliest
        /// stored match.
        /// </summary>
        private List<object> myRecords;
        private string myDataFile;
        #endregion

        #region Singleton
        /// <summary>
        /// Runs once, inside GetInstance's lock. If reading the file throws, the exception reaches
        /// the caller and ourInstance stays null, so the next call tries again.
        /// </summary>
        private PersistenceManager()
        {
            myDataFile = Path.Combine(Settings.DataDir, DATA_FILE);
            if (File.Exists(myDataFile))
            {
                using (XmlReader reader = XmlReader.Create(myDataFile))
                {
                    myRecords = (List<object>)CreateSerializer().ReadObject(reader);
                }
            }
            else
            {
                myRecords = new List<object>();
                // Seeding happens only when the file is absent, so later changes to Seed never
                // reach an existing data file; saving at once makes the next start load instead of
                // seed.
                Seed();
                Save();
            }
        }

        public static PersistenceManager GetInstance()
        {
            if (ourInstance == null)
            {
                lock (ourInstanceLock)
                {
                    if (ourInstance == null)
                    {
                        ourInstance = new PersistenceManager();
                    }
                }
            }
            return ourInstance;
        }
        #endregion

        #region Store
        private static DataContractSerializer CreateSerializer()
        {
            // Arguments: no cap on graph size, extension data kept, and preserveObjectReferences
            // true. Each object is written once with an id and referenced elsewhere, so ==
            // comparisons between records still hold after loading.
            return new DataContractSerializer(typeof(List<object>), ourRecordTypes, int.MaxValue, false, true, null);
        }

        private void Save()
        {
            // Writing to a temporary file and then swapping it in means a failure during the write
            // leaves the previous data file intact. Every caller holds myLock or runs in
            // construction.
            string tempFile = myDataFile + ".tmp";
            using (XmlWriter writer = XmlWriter.Create(tempFile, new XmlWriterSettings() { Indent = true }))
            {
                CreateSerializer().WriteObject(writer, myRecords);
            }
            if (File.Exists(myDataFile))
            {
                File.Replace(tempFile, myDataFile, null);
            }
            else
            {
                File.Move(tempFile, myDataFile);
            }
        }

        private IEnumerable<T> All<T>()
        {
            // Not locked and lazy. Callers hold myLock and materialize the result with ToList
            // before removing records, since changing the list during enumeration throws.
            return myRecords.OfType<T>();
        }

        private void Seed()
        {
            // Id 1 is relied on by GetDefaultGroup, by the inventory's group step and by
            // EmailManager.
            myRecords.Add(new GroupInformation() { GroupId = 1, Name = "Default", Description = "Default group" });

            var deviceTypes = new Dictionary<string, DeviceType>();
            foreach (var name in new[] { "Server", "Storage", "Networking", "Chassis" })
            {
                deviceTypes[name] = new DeviceType() { Name = name, Description = name };
                myRecords.Add(deviceTypes[name]);
            }

            // Each model is named after its CredentialType, for example CredentialType.Linux gives
            // model Linux under the shared Server type. The inventory finds models by these names.
            var modelTypes = new Dictionary<CredentialType, string>()
            {
                { CredentialType.Windows, "Server" }, { CredentialType.Linux, "Server" }, { CredentialType.VMWare, "Server" }, { CredentialType.IDrac7, "Server" },
                { CredentialType.EqualLogic, "Storage" }, { CredentialType.Compellent, "Storage" }, { CredentialType.MDSeries, "Storage" },
                { CredentialType.TorritixNetworking, "Networking" }, { CredentialType.CMCChassis, "Chassis" }
            };
            foreach (var modelType in modelTypes)
            {
                var schedulePolicy = new SchedulePolicy() { CronString = DEFAULT_CRON_STRING };
                myRecords.Add(schedulePolicy);
                myRecords.Add(new DeviceModel() { Name = modelType.Key.ToString(), DeviceType = deviceTypes[modelType.Value], SchedulePolicy = schedulePolicy });
            }

            foreach (ProgressDetail progressDetail in Enum.GetValues(typeof(ProgressDetail)))
            {
                // One error code per ProgressDetail value, keyed by the value's name and mapped to
                // its grid status.
                myRecords.Add(new CollectionToolErrorCode() { ErrorCode = progressDetail.ToString(), ErrorStatus = GetErrorStatus(progressDetail) });
            }

            var encryption = PHomeEncryption.getInstance(Settings.DATA01);
            // Entries are split on semicolons, empty ones dropped and each trimmed. For example,
            // "a; b;" gives tab 1 for a and tab 2 for b; a missing setting gives no tabs. Each URL
            // is stored encrypted with the entropy from Settings.DATA01.
            string[] tabUrls = (ConfigurationManager.AppSettings["CloudUITabUrls"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int tabOrder = 0; tabOrder < tabUrls.Length; tabOrder++)
            {
                myRecords.Add(new CloudUITabs() { TabOrder = tabOrder + 1, TabUrl = encryption.GetEncryptedString(tabUrls[tabOrder].Trim()) });
            }
        }

        /// <summary>
        /// What the device grid shows for a diagnostic status
        /// </summary>
        private static string GetErrorStatus(ProgressDetail progressDetail)
        {
            switch (progressDetail)
            {
                case ProgressDetail.ValidCredentials:
                case ProgressDetail.LogsUploadedToTorritix:
                    return "Success";
                case ProgressDetail.ValidatingCredentials:
                case ProgressDetail.CollectingTheLogs:
                    return "InProgress";
                case ProgressDetail.NoLogsAndCaseIsNotCreatedYet:
                    return "Warning";
                // Any value not listed, such as InvalidCredentials or FailedToCollectTheLogs,
                // shows as Error.
                default:
                    return "Error";
            }
        }
        #endregion

        #region Records
        /// <summary>
        /// Every stored record of type T; the cloud UI tabs as copies, which their callers decrypt
        /// </summary>
        public List<T> Get<T>()
        {
            lock (myLock)
            {
                // Tabs are copied so that a caller decrypting TabUrl in place does not change the
                // stored ciphertext. Other types return the live records in a new list.
                if (typeof(T) == typeof(CloudUITabs))
                {
                    return All<CloudUITabs>().Select(tab => new CloudUITabs() { TabOrder = tab.TabOrder, TabUrl = tab.TabUrl }).Cast<T>().ToList();
                }
                return All<T>().ToList();
            }
        }

        /// <summary>
        /// Stores a new record, giving it the next id where it has one, or keeps a changed one
        /// </summary>
        public T Update<T>(T record)
        {
            if (record == null)
            {
                // A null record is returned without saving.
                return record;
            }
            lock (myLock)
            {
                // A record fetched from this store is the stored object itself, so it is found
                // here and only saved again. That is how field edits are persisted.
                if (!myRecords.Contains(record))
                {
                    var asset = record as Asset;
                    if (asset != null && asset.AssetID == 0)
                    {
                        // The next id is the highest stored plus one. For ids 1, 2 and 5 the new
                        // one gets 6; with no devices it gets 1. After the highest id is deleted,
                        // its number can be given out again.
                        asset.AssetID = All<Asset>().Select(item => item.AssetID).DefaultIfEmpty(0).Max() + 1;
                    }
                    var group = record as GroupInformation;
                    if (group != null && group.GroupId == 0)
                    {
                        group.GroupId = All<GroupInformation>().Select(item => item.GroupId).DefaultIfEmpty(0).Max() + 1;
                    }
                    var property = record as DeviceProperties;
                    if (property != null && property.DevicePropertyID == 0)
                    {
                        property.DevicePropertyID = All<DeviceProperties>().Select(item => item.DevicePropertyID).DefaultIfEmpty(0).Max() + 1;
                    }
                    myRecords.Add(record);
                }
                // Saved on every call, changed or not, so edits made to an already stored object
                // reach the file.
                Save();
                return record;
            }
        }

        public void Delete<T>(T record)
        {
            lock (myLock)
            {
                // Only the record itself is removed, and the file is written only when it was
                // present. Records it references and mappers that point to it stay.
                if (record != null && myRecords.Remove(record))
                {
                    Save();
                }
            }
        }
        #endregion

        #region Groups and contacts
        public GroupInformation GetDefaultGroup()
        {
            return GetGroupInformationByGroupId(1);
        }

        public GroupInformation GetGroupInformationByGroupId(int groupId)
        {
            lock (myLock)
            {
                // The int parameter is compared with the long id.
                return All<GroupInformation>().FirstOrDefault(group => group.GroupId == groupId);
            }
        }

        public bool IsDuplicateGroupName(string groupName)
        {
            lock (myLock)
            {
                // Ignores case, so "default" counts as a duplicate of the seeded Default group.
                return All<GroupInformation>().Any(group => string.Equals(group.Name, groupName, StringComparison.OrdinalIgnoreCase));
            }
        }

        private GroupContactMapper FindContactMapper(UserType userType, long groupId)
        {
            // Caller holds myLock; returns the first mapper for that group and user type.
            return All<GroupContactMapper>().FirstOrDefault(mapper => mapper.GroupId != null && mapper.GroupId.GroupId == groupId && mapper.UserType == userType);
        }

        public ContactInformation GetDefaultContact(UserType userType, long groupId)
        {
            lock (myLock)
            {
                var mapper = FindContactMapper(userType, groupId);
                return mapper == null ? null : mapper.ContactInformation;
            }
        }

        public bool IsDefaultGroupContactPresent(UserType userType, long groupId)
        {
            return GetDefaultContact(userType, groupId) != null;
        }

        public ShippingAddressDetails GetDefaultAddress(long groupId)
        {
            lock (myLock)
            {
                // The first non-null shipping address among the group's contact mappers.
                return All<GroupContactMapper>().Where(mapper => mapper.GroupId != null && mapper.GroupId.GroupId == groupId)
                    .Select(mapper => mapper.ShippingAddress).FirstOrDefault(address => address != null);
            }
        }

        public List<GroupContactMapper> FindAllContactsForGroup(string groupId)
        {
            lock (myLock)
            {
                // The string is compared with the id's ToString, so "01" does not match group 1.
                // Other string-id lookups below work the same way.
                return All<GroupContactMapper>().Where(mapper => mapper.GroupId != null && mapper.GroupId.GroupId.ToString() == groupId).ToList();
            }
        }

        /// <summary>
        /// Removes the group's contact and credential mappers with what they hold
        /// </summary>
        public void DeleteGroupDetailsCascade(string groupId)
        {
            lock (myLock)
            {
                // FindAllContactsForGroup takes myLock again, which the same thread may do, and
                // returns a list, so records can be removed while looping.
                foreach (var mapper in FindAllContactsForGroup(groupId))
                {
                    myRecords.Remove(mapper);
                    myRecords.Remove(mapper.ContactInformation);
                    if (mapper.ShippingAddress != null)
                    {
                        myRecords.Remove(mapper.ShippingAddress);
                    }
                }
                // Removes each credential mapper with its credential and property. The group
                // record, its device mappers and the device models stay.
                foreach (var mapper in All<GroupCredentialMapper>().Where(item => item.GroupId != null && item.GroupId.GroupId.ToString() == groupId).ToList())
                {
                    myRecords.Remove(mapper);
                    if (mapper.Credential != null)
                    {
                        myRecords.Remove(mapper.Credential);
                    }
                    if (mapper.DeviceProperty != null)
                    {
                        myRecords.Remove(mapper.DeviceProperty);
                    }
                }
                Save();
            }
        }
        #endregion

        #region Devices
        public Asset GetAssetForServiceTag(string serviceTag)
        {
            lock (myLock)
            {
                // Exact, case-sensitive match; null when no device has the tag.
                return All<Asset>().FirstOrDefault(asset => asset.ServiceTag == serviceTag);
            }
        }

        private Asset FindAsset(string assetId)
        {
            // Caller holds myLock.
            return All<Asset>().FirstOrDefault(asset => asset.AssetID.ToString() == assetId);
        }

        public List<Asset> GetAssetsForGroup(string groupId)
        {
            lock (myLock)
            {
                return All<GroupAssetMapper>().Where(mapper => mapper.Group != null && mapper.Asset != null && mapper.Group.GroupId.ToString() == groupId)
                    .Select(mapper => mapper.Asset).ToList();
            }
        }

        /// <summary>
        /// Moves each of the devices to the group: a device is in one group
        /// </summary>
        public void UpdateGroupAssetMapper(string groupId, string[] assetIds)
        {
            // Nothing to move, so nothing is saved.
            if (assetIds == null || assetIds.Length == 0)
            {
                return;
            }
            lock (myLock)
            {
                // First throws when no group has that id, before any mapper changes.
                GroupInformation group = All<GroupInformation>().First(item => item.GroupId.ToString() == groupId);
                foreach (var assetId in assetIds)
                {
                    Asset asset = FindAsset(assetId);
                    if (asset == null)
                    {
                        // Unknown asset ids are skipped without error.
                        continue;
                    }
                    // An existing mapper is moved to the new group rather than a second one being
                    // added, so a device belongs to one group only.
                    GroupAssetMapper mapper = FindGroupAssetPropertyMapper(assetId);
                    if (mapper == null)
                    {
                        mapper = new GroupAssetMapper() { Asset = asset };
                        myRecords.Add(mapper);
                    }
                    mapper.Group = group;
                }
                Save();
            }
        }

        public GroupAssetMapper FindGroupAssetPropertyMapper(string assetId)
        {
            lock (myLock)
            {
                return All<GroupAssetMapper>().FirstOrDefault(mapper => mapper.Asset != null && mapper.Asset.AssetID.ToString() == assetId);
            }
        }

        /// <summary>
        /// Stored devices without a console id get the console's, matched by service tag
        /// </summary>
        public void UpdateDevicesWithNullDeviceId(List<PhoneHomeAssetsResult> assets)
        {
            lock (myLock)
            {
                // Only devices with no DeviceId are touched, matched by exact service tag; the
                // file is written even when nothing changed.
                foreach (var asset in All<Asset>().Where(item => item.DeviceId == null))
                {
                    var consoleAsset = assets.Find(item => item.ServiceTag == asset.ServiceTag);
                    if (consoleAsset != null)
                    {
                        asset.DeviceId = consoleAsset.DeviceId;
                    }
                }
                Save();
            }
        }

        /// <summary>
        /// The device grid's rows, of all devices for group 0, else of that group's; the caller pages them
        /// </summary>
        public List<MyAssetOverview> GetFilteredSortedAssets(int skip, int take, int page, int pageSize, long groupId)
        {
            lock (myLock)
            {
                var rows = new List<MyAssetOverview>();
                // Rows are in AssetID order. Group 0 returns every device, including ungrouped
                // ones shown with GroupId 0 and an empty Name.
                foreach (var asset in All<Asset>().OrderBy(item => item.AssetID))
                {
                    GroupInformation group = All<GroupAssetMapper>().Where(mapper => mapper.Asset == asset).Select(mapper => mapper.Group).FirstOrDefault();
                    // For a non-zero group, a device with no group mapper, or one in another
                    // group, is left out.
                    if (groupId != 0 && (group == null || group.GroupId != groupId))
                    {
                        continue;
                    }
                    rows.Add(new MyAssetOverview()
                    {
                        AssetId = asset.AssetID,
                        IPAddress = asset.IPAddress,
                        DeviceType = asset.DeviceType,
                        DeviceTypeDescription = asset.DeviceTypeDescription,
                        Model = asset.Model,
                        ServiceTag = asset.ServiceTag,
                        DiagnosticStatus = asset.DiagnosticStatus,
                        GroupId = group == null ? 0 : group.GroupId,
                        Name = group == null ? string.Empty : group.Name,
                        CredentialTypeName = asset.DeviceModel == null ? null : asset.DeviceModel.Name
                    });
                }
                return rows;
            }
        }

        /// <summary>
        /// The devices whose model is of the given device type
        /// </summary>
        public List<AssetOverview> GetAssetForDiagsTool(string toolType)
        {
            lock (myLock)
            {
                // Returns the stored devices whose model belongs to the named device type, for
                // example "Server" for every server model.
                return All<Asset>().Where(asset => asset.DeviceModel != null && asset.DeviceModel.DeviceType != null && asset.DeviceModel.DeviceType.Name == toolType)
                    .Cast<AssetOverview>().ToList();
            }
        }

        public CollectionToolErrorCode GetCollectionValidationStatus(string diagnosticStatus)
        {
            lock (myLock)
            {
                // Matches the stored error code to the device's DiagnosticStatus string.
                return All<CollectionToolErrorCode>().FirstOrDefault(errorCode => errorCode.ErrorCode == diagnosticStatus);
            }
        }

        /// <summary>
        /// The device's collection status and diagnostic error code, as the device grid shows them
        /// </summary>
        public Dictionary<string, string> GetCollectionStatus(string serviceTag)
        {
            var result = new Dictionary<string, string>();
            Asset asset = GetAssetForServiceTag(serviceTag);
            // An unknown service tag returns an empty dictionary.
            if (asset != null)
            {
                CollectionToolErrorCode error = GetCollectionValidationStatus(asset.DiagnosticStatus);
                // A status with no error code, such as a null DiagnosticStatus, gives Error and
                // FoundErrorWhileGettingCollectionStatus. A status of ValidCredentials gives
                // Success and ValidCredentials.
                result["CollectionStatus"] = error != null ? error.ErrorStatus : "Error";
                result["DiagnosticErrorCode"] = error != null ? asset.DiagnosticStatus : ProgressDetail.FoundErrorWhileGettingCollectionStatus.ToString();
            }
            return result;
        }
        #endregion

        #region Models, credentials and properties
        public DeviceModel FindDevicModelByName(string name)
        {
            lock (myLock)
            {
                // Ignores case, so "linux" finds the seeded Linux model.
                return All<DeviceModel>().FirstOrDefault(model => string.Equals(model.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public DeviceProperties GetDeviceModelProperty(DeviceModel deviceModel, string name)
        {
            lock (myLock)
            {
                // The model is compared as the same stored object; the first property with the
                // name wins.
                return All<DeviceModelPropertiesMapper>().Where(mapper => mapper.DeviceModel == deviceModel && mapper.DeviceProperty != null && mapper.DeviceProperty.Name == name)
                    .Select(mapper => mapper.DeviceProperty).FirstOrDefault();
            }
        }

        public DeviceModelPropertiesMapper FindDevicePropertyMapper(string modelName)
        {
            lock (myLock)
            {
                return All<DeviceModelPropertiesMapper>().FirstOrDefault(mapper => mapper.DeviceModel != null && mapper.DeviceModel.Name == modelName);
            }
        }

        public DeviceProperties GetAssetProperty(Asset asset, string name)
        {
            lock (myLock)
            {
                return All<AssetPropertiesMapper>().Where(mapper => mapper.Asset == asset && mapper.DeviceProperty != null && mapper.DeviceProperty.Name == name)
                    .Select(mapper => mapper.DeviceProperty).FirstOrDefault();
            }
        }

        public AssetPropertiesMapper FindAssetPropertyMapper(string assetId)
        {
            lock (myLock)
            {
                return All<AssetPropertiesMapper>().FirstOrDefault(mapper => mapper.Asset != null && mapper.Asset.AssetID.ToString() == assetId);
            }
        }

        public DeviceProperties FindDeviceProperty(string name, string devicePropertyId)
        {
            lock (myLock)
            {
                // Both the name and the id's string form must match.
                return All<DeviceProperties>().FirstOrDefault(property => property.Name == name && property.DevicePropertyID.ToString() == devicePropertyId);
            }
        }

        /// <summary>
        /// The model's devices lose their own credentials and properties, so they use the model's again
        /// </summary>
        public string DeleteCustomCredentials(DeviceModel deviceModel)
        {
            lock (myLock)
            {
                // All devices whose model is this very model instance.
                return DeleteCustomCredentials(All<Asset>().Where(asset => asset.DeviceModel == deviceModel).ToList());
            }
        }

        public string DeleteCustomCredentials(Asset asset)
        {
            lock (myLock)
            {
                return DeleteCustomCredentials(new List<Asset>() { asset });
            }
        }

        private string DeleteCustomCredentials(List<Asset> assets)
        {
            // Caller holds myLock. Returns an empty string on success, or the exception's message
            // after logging it.
            try
            {
                foreach (var asset in assets)
                {
                    if (asset.Credentials != null)
                    {
                        myRecords.Remove(asset.Credentials);
                        asset.Credentials = null;
                    }
                    // Listed first so the mappers can be removed while looping; each mapper's
                    // property goes with it.
                    foreach (var mapper in All<AssetPropertiesMapper>().Where(item => item.Asset == asset).ToList())
                    {
                        myRecords.Remove(mapper);
                        myRecords.Remove(mapper.DeviceProperty);
                    }
                }
                Save();
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, "Could not delete custom credentials: " + ex.Message);
                return ex.Message;
            }
        }

        public List<DeviceModel> GetDeviceModelForAssetIdList(string[] assetIds)
        {
            lock (myLock)
            {
                // Null ids give an empty list; unknown ids and devices without a model are
                // skipped, and Distinct collapses a model shared by several devices.
                return (assetIds ?? new string[0]).Select(FindAsset).Where(asset => asset != null && asset.DeviceModel != null)
                    .Select(asset => asset.DeviceModel).Distinct().ToList();
            }
        }

        public List<DeviceModel> GetAllDeviceModelForGroup(string groupId)
        {
            // The lock is taken inside GetAssetsForGroup.
            return GetAssetsForGroup(groupId).Where(asset => asset.DeviceModel != null).Select(asset => asset.DeviceModel).Distinct().ToList();
        }

        public GroupCredentialMapper GetGroupCredentailsByDeviceModel(string groupId, string modelName)
        {
            lock (myLock)
            {
                // Both the group id and the model's name must match.
                return All<GroupCredentialMapper>().FirstOrDefault(mapper => mapper.GroupId != null && mapper.Name != null
                    && mapper.GroupId.GroupId.ToString() == groupId && mapper.Name.Name == modelName);
            }
        }

        public List<Asset> GetAssetsInGroupForDeviceModel(string groupId, string modelName)
        {
            // The devices of the group whose model has this exact name.
            return GetAssetsForGroup(groupId).Where(asset => asset.DeviceModel != null && asset.DeviceModel.Name == modelName).ToList();
        }
        #endregion
    }
}
