using System;
using System.Collections.Generic;
using System.Security;

namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    public class ConsoleConnector : IConnector
    {
        public static IConnector Connector { get; } = new ConsoleConnector();

        public List<PhoneHomeAssetsResult> GetPhoneHomeAssets() { throw new NotImplementedException(); }

        public SystemCredentialUserType GetSystemCredentialUserType(string userName, SecureString password) { throw new NotImplementedException(); }

        public IEnumerable<int> GetUserPermissionsBySid(string sid) { throw new NotImplementedException(); }
    }
}
