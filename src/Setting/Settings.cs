using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Services.PHome.Setting
{
    /// <summary>
    /// The installation's settings. A value is read from Settings.xml in the data folder (appSetting
    /// DataDir) when the file holds it, else from the appSetting of the same name, the installed
    /// default; setting a value writes the file.
    /// </summary>
    public class Settings
    {
        #region Constants
        /// <summary>
        /// The entropy with which the plug-in encrypts what it stores
        /// </summary>
        public const string DATA01 = "PhomePlugin.Data01";
        private const string SETTINGS_FILE = "Settings.xml";
        #endregion

        private static Settings ourInstance;
        private static object ourInstanceLock = new object();
        private object myStoreLock = new object();
        private XDocument myStore;
        private string myStoreFile;

        private Settings()
        {
            myStoreFile = Path.Combine(DataDir, SETTINGS_FILE);
        }

        #region Singleton
        public static Settings GetInstance()
        {
            if (ourInstance == null)
            {
                lock (ourInstanceLock)
                {
                    if (ourInstance == null)
                    {
                        ourInstance = new Settings();
                    }
                }
            }
            return ourInstance;
        }
        #endregion

        #region Store
        /// <summary>
        /// The folder of the plug-in's data files, made if missing
        /// </summary>
        public static string DataDir
        {
            get
            {
                string dataDir = GetFullPath(ConfigurationManager.AppSettings["DataDir"] ?? "Data");
                Directory.CreateDirectory(dataDir);
                return dataDir;
            }
        }

        /// <summary>
        /// A relative path is taken from the application's base folder
        /// </summary>
        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }

        internal string GetValue(string name)
        {
            lock (myStoreLock)
            {
                XElement element = LoadStore().Root.Element(name);
                return element != null ? element.Value : ConfigurationManager.AppSettings[name];
            }
        }

        internal void SetValue(string name, string value)
        {
            lock (myStoreLock)
            {
                XDocument store = LoadStore();
                store.Root.SetElementValue(name, value ?? string.Empty);
                store.Save(myStoreFile);
            }
        }

        /// <summary>
        /// A folder setting as a full path, made if missing
        /// </summary>
        private string GetDirectory(string name)
        {
            string directory = GetFullPath(GetValue(name) ?? name);
            Directory.CreateDirectory(directory);
            return directory;
        }

        internal bool GetBool(string name)
        {
            bool value;
            return bool.TryParse(GetValue(name), out value) && value;
        }

        private XDocument LoadStore()
        {
            if (myStore == null)
            {
                myStore = File.Exists(myStoreFile) ? XDocument.Load(myStoreFile) : new XDocument(new XElement("Settings"));
            }
            return myStore;
        }
        #endregion

        #region Properties
        public string Version { get { return GetValue("Version"); } set { SetValue("Version", value); } }

        public string OMEVersion { get { return GetValue("OMEVersion"); } set { SetValue("OMEVersion", value); } }

        /// <summary>
        /// The client id that the Torritix server gave, empty until registered
        /// </summary>
        public string ID { get { return GetValue("ID") ?? string.Empty; } set { SetValue("ID", value); } }

        /// <summary>
        /// "1" until the first system credential is saved, then "0"
        /// </summary>
        public string IsFreshInstall { get { return GetValue("IsFreshInstall"); } set { SetValue("IsFreshInstall", value); } }

        public string PhoneHomeURL { get { return GetValue("PhoneHomeURL"); } set { SetValue("PhoneHomeURL", value); } }

        public string InstallDir { get { return GetValue("InstallDir") ?? AppDomain.CurrentDomain.BaseDirectory; } set { SetValue("InstallDir", value); } }

        public string LogDir { get { return GetDirectory("LogDir"); } set { SetValue("LogDir", value); } }

        public string ReportsDir { get { return GetDirectory("ReportsDir"); } set { SetValue("ReportsDir", value); } }

        public string OMEInstallDir { get { return GetValue("OMEInstallDir"); } set { SetValue("OMEInstallDir", value); } }

        public string UILanguage { get { return GetValue("UILanguage"); } set { SetValue("UILanguage", value); } }

        public string CloudAPIKey { get { return GetValue("CloudAPIKey"); } set { SetValue("CloudAPIKey", value); } }

        public bool IsPreFetching { get { return GetBool("IsPreFetching"); } set { SetValue("IsPreFetching", value.ToString()); } }

        public bool FilterPII { get { return GetBool("FilterPII"); } set { SetValue("FilterPII", value.ToString()); } }

        public bool RunDiagnostics { get { return GetBool("RunDiagnostics"); } set { SetValue("RunDiagnostics", value.ToString()); } }

        public bool CollectInventory { get { return GetBool("CollectInventory"); } set { SetValue("CollectInventory", value.ToString()); } }

        public bool MaintenanceMode { get { return GetBool("MaintenanceMode"); } set { SetValue("MaintenanceMode", value.ToString()); } }
        #endregion
    }
}
