/*
 * Checks registration, customer contacts, preferences and maintenance mode through the service
 * singleton, including the server's refusals. Customer builds a complete customer header whose
 * company, first name and primary e-mail vary per call. Registration state lives in the shared
 * Settings ID, so tests clear or set it first to choose between a new registration and an update
 * of an existing one.
 */
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.PhomePluginWCFService;
using Torritix.Services.PHome.ETorritixAPIManager;
using Torritix.Services.PHome.Setting;
using Xunit;
using Service = Torritix.Services.Ph.Ome.PhomePluginWCFService.PhomePluginWCFService;

namespace Tests
{
    /// <summary>
    /// Registration, contacts and preferences against the Torritix server stand-in, and its refusals
    /// </summary>
    [Collection("Service")]
    public class ServerTests
    {
        /// <summary>
        /// The shared service instance; settings changed here carry over to later tests in the
        /// collection.
        /// </summary>
        private readonly Service myService = Service.Instance;

        public ServerTests(ServiceFixture fixture)
        {
        }

        /// <summary>
        /// Builds a customer with both contacts and a shipping address; an empty company or e-mail
        /// lets a test provoke a refusal.
        /// </summary>
        private static CustomerHeaderType Customer(string company, string firstName, string email)
        {
            return new CustomerHeaderType()
            {
                CompanyName = company,
                CountryCodeISO = "US",
                PrimaryContact = new ContactType() { FirstName = firstName, LastName = "Server", EmailAddress = email, PhoneNumber1 = "555-0100", TimeZone = "UTC" },
                SecondaryContact = new ContactType() { FirstName = "Sec", LastName = "Server", EmailAddress = "sec@srv.test", TimeZone = "UTC" },
                ShippingContact = new AddressType() { AddressLine1 = "2 Server Rd", City = "Austin", Country = "US" }
            };
        }

        [Fact]
        public void RegistrationAndContact()
        {
            // An empty ID makes the next customer update register a new client instead of updating
            // one.
            Settings.GetInstance().ID = string.Empty;
            Assert.Equal(OperationStatus.Succeeded, myService.UpdateCustomerInfo(Customer("Srv Inc", "Ada", "ada@srv.test")));
            string clientId = myService.GetClientId();
            // long.Parse throws unless the id is a whole number, and the id must be at least 1001.
            Assert.True(long.Parse(clientId) >= 1001);

            Assert.Equal(OperationStatus.Succeeded, myService.UpdateCustomerInfo(Customer("Srv Corp", "Bea", "bea@srv.test")));
            // A second update while an id is held keeps that id and replaces the saved company and
            // contact.
            Assert.Equal(clientId, myService.GetClientId());
            CustomerHeaderType saved = myService.GetCustomerInfo();
            Assert.Equal("Srv Corp", saved.CompanyName);
            Assert.Equal("bea@srv.test", saved.PrimaryContact.EmailAddress);

            // The server refuses a contact without e-mail; nothing is saved
            Assert.Equal(OperationStatus.AuthorisationError, myService.UpdateCustomerInfo(Customer("Srv Corp", "Cy", "")));
            // The refused update left the earlier primary contact in place.
            Assert.Equal("Bea", myService.GetCustomerInfo().PrimaryContact.FirstName);

            Assert.Equal(OperationStatus.Succeeded, myService.UpdatePreferEmailLanguage("de"));
            Assert.Equal("de", myService.GetCustomerInfo().PrimaryContact.PreferLanguage);
            // The default customer data built by AlertManager carries the chosen language to the
            // secondary contact as well, along with the country code.
            CustomerHeaderType sent = AlertManager.Instance.GetDefaultCustomerData();
            Assert.Equal("de", sent.SecondaryContact.PreferLanguage);
            Assert.Equal("US", sent.CountryCodeISO);

            // Deregistering empties the stored client id.
            myService.DeRegisterClient("Uninstalled");
            Assert.Equal(string.Empty, myService.GetClientId());
        }

        [Fact]
        public void PreferencesAndMaintenanceMode()
        {
            Preferences preferences = myService.GetPluginPreferences();
            // Maintenance mode and the e-mail language are saved together and read back.
            preferences.MaintenenceMode = true;
            preferences.EmailPreferredLanguage = "fr";
            Assert.Equal(OperationStatus.Succeeded, myService.UpdatePluginPreferences(preferences));
            Preferences read = myService.GetPluginPreferences();
            Assert.True(read.MaintenenceMode);
            Assert.Equal("fr", read.EmailPreferredLanguage);
            Assert.True(myService.InMaintenanceMode());

            preferences.MaintenenceMode = false;
            Assert.Equal(OperationStatus.Succeeded, myService.UpdatePluginPreferences(preferences));
            Assert.False(myService.InMaintenanceMode());

            // Flips whatever value is stored, so the test shows the setter working from either
            // starting state; both getters must agree.
            myService.SetDiagnosticsEnabled(!read.AutorunDiagnosticTools);
            Assert.Equal(!read.AutorunDiagnosticTools, myService.IsDiagnosticsEnabled());
            Assert.Equal(!read.AutorunDiagnosticTools, myService.GetPluginPreferences().AutorunDiagnosticTools);

            // An event storm set just now lasts EventStormMaintenanceModeHours, so it does not end yet
            AlertManager.InEventStormMaintenanceMode = true;
            // The event storm flag alone keeps InMaintenanceMode true after preference maintenance
            // was switched off; clearing it ends that.
            Assert.False(AlertManager.ShouldExitEventStormMaintenanceMode());
            Assert.True(myService.InMaintenanceMode());
            AlertManager.InEventStormMaintenanceMode = false;
            Assert.False(myService.InMaintenanceMode());
        }

        [Fact]
        public void ServerRefusalsAndLookups()
        {
            // No company name: registration refused, no id kept
            Settings.GetInstance().ID = string.Empty;
            // The refused registration returns RegistrationError and stores no id.
            Assert.Equal(OperationStatus.RegistrationError, myService.UpdateCustomerInfo(Customer("", "Dan", "dan@srv.test")));
            Assert.Equal(string.Empty, myService.GetClientId());

            // An id the server never issued: contact refused, and deregistering it still clears it
            Settings.GetInstance().ID = "999999";
            // With an unissued id the contact update fails, yet deregistering still clears the
            // local id.
            Assert.Equal(OperationStatus.AuthorisationError, myService.UpdateCustomerInfo(Customer("Srv Inc", "Dan", "dan@srv.test")));
            myService.DeRegisterClient("Unknown id");
            Assert.Equal(string.Empty, myService.GetClientId());

            // A new client id replaces the old one (as after a proxy change)
            Assert.Equal(OperationStatus.Succeeded, myService.UpdateCustomerInfo(Customer("Srv Inc", "Eve", "eve@srv.test")));
            long firstId = long.Parse(myService.GetClientId());
            // GetNewClientID reports success and stores a larger id than the one it replaced.
            Assert.True(AlertManager.Instance.GetNewClientID());
            Assert.True(long.Parse(myService.GetClientId()) > firstId);

            // Entitlement is looked up by tag; an unknown tag gives InvalidServiceTag rather than
            // an exception.
            Assert.Equal("ProSupport", AlertManager.Instance.GetEntitlement("WIN0001"));
            Assert.Equal("InvalidServiceTag", AlertManager.Instance.GetEntitlement("NOTAG99"));
        }
    }
}
