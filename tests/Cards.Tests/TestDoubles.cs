using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cards.Common;
using Cards.Common.Models;
using Newtonsoft.Json;

namespace Cards.Tests
{
    /// <summary>Settings with resource names as texts and local settings in memory.</summary>
    public class TestSettings : ISettings
    {
        /// <summary>
        /// Backs GetLocalSettings and SetLocalSettings; setting a name to null removes the key, so
        /// reading it back yields null either way.
        /// </summary>
        public readonly Dictionary<string, object> Local = new Dictionary<string, object>();
        /// <summary>
        /// Has a setter, unlike the other settings, so a test can point print calls at its own
        /// endpoint.
        /// </summary>
        public string PrintServiceUrl { get; set; } = "http://127.0.0.1:9/";
        public int ProductId => 8;
        public string AppId => "Cards Tests";
        public bool IsTest => true;
        public string GeographicId => "FR";
        public string CountryId => "FR";
        public string LangId => "en";
        public int PrinterId => 1;
        public string PreferedCurrency => "EUR";
        public double CardWidthInCentimeters => 14.5;
        public double CardHeightInCentimeters => 15.0;
        public uint TargetDpi => 200;
        public double BorderWidthInCentimeters => 0.5;
        public string AppVersion => "1.0";
        public string AppPlatform => "Tests";
        /// <summary>
        /// Returns the resource name itself, so a lookup of "X" yields "X" and tests can assert on
        /// resource names directly.
        /// </summary>
        public string GetRes(string name) => name;
        public object GetLocalSettings(string name) => Local.TryGetValue(name, out var v) ? v : null;
        public void SetLocalSettings(string name, object value)
        {
            if (value == null) Local.Remove(name); else Local[name] = value;
        }
    }

    public class TestNavigation : INavigationManager
    {
        /// <summary>
        /// Calls may come from several threads, so Request appends under a lock on the list and
        /// always reports success.
        /// </summary>
        public readonly List<(string Todo, object Parameter)> Requests = new List<(string, object)>();
        public bool Request(string todo, object parameter = null)
        {
            lock (Requests) Requests.Add((todo, parameter));
            return true;
        }
    }

    public class TestUIManager : IUIManager
    {
        /// <summary>
        /// Every MessageDialog call resolves to this value; ContactPicker resolves to Contact,
        /// which is null until a test sets it.
        /// </summary>
        public MessageDialogResult DialogResult = MessageDialogResult.LeftButton;
        public Recipient Contact;
        public readonly List<string> Toasts = new List<string>();
        public Task<Recipient> ContactPicker() => Task.FromResult(Contact);
        public Task<MessageDialogResult> MessageDialog(string message, string leftButton, string rightButton = null, string caption = null) => Task.FromResult(DialogResult);
        public void ShowToast(string message) { lock (Toasts) Toasts.Add(message); }
    }

    public class TestTracker : ITracker
    {
        public readonly List<string> Exceptions = new List<string>();
        public string SessionId => "test-session";
        public string cn => null;
        public void TrackApp(string screen) { }
        /// <summary>
        /// Only exception descriptions are recorded; the other tracking calls discard their
        /// arguments.
        /// </summary>
        public void TrackAppException(string screen, string description, int isFatal = 0) { lock (Exceptions) Exceptions.Add(description); }
        public void TrackAppEvent(string screen, string category, string action, string label = null, int value = 0) { }
        public void TrackECommerceTransaction(string transactionId, string affiliation, decimal revenue, decimal shipping, decimal tax, string currencyCode) { }
        public void TrackECommerceItem(string transactionId, string name, decimal price, int quantity, string code, string category, string currencyCode) { }
        public void TrackCampaign(string campaignId, string campaignName, string campaignSource, string campaignMedium, string campaignKeyword, string campaignContent, string documentReferrer = null) { }
        public void TrackPage(string title, string url) { }
        public void TrackEvent(string category, string action, string label = null, int value = 0) { }
    }

