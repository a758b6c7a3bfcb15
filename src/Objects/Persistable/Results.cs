using System;
using System.Runtime.Serialization;

namespace Torritix.Services.PHome.Objects.Persistable
{
    #region CloudUITabs
    [DataContract]
    public class CloudUITabs
    {
        [DataMember]
        public int TabOrder { get; set; }

        /// <summary>
        /// Encrypted
        /// </summary>
        [DataMember]
        public string TabUrl { get; set; }
    }
    #endregion

    #region CollectionToolErrorCode
    /// <summary>
    /// What the device grid shows for a diagnostic status
    /// </summary>
    [DataContract]
    public class CollectionToolErrorCode
    {
        /// <summary>
        /// A ProgressDetail name
        /// </summary>
        [DataMember]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Success, InProgress, Warning or Error
        /// </summary>
        [DataMember]
        public string ErrorStatus { get; set; }
    }
    #endregion

    #region ConnectivityResult
    /// <summary>
    /// The last outcome of one network validation
    /// </summary>
    [DataContract]
    public class ConnectivityResult
    {
        /// <summary>
        /// A NetworkValidationType name
        /// </summary>
        [DataMember]
        public string ValidationType { get; set; }

        [DataMember]
        public bool IsSuccessful { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime TestedOn { get; set; }

        [DataMember]
        public DateTime? LastNotifiedOn { get; set; }
    }
    #endregion
}
