/*
 * Exposes the settings the plug-in's pages edit as static properties over named entries in the
 * shared Settings store held in ourSettings. Strings pass through unchanged. Booleans are written
 * with bool.ToString and read back through GetBool. The three passwords go through GetSecure and
 * SetSecure, which use the PHomeEncryption instance for Settings.DATA01 to encrypt on the way in
 * and decrypt on the way out, and hand callers a read-only SecureString. No value is held in this
 * class itself: every getter asks the store and every setter writes to it at once.
 */
using System.Security;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.SharedLibrary;

namespace Torritix.Services.PHome.Setting
{
    /// <summary>
    /// The settings that the plug-in's pages edit, kept in the same store as Settings, each under
    /// its own name. Passwords are stored encrypted.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// Taken once, when the type is first used, and shared by every property below.
        /// </summary>
        private static Settings ourSettings = Settings.GetInstance();

        #region Helpers
        /// <summary>
        /// Reads the cipher text stored under name and returns it decrypted, wrapped by
        /// CreateSecureString, so callers always get a read-only SecureString.
        /// </summary>
        private static SecureString GetSecure(string name)
        {
            string value = ourSettings.GetValue(name);
            // A null or empty stored value skips decryption and gives an empty SecureString, so a
            // password that was never set reads as empty instead of reaching GetDecryptedString.
            return (string.IsNullOrEmpty(value) ? string.Empty : PHomeEncryption.getInstance(Settings.DATA01).GetDecryptedString(value)).CreateSecureString();
        }

        /// <summary>
        /// Flattens value to plain text with ConvertSecureStringToString, encrypts it and stores
        /// the result under name. A null value reaches the encryption as an empty string rather
        /// than leaving the entry untouched.
        /// </summary>
        private static void SetSecure(string name, SecureString value)
        {
            ourSettings.SetValue(name, PHomeEncryption.getInstance(Settings.DATA01).GetEncryptedString(value.ConvertSecureStringToString()));
        }
        #endregion

        #region Contact
        /// <summary>
        /// The string literal, not the property name, picks the stored entry, so changing a literal
        /// loses any value already saved under the old key.
        /// </summary>
        public static string CompanyName { get { return ourSettings.GetValue("CompanyName"); } set { ourSettings.SetValue("CompanyName", value); } }

        public static string Country { get { return ourSettings.GetValue("Country"); } set { ourSettings.SetValue("Country", value); } }

        public static string PreferredLanguage { get { return ourSettings.GetValue("PreferredLanguage"); } set { ourSettings.SetValue("PreferredLanguage", value); } }
        #endregion

        #region System credentials
        public static string UserName { get { return ourSettings.GetValue("UserName"); } set { ourSettings.SetValue("UserName", value); } }

        /// <summary>
        /// Set and read through the encrypting helpers, so the store never holds this password as
        /// plain text.
        /// </summary>
        public static SecureString Password { get { return GetSecure("Password"); } set { SetSecure("Password", value); } }
        #endregion

        #region Proxy
        public static string ProxyServerAddress { get { return ourSettings.GetValue("ProxyServerAddress"); } set { ourSettings.SetValue("ProxyServerAddress", value); } }

        /// <summary>
        /// Kept as text with no check here, so any string is stored and parsing it is left to
        /// whoever reads it.
        /// </summary>
        public static string ProxyPortNumber { get { return ourSettings.GetValue("ProxyPortNumber"); } set { ourSettings.SetValue("ProxyPortNumber", value); } }

        public static string ProxyUserName { get { return ourSettings.GetValue("ProxyUserName"); } set { ourSettings.SetValue("ProxyUserName", value); } }

        public static SecureString ProxyPassword { get { return GetSecure("ProxyPassword"); } set { SetSecure("ProxyPassword", value); } }

        /// <summary>
        /// Written as bool.ToString gives it, "True" or "False"; what a missing or other entry
        /// reads as is decided by GetBool.
        /// </summary>
        public static bool UseProxySettings { get { return ourSettings.GetBool("UseProxySettings"); } set { ourSettings.SetValue("UseProxySettings", value.ToString()); } }

        public static bool UseProxyAuthentication { get { return ourSettings.GetBool("UseProxyAuthentication"); } set { ourSettings.SetValue("UseProxyAuthentication", value.ToString()); } }
        #endregion

        #region Smtp
        public static string SmtpDomain { get { return ourSettings.GetValue("SmtpDomain"); } set { ourSettings.SetValue("SmtpDomain", value); } }

        public static string SmtpPortNumber { get { return ourSettings.GetValue("SmtpPortNumber"); } set { ourSettings.SetValue("SmtpPortNumber", value); } }

        public static string SmtpUserName { get { return ourSettings.GetValue("SmtpUserName"); } set { ourSettings.SetValue("SmtpUserName", value); } }

        /// <summary>
        /// Same encrypted round trip as Password, under its own key.
        /// </summary>
        public static SecureString SmtpPassword { get { return GetSecure("SmtpPassword"); } set { SetSecure("SmtpPassword", value); } }

        public static bool UseSmtpAuthentication { get { return ourSettings.GetBool("UseSmtpAuthentication"); } set { ourSettings.SetValue("UseSmtpAuthentication", value.ToString()); } }

        public static bool SmtpRequireSSL { get { return ourSettings.GetBool("SmtpRequireSSL"); } set { ourSettings.SetValue("SmtpRequireSSL", value.ToString()); } }

        public static bool SendEmail { get { return ourSettings.GetBool("SendEmail"); } set { ourSettings.SetValue("SendEmail", value.ToString()); } }
        #endregion

        #region Preferences
        public static bool ReportingOptIn { get { return ourSettings.GetBool("ReportingOptIn"); } set { ourSettings.SetValue("ReportingOptIn", value.ToString()); } }

        public static bool EnableScheduleCollection { get { return ourSettings.GetBool("EnableScheduleCollection"); } set { ourSettings.SetValue("EnableScheduleCollection", value.ToString()); } }

        public static bool EnableAutoUpdate { get { return ourSettings.GetBool("EnableAutoUpdate"); } set { ourSettings.SetValue("EnableAutoUpdate", value.ToString()); } }

        public static bool EnableAutoUpdateIcon { get { return ourSettings.GetBool("EnableAutoUpdateIcon"); } set { ourSettings.SetValue("EnableAutoUpdateIcon", value.ToString()); } }

        /// <summary>
        /// Like every flag here, setting it stores the new value at once; this class has no batch
        /// or commit step.
        /// </summary>
        public static bool TriggerAutoUpdate { get { return ourSettings.GetBool("TriggerAutoUpdate"); } set { ourSettings.SetValue("TriggerAutoUpdate", value.ToString()); } }

        public static bool ShowFirstTimeDialog { get { return ourSettings.GetBool("ShowFirstTimeDialog"); } set { ourSettings.SetValue("ShowFirstTimeDialog", value.ToString()); } }

        public static bool ShowOverwriteConfirmation { get { return ourSettings.GetBool("ShowOverwriteConfirmation"); } set { ourSettings.SetValue("ShowOverwriteConfirmation", value.ToString()); } }

        public static bool ShowEditCredentialReminder { get { return ourSettings.GetBool("ShowEditCredentialReminder"); } set { ourSettings.SetValue("ShowEditCredentialReminder", value.ToString()); } }
        #endregion
    }
}