    public class MemoryPasswordStorage : IPasswordStorage
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public void Set(string userName, string password) { UserName = userName; Password = password; }
        public void Clear() { UserName = null; Password = null; }
        /// <summary>
        /// Counts as set only when both user name and password are non-empty.
        /// </summary>
        public bool IsSet() => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
    }

    /// <summary>Cards kept as JSON in memory, as the program keeps them on disk.</summary>
    public class MemoryCardStore : ICardObjectManager
    {
        /// <summary>
        /// Card id to serialized card; Thumbs maps card id to downloaded bytes, and writers of both
        /// take the lock on Data.
        /// </summary>
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        public readonly Dictionary<string, byte[]> Thumbs = new Dictionary<string, byte[]>();
        private int _nextDraft;

        public Task<CardObject> Load(string id)
        {
            lock (Data)
            {
                if (!Data.TryGetValue(id, out var json)) return Task.FromResult<CardObject>(null);
                // Each Load deserializes a fresh object, so edits to a loaded card reach the store
                // only through Save; Store is not serialized and must be reattached here.
                var card = JsonConvert.DeserializeObject<MemoryCard>(json);
                card.Store = this;
                return Task.FromResult<CardObject>(card);
            }
        }

        public Task<List<string>> GetIds(string owner)
        {
            // Appending "-" makes owner "ab" match "ab-1" but not "abc-1", case-insensitively; ids
            // come back in descending order, so "ab-2" precedes "ab-10".
            lock (Data)
                return Task.FromResult(Data.Keys.Where(k => k.StartsWith(owner + "-", StringComparison.OrdinalIgnoreCase)).OrderByDescending(k => k).ToList());
        }

        public Task Delete(List<string> ids)
        {
            // Ids not present are skipped, because Dictionary.Remove just returns false for them.
            lock (Data) foreach (var id in ids) Data.Remove(id);
            return Task.CompletedTask;
        }

        public Task<bool> IsExists(string id)
        {
            lock (Data) return Task.FromResult(Data.ContainsKey(id));
        }

        /// <summary>
        /// The new card has no Id until its first Save.
        /// </summary>
        public CardObject CreateNew() => new MemoryCard { Store = this };

        /// <summary>
        /// Zero-padded to four digits: the first call gives "draft-0001", the tenth "draft-0010".
        /// </summary>
        public string NewDraftId() => "draft-" + (++_nextDraft).ToString("D4");
    }

    public class MemoryCard : CardObject
    {
        [JsonIgnore] public MemoryCardStore Store;
        [JsonIgnore] public byte[] Photo;

        public override string GetPath(string fileName = "") => "mem://" + Id + "/" + fileName;

        public override Task Save(bool isSendMessage = true)
        {
            // A card saved without an id receives a draft id, so IsDraft is true for it
            // afterwards.
            if (Id == null) Id = Store.NewDraftId();
            // Photo and Store are marked JsonIgnore, so a card loaded back has a null Photo.
            lock (Store.Data) Store.Data[Id] = JsonConvert.SerializeObject(this);
            // Notifies only after the JSON is stored, so a subscriber that calls Load sees the new
            // state.
            if (isSendMessage) Notifications.CardObjectChanged.OnNext(this);
            return Task.CompletedTask;
        }

        public override Task Delete(bool isSendMessage = true)
        {
            // Removes by the current Id; the deleted notification still carries the in-memory
            // object.
            lock (Store.Data) Store.Data.Remove(Id);
            if (isSendMessage) Notifications.CardObjectDeleted.OnNext(this);
            return Task.CompletedTask;
        }

        public override void ProtectFromOverwriting() { }
        public override Task<object> OpenPhoto() => Task.FromResult<object>(Photo);
        public override Task<object> PhotoPicker() => Task.FromResult<object>(null);

        public override async Task DownloadThumb(Uri uri)
        {
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(uri);
                // The bytes are keyed by the card's Id at the time the download finishes.
                lock (Store.Data) Store.Thumbs[Id] = bytes;
            }
        }

        public override Task<Tuple<string, string>> GetImagesForSending(object photo)
        {
            // The photo must be a byte array. The first item is its base64 text and the second is
            // the first four characters of that text.
            var data = Convert.ToBase64String((byte[])photo);
            return Task.FromResult(Tuple.Create(data, data.Substring(0, 4)));
        }

        /// <summary>
        /// Only ids from NewDraftId carry this prefix, so loaded cards with other ids count as
        /// non-drafts; Id must be non-null.
        /// </summary>
        public override bool IsDraft() => Id.StartsWith("draft-");
    }

    /// <summary>The services the library asks for, as the program's ServiceProvider hands them.</summary>
    public class TestServices : IServiceProvider
    {
        public readonly TestSettings Settings = new TestSettings();
        public readonly TestNavigation Navigation = new TestNavigation();
        public readonly TestUIManager UI = new TestUIManager();
        public readonly TestTracker Tracker = new TestTracker();
        public readonly MemoryPasswordStorage Passwords = new MemoryPasswordStorage();
        public readonly MemoryCardStore Cards = new MemoryCardStore();
        private readonly Dictionary<Type, object> _extra = new Dictionary<Type, object>();

        /// <summary>
        /// Keyed by the compile-time T, so Add&lt;IFoo&gt;(impl) registers under IFoo while
        /// Add(impl) registers under impl's declared type; a later Add replaces an earlier one.
        /// </summary>
        public void Add<T>(T service) => _extra[typeof(T)] = service;

        /// <summary>
        /// The six fixed services are checked first, so an extra registered under one of those
        /// interfaces is never returned.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ISettings)) return Settings;
            if (serviceType == typeof(INavigationManager)) return Navigation;
            if (serviceType == typeof(IUIManager)) return UI;
            if (serviceType == typeof(ITracker)) return Tracker;
            if (serviceType == typeof(IPasswordStorage)) return Passwords;
            if (serviceType == typeof(ICardObjectManager)) return Cards;
            return _extra.TryGetValue(serviceType, out var s) ? s : null;
        }
    }

    public static class Wait
    {
        /// <summary>Polls until the condition holds; fails the test after ten seconds.</summary>
        public static async Task Until(Func<bool> condition, string what = "condition")
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            // The condition is checked before any delay, so one that already holds returns at
            // once; otherwise it is polled every 20 ms until the deadline passes.
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Timed out waiting for " + what);
                await Task.Delay(20);
            }
        }
    }
}
