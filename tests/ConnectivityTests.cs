using System;
using System.IO;
using System.Net;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Xunit;
using Service = Torritix.Services.Ph.Ome.PhomePluginWCFService.PhomePluginWCFService;

namespace Tests
{
    /// <summary>
    /// The connectivity checks and the proxy settings
    /// </summary>
    [Collection("Service")]
    public class ConnectivityTests
    {
        private readonly Service myService = Service.Instance;

        public ConnectivityTests(ServiceFixture fixture)
        {
        }

        [Fact]
        public void ConnectivityChecksReachTheServer()
        {
            // Three of each: a response left open keeps one of the two connections to the server
            for (int check = 0; check < 3; check++)
            {
                Assert.True(myService.CheckConnectivity());
                Assert.True(myService.CheckOnlyInternetConnectivity());
            }
        }

        [Fact]
        public void ProxySettingsAreSavedOnlyWhenTheTestPasses()
        {
            var direct = new Proxy() { UseProxySettings = false, ServerAddress = "", PortNumber = "", UserName = "", Password = "" };

            ProxyTestResult result = myService.UpdateProxySettings(direct);

            Assert.Equal(OperationStatus.Succeeded, result.OperationStatus);
            Assert.Equal(ProxyTestResultCode.ProxySettingsSaved, result.ResultCode);
            Assert.Null(WebRequest.DefaultWebProxy);

            // Requests to loopback never take a proxy, so the refusing proxy is tried in a domain of its own
            // whose test address is no loopback one
            string configFile = Path.Combine(ServiceFixture.BaseDir, "ProxyTest.config");
            File.WriteAllText(configFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(
                "key=\"TestURL\" value=\"http://localhost:8090/\"", "key=\"TestURL\" value=\"http://torritix.test/\""));
            AppDomain domain = AppDomain.CreateDomain("ProxyTest", null, new AppDomainSetup() { ApplicationBase = ServiceFixture.BaseDir, ConfigurationFile = configFile });
            try
            {
                domain.DoCallBack(UpdateWithRefusingProxy);
                Assert.Equal("Failed WebRequestException False True", domain.GetData("Result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// A proxy where nothing listens refuses the connection: nothing is saved or applied
        /// </summary>
        private static void UpdateWithRefusingProxy()
        {
            var refusing = new Proxy() { UseProxySettings = true, UseProxyAuthentication = true, ServerAddress = "127.0.0.1", PortNumber = "9",
                UserName = "LAB%5Cproxyuser", Password = "Pr0xy%21", PasswordModified = true };
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            ProxyTestResult result = Service.Instance.UpdateProxySettings(refusing);
            AppDomain.CurrentDomain.SetData("Result", string.Join(" ", result.OperationStatus, result.ResultCode,
                Service.Instance.GetProxySettings().UseProxySettings, WebRequest.DefaultWebProxy == defaultProxy));
        }
    }
}
