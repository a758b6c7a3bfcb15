using System;
using System.ServiceModel;
using PhoneHomeCapability.DataContracts;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    // This class has used to pass event while group page change. 
    public class ModelTypeEventArgs : EventArgs
    {
        public string modelType;

        public ModelTypeEventArgs(string modelType)
        {
            // The value is stored as given; null is not rejected.
            this.modelType = modelType;
        }
    }

    // This class has used to pass event while Case overview page change. 
    public class AssetOverviewEventArgs : EventArgs
    {
        /// <summary>
        /// A public field, not a property, so handlers read it directly and can also overwrite it.
        /// </summary>
        public string deviceServiceTag;

        public AssetOverviewEventArgs(string serviceTag)
        {
            deviceServiceTag = serviceTag;
        }
    }
}
