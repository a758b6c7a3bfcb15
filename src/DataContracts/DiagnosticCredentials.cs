/*
 * Declares the credential and schedule contract for a device model, a group's model or a single
 * device, and the enums for credential types and diagnostic progress. Each secret is paired with a
 * Modified flag, so an unchanged field can be told apart from a new value.
 */
using System.Runtime.Serialization;

namespace PhoneHomeCapability.DataContracts
{
    #region DiagnosticCredentials
    /// <summary>
    /// The credentials and schedule of a device model, a group's model or one device
    /// </summary>
    [DataContract]
    public class DiagnosticCredentials
    {
        [DataMember]
        public CredentialType CredentialType { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool PasswordModified { get; set; }

        [DataMember]
        public string CommunityString { get; set; }

        [DataMember]
        public bool CommunityStringModified { get; set; }

        [DataMember]
        public string PowerConnectEnablePassword { get; set; }

        [DataMember]
        public bool PowerConnectEnablePasswordModified { get; set; }

        [DataMember]
        public string CronString { get; set; }

        [DataMember]
        public bool IsLogFrequencyModified { get; set; }

        [DataMember]
        public bool EnableScheduledDiags { get; set; }

        [DataMember]
        public bool ShowOverwriteConfirmation { get; set; }

        [DataMember]
        public bool RemoveCustomCredentials { get; set; }
    }
    #endregion

    #region CredentialType
    /// <summary>
    /// Each member's name is also a stored device model's name. PersistenceManager seeds models
    /// named by ToString and the inventory looks them up the same way, so renaming a member breaks
    /// that lookup for data already stored.
    /// </summary>
    [DataContract]
    public enum CredentialType
    {
        [EnumMember]
        Windows,
        [EnumMember]
        Linux,
        [EnumMember]
        VMWare,
        [EnumMember]
        TorritixNetworking,
        [EnumMember]
        IDrac7,
        [EnumMember]
        EqualLogic,
        [EnumMember]
        Compellent,
        [EnumMember]
        MDSeries,
        [EnumMember]
        CMCChassis
    }
    #endregion

    #region ProgressDetail
    /// <summary>
    /// The diagnostic status of a device
    /// </summary>
    [DataContract]
    public enum ProgressDetail
    {
        /// <summary>
        /// These names are stored as strings in a device's DiagnosticStatus and in the seeded error
        /// codes, one per value, made only when the data file is first created. A value added later
        /// has no error code in an existing file, so GetCollectionStatus reports it as Error.
        /// </summary>
        [EnumMember]
        NoLogsAndCaseIsNotCreatedYet,
        [EnumMember]
        FailedToUploadTheLogsToTorritix,
        [EnumMember]
        FoundErrorWhileGettingCollectionStatus,
        [EnumMember]
        ValidatingCredentials,
        [EnumMember]
        ValidCredentials,
        [EnumMember]
        InvalidCredentials,
        [EnumMember]
        DeviceNotReachable,
        [EnumMember]
        CollectingTheLogs,
        [EnumMember]
        FailedToCollectTheLogs,
        [EnumMember]
        LogsUploadedToTorritix
    }
    #endregion
}
