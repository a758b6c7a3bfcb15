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
        /// The error text, which the client receives with the fault.
        /// </summary>
        [DataMember]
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
        /// The error text, which the client receives with the fault.
        /// </summary>
        [DataMember]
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
        /// The error text, which the client receives with the fault.
        /// </summary>
        [DataMember]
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
        /// The error text, which the client receives with the fault.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
 

        [OperationContractAttribute]
        public string GetMessage()
        {
            return Message;
        }
    }
}
