/*
 * Checks the shared model rules and two view models against in-memory TestServices. The model
 * checks cover address validation and formatting, country lookup, price strings, unit conversion,
 * credit arithmetic and item-change forwarding. The view model checks cover the editor's message
 * validation, recipient paging, draft saving, send guard, loading of older cards and contact
 * filling, plus the home tutorial and launch image settings. Editors come from NewEditor, which
 * runs NewCard before any edit, and each editor test disposes its editor when done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cards.Common.Helpers;
using Cards.Common.Models;
using Cards.Common.Tools;
using Cards.Common.ViewModels;
using Xunit;

namespace Cards.Tests
{
    public class LibraryRulesTests
    {
        /// <summary>
        /// Builds a recipient with every field filled except Region, so each test changes only the
        /// field it is about; a null country is passed through as given.
        /// </summary>
        private static Recipient Address(string country) => new Recipient
        {
            Name = "Ann Lee", Street = "1 Main St", PostalCode = "75001", City = "Paris", CountryISO = country
        };

        [Fact]
        public void Recipient_is_valid_only_with_a_known_country_and_every_field_but_region()
        {
            Assert.True(Address("FR").IsValid());
            Assert.True(Address("US").IsValid()); // Region is not required

            // A postal code of only whitespace counts as missing, as does an unknown code (ZZ) or
            // no code at all.
            var noPostalCode = Address("FR");
            noPostalCode.PostalCode = " ";
            Assert.False(noPostalCode.IsValid());
            Assert.False(Address("ZZ").IsValid());
            Assert.False(Address(null).IsValid());
        }

        [Fact]
        public void Formatted_address_follows_the_country_order_and_skips_empty_fields()
        {
            var fr = Address("FR");
            // French order: name, street, postal code, city, then the country name that Country
            // resolves from the code, each on its own line joined by a bare newline.
            Assert.Equal($"Ann Lee\n1 Main St\n75001\nParis\n{fr.Country}", fr.ToFormattedAddress());

            var us = Address("US");
            us.Region = "NY";
            // The US order puts city, region and postal code on separate lines, in that sequence,
            // before the country.
            Assert.Equal($"Ann Lee\n1 Main St\nParis\nNY\n75001\n{us.Country}", us.ToFormattedAddress());

            var gb = Address("GB");
            // An empty street drops its line entirely rather than leaving a blank one; the GB
            // order also shows the city before the postal code.
            gb.Street = "";
            Assert.Equal($"Ann Lee\nParis\n75001\n{gb.Country}", gb.ToFormattedAddress());
        }

        [Fact]
        public void Countries_are_found_by_code_once_each()
        {
            // A lowercase code resolves to the entry DE, so the lookup ignores case.
            var recipient = new Recipient { CountryISO = "de" };
            Assert.Equal("DE", recipient.GetCountryInfo().Code);
            Assert.False(string.IsNullOrEmpty(recipient.Country));
            Assert.Contains("Germany", recipient.GetCountryInfo().AltNamesNoDiacritics);
            // Codes in the country table are unique: the number of distinct codes equals the table
            // size.
            Assert.Equal(CountryHelper.Countries.Count, CountryHelper.Countries.Select(c => c.Code).Distinct().Count());
            // An unknown code gives a null Country instead of throwing.
            Assert.Null(new Recipient { CountryISO = "ZZ" }.Country);
        }

        [Fact]
        public void Price_takes_the_sale_price_and_formats_with_the_currency()
        {
            // Invariant culture makes the decimal separator a dot, so the expected strings hold on
            // any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var sale = new ProductPrice { RegularPrice = 4.99, SalePrice = 3.5, Currency = "EUR" };
            // With a sale price set, GetPrice returns it instead of the regular price, and
            // PriceStr shows that same value.
            Assert.Equal(3.5, sale.GetPrice());
            Assert.Equal("3.50 EUR", sale.PriceStr);
            Assert.Equal("4.99 EUR", sale.RegularPriceStr);
            Assert.Equal("3.50 EUR", sale.SalePriceStr);

            var regular = new ProductPrice { RegularPrice = 4.99, Currency = "EUR" };
            Assert.Equal("4.99 EUR", regular.PriceStr);
            // Without a sale price, SalePriceStr is null while PriceStr falls back to the regular
            // price.
            Assert.Null(regular.SalePriceStr);

            var noCurrency = new ProductPrice { RegularPrice = 4.99, SalePrice = 3.5 };
            // Without a currency the price prints as a plain number, 3.5 rather than 3.50, and
            // SalePriceStr is null even though a sale price is set.
            Assert.Equal("3.5", noCurrency.PriceStr);
            Assert.Null(noCurrency.SalePriceStr);
        }

        [Fact]
        public void Centimetres_and_pixels_convert_both_ways_at_the_same_resolution()
        {
            // The expected numbers fit 2.54 cm per inch at 300 per inch: 10 / 2.54 × 300 ≈ 1181.1
            // gives 1181, and 1181 / 300 × 2.54 ≈ 9.9995 gives 10.
            Assert.Equal(1181, 10.0.ConvertToPixels(300));
            Assert.Equal(10, UnitHelper.ConvertFromPixels(1181, 300));
        }

        [Fact]
        public void Fictive_credits_never_fall_below_zero()
        {
            // Both cases fit Credits + PendingCredits − PendingCards kept at zero or more: 2 + 1 −
            // 5 = −2 gives 0, while 2 + 1 − 1 = 2 gives 2.
            Assert.Equal(0, new UserInfo { Credits = 2, PendingCredits = 1, PendingCards = 5 }.FictiveCredits);
            Assert.Equal(2, new UserInfo { Credits = 2, PendingCredits = 1, PendingCards = 1 }.FictiveCredits);
        }

        [Fact]
        public void Collection_pushes_changes_of_the_items_it_holds_only()
        {
            // Records, in order, only the property names that reach the item-change observable.
            var list = new ObservableCollectionProperty<Recipient>();
            var changes = new List<string>();
            list.ItemPropertyChangedObservable.Subscribe(e => changes.Add(e.PropertyName));
            var kept = new Recipient();
            var removed = new Recipient();
            list.Add(kept);
            list.Add(removed);
            // After this removal only kept is still held by the list.
            list.Remove(removed);

            // Of the four changes that follow, only kept.City is expected: removed left the list
            // before its change, and Clear drops kept before its Name change.
            kept.City = "Lyon";
            removed.City = "Nice";
            list.Clear();
            kept.Name = "Bo";

            Assert.Equal(new[] { "City" }, changes);
        }

        /// <summary>
        /// Builds an editor and starts a blank card; the editor tests rely on NewCard to create the
        /// card object and its single default recipient before editing.
        /// </summary>
        private static EditorViewModel NewEditor(TestServices services)
        {
            var editor = new EditorViewModel(services);
            editor.NewCard();
            return editor;
        }

        [Fact]
        public void Message_is_required_and_its_error_clears_once_written()
        {
            var editor = NewEditor(new TestServices());
            editor.MessageText = " ";
            Assert.True(editor.HasErrors);
            // GetErrors yields one resource key per broken rule, and a message of only whitespace
            // counts as empty.
            Assert.Equal(new[] { "Error_EmptyField" }, editor.GetErrors("MessageText").Cast<string>());

            // Writing real text removes the error and HasErrors turns false again.
            editor.MessageText = "Hello";
            Assert.False(editor.HasErrors);
            editor.Dispose();
        }

        [Fact]
        public void Recipient_commands_keep_the_current_number_within_the_list()
        {
            // CurRecipientNum is 1-based: with three recipients it runs from 1 to 3, and each
            // added recipient becomes the current one.
            var services = new TestServices();
            var editor = NewEditor(services);
            Assert.Single(editor.Recipients);
            Assert.Equal("FR", editor.CurRecipient.CountryISO);
            // With a single recipient the remove command is disabled, so the list never goes
            // empty.
            Assert.False(editor.RemoveRecipientCmd.CanExecute(null));

            editor.AddRecipientCmd.Execute(null);
            editor.AddRecipientCmd.Execute(null);
            Assert.Equal(3, editor.Recipients.Count);
            Assert.Equal(3, editor.CurRecipientNum);
            Assert.False(editor.NextRecipientCmd.CanExecute(null));

            editor.PreviousRecipientCmd.Execute(null);
            editor.PreviousRecipientCmd.Execute(null);
            Assert.Equal(1, editor.CurRecipientNum);
            Assert.False(editor.PreviousRecipientCmd.CanExecute(null));
            // Executing Previous at the first recipient anyway leaves the number at 1, so the
            // command checks its bounds itself and not only through CanExecute.
            editor.PreviousRecipientCmd.Execute(null);
            Assert.Equal(1, editor.CurRecipientNum);

            editor.NextRecipientCmd.Execute(null);
            editor.NextRecipientCmd.Execute(null);
            // Marks the third recipient so the test can check that the current one is the one
            // removed.
            editor.CurRecipient.Name = "Last";
            editor.RemoveRecipientCmd.Execute(null); // the last one: the number steps back
            Assert.Equal(2, editor.Recipients.Count);
            Assert.Equal(2, editor.CurRecipientNum);
            Assert.DoesNotContain(editor.Recipients, r => r.Name == "Last");
            // The card object's own recipient list shrinks along with the view model's list.
            Assert.Equal(2, editor.CardObject.Recipients.Count);

            editor.RemoveRecipientCmd.Execute(null);
            Assert.Single(editor.Recipients);
            Assert.False(editor.RemoveRecipientCmd.CanExecute(null));
            // Remove executed while CanExecute is false still keeps the last recipient.
            editor.RemoveRecipientCmd.Execute(null);
            Assert.Single(editor.Recipients);
            editor.Dispose();
        }

        [Fact]
        public async Task Leaving_the_editor_saves_a_draft_only_once_edited()
        {
            var services = new TestServices();
            var editor = NewEditor(services);
            editor.MessageFontFamily = "Arial"; // a style change alone, with no message
            // While only styling has changed, SaveCard writes nothing and the card store stays
            // empty.
            await editor.SaveCard();
            Assert.Empty(services.Cards.Data);

            editor.CurRecipient.Name = "Ann";
            editor.MessageAlignment = 0; // a later style change keeps the earlier edit
            await editor.SaveCard();
            // Reading the card back from the store shows the recipient name was saved.
            Assert.Equal("Ann", (await services.Cards.Load(editor.CardObject.Id)).Recipients[0].Name);
            editor.Dispose();
        }

        [Fact]
        public async Task Card_with_an_empty_message_is_not_sent()
        {
            var services = new TestServices();
            var editor = NewEditor(services);
            // Records whether OnRecipientRequired fires during the send attempt.
            var recipientRequired = false;
            editor.OnRecipientRequired.Subscribe(_ => recipientRequired = true);
            // A photo and a full French address are given, so the message is the only blank part
            // of the card.
            editor.Image = new byte[] { 1 };
            var r = editor.CurRecipient;
            r.Name = "Ann"; r.Street = "1 rue"; r.PostalCode = "75001"; r.City = "Paris";

            await editor.SendCard();

            Assert.True(recipientRequired);
            Assert.False(editor.IsFront); // turned to the side holding the message
            Assert.Equal(new[] { "Error_EmptyField" }, editor.GetErrors("MessageText").Cast<string>());
            // No navigation request means neither a send nor the account page was started, and
            // IsLoading is back to false on this early exit.
            Assert.Empty(services.Navigation.Requests);
            Assert.False(editor.IsLoading);
            editor.Dispose();
        }
        [Fact]
        public async Task Opening_a_saved_card_moves_its_old_single_recipient_into_the_list()
        {
            var services = new TestServices();
            // The store creates a MemoryCard; the cast reaches the obsolete single Recipient
            // property, set here next to a newer recipient list.
            var saved = (MemoryCard)services.Cards.CreateNew();
            saved.Message = "Old card";
            saved.MessageFontSize = 16;
            saved.MessageAlignment = 2;
#pragma warning disable 612
            saved.Recipient = Address("FR");
#pragma warning restore 612
            saved.Recipients = new List<Recipient> { new Recipient { Name = "Bob", CountryISO = "GB" } };
            await saved.Save(false);
            var editor = new EditorViewModel(services);
            var loaded = new TaskCompletionSource<bool>();
            // Subscribed before LoadCard so the signal cannot be missed; LoadCard is not awaited,
            // so the test waits on this signal and gives up after ten seconds.
            editor.CardLoaded.Subscribe(_ => loaded.TrySetResult(true));

            editor.LoadCard(saved.Id);
            await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal("Old card", editor.MessageText);
            Assert.Equal(16, editor.MessageFontSize);
            Assert.Equal(2, editor.MessageAlignment);
            // The single old recipient is placed in front of the entries already in the list.
            Assert.Equal(new[] { "Ann Lee", "Bob" }, editor.Recipients.Select(r => r.Name));
#pragma warning disable 612
            // The obsolete property is cleared, so the recipient is not held twice.
            Assert.Null(editor.CardObject.Recipient);
#pragma warning restore 612
            Assert.Equal(2, editor.CardObject.Recipients.Count);
            Assert.False(editor.IsLoading);
            editor.Dispose();
        }

        [Fact]
        public void Chosen_contact_fills_the_current_recipient_trimmed()
        {
            var services = new TestServices();
            var editor = NewEditor(services);
            // A second recipient becomes current, so the contact must land at index 1 and leave
            // the first untouched.
            editor.AddRecipientCmd.Execute(null);
            // The UI service hands back this contact when the editor asks for one; its fields
            // carry leading and trailing spaces.
            services.UI.Contact = new Recipient { Name = " Ann ", Street = "1 Main St ", City = " Leeds", PostalCode = "LS1", CountryISO = "GB" };

            editor.ContactCmd.Execute(null);

            var filled = editor.Recipients[1];
            Assert.Equal(new[] { "Ann", "1 Main St", "Leeds", "LS1", "GB" }, new[] { filled.Name, filled.Street, filled.City, filled.PostalCode, filled.CountryISO });
            Assert.Null(editor.Recipients[0].Name);
            // The change also reaches the card object's recipients, not only the view model's
            // copy.
            Assert.Equal("Ann", editor.CardObject.Recipients[1].Name);
            editor.Dispose();
        }

        [Fact]
        public void Home_tutorial_and_launch_image_follow_their_settings()
        {
            var services = new TestServices();
            // HomeViewModel is given a real Account registered as IAccount.
            services.Add<IAccount>(new Account(services));
            var home = new HomeViewModel(services);

            Assert.True(home.IsTuto);
            home.CloseTutoCmd.Execute(null);
            Assert.False(home.IsTuto);
            // Closing the tutorial stores hidden under the Tuto.Home local setting.
            Assert.Equal("hidden", services.Settings.GetLocalSettings("Tuto.Home"));

            Assert.False(home.HideLaunchImage);
            // HideLaunchImage starts false and reads back the value set.
            home.HideLaunchImage = true;
            Assert.True(home.HideLaunchImage);
            home.Dispose();
        }
    }
}
