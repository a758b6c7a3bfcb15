using System;
using System.Collections.Generic;
using Torritix.Services.PHome.Objects.Persistable;

namespace Torritix.Services.PHome.EmailManager
{
    public class EmailManager
    {
        public void SendEmail(EmailSetupTemplate template, List<ConnectivityResult> results) { throw new NotImplementedException(); }
    }
}
