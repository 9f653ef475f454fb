/*
 * Runs a home screen that lists draft cards and the signed-in account's sent cards, and keeps both
 * lists current with local storage and with app-wide notifications. The constructor resolves its
 * services, fills the draft and sent lists, and starts a sync only once the sent list has loaded.
 * It then wires up the commands and the notification subscriptions, which are all observed on the
 * sync context. Every list load fetches ids from the card object manager, loads those cards in
 * parallel and turns them into CardView rows sorted newest first. The loading paths share the
 * IsLoading flag, which also gates RefreshCmd, and Dispose releases the five subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cards.Common.Models;
using ReactiveUI;
using System.Reactive.Linq;

namespace Cards.Common.ViewModels
{
  public class HomeViewModel : ViewModelBase, IDisposable
  {
    private IServiceProvider _serviceProvider;
    private IAccount _account;
    private ISettings _settings;
    private ICardObjectManager _cardObjectManager;
    private ITracker _tracker;
    private INavigationManager _navigationManager;
    private INotificationManager _notificationManager;

    public HomeViewModel(IServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider;
      // Of these services, only the notification manager is checked for null before use; the
      // others are used directly.
      _settings = serviceProvider.GetService<ISettings>();
      _account = serviceProvider.GetService<IAccount>();
      _cardObjectManager = serviceProvider.GetService<ICardObjectManager>();
      _tracker = serviceProvider.GetService<ITracker>();
      _navigationManager = serviceProvider.GetService<INavigationManager>();
      _notificationManager = serviceProvider.GetService<INotificationManager>();

      DraftCards = new ObservableCollection<CardView>();
      SelectedDraftCards = new ObservableCollection<CardView>();
      SentCards = new ObservableCollection<CardView>();

      GetName();

      // FeedDraftsList is async void and is not awaited, so it runs alongside FeedSentsList, and
      // both set and clear the shared IsLoading flag.
      FeedDraftsList();
      // The sync is chained with ContinueWith, so it starts only after the sent list has finished
      // loading, whether that load succeeded or not.
      FeedSentsList().ContinueWith(_ => RunAsync(DoSync));

      // The command starts disabled and is enabled whenever a change to SelectedDraftCards.Count
      // reports a count above zero; running it deletes the selected drafts.
      ClearSelectionCmd = new ReactiveCommand(this.ObservableForProperty(x => x.SelectedDraftCards.Count).Select(x => x.Value > 0).StartWith(false));
      ClearSelectionCmd.Subscribe(_ => DeleteDraftCards());

      LoginCmd = new ReactiveCommand();
      LoginCmd.Subscribe(_ => _navigationManager.Request("Account"));

      // Refresh is allowed only while IsLoading is reported as false.
      var refreshCanExecute = this.ObservableForProperty(x => x.IsLoading).Select(x => !x.Value);
      RefreshCmd = new ReactiveCommand(refreshCanExecute);
      RefreshCmd.Subscribe(_ => DoSync());

      CloseTutoCmd = new ReactiveCommand();
      CloseTutoCmd.Subscribe(_ => IsTuto = false);

      // Every account message refreshes Name. "logged" reloads the sent list, syncs and hides the
      // launch image. "unlogged" reloads the sent list, which then comes back empty because no
      // account is logged in. Any other value only refreshes the name.
      _accountSubscription = Notifications.AccountMessages.ObserveOn(_syncContext).Subscribe(async x =>
      {
        GetName();

        switch (x)
        {
          case "logged":
            await FeedSentsList();
            DoSync();
            HideLaunchImage = true;
            break;
          case "unlogged":
            await FeedSentsList();
            break;
        }
      });

      // Change and delete notifications only affect the draft list; the handlers ignore cards in
      // other states.
      _cardObjectChangedSubscription = Notifications.CardObjectChanged.ObserveOn(_syncContext).Subscribe(CardObjectChangedHandler);
      _cardObjectDeletedSubscription = Notifications.CardObjectDeleted.ObserveOn(_syncContext).Subscribe(CardObjectDeletedHandler);
      
      _needSyncSubscription = Notifications.NeedSync.ObserveOn(_syncContext).Subscribe(_ => DoSync());
      _showTutoSubscription = Notifications.ShowTuto.ObserveOn(_syncContext).Subscribe(x => IsTuto = x);

      _tracker.TrackApp("home");

      // The channel is opened without awaiting it, so the constructor does not wait for it to
      // finish.
      if (_notificationManager != null)
        _notificationManager.OpenChannelForApplicationAsync(_account.UserName);
    }

    private IDisposable _accountSubscription;
    private IDisposable _cardObjectChangedSubscription;
    private IDisposable _cardObjectDeletedSubscription;
    private IDisposable _needSyncSubscription;
    private IDisposable _showTutoSubscription;

    /// <summary>
    /// Unsubscribes from the notification streams; the commands are not disposed here.
    /// </summary>
    public void Dispose()
    {
      _accountSubscription.Dispose();
      _cardObjectChangedSubscription.Dispose();
      _cardObjectDeletedSubscription.Dispose();
      _needSyncSubscription.Dispose();
      _showTutoSubscription.Dispose();
    }

    public bool IsLoading
    {
      get { return _IsLoading; }
      set
      {
        _IsLoading = value;
        // The change is raised on every assignment, even when the value is the same.
        RaisePropertyChanged("IsLoading");
      }
    }
    private bool _IsLoading;

    /// <summary>
    /// Computed on each read, so code that changes DraftCards must raise its change itself, as the
    /// feed, handler and delete methods do.
    /// </summary>
    public bool IsDraftCards => DraftCards.Count > 0;

    public ObservableCollection<CardView> DraftCards { get; private set; }

    public ObservableCollection<CardView> SelectedDraftCards { get; private set; }

    public bool IsSentCards => SentCards.Count > 0;

    public ObservableCollection<CardView> SentCards { get; private set; }

    public string Name { get; private set; }

    public bool IsTuto
    {
      // The tutorial shows while "Tuto.Home" is unset. Setting false stores "hidden", and setting
      // true stores null so the tutorial shows again.
      get { return _settings.GetLocalSettings("Tuto.Home") == null; }
      set
      {
        _settings.SetLocalSettings("Tuto.Home", value ? null : "hidden");
        RaisePropertyChanged("IsTuto");
      }
    }

    public bool HideLaunchImage
    {
      // Stored as the presence of a setting. It is written only when the value changes, and no
      // property change is raised.
      get { return _settings.GetLocalSettings("HideLaunchImage") != null; }
      set
      {
        if (value != HideLaunchImage)
          _settings.SetLocalSettings("HideLaunchImage", value ? "true" : null);
      }
    }

    public ReactiveCommand LoginCmd { get; protected set; }

    public ReactiveCommand ClearSelectionCmd { get; protected set; }

    public ReactiveCommand CloseTutoCmd { get; protected set; }

    public ReactiveCommand RefreshCmd { get; protected set; }

    /// <summary>
    /// The editor is given a new card before navigation.
    /// </summary>
    public void NewCard()
    {
      var editorViewModel = new EditorViewModel(_serviceProvider);
      editorViewModel.NewCard();

      _navigationManager.Request("Editor", editorViewModel);
    }

    /// <summary>
    /// Navigation happens first, and the card is loaded into the editor after it.
    /// </summary>
    public void LoadCard(CardView card)
    {
      var editorViewModel = new EditorViewModel(_serviceProvider);
      _navigationManager.Request("Editor", editorViewModel);

      editorViewModel.LoadCard(card.Id);
    }

    /// <summary>
    /// One display row per card; both dates are preformatted as short-date strings.
    /// </summary>
    public class CardView
    {
      public string Id { get; set; }

      public string Image { get; set; }

      public string Title { get; set; }

      public string Title2 { get; set; }

      public string ToolTip { get; set; }

      public string SentDate { get; set; }

      public string CreateDate { get; set; }

      public string JobId { get; set; }

      public bool IsSent { get; set; }
    }

    /// <summary>
    /// After a successful sync only the sent list is reloaded and a toast is shown; the draft list
    /// is left as it is.
    /// </summary>
    private async void DoSync()
    {
      IsLoading = true;

      var sync = new Synchronize(_serviceProvider);
      if (await sync.Do())
      {
        await FeedSentsList();
        _serviceProvider.GetService<IUIManager>().ShowToast(_settings.GetRes("Success_Synced"));
      }

      IsLoading = false;
    }

    private async void FeedDraftsList()
    {
      IsLoading = true;

      var ids = await _cardObjectManager.GetIds(CardObject.DraftName);
      var list = await GetCards(ids);

      // Clearing happens only after all cards have loaded, so the old rows stay visible during the
      // load.
      DraftCards.Clear();
      DraftCards.AddRange(list);

      RaisePropertyChanged(() => IsDraftCards);
      RaisePropertyChanged(() => DraftCards);

      IsLoading = false;
    }

    private async Task FeedSentsList()
    {
      IsLoading = true;

      // Sent cards are stored under the user name; when no one is logged in the list is emptied.
      if (_account.IsLogged())
      {
        var ids = await _cardObjectManager.GetIds(_account.UserName);
        var list = await GetCards(ids);

        SentCards.Clear();
        SentCards.AddRange(list);
      }
      else
      {
        SentCards.Clear();
      }

      RaisePropertyChanged(() => IsSentCards);
      RaisePropertyChanged(() => SentCards);

      IsLoading = false;
    }

    /// <summary>
    /// Loads every id concurrently, drops null results and orders the rest by CreateDate, newest
    /// first. For example, ids a, b and c, where a loads as null and c was created after b, give
    /// [c, b]. An empty id list returns an empty list without calling Load.
    /// </summary>
    private async Task<List<CardView>> GetCards(List<string> ids)
    {
      var list = new List<CardView>();

      if (ids.Count > 0)
      {
        var tasks = new List<Task<CardObject>>();

        foreach (var id in ids)
          tasks.Add(_cardObjectManager.Load(id));

        foreach (var cardObject in (await Task.WhenAll(tasks)).Where(x => x != null).OrderByDescending(x => x.CreateDate))
          list.Add(GetCardView(cardObject));
      }

      return list;
    }

    private CardView GetCardView(CardObject cardObject)
    {
      var card = new CardView
      {
        Id = cardObject.Id,
        JobId = cardObject.Ref,
        Image = cardObject.GetPath(CardObject.ThumbName + "?" + Guid.NewGuid()),
        IsSent = cardObject.State == CardObject.StateEnum.Sent,
        CreateDate = cardObject.CreateDate.ToString("d"),
        SentDate = (cardObject.State == CardObject.StateEnum.Sent && cardObject.SentDate.HasValue ? cardObject.SentDate.Value.ToString("d") : null)
      };
      

      // With a recipient list, Title is the first recipient's name. With more than one recipient,
      // Title2 shows a count followed by a glyph: the full count when the first name is empty,
      // otherwise "+ " and the number of others. For 3 recipients with a named first one that
      // gives "+ 2". The tooltip lists every recipient on its own line, using "?" for an empty
      // name.
      if (cardObject.Recipients != null && cardObject.Recipients.Count > 0)
      {
        card.Title = cardObject.Recipients[0].Name;

        if (cardObject.Recipients.Count > 1)
        {
          if (string.IsNullOrEmpty(card.Title))
            card.Title2 = string.Concat(cardObject.Recipients.Count, "\uE13D");
          else
            card.Title2 = "+ " + (cardObject.Recipients.Count - 1) + "\uE13D";

          var names = cardObject.Recipients.Select(x => "᛫ " + (string.IsNullOrEmpty(x.Name) ? "?" : x.Name)).ToArray();
          card.ToolTip = string.Join("\n", names);
        }
      }
      else if (cardObject.Recipient != null)
      {
        card.Title = cardObject.Recipient.Name;
      }
      else
      {
        card.Title = null;
      }
      return card;
    }

    /// <summary>
    /// A logged-in user's stored Name is shown, with the "Title_Account" resource as the fallback
    /// when it is missing or empty; logged out, the resource is always used.
    /// </summary>
    private void GetName()
    {
      if (_account.IsLogged())
      {
        var name = _settings.GetLocalSettings("Name") as string;
        Name = string.IsNullOrEmpty(name) ? _settings.GetRes("Title_Account") : name;
      }
      else
        Name = _settings.GetRes("Title_Account");

      RaisePropertyChanged(() => Name);
    }

    /// <summary>
    /// An existing row is replaced and the rebuilt row is put first, so an edited draft moves to
    /// the top. IsDraftCards is raised only when a row was added, because replacing a row leaves
    /// the count unchanged.
    /// </summary>
    private void CardObjectChangedHandler(CardObject cardObject)
    {
      if (cardObject.State == CardObject.StateEnum.Draft)
      {
        var card = DraftCards.FirstOrDefault(x => x.Id == cardObject.Id);
        if (card != null)
          DraftCards.Remove(card);

        var newCard = GetCardView(cardObject);
        DraftCards.Insert(0, newCard);

        if (card == null)
          RaisePropertyChanged(() => IsDraftCards);
      }
    }

    /// <summary>
    /// Ids that are not in the list are ignored.
    /// </summary>
    private void CardObjectDeletedHandler(CardObject cardObject)
    {
      if (cardObject.State == CardObject.StateEnum.Draft)
      {
        var card = DraftCards.FirstOrDefault(x => x.Id == cardObject.Id);
        if (card != null)
        {
          DraftCards.Remove(card);
          RaisePropertyChanged(() => IsDraftCards);
        }
      }
    }

    private async void DeleteDraftCards()
    {
      if (SelectedDraftCards.Count == 0)
        return;

      IsLoading = true;

      // The ids and rows are copied before the await, because the selection can change while
      // storage deletes them; the rows leave the list only after the delete completes.
      var ids = SelectedDraftCards.Select(c => c.Id).ToList();
      var cards = SelectedDraftCards.ToList();

      await _cardObjectManager.Delete(ids);

      foreach (var c in cards)
        DraftCards.Remove(c);

      // Clearing the selection drops the count to zero, which disables ClearSelectionCmd again.
      SelectedDraftCards.Clear();
      RaisePropertyChanged(() => IsDraftCards);

      IsLoading = false;
    }
  }
}
