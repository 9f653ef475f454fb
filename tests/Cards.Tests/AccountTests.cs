using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cards.Common;
using Cards.Common.Models;
using Facebook;
using Xunit;

namespace Cards.Tests
{
    /// <summary>
    /// Every class in the "print service" collection gets the same PrintService through its
    /// constructor, and xUnit runs the tests of one collection one at a time.
    /// </summary>
    [Collection("print service")]
    public class AccountTests
    {
        private readonly PrintService _service;

        public AccountTests(PrintService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Register_then_sign_in_tells_ok_wrong_password_and_unreachable_apart()
        {
            var (services, account) = _service.Connect();
            var messages = new List<string>();
            using (Notifications.AccountMessages.Subscribe(messages.Add))
            {
                var registered = await account.RegisterUser("reg@cards.test", "pw1", "Ann", "Lee", false);
                Assert.Equal(KnownStatus.ok, registered.Status);
                Assert.True(account.IsLogged());
                Assert.Equal("reg@cards.test", account.UserName);
                Assert.Equal("Ann Lee", services.Settings.GetLocalSettings("Name"));
                Assert.Contains("logged", messages);

                Assert.True(await account.TryLogin("reg@cards.test", "pw1"));
                // A wrong password gives false, not null, and also leaves the account signed out.
                Assert.False(await account.TryLogin("reg@cards.test", "wrong"));
                Assert.False(account.IsLogged());
            }

            var offline = new TestServices();
            // Port 1 on loopback normally refuses connections, so TryLogin gives null, keeping
            // "unreachable" apart from "wrong password".
            offline.Settings.PrintServiceUrl = "http://127.0.0.1:1/";
            Assert.Null(await new Account(offline).TryLogin("reg@cards.test", "pw1"));
        }

        [Fact]
        public async Task User_info_is_cached_until_a_refresh_is_forced()
        {
            var (_, account) = await _service.SignedIn(credits: 1);
            _service.SetCredits(account.UserName, 3);

            // The store was changed behind the client's back: the cached info still says 1, the
            // forced refresh reads 3, and the next plain call returns that 3 from the cache.
            Assert.Equal(1, (await account.GetUserInfo()).Credits);
            Assert.Equal(3, (await account.GetUserInfo(true)).Credits);
            Assert.Equal(3, (await account.GetUserInfo()).Credits);
        }

        [Fact]
        public async Task Registering_an_existing_email_fails_with_the_service_message()
        {
            var (_, account) = await _service.SignedIn();
            var (_, other) = _service.Connect();

            // The service answers 409 with its message as the reason phrase, and the client passes
            // that text on in ErrMessage.
            var result = await other.RegisterUser(account.UserName, "pw", "X", "Y", true);

            Assert.NotEqual(KnownStatus.ok, result.Status);
            Assert.Contains("already has an account", result.ErrMessage);
        }

        [Fact]
        public async Task Editing_keeps_the_password_unless_a_new_one_is_given()
        {
            var (services, account) = await _service.SignedIn();

            // An empty new password keeps the old one, both on the service and in the stored
            // credentials, which SignedIn left as "secret".
            Assert.Equal(KnownStatus.ok, (await account.EditUser("Bea", "Roe", "", true)).Status);
            var info = await account.GetUserInfo();
            Assert.Equal("Bea Roe", info.Name);
            Assert.True(info.Subscribe);
            Assert.Equal("secret", services.Passwords.Password);

            Assert.Equal(KnownStatus.ok, (await account.EditUser("Bea", "Roe", "changed", false)).Status);
            Assert.Equal("changed", services.Passwords.Password);
            Assert.True(await account.TryLogin(account.UserName, "changed"));

            // Makes the stored password stale, so the service answers 401 and the edit below is
            // refused.
            services.Passwords.Set(account.UserName, "stale");
            Assert.NotEqual(KnownStatus.ok, (await account.EditUser("C", "D", "", false)).Status);
        }

        [Fact]
        public async Task Password_reset_is_asked_for_known_logins_only()
        {
            var (_, account) = await _service.SignedIn();

            await account.ResetPassword(account.UserName);
            await account.ResetPassword("nobody@cards.test");

            // The store is also used by the service's request threads, so it is read under its
            // Lock.
            lock (_service.Store.Lock)
            {
                Assert.Contains(account.UserName, _service.Store.PasswordResets);
                Assert.DoesNotContain("nobody@cards.test", _service.Store.PasswordResets);
            }
        }

        [Fact]
        public async Task Gift_is_listed_until_claimed_and_credits_once()
        {
            var (_, account) = await _service.SignedIn();
            var gift = Assert.Single(await account.GetPrices(), p => p.IsGift);
            Assert.Equal(1, gift.Quantity);

            Assert.True(await account.GetGift(gift.GiftId));
            // The second claim fails because the service records each claimed gift once per
            // account.
            Assert.False(await account.GetGift(gift.GiftId));

            Assert.Equal(1, (await account.GetUserInfo(true)).Credits);
            var prices = await account.GetPrices();
            Assert.DoesNotContain(prices, p => p.IsGift);
            // In the store only the 5-card price has a sale price, 9.99 under its regular 12.99.
            Assert.Contains(prices, p => p.HasSalePrice && p.GetPrice() < p.RegularPrice);
        }

        [Fact]
        public async Task Sending_a_card_costs_a_credit_per_recipient()
        {
            var (services, account) = await _service.SignedIn(credits: 2);

            // Three recipients against two credits: the service counts 3 cards, finds too few
            // credits and refuses without taking any.
            var refused = await account.SendCard(PrintService.Job(services, "A", "B", "C"));
            Assert.NotEqual(KnownStatus.ok, refused.Status);
            Assert.Equal("not enough credits", refused.ErrMessage);

            var sent = await account.SendCard(PrintService.Job(services, "A", "B"));
            Assert.Equal(KnownStatus.ok, sent.Status);
            // No refresh is forced, so this passes only if a successful SendCard leaves no stale
            // cached info: 2 credits minus 2 cards is 0.
            var info = await account.GetUserInfo();
            Assert.Equal(0, info.Credits);
            var order = Assert.Single(info.Orders);
            Assert.Equal(sent.PrintJobId, order.Id);
            Assert.Equal("pending", order.Status);
        }

        [Fact]
        public async Task Checkout_page_offers_only_cancel_and_payment_stays_unpaid()
        {
            var (_, account) = await _service.SignedIn();
            var price = (await account.GetPrices()).First(p => !p.IsGift);

            var buy = await account.GetBuyUrl(price.Id);
            Assert.Equal(KnownStatus.ok, buy.Status);
            using (var client = new HttpClient())
                Assert.Contains("/backend/PayPalResponse/Cancel", await client.GetStringAsync(buy.Url));

            var paid = await account.NotifyPayment(price.Id, "tx-1", price.GetPrice());
            Assert.NotEqual(KnownStatus.ok, paid.Status);
            Assert.Equal(0, (await account.GetUserInfo(true)).Credits);
        }

        [Fact]
        public async Task Facebook_sign_in_stores_the_returned_credentials()
        {
            var (services, account) = _service.Connect();

            Assert.NotEqual(KnownStatus.ok, (await account.FacebookLogin("")).Status);
            Assert.False(account.IsLogged());

            // The code comes from the dialog's Continue link, as the login window reads it.
            var redirectUri = _service.Url + "api/cards/fbredirect";
            // Each property of the anonymous object becomes a query parameter, and the scheme,
            // host and port of redirect_uri pick the server of the dialog; fbredirect is only
            // matched as text, never requested.
            var loginUrl = new FacebookClient { AppId = "app" }.GetLoginUrl(new { scope = "basic_info,email", response_type = "code", display = "popup", redirect_uri = redirectUri });
            string page;
            using (var client = new HttpClient())
                page = await client.GetStringAsync(loginUrl);
            // Takes the code from the Continue link; with no match Groups[1].Value is empty, which
            // FacebookLogin refuses as shown above.
            var code = Regex.Match(page, "href=\"" + Regex.Escape(redirectUri) + "\\?code=(\\w+)\">Continue").Groups[1].Value;

            var response = await account.FacebookLogin(code);
            Assert.Equal(KnownStatus.ok, response.Status);
            Assert.Equal(response.login, services.Passwords.UserName);
            Assert.Equal(response.password, services.Passwords.Password);
            Assert.Equal(KnownStatus.ok, (await account.GetUserInfo()).Status);
            // The same code gives the same login again, since the service keeps one account per
            // token.
            Assert.Equal(response.login, (await account.FacebookLogin(code)).login);
        }

        [Fact]
        public async Task Logging_out_clears_the_credentials_and_says_unlogged()
        {
            var (_, account) = await _service.SignedIn();
            var messages = new List<string>();
            using (Notifications.AccountMessages.Subscribe(messages.Add))
                account.LogOut();

            Assert.False(account.IsLogged());
            Assert.Null(await account.GetUserInfo());
            // Exactly one message: logging out announces "unlogged" and nothing else.
            Assert.Equal(new[] { "unlogged" }, messages);
        }
    }
}
