/*
 * Tests four things against the shared print service: syncing orders into the local card store and
 * the address book, sending a card from the editor, the redirect when credits are short, and the
 * home screen's card lists. MemoryAddressBook replaces storage with a save counter, and OrderedJob
 * reads back the job the server holds for an order. CompleteCard builds a filled editor card ready
 * to send, and Draft stores local drafts with a chosen creation date and recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cards.Common.Models;
using Cards.Common.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cards.Tests
{
    /// <summary>
    /// Keeps the address book in memory: Save only counts calls, and IsExists reports true once one
    /// has happened.
    /// </summary>
    public class MemoryAddressBook : AddressBook
    {
        public int Saves;
        public override bool IsExists() => Saves > 0;
        protected override Task Save() { Saves++; return Task.CompletedTask; }
    }

    [Collection("print service")]
    public class SyncAndViewModelTests
    {
        private readonly PrintService _service;

        public SyncAndViewModelTests(PrintService service)
        {
            _service = service;
        }

        private async Task<JObject> OrderedJob(int orderId)
        {
            // Fetches the job the server holds for an order through a test endpoint and parses it
            // as JSON.
            using (var client = new HttpClient())
                return JObject.Parse(await client.GetStringAsync($"{_service.Url}orders/{orderId}/job"));
        }

        [Fact]
        public async Task Sync_creates_updates_and_removes_local_cards_and_fills_the_address_book()
        {
            var (services, account) = await _service.SignedIn(credits: 3);
            var book = new MemoryAddressBook();
            services.Add<AddressBook>(book);
            // Two orders with three recipients in all, Ann in both; the first order's id is kept
            // to find its local card.
            var first = await account.SendCard(PrintService.Job(services, "Ann", "Bob"));
            await account.SendCard(PrintService.Job(services, "Ann"));
            var sync = new Synchronize(services);

            // The first run reports a change; a later run with nothing new reports none.
            Assert.True(await sync.Do());
            // Synced cards are stored under the user name and print job id joined by a hyphen.
            var card = await services.Cards.Load($"{account.UserName}-{first.PrintJobId}");
            Assert.Equal("Hello", card.Message);
            Assert.Equal("Arial", card.MessageFontFamily);
            Assert.Equal(16, card.MessageFontSize);
            Assert.Equal(2, card.MessageAlignment); // Right
            Assert.Equal("#000000", card.BorderBrush);
            Assert.Equal(new[] { "Ann", "Bob" }, card.Recipients.Select(r => r.Name));
            Assert.Equal(CardObject.StateEnum.Pending, card.State);
            // The job's front preview bytes become the card's thumbnail.
            Assert.Equal(new byte[] { 4, 5 }, services.Cards.Thumbs[card.Id]);
            Assert.Equal(new[] { "Ann", "Bob" }, book.Select(r => r.Name)); // once per address
            Assert.False(await sync.Do());

            using (var client = new HttpClient())
                (await client.PostAsync($"{_service.Url}stub/orders/{first.PrintJobId}/sent", null)).EnsureSuccessStatusCode();
            await services.Cards.CreateNew().Save(false); // a draft stays
            var gone = services.Cards.CreateNew();
            // A local card under the user's id prefix for which the server has no order.
            gone.Id = account.UserName + "-999";
            await gone.Save(false);

            Assert.True(await sync.Do());
            card = await services.Cards.Load(card.Id);
            Assert.Equal(CardObject.StateEnum.Sent, card.State);
            Assert.NotNull(card.SentDate);
            Assert.False(await services.Cards.IsExists(gone.Id));
            // Three cards remain: the two synced ones and the draft, while the unknown card was
            // removed.
            Assert.Equal(3, services.Cards.Data.Count);

            account.LogOut();
            // Once logged out, sync reports no change.
            Assert.False(await sync.Do());
        }

        private static async Task<EditorViewModel> CompleteCard(TestServices services, params string[] names)
        {
            var editor = new EditorViewModel(services);
            editor.NewCard();
            editor.Image = new byte[] { 7, 8, 9 };
            await editor.CardObject.Save(); // as picking the photo does
            editor.MessageText = "Greetings";
            editor.MessageFontSize = 12.5;
            editor.MessageRightAlignCmd.Execute(null);
            for (var i = 0; i < names.Length; i++)
            {
                if (i > 0) editor.AddRecipientCmd.Execute(null);
                var r = editor.CurRecipient;
                r.Name = names[i]; r.Street = "2 rue"; r.PostalCode = "69001"; r.City = "Lyon";
            }
            return editor;
        }

        [Fact]
        public async Task Editor_sends_a_complete_card_and_deletes_its_draft()
        {
            var (services, account) = await _service.SignedIn(credits: 2);
            var editor = await CompleteCard(services, "Ann", "Bob");
            var draftId = editor.CardObject.Id;

            await editor.SendCard();

            var order = Assert.Single((await account.GetUserInfo()).Orders);
            var job = await OrderedJob(order.Id);
            Assert.Equal("Greetings", (string)job["Text"]);
            Assert.Equal("12.5", (string)job["FontSize"]);
            Assert.Equal("Right", (string)job["TextAlignment"]);
            // CompleteCard sets no border, so this value is what the editor sends without one.
            Assert.Equal("0.5,0.5,0.5,0.5", (string)job["BorderThickness"]);
            Assert.Equal(new[] { "Ann", "Bob" }, job["Recipients"].Select(r => (string)r["Name"]));
            Assert.False(await services.Cards.IsExists(draftId));
            Assert.Equal("Home", services.Navigation.Requests.Last().Todo);
            Assert.Contains("Success_CardSent", services.UI.Toasts);
            // Both credits are gone after sending to the two recipients.
            Assert.Equal(0, (await account.GetUserInfo()).Credits);
        }

        [Fact]
        public async Task Editor_asks_for_credits_when_the_account_has_too_few()
        {
            var (services, account) = await _service.SignedIn(credits: 1);
            var editor = await CompleteCard(services, "Ann", "Bob");

            await editor.SendCard();

            // Two recipients against one credit: the editor navigates to Account with 2 as its
            // argument, places no order and keeps the draft.
            Assert.Equal(("Account", (object)2), services.Navigation.Requests.Single());
            Assert.Empty((await account.GetUserInfo()).Orders);
            Assert.True(await services.Cards.IsExists(editor.CardObject.Id));
            editor.Dispose();
        }

        private static async Task Draft(TestServices services, DateTime created, params string[] names)
        {
            // Each draft is saved before any home view exists, so the initial load finds it.
            var card = services.Cards.CreateNew();
            card.CreateDate = created;
            card.Recipients = names.Select(PrintService.Address).ToList();
            await card.Save(false);
        }

        [Fact]
        public async Task Home_lists_cards_newest_first_and_deletes_the_selected_drafts()
        {
            var (services, account) = await _service.SignedIn(credits: 2);
            await account.SendCard(PrintService.Job(services, "Old"));
            await account.SendCard(PrintService.Job(services, "New"));
            await Draft(services, new DateTime(2026, 1, 1), "Ann");
            await Draft(services, new DateTime(2026, 1, 3), "", "Eve");
            await Draft(services, new DateTime(2026, 1, 2), "Bob", "Cy", "Di");

            var home = new HomeViewModel(services);
            // The home view fills both lists in the background, so the test waits for all five
            // cards and for loading to end.
            await Wait.Until(() => home.SentCards.Count == 2 && home.DraftCards.Count == 3 && !home.IsLoading, "both lists");

            Assert.Equal(new[] { "New", "Old" }, home.SentCards.Select(c => c.Title));
            Assert.Contains("Success_Synced", services.UI.Toasts);
            var drafts = home.DraftCards.ToList();
            // Drafts come newest first by creation date; a draft's title is its first recipient's
            // name, empty when that name is.
            Assert.Equal(new[] { "", "Bob", "Ann" }, drafts.Select(c => c.Title));
            // Title2 follows the recipient count: two recipients under a blank first name give 2,
            // three recipients give + 2 for the other two, and a single recipient gives null.
            Assert.Equal(new[] { "2\uE13D", "+ 2\uE13D", null }, drafts.Select(c => c.Title2));
            // The tooltip puts every recipient on its own line, with ? for a blank name.
            Assert.Equal("᛫ ?\n᛫ Eve", drafts[0].ToolTip);
            Assert.Equal("᛫ Bob\n᛫ Cy\n᛫ Di", drafts[1].ToolTip);

            // Clearing stays disabled until at least one draft is selected.
            Assert.False(home.ClearSelectionCmd.CanExecute(null));
            home.SelectedDraftCards.Add(drafts[0]);
            home.SelectedDraftCards.Add(drafts[2]);
            home.ClearSelectionCmd.Execute(null);
            // Deleting the first and third drafts leaves Bob's, in the view and in the store, and
            // empties the selection.
            await Wait.Until(() => home.DraftCards.Count == 1, "the deletion");

            Assert.Equal("Bob", home.DraftCards.Single().Title);
            Assert.Equal(new[] { drafts[1].Id }, await services.Cards.GetIds("draft"));
            Assert.Empty(home.SelectedDraftCards);

            // a new draft comes first, an edited one moves to the top, a deleted one leaves
            var added = services.Cards.CreateNew();
            added.Recipients = new List<Recipient> { PrintService.Address("Zoe") };
            // Unlike the earlier drafts, this one is saved while the home view is open, and the
            // view is expected to pick it up.
            await added.Save();
            await Wait.Until(() => home.DraftCards.Count == 2 && home.DraftCards[0].Title == "Zoe", "the new draft");
            var edited = await services.Cards.Load(drafts[1].Id);
            edited.Recipients[0].Name = "Bea";
            await edited.Save();
            await Wait.Until(() => home.DraftCards.Select(c => c.Title).SequenceEqual(new[] { "Bea", "Zoe" }), "the edited draft");
            await edited.Delete();
            await Wait.Until(() => home.DraftCards.Select(c => c.Title).SequenceEqual(new[] { "Zoe" }), "the deleted draft");
            home.Dispose();
        }
    }
}
