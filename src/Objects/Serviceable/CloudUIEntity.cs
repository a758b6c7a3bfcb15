using System.Collections.Generic;
using System.Runtime.Serialization;
using Torritix.Services.PHome.Objects.Persistable;

namespace Torritix.Services.PHome.Objects.Serviceable
{
    /// <summary>
    /// What the cloud pages of the plug-in need: their tabs and who the client is
    /// </summary>
    [DataContract]
    public class CloudUIEntity
    {
        [DataMember]
        public List<CloudUITabs> CloudUITabs { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string CloudApiKey { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string PrimaryEmailAddress { get; set; }

        [DataMember]
        public string PrimaryPhoneNumber { get; set; }
    }
}
