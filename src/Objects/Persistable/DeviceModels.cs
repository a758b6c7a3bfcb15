using System.Runtime.Serialization;

namespace Torritix.Services.PHome.Objects.Persistable
{
    #region DeviceType
    [DataContract]
    public class DeviceType
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
    #endregion

    #region DeviceModel
    /// <summary>
    /// A kind of device with its default credentials and schedule; its Name is a CredentialType name
    /// </summary>
    [DataContract]
    public class DeviceModel
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DeviceType DeviceType { get; set; }

        [DataMember]
        public Credential Credentials { get; set; }

        [DataMember]
        public SchedulePolicy SchedulePolicy { get; set; }
    }
    #endregion

    #region Credential
    [DataContract]
    public class Credential
    {
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Encrypted
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
    #endregion

    #region SchedulePolicy
    [DataContract]
    public class SchedulePolicy
    {
        /// <summary>
        /// A 5-field crontab expression
        /// </summary>
        [DataMember]
        public string CronString { get; set; }
    }
    #endregion

    #region DeviceProperties
    /// <summary>
    /// A named value of a model, a device or a group's model, such as a community string
    /// </summary>
    [DataContract]
    public class DeviceProperties
    {
        [DataMember]
        public long DevicePropertyID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Encrypted
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool IsEncrypted { get; set; }
    }
    #endregion

    #region DeviceModelPropertiesMapper
    [DataContract]
    public class DeviceModelPropertiesMapper
    {
        [DataMember]
        public DeviceModel DeviceModel { get; set; }

        [DataMember]
        public DeviceProperties DeviceProperty { get; set; }
    }
    #endregion

    #region AssetPropertiesMapper
    [DataContract]
    public class AssetPropertiesMapper
    {
        [DataMember]
        public Asset Asset { get; set; }

        [DataMember]
        public DeviceProperties DeviceProperty { get; set; }
    }
    #endregion
}
