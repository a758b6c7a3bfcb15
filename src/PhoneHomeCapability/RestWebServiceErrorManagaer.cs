using System;
using System.Collections.Generic;
using Torritix.Services.PHome.Objects.Persistable;

namespace PhoneHomeCapability
{
    public class RestWebServiceErrorManagaer
    {
        public List<ConnectivityResult> GetRestErrorList() { throw new NotImplementedException(); }
        public void UpdateRestErrorLastNotificationValue(List<ConnectivityResult> results) { throw new NotImplementedException(); }
    }
}
