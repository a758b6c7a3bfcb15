using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.Objects.Persistable;

namespace PhoneHomeCapability
{
    /// <summary>
    /// The failures of the console's REST service that are due to be notified, so that a failure is
    /// mailed once every appSetting RestErrorNotificationIntervalInHours at most
    /// </summary>
    public class RestWebServiceErrorManagaer
    {
        /// <summary>
        /// The failed CredentialCheckRESTAPI results not notified within the notification interval
        /// </summary>
        public List<ConnectivityResult> GetRestErrorList()
        {
            string typeName = NetworkValidationType.CredentialCheckRESTAPI.ToString();
            DateTime notifiedBefore = DateTime.Now.AddHours(-Convert.ToDouble(ConfigurationManager.AppSettings["RestErrorNotificationIntervalInHours"]));
            return PersistenceManager.GetInstance().Get<ConnectivityResult>()
                .Where(result => result.ValidationType == typeName && !result.IsSuccessful
                    && (result.LastNotifiedOn == null || result.LastNotifiedOn.Value < notifiedBefore))
                .ToList();
        }

        public void UpdateRestErrorLastNotificationValue(List<ConnectivityResult> results)
        {
            PersistenceManager pm = PersistenceManager.GetInstance();
            foreach (var result in results)
            {
                result.LastNotifiedOn = DateTime.Now;
                pm.Update<ConnectivityResult>(result);
            }
        }
    }
}
