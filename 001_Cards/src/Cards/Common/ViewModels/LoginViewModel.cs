/*
 * Drives the account panel. The commands check the sign-in or sign-up fields, call the account,
 * and report failures through OnError. On success the panel either shows the credits page with
 * prices or, during a send, closes and asks the editor to send again. ShowRequiredStartView sets
 * IsSendingProcess and RequestedCredits, which the later steps read, so it belongs before them. A
 * payment refetches the prices and then makes the same send check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Cards.Common.Models;
using ReactiveUI;

namespace Cards.Common.ViewModels
{
  /// <summary>
  /// The account panel: sign in, create an account, then credits, gifts and purchases. During a
  /// send (IsSendingProcess) a successful step closes the panel and asks the editor to send again.
  /// </summary>
  public class LoginViewModel : ViewModelBase
  {
    /// <summary>
    /// The page the panel shows; FreeCredits is the page of a signed-in account, with its prices.
    /// </summary>
    public enum ViewModeEnum
    {
      SignIn,
      SignUp,
      FreeCredits
    }

    private readonly IServiceProvider _serviceProvider;
    private readonly IAccount _account;
    private readonly ISettings _settings;
    private readonly INavigationManager _navigationManager;
    private ViewModeEnum _ViewMode;
    private bool _IsLoading;
    /// <summary>
    /// Starts as an empty list, not null, so bindings have a list before the first refresh.
    /// </summary>
    private IReadOnlyList<ProductPrice> _Prices = new List<ProductPrice>();

    public LoginViewModel(IServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider;
      _account = serviceProvider.GetService<IAccount>();
      _settings = serviceProvider.GetService<ISettings>();
      _navigationManager = serviceProvider.GetService<INavigationManager>();

      OnError = new Subject<string>();

      LoginOkCmd = new ReactiveCommand();
      // Subscribe takes an action, so the async handler runs without being awaited; IsLoading is
      // what tells the view a request is under way.
      LoginOkCmd.Subscribe(async _ => await Login());

      CreateOkCmd = new ReactiveCommand();
      CreateOkCmd.Subscribe(async _ => await CreateAccount());
    }

    public Subject<string> OnError { get; protected set; }

    public ReactiveCommand LoginOkCmd { get; protected set; }

    public ReactiveCommand CreateOkCmd { get; protected set; }

    public ViewModeEnum ViewMode
    {
      get { return _ViewMode; }
      set
      {
        _ViewMode = value;
        RaisePropertyChanged("ViewMode");
      }
    }

    public bool IsLoading
    {
      get { return _IsLoading; }
      set
      {
        _IsLoading = value;
        RaisePropertyChanged("IsLoading");
      }
    }

    /// <summary>
    /// The account's price list, gifts included.
    /// </summary>
    public IReadOnlyList<ProductPrice> Prices
    {
      get { return _Prices; }
      private set
      {
        _Prices = value;
        RaisePropertyChanged("Prices");
      }
    }

    /// <summary>
    /// Credits the card being sent needs: one per recipient.
    /// </summary>
    public int RequestedCredits { get; private set; }

    public bool IsSendingProcess { get; private set; }

    // Sign in
    public string UserName { get; set; }
    public string Password { get; set; }

    // Sign up
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Password1 { get; set; }
    public string Password2 { get; set; }

    /// <summary>
    /// isForce is true when the editor opens the panel to send a card needing requestedCredits.
    /// </summary>
    public async Task ShowRequiredStartView(bool isForce, int requestedCredits)
    {
      IsSendingProcess = isForce;
      RequestedCredits = requestedCredits;

      // A signed-out user gets the sign-in page, and prices load only after a login.
      if (!_account.IsLogged())
      {
        ViewMode = ViewModeEnum.SignIn;
        return;
      }

      ViewMode = ViewModeEnum.FreeCredits;
      await RefreshUserInfo(true);
    }

    /// <summary>
    /// During a send, a pack that would still leave too few credits is marked IsNotEnough.
    /// </summary>
    public async Task RefreshUserInfo(bool isForceRefresh)
    {
      var userInfo = await _account.GetUserInfo(isForceRefresh);
      var prices = await _account.GetPrices() ?? new List<ProductPrice>();

      if (IsSendingProcess && userInfo != null)
      {
        foreach (var price in prices)
          price.IsNotEnough = price.Quantity + userInfo.FictiveCredits < RequestedCredits;
      }

      Prices = prices;
    }

    public async Task ShowPaypal(ProductPrice price)
    {
      // The payment is disposed once Execute returns; a false result returns without refreshing or
      // sending.
      using (var payment = _serviceProvider.GetService<IPayment>())
      {
        payment.AddItem(price);
        if (!await payment.Execute()) return;
      }

      // Forced so the credits just bought count before the send is retried.
      await RefreshUserInfo(true);
      if (IsSendingProcess) CloseAndSend();
    }

    private async Task Login()
    {
      // The user name needs non-space text, but the password needs only one character, spaces
      // included.
      if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
      {
        OnError.OnNext(_settings.GetRes("Error_EmptyField"));
        return;
      }

      IsLoading = true;
      var isLogged = await _account.TryLogin(UserName, Password);
      // null is reported as a network failure, false as rejected credentials.
      if (isLogged == null)
        OnError.OnNext(_settings.GetRes("Error_NetFailed"));
      else if (isLogged == false)
        OnError.OnNext(_settings.GetRes("Error_LoginFailed"));
      else
        await LoggedIn();
      IsLoading = false;
    }

    private async Task CreateAccount()
    {
      // Unlike sign-in, every field here needs non-space text, both passwords included.
      if (new[] { Email, FirstName, LastName, Password1, Password2 }.Any(string.IsNullOrWhiteSpace))
      {
        OnError.OnNext(_settings.GetRes("Error_EmptyField"));
        return;
      }
      if (Password1 != Password2)
      {
        OnError.OnNext(_settings.GetRes("Error_PasswordMismatch"));
        return;
      }

      IsLoading = true;
      var result = await _account.RegisterUser(Email, Password1, FirstName, LastName, false);
      // A failed registration shows the service's own ErrMessage instead of a localized text.
      if (result.Status == KnownStatus.ok)
        await LoggedIn();
      else
        OnError.OnNext(result.ErrMessage);
      IsLoading = false;
    }

    /// <summary>
    /// The account already refreshed its user info on signing in.
    /// </summary>
    private async Task LoggedIn()
    {
      if (IsSendingProcess)
      {
        CloseAndSend();
        return;
      }

      ViewMode = ViewModeEnum.FreeCredits;
      // Does not force a refresh, relying on the info fetched at sign-in.
      await RefreshUserInfo(false);
    }

    private void CloseAndSend()
    {
      // Closes the panel, then signals the editor; this path is used after a login, a sign-up or a
      // payment made during a send.
      _navigationManager.Request("Account-Close", null);
      Notifications.TrySendCard.OnNext(true);
    }
  }
}
