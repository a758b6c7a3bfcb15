// Stand-in host: starts and stops the console REST stand-in and the Torritix server stand-in on
// the addresses named by the appSettings OMEServiceURL and PhoneHomeURL.
using System.Configuration;

namespace Stubs
{
    public static class StandIns
    {
        private static ConsoleService ourConsoleService;
        private static TorritixServer ourTorritixServer;

        public static void Start()
        {
            ourConsoleService = new ConsoleService(ConfigurationManager.AppSettings["OMEServiceURL"]);
            ourTorritixServer = new TorritixServer(ConfigurationManager.AppSettings["PhoneHomeURL"]);
            ourConsoleService.Start();
            ourTorritixServer.Start();
        }

        public static void Stop()
        {
            ourConsoleService.Stop();
            ourTorritixServer.Stop();
        }
    }
}
