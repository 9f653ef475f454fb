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
            Assert.Equal(KnownStatus.ok, (await account.RegisterUser(email, "secret", "Ann", "Lee", false)).Status);
            SetCredits(email, credits);
            await account.GetUserInfo(true);
            return (services, account);
        }

        public void SetCredits(string email, int credits)
        {
            lock (Store.Lock) Store.Users[email].Credits = credits;
        }
    }

    [CollectionDefinition("print service")]
    public class PrintServiceCollection : ICollectionFixture<PrintService>
    {
    }
}
