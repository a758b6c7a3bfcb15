using System.Collections.Generic;
using System.Security;

namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    /// <summary>
    /// The plug-in's link to the console that manages the devices
    /// </summary>
    public interface IConnector
    {
        List<PhoneHomeAssetsResult> GetPhoneHomeAssets();

        SystemCredentialUserType GetSystemCredentialUserType(string userName, SecureString password);

        IEnumerable<int> GetUserPermissionsBySid(string sid);
    }
}
