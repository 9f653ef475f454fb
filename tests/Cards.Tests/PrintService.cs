/*
 * Runs the print server in process for the tests, builds TestServices wired to it and sets up
 * accounts on it. InitializeAsync records the first bound address, plus a trailing slash, as Url.
 * Connect, and SignedIn through it, rely on Url, so they work only after xUnit has run
 * InitializeAsync. The same PrintStore object is handed to the server and exposed as Store, so
 * tests change server data directly instead of over HTTP.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cards.Common.Models;
using Microsoft.AspNetCore.Builder;
using PrintServer;
using Xunit;

namespace Cards.Tests
{
    /// <summary>The stand-in print service, started once on a free loopback port.</summary>
    public class PrintService : IAsyncLifetime
    {
        private WebApplication _app;
        private static int _users;

        public PrintStore Store { get; } = new PrintStore();
        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            _app = PrintServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }, Store);
            await _app.StartAsync();
            // The trailing slash lets callers append paths such as orders/ directly.
            Url = _app.Urls.First() + "/";
        }

        public Task DisposeAsync() => _app.DisposeAsync().AsTask();

        /// <summary>Services whose Account talks to this service.</summary>
        public (TestServices Services, Account Account) Connect()
        {
            var services = new TestServices();
            services.Settings.PrintServiceUrl = Url;
            var account = new Account(services);
            services.Add<IAccount>(account);
            return (services, account);
        }

        /// <summary>A new account on the service, signed in, holding the given credits.</summary>
        public async Task<(TestServices Services, Account Account)> SignedIn(int credits = 0)
        {
            var (services, account) = Connect();
            var email = $"user{++_users}@cards.test";
            // Registration must answer ok, or the test fails here before any credits are set.
            Assert.Equal(KnownStatus.ok, (await account.RegisterUser(email, "secret", "Ann", "Lee", false)).Status);
            SetCredits(email, credits);
            // Reads the user info again after the credits were written to the store.
            await account.GetUserInfo(true);
            return (services, account);
        }

        /// <summary>
        /// A complete French address for the given name, used to turn name lists into recipients.
        /// </summary>
        public static Recipient Address(string name) => new Recipient { Name = name, Street = "1 rue", PostalCode = "75001", City = "Paris", CountryISO = "FR" };

        /// <summary>A print job to the named recipients, as the editor builds one.</summary>
        public static PrintJob Job(TestServices services, params string[] names) => new PrintJob(services.Settings)
        {
            Recipients = names.Select(Address).ToList(),
            Text = "Hello", FontFamily = "Arial", FontSize = "16", TextAlignment = "Right", BorderBrush = "#000000",
            ImageData = Convert.ToBase64String(new byte[] { 1, 2, 3 }), PreviewFrontData = Convert.ToBase64String(new byte[] { 4, 5 })
        };

        public void SetCredits(string email, int credits)
        {
            // Changes the registered user's credits while holding the store's own lock object.
            lock (Store.Lock) Store.Users[email].Credits = credits;
        }
    }

    /// <summary>
    /// Names the collection that the login and sync test classes join to share one PrintService.
    /// </summary>
    [CollectionDefinition("print service")]
    public class PrintServiceCollection : ICollectionFixture<PrintService>
    {
    }
}
