using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    [Serializable]
    [DataContractAttribute]
    // This class is used to Handel InvalidOMEInstallation. It passes error message to client side.
    public class InvalidOMEInstallation
    {
        /// <summary>
        /// Message has no DataMember, so with DataContractSerializer it is not sent over the wire;
        /// the client only gets it through GetMessage on the service side.
        /// </summary>
        public string Message { get; set; }

        [OperationContractAttribute]
        public string GetMessage()
        {
            return Message;
        }
    }

    [Serializable]
    [DataContractAttribute]
    // This class is used to Handel WCGServerUnavailable. It passes error message to client side.
    public class WCGServerUnavailable
    {
        /// <summary>
        /// Same rule as InvalidOMEInstallation: Message is not a data member and does not
        /// serialize.
        /// </summary>
        public string Message { get; set; }

        [OperationContractAttribute]
        public string GetMessage()
        {
            return Message;
        }
    }

    [Serializable]
    [DataContractAttribute]
    // This class is used to Handel WarrantyServiceUnavailable. It passes error message to client side.
    public class WarrantyServiceUnavailable
    {
        /// <summary>
        /// Not marked DataMember, so a client-side copy arrives with Message null.
        /// </summary>
        public string Message { get; set; }

        [OperationContractAttribute]
        public string GetMessage()
        {
            return Message;
        }
    }

    [Serializable]
    [DataContractAttribute]
    // This class is used to Handel CaseServiceUnavailable. It passes error message to client side.
    public class CaseServiceUnavailable
    {
        /// <summary>
        /// Set before this object is returned or thrown, since the contract does not carry it.
        /// </summary>
        public string Message { get; set; }
 

        [OperationContractAttribute]
        public string GetMessage()
        {
            return Message;
        }
    }
}
