/*
 * Drives LoginViewModel against the print service started by the shared collection fixture,
 * checking sign-in, error reporting, account creation, the choice of start view and the resend
 * after signing in during a send. Each test gets its own services from the fixture, either a
 * registered account through SignedIn or a bare connection through Connect. It then builds a panel
 * whose OnError messages are collected into a list. Commands are executed without being awaited,
 * so tests poll with Wait.Until for the visible result before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Common;
using Cards.Common.ViewModels;
using Xunit;

namespace Cards.Tests
{
    /// <summary>
    /// Joins the print service collection, so one PrintService instance is shared with the sync
    /// tests and passed to the constructor.
    /// </summary>
    [Collection("print service")]
    public class LoginViewModelTests
    {
        private readonly PrintService _service;

        public LoginViewModelTests(PrintService service)
        {
            _service = service;
        }

        /// <summary>
        /// Returns the view model together with the list that receives each OnError message in
        /// arrival order.
        /// </summary>
        private static (LoginViewModel, List<string>) Panel(TestServices services)
        {
            var login = new LoginViewModel(services);
            var errors = new List<string>();
            login.OnError.Subscribe(errors.Add);
            return (login, errors);
        }

        [Fact]
        public async Task Sign_in_shows_credits_and_prices()
        {
            // SignedIn registers the account with password secret; after logging out, only its
            // email is kept for the panel to sign in with.
            var (services, account) = await _service.SignedIn();
            var email = account.UserName;
            account.LogOut();
            var (login, errors) = Panel(services);

            login.UserName = email;
            login.Password = "secret";
            login.LoginOkCmd.Execute(null);

            // Sign-in ends on the free-credits view with the price list loaded, including at least
            // one gift pack.
            await Wait.Until(() => login.Prices.Count > 0 && !login.IsLoading, "the prices");
            Assert.Equal(LoginViewModel.ViewModeEnum.FreeCredits, login.ViewMode);
            Assert.True(account.IsLogged());
            Assert.Contains(login.Prices, p => p.IsGift);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task Sign_in_errors_tell_blank_wrong_and_unreachable_apart()
        {
            var (services, account) = await _service.SignedIn();
            var (login, errors) = Panel(services);

            login.UserName = account.UserName;
            login.Password = "";
            // A blank password and then a wrong one should give two separate errors; the wait lets
            // both attempts finish.
            login.LoginOkCmd.Execute(null);
            login.Password = "wrong";
            login.LoginOkCmd.Execute(null);
            await Wait.Until(() => errors.Count == 2, "two errors");

            var offline = new TestServices();
            // Port 1 on loopback, where the test expects nothing to listen, so the request cannot
            // connect and the error is a network one, not a login failure.
            offline.Settings.PrintServiceUrl = "http://127.0.0.1:1/";
            offline.Add<Cards.Common.Models.IAccount>(new Cards.Common.Models.Account(offline));
            var (offlineLogin, offlineErrors) = Panel(offline);
            offlineLogin.UserName = "a@b.c";
            offlineLogin.Password = "pw";
            offlineLogin.LoginOkCmd.Execute(null);
            await Wait.Until(() => offlineErrors.Count == 1, "the network error");

            Assert.Equal(new[] { "Error_EmptyField", "Error_LoginFailed" }, errors);
            Assert.Equal("Error_NetFailed", offlineErrors.Single());
            // The failed sign-ins also leave the account signed in by SignedIn logged out.
            Assert.False(account.IsLogged());
        }

        [Fact]
        public async Task Create_account_needs_matching_passwords_then_signs_in()
        {
            var (services, account) = _service.Connect();
            var (login, errors) = Panel(services);
            login.Email = "new@cards.test";
            login.FirstName = "Ann";
            login.LastName = "Lee";
            login.Password1 = "pw";
            // Passwords that differ only in case count as a mismatch.
            login.Password2 = "pW";

            login.CreateOkCmd.Execute(null);
            // The mismatch is reported at once, without any wait, and no account is signed in.
            Assert.Equal(new[] { "Error_PasswordMismatch" }, errors);
            Assert.False(account.IsLogged());

            login.Password2 = "pw";
            login.CreateOkCmd.Execute(null);
            // After a successful creation the account is signed in under the new email and the
            // prices load.
            await Wait.Until(() => login.Prices.Count > 0, "the prices");
            Assert.Equal("new@cards.test", account.UserName);
            Assert.Equal(LoginViewModel.ViewModeEnum.FreeCredits, login.ViewMode);
            // Still only the mismatch error: the second attempt reported none.
            Assert.Single(errors);
        }

        [Fact]
        public async Task Start_view_is_sign_in_when_logged_out_and_marks_packs_too_small_for_the_send()
        {
            var (services, account) = await _service.SignedIn(credits: 1);
            var (login, _) = Panel(services);

            // A send needing 6 against 1 credit: the packs are sorted by quantity, then gift id,
            // to fix the order, and the first two are flagged IsNotEnough.
            await login.ShowRequiredStartView(true, 6);

            Assert.Equal(LoginViewModel.ViewModeEnum.FreeCredits, login.ViewMode);
            Assert.True(login.IsSendingProcess);
            Assert.Equal(new[] { true, true, false, false }, login.Prices.OrderBy(p => p.Quantity).ThenBy(p => p.GiftId).Select(p => p.IsNotEnough));

            account.LogOut();
            // When logged out, the start view is sign-in whatever the send size, and
            // IsSendingProcess is off.
            await login.ShowRequiredStartView(false, 1);
            Assert.Equal(LoginViewModel.ViewModeEnum.SignIn, login.ViewMode);
            Assert.False(login.IsSendingProcess);
        }

        [Fact]
        public async Task Sign_in_during_a_send_closes_the_panel_and_sends_again()
        {
            var (services, account) = await _service.SignedIn();
            var email = account.UserName;
            account.LogOut();
            var (login, errors) = Panel(services);
            var sendAgain = 0;
            // TrySendCard is static, so the subscription is disposed at the end of the block to
            // keep it from counting sends in later tests.
            using (Notifications.TrySendCard.Subscribe(_ => sendAgain++))
            {
                await login.ShowRequiredStartView(true, 2);
                login.UserName = email;
                login.Password = "secret";
                login.LoginOkCmd.Execute(null);
                await Wait.Until(() => sendAgain == 1, "the send");
            }

            // The panel closes itself through exactly one navigation request.
            Assert.Equal("Account-Close", services.Navigation.Requests.Single().Todo);
            Assert.Empty(errors);
        }
    }
}
