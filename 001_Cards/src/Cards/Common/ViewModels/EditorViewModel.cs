/*
 * Backs a two-sided card editor: the front holds an image, and the back holds a message and a list
 * of postal recipients. The constructor wires commands to enablement observables built on
 * IsLoading, Image, the recipient count and the current recipient number. NewCard or LoadCard must
 * run first, because they set CardObject and attach the auto-fill handlers that copy edits into it
 * and mark it dirty. SendCard validates the card, checks login and credits, asks for confirmation,
 * builds a PrintJob and sends it through the account service. On success it releases the
 * subscriptions and navigates home.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Cards.Common.Helpers;
using Cards.Common.Models;
using Cards.Common.Tools;
using ReactiveUI;

namespace Cards.Common.ViewModels
{
  /// <summary>
  /// Editor state for one card, kept in step with CardObject once NewCard or LoadCard has run.
  /// </summary>
  public class EditorViewModel : ViewModelBase, ICardEditorViewModel, IDisposable
  {
    private readonly IServiceProvider _serviceProvider;
    private readonly ISettings _settings;
    private readonly INavigationManager _navigationManager;
    private readonly ITracker _tracker;
    private readonly IUIManager _uiManager;
    private object _Image;
    private string _Name;
    private bool _IsLoading;
    private bool _IsSending;
    private bool _IsFront = true;
    private string _BorderBrush;

    private string _MessageText;
    private bool _IsMessageTooLong;
    private string _MessageFontFamily;
    private double _MessageFontSize;
    private int _MessageAlignment = (int)TextAlignment.Left; // 1:left, 0:center, 2:right
    /// <summary>
    /// Recipients are shown one at a time, and CurRecipientNum selects among them.
    /// </summary>
    private readonly ObservableCollectionProperty<Recipient> _Recipients = new ObservableCollectionProperty<Recipient>();
    /// <summary>
    /// One-based index into Recipients; the CurRecipientNum setter keeps it between 1 and the
    /// count.
    /// </summary>
    private int _CurRecipientNum = 1;

    /// <summary>
    /// Set by edits after auto-fill is attached; SaveCard writes only when this is true.
    /// </summary>
    private bool _cardObjectIsDirty;
    private string _HeaderText;

    /// <summary>
    /// Exposed as ActionInjection; nothing in this class reads or fills it.
    /// </summary>
    private readonly Dictionary<string, Action> _actionInjection = new Dictionary<string, Action>();

    private IDisposable _canBeSentSubscription;
    private IDisposable _showTutoSubscription;

    public EditorViewModel(IServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider;
      _settings = serviceProvider.GetService<ISettings>();
      _navigationManager = serviceProvider.GetService<INavigationManager>();
      _tracker = serviceProvider.GetService<ITracker>();
      _uiManager = serviceProvider.GetService<IUIManager>();

      // Observable for CRUD Status
      var canBeWork =
        this.ObservableForProperty(x => x.IsLoading)
            .Select(x => !x.Value);
      // Image-editing commands need a loaded image as well as an idle editor, and they start
      // disabled.
      var canBeOverwrite =
        this.WhenAnyValue(x => x.IsLoading, x => x.Image,
          (isLoading, image) => !isLoading && image != null).StartWith(false);

      // Observable
      CardLoaded = new Subject<bool>();
      OnImageRequired = new Subject<bool>();
      OnMessageFocus = new Subject<bool>();
      OnRecipientRequired = new Subject<bool>();
      OnRecipientFocus = new Subject<bool>();
      OnPopup = new Subject<string>();

      // Front Command
      ChangeImageCmd = new ReactiveCommand(canBeWork, true);
      // IsLoading is raised for the whole picker call, which disables every command gated on
      // canBeWork, this one included, until it returns.
      ChangeImageCmd.Subscribe(async _ =>
      {
        IsLoading = true;
        await ChangeImage();
        IsLoading = false;
      });

      AdjustSizeCmd = new ReactiveCommand(canBeOverwrite, true);
      RotateCmd = new ReactiveCommand(canBeOverwrite, true);


      // Back Command
      BorderPopupCmd = new ReactiveCommand(canBeOverwrite, true);
      FlipCmd = new ReactiveCommand(canBeWork, true);
      // Switches between the front and back sides; the IsFront setter refreshes both tutorial
      // flags.
      FlipCmd.Subscribe(_ => IsFront = !IsFront);

      // Message Command
      MessageLeftAlignCmd = new ReactiveCommand(canBeWork, true);
      MessageLeftAlignCmd.Subscribe(_ => MessageAlignment = (int)TextAlignment.Left);
      MessageCenterAlignCmd = new ReactiveCommand(canBeWork, true);
      MessageCenterAlignCmd.Subscribe(_ => MessageAlignment = (int)TextAlignment.Center);
      MessageRightAlignCmd = new ReactiveCommand(canBeWork, true);
      MessageRightAlignCmd.Subscribe(_ => MessageAlignment = (int)TextAlignment.Right);
      MessageFontPopupCmd = new ReactiveCommand(canBeWork, true);

      // Send Command
      SendCardCmd = new ReactiveCommand(canBeWork, true);
      SendCardCmd.Subscribe(async _ => await SendCard());

      // Global Command
      LoginCmd = new ReactiveCommand();
      LoginCmd.Subscribe(_ => _navigationManager.Request("Account", null));

      ContactCmd = new ReactiveCommand(canBeWork, true);
      ContactCmd.Subscribe(async _ => await GetContact());

      // Tuto
      CloseFrontTutoCmd = new ReactiveCommand();
      CloseFrontTutoCmd.Subscribe(_ => IsFrontTuto = false);
      CloseBackTutoCmd = new ReactiveCommand();
      CloseBackTutoCmd.Subscribe(_ => IsBackTuto = false);

      // Recipient
      AddRecipientCmd = new ReactiveCommand();
      AddRecipientCmd.Subscribe(_ => AddNewRecipient());

      // Removing is allowed only while more than one recipient exists, so the list never becomes
      // empty through this command.
      RemoveRecipientCmd = new ReactiveCommand(Recipients.ObservableForProperty(x => x.Count).Select(x => x.Value > 1).StartWith(false), true);
      RemoveRecipientCmd.Subscribe(_ => RemoveCurRecepient());

      // Going back is allowed only from recipient 2 onward.
      PreviousRecipientCmd = new ReactiveCommand(this.ObservableForProperty(x => x.CurRecipientNum).Select(x => x.Value > 1).StartWith(false), true);
      PreviousRecipientCmd.Subscribe(_ => CurRecipientNum--);

      // Going forward is allowed while the current number is below the count; with 3 recipients
      // and number 2 it is enabled, and with number 3 it is not.
      NextRecipientCmd = new ReactiveCommand(this.WhenAnyValue(x => x.CurRecipientNum, x => x.Recipients.Count, (num, cnt) => num < cnt).StartWith(false), true);
      NextRecipientCmd.Subscribe(_ => CurRecipientNum++);

      // Subscription
      HeaderText = _settings.GetRes("Title_Front");
      // Keeps the header title matched to the visible side.
      this.ObservableForProperty(x => x.IsFront)
        .Subscribe(x => { HeaderText = x.Value ? _settings.GetRes("Title_Front") : _settings.GetRes("Title_Back"); });

      // An outside request to send runs the same SendCard path as the command, on the captured
      // synchronization context.
      _canBeSentSubscription = Notifications.TrySendCard.ObserveOn(_syncContext).Subscribe(async _ => await SendCard());
      // A ShowTuto notification turns both tutorials on or off at once, though each getter still
      // hides the one for the side not shown.
      _showTutoSubscription = Notifications.ShowTuto.ObserveOn(_syncContext).Subscribe(x => IsFrontTuto = IsBackTuto = x);

      _tracker.TrackApp("editor");
    }

    /// <summary>
    /// Ends only the two notification subscriptions; the commands and the auto-fill subscriptions
    /// stay attached.
    /// </summary>
    public void Dispose()
    {
      _canBeSentSubscription.Dispose();
      _showTutoSubscription.Dispose();
    }

    #region Public Data Property
    public object Image
    {
      set
      {
        _Image = value;
        RaisePropertyChanged("Image");
      }
      get { return _Image; }
    }

    public string Name
    {
      set
      {
        _Name = value;
        RaisePropertyChanged("Name");
      }
      get { return _Name; }
    }

    public bool IsFront
    {
      set
      {
        _IsFront = value;
        RaisePropertyChanged("IsFront");
        // The tutorial getters depend on IsFront, so both are re-raised: the side now hidden hides
        // its tutorial too.
        this.RaisePropertyChanged(() => IsFrontTuto);
        this.RaisePropertyChanged(() => IsBackTuto);
      }
      get { return _IsFront; }
    }

    public bool IsLoading
    {
      set
      {
        _IsLoading = value;
        RaisePropertyChanged("IsLoading");
      }
      get { return _IsLoading; }
    }

    public bool IsSending
    {
      set
      {
        _IsSending = value;
        RaisePropertyChanged("IsSending");
      }
      get { return _IsSending; }
    }

    public string BorderBrush
    {
      set { this.SetAndRaisePropertyChanged(ref _BorderBrush, value); }
      get { return _BorderBrush; }
    }

    public string MessageText
    {
      set { this.SetAndRaisePropertyChanged(ref _MessageText, value); }
      get { return _MessageText; }
    }

    public bool IsMessageTooLong
    {
      set
      {
        _IsMessageTooLong = value;
        RaisePropertyChanged("IsMessageTooLong");
      }
      get { return _IsMessageTooLong; }
    }

    public string MessageFontFamily
    {
      set
      {
        _MessageFontFamily = value;
        RaisePropertyChanged("MessageFontFamily");
      }
      get { return _MessageFontFamily; }
    }

    public double MessageFontSize
    {
      set
      {
        _MessageFontSize = value;
        RaisePropertyChanged("MessageFontSize");
      }
      get { return _MessageFontSize; }
    }

    public int MessageAlignment
    {
      set
      {
        _MessageAlignment = value;
        RaisePropertyChanged("MessageAlignment");
      }
      get { return _MessageAlignment; }
    }

    public ObservableCollectionProperty<Recipient> Recipients
    {
      get { return _Recipients; }
    }

    public int CurRecipientNum
    {
      get { return _CurRecipientNum; }
      // Values outside 1..Count are silently ignored, so with 3 recipients a value of 4 leaves the
      // number unchanged. CurRecipient is re-raised because it is derived from this number.
      set
      {
        if (value < 1) return;
        if (value > Recipients.Count) return;
        _CurRecipientNum = value;
        RaisePropertyChanged("CurRecipientNum");
        this.RaisePropertyChanged(() => CurRecipient);

      }
    }

    public Recipient CurRecipient
    {
      // Null when the list is empty; otherwise the recipient at the one-based CurRecipientNum.
      get { return Recipients.Count == 0 ? null : Recipients[CurRecipientNum - 1]; }
    }

    public CardObject CardObject { get; private set; }

    public bool CardObjectIsDirty
    {
      get { return _cardObjectIsDirty; }
      set { _cardObjectIsDirty = value; }
    }

    public bool IsFrontTuto
    {
      get
      {
        // The front tutorial is shown only on the front side, and only while its local setting is
        // still unset.
        if (!IsFront)
          return false;
        return _settings.GetLocalSettings("Tuto.Editor.Front") == null;
      }
      set
      {
        // Showing stores null and hiding stores "hidden"; the getter treats any non-null value as
        // hidden.
        _settings.SetLocalSettings("Tuto.Editor.Front", value ? null : "hidden");
        RaisePropertyChanged("IsFrontTuto");
      }
    }

    public bool IsBackTuto
    {
      get
      {
        // Mirror of IsFrontTuto, for the back side.
        if (IsFront)
          return false;
        return _settings.GetLocalSettings("Tuto.Editor.Back") == null;
      }
      set
      {
        _settings.SetLocalSettings("Tuto.Editor.Back", value ? null : "hidden");
        RaisePropertyChanged("IsBackTuto");
      }
    }

    public string HeaderText
    {
      set
      {
        _HeaderText = value;
        RaisePropertyChanged("HeaderText");
      }
      get { return _HeaderText; }
    }

    public AddressBook Addresses
    {
      // Resolved from the service provider on every read.
      get { return _serviceProvider.GetService<AddressBook>(); }
    }
    #endregion

    #region Public Command Property
    public Subject<bool> CardLoaded { get; protected set; }
    public Subject<bool> OnImageRequired { get; protected set; }
    public Subject<bool> OnMessageFocus { get; protected set; }
    public Subject<bool> OnRecipientRequired { get; protected set; }
    public Subject<bool> OnRecipientFocus { get; protected set; }
    public Subject<string> OnPopup { get; protected set; }

    public ReactiveCommand LoginCmd { get; protected set; }
    public ReactiveCommand SendCardCmd { get; protected set; }

    public Dictionary<string, Action> ActionInjection
    {
      get { return _actionInjection; }
    }

    // Front Command
    public ReactiveCommand AdjustSizeCmd { get; protected set; }
    public ReactiveCommand FlipCmd { get; protected set; }
    public ReactiveCommand RotateCmd { get; protected set; }
    public ReactiveCommand ChangeImageCmd { get; protected set; }
    public ReactiveCommand ApplyFrontCmd { get; protected set; }

    //Back Command
    public ReactiveCommand MessageLeftAlignCmd { get; protected set; }
    public ReactiveCommand MessageCenterAlignCmd { get; protected set; }
    public ReactiveCommand MessageRightAlignCmd { get; protected set; }
    public ReactiveCommand MessageFontPopupCmd { get; protected set; }
    public ReactiveCommand ContactCmd { get; protected set; }
    public ReactiveCommand CloseFrontTutoCmd { get; protected set; }
    public ReactiveCommand CloseBackTutoCmd { get; protected set; }

    public ReactiveCommand AddRecipientCmd { get; protected set; }
    public ReactiveCommand RemoveRecipientCmd { get; protected set; }
    public ReactiveCommand PreviousRecipientCmd { get; protected set; }
    public ReactiveCommand NextRecipientCmd { get; protected set; }

    // BorderBack Command
    public ReactiveCommand BorderPopupCmd { get; protected set; }
    #endregion

    #region Protected
    protected override bool PropertyValidation(string pn)
    {
      // Only MessageText carries a rule here, which is that it must not be empty; every other
      // property passes.
      return !pn.IsProperty(() => MessageText) ||
             PropIsValid_Required(_settings.GetRes("Error_EmptyField"), pn);
    }
    #endregion

    #region Private Command Impl

    private async Task ChangeImage()
    {
      // With no card object nothing happens, and a null picker result keeps the current image.
      if (CardObject != null)
      {
        var img = await CardObject.PhotoPicker();
        if (img != null) Image = img;
      }
    }

    private async Task GetContact()
    {
      var contact = await _uiManager.ContactPicker();
      // Contact fields fill the recipient being shown. Text fields are trimmed, null stays null,
      // and CountryISO is copied as it is.
      if (contact != null && CurRecipient != null)
      {
        CurRecipient.Name = contact.Name?.Trim();
        CurRecipient.Street = contact.Street?.Trim();
        CurRecipient.City = contact.City?.Trim();
        CurRecipient.PostalCode = contact.PostalCode?.Trim();
        CurRecipient.Region = contact.Region?.Trim();
        CurRecipient.CountryISO = contact.CountryISO;
      }
    }

    public async Task SendCard()
    {
      // IsLoading covers only the checks and the account lookups; once the dialog opens it is
      // cleared, and IsSending covers the upload.
      IsLoading = true;

      if (!CheckCard())
      {
        IsLoading = false;
        return;
      }

      _tracker.TrackAppEvent("editor", "sendcard", "begin");

      var acct = _serviceProvider.GetService<IAccount>();

      // Not logged in or too few credits both send the user to the Account page with the recipient
      // count and stop. Each recipient needs one credit, so 3 recipients and 2 credits stop here.
      if (!acct.IsLogged())
      {
        _navigationManager.Request("Account", Recipients.Count);
        IsLoading = false;
        return;
      }

      var userInfo = await acct.GetUserInfo(true);

      if (userInfo.FictiveCredits < Recipients.Count)
      {
        _navigationManager.Request("Account", Recipients.Count);
        IsLoading = false;
        return;
      }

      IsLoading = false;
      string message;

      // One recipient is confirmed with a full formatted address; several are confirmed by their
      // names, one per line.
      if (Recipients.Count == 1)
      {
        message = string.Format(_settings.GetRes("Dlg_ConfirmSend"), Recipients[0].ToFormattedAddress());
      }
      else
      {
        var recipient = Recipients.Select(x => x.Name).ToArray();
        var str = string.Join("\n", recipient);
        message = string.Format(_settings.GetRes("Dlg_ConfirmSend"), str);
      }

      var res = await _uiManager.MessageDialog(message, _settings.GetRes("Dlg_ConfirmSendOK"), _settings.GetRes("Cancel"), _settings.GetRes("Dlg_ConfirmSendCaption"));

      // Only the left button, the confirm label, goes on; any other result ends the method with
      // IsSending never set.
      if (res != MessageDialogResult.LeftButton) return;

      IsSending = true;
      _tracker.TrackAppEvent("editor", "sendcard", "process");

      string imgFront, imgBack;

      // If rendering the images fails, the error is tracked and shown in a popup, and sending
      // stops before reaching the server.
      try
      {
        var images = await CardObject.GetImagesForSending(Image);
        imgFront = images.Item1;
        imgBack = images.Item2;
      }
      catch (Exception ex)
      {
        _tracker.TrackAppException("editor", "sendcard-image: " + ex.Message);
        OnPopup.OnNext(_settings.GetRes("Error_SendFailed"));
        IsSending = false;
        return;
      }

      // Invariant culture keeps the decimal point as a dot in every locale, so a size of 12.5 is
      // sent as "12.5".
      var messageFontSize = MessageFontSize.ToString(CultureInfo.InvariantCulture);
      var printJob = new PrintJob(_settings)
      {
        ImageData = imgFront,
        Recipients = JsonHelper.DeepCopy<IList<Recipient>>(Recipients),
        Text = MessageText,
        FontFamily = MessageFontFamily,
        FontSize = messageFontSize,
        TextAlignment = ((TextAlignment) MessageAlignment).ToString(),
        PreviewFrontData = imgBack,
        PreviewBackData = "",
        BorderBrush = BorderBrush,
        BorderThickness = string.Format("{0},{0},{0},{0}", _settings.BorderWidthInCentimeters.ToString(CultureInfo.InvariantCulture))
      };

      _tracker.TrackAppEvent("editor", "sendcard", "server");
      var result = await acct.SendCard(printJob);
      // A failed status shows the server's error text under the generic failure message, and the
      // editor stays open for another try.
      if (result.Status != KnownStatus.ok)
      {
        _tracker.TrackAppException("editor", "sendcard-server: " + result.ErrMessage);
        OnPopup.OnNext(_settings.GetRes("Error_SendFailed") + "\n" + result.ErrMessage);
      }
      else
      {
        _tracker.TrackAppEvent("editor", "sendcard", "success");

        // A draft is deleted once the card has been sent, and a sync is then requested.
        if (CardObject.IsDraft())
        {
          await CardObject.Delete(true);
        }

        Notifications.NeedSync.OnNext(true);

        // do not save card
        _uiManager.ShowToast(_settings.GetRes("Success_CardSent"));
        // Clearing the dirty flag keeps SaveCard from writing this card again after the send.
        // Dispose then drops the notification subscriptions before the page changes.
        CardObjectIsDirty = false;
        Dispose();
        _navigationManager.Request("Home");
      }

      _tracker.TrackAppEvent("editor", "sendcard", "end");
      IsSending = false;
    }

    /// <summary>
    /// Returns false at the first problem and flips to the side that holds it. From the front, the
    /// image is checked before recipients and message; from the back, the order is reversed.
    /// OnImageRequired or OnRecipientRequired tells the view which field to point at.
    /// </summary>
    private bool CheckCard()
    {
      ClearErrors();

      if (IsFront)
      {
        if (Image == null)
        {
          OnImageRequired.OnNext(true);
          return false;
        }
        if (!RecipientsIsValid() || !PropIsValid_Required(_settings.GetRes("Error_EmptyField"), this.GetPropName(() => MessageText)))
        {
          OnRecipientRequired.OnNext(true);
          IsFront = false;
          return false;
        }
      }
      else
      {
        if (!RecipientsIsValid() || !PropIsValid_Required(_settings.GetRes("Error_EmptyField"), this.GetPropName(() => MessageText)))
        {
          OnRecipientRequired.OnNext(true);
          return false;
        }
        if (Image == null)
        {
          OnImageRequired.OnNext(true);
          IsFront = true;
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Moves the view to the first invalid recipient, one-based, so index 0 failing selects
    /// recipient 1. An empty list counts as valid.
    /// </summary>
    private bool RecipientsIsValid()
    {
      for (var i = 0; i < Recipients.Count; ++i)
      {
        if (Recipients[i].IsValid()) continue;
        CurRecipientNum = i + 1;
        return false;
      }
      return true;
    }

    public async Task SaveCard()
    {
      // Does nothing unless an edit after auto-fill marked the card dirty.
      if (!CardObjectIsDirty) return;
      await CardObject.Save(true);
    }

    public void NewCard()
    {
      var cardMgr = _serviceProvider.GetService<ICardObjectManager>();

      // Styling values are copied before auto-fill is attached, so setting them here does not mark
      // the new card dirty.
      CardObject = cardMgr.CreateNew();
      MessageFontFamily = CardObject.MessageFontFamily;
      MessageFontSize = CardObject.MessageFontSize;
      BorderBrush = CardObject.BorderBrush;
      Recipients.Clear();
      // A new card starts with one blank recipient, which holds the default country.
      AddNewRecipient();
      PutRecipientsToCardObject(false);
      InitializeCardObjectAutoFill();

      _tracker.TrackAppEvent("editor", "card", "open-new");
    }

    /// <summary>
    /// Loads asynchronously and signals completion through CardLoaded. Callers cannot await it.
    /// </summary>
    public async void LoadCard(string id)
    {
      IsLoading = true;

      CardObject = await _serviceProvider.GetService<ICardObjectManager>().Load(id);

      // A card that is not a draft, an already sent one, is protected so that later saves do not
      // overwrite it.
      if (!CardObject.IsDraft()) CardObject.ProtectFromOverwriting();

      MessageText = CardObject.Message;
      MessageFontFamily = CardObject.MessageFontFamily;
      MessageFontSize = CardObject.MessageFontSize;
      MessageAlignment = CardObject.MessageAlignment;

      Recipients.Clear();
      // A card stored with a single Recipient field has that recipient moved into the list and the
      // field cleared, so only Recipients carries data afterwards.
      if (CardObject.Recipient != null)
      {
        Recipients.Add(JsonHelper.DeepCopy(CardObject.Recipient));
        CardObject.Recipient = null;
      }
      if (CardObject.Recipients != null)
      {
        foreach (var r in CardObject.Recipients)
        {
          Recipients.Add(JsonHelper.DeepCopy(r));
        }
      }

      // Passing false and attaching auto-fill only after every field is set keeps loading itself
      // from marking the card dirty.
      PutRecipientsToCardObject(false);
      var image = await CardObject.OpenPhoto();
      Image = image;
      BorderBrush = CardObject.BorderBrush;
      InitializeCardObjectAutoFill();

      IsLoading = false;
      // CurRecipient is raised again now that the list is filled, since the number may not have
      // changed.
      this.RaisePropertyChanged(() => CurRecipient);
      CardLoaded.OnNext(true);

      if (CardObject.IsDraft()) _tracker.TrackAppEvent("editor", "card", "open-draft");
      else _tracker.TrackAppEvent("editor", "card", "open-sent");
    }

    private void InitializeCardObjectAutoFill()
    {
      // After this point, edits to the message, styling or border, and any change to recipient
      // items or their count, are pushed into CardObject.
      PropertyChanged += EditorViewModel_PropertyChanged;
      Recipients.ItemPropertyChangedObservable.Subscribe(_ => PutRecipientsToCardObject());
      Recipients.ObservableForProperty(x => x.Count).Subscribe(_ => PutRecipientsToCardObject());
    }

    private void EditorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Message and border edits always mark the card dirty. Font and alignment changes mark it
      // dirty only when there is message text, and the OR keeps any dirtiness already set.
      if (e.Is(() => MessageText))
      {
        CardObject.Message = MessageText;
        CardObjectIsDirty = true;
      }
      else if (e.Is(() => MessageFontFamily))
      {
        CardObject.MessageFontFamily = MessageFontFamily;
        CardObjectIsDirty |= !String.IsNullOrEmpty(MessageText);
      }
      else if (e.Is(() => MessageFontSize))
      {
        CardObject.MessageFontSize = MessageFontSize;
        CardObjectIsDirty |= !String.IsNullOrEmpty(MessageText);
      }
      else if (e.Is(() => MessageAlignment))
      {
        CardObject.MessageAlignment = MessageAlignment;
        CardObjectIsDirty |= !String.IsNullOrEmpty(MessageText);
      }
      else if (e.Is(() => BorderBrush))
      {
        CardObject.BorderBrush = BorderBrush;
        CardObjectIsDirty = true;
      }
    }

    private void PutRecipientsToCardObject(bool isDirty = true)
    {
      // CardObject.Recipients is replaced by JsonHelper.DeepCopy's result of the whole list on
      // every call.
      CardObject.Recipients = JsonHelper.DeepCopy<IList<Recipient>>(Recipients);
      if (isDirty) CardObjectIsDirty = true;
    }

    private void AddNewRecipient()
    {
      // New recipients default to the country in settings and become the one shown.
      Recipients.Add(new Recipient { CountryISO = _settings.GeographicId });
      CurRecipientNum = Recipients.Count;
    }

    private void RemoveCurRecepient()
    {
      // The last remaining recipient is never removed.
      if (Recipients.Count <= 1) return;
      var delNum = CurRecipientNum - 1;
      // When the last item is removed, the number steps back first so it stays in range; 3 of 3
      // becomes 2 of 2. Removing 2 of 3 keeps number 2, which then shows the recipient that was
      // third. The field is written directly, and both notifications are raised after the removal
      // so bindings read the shortened list.
      if (CurRecipientNum == Recipients.Count) --_CurRecipientNum;
      Recipients.RemoveAt(delNum);
      this.RaisePropertyChanged(() => CurRecipientNum);
      this.RaisePropertyChanged(() => CurRecipient);
    }
    #endregion
  }
}
