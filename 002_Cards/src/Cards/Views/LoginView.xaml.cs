/*
 * Code-behind for a login and account panel that creates its own LoginViewModel from the service
 * provider. Reactive subscriptions route view model errors to a text block. They also hide that
 * text on each ViewMode change, trigger a serial-offer check on entering FreeCredits, and toggle
 * the payment logo from Prices. Click handlers cover several flows: credit packs (a shortfall
 * message, gift redemption or PayPal), the serial-number free credit offer, and Facebook login
 * through a modal web auth window. Each async flow raises and clears IsLoading on the view model.
 * IsOpen drives the Open and Close visual states.
 */
using Cards.Common;
using Cards.Common.Models;
using Cards.Common.ViewModels;
using Cards.Controls;
using Cards.Framework;
using Cards.Models;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using cms = Cards.Common.Models;
using System.Diagnostics;
using Facebook;

namespace Cards.Views
{
	public partial class LoginView : UserControl
	{
		public LoginViewModel ViewModel { get { return (LoginViewModel)DataContext; } set { DataContext = value; } }

		public LoginView()
		{
			InitializeComponent();

			// The view model is built here rather than passed in.
			this.ViewModel = new LoginViewModel(ServiceProvider.Current);

			this.ViewModel.OnError.Subscribe(errMsg =>
			{
				errMsgTextBlock.Text = errMsg;
				errMsgTextBlock.Visibility = Visibility.Visible;
			});

			this.ViewModel.ObservableForProperty(x => x.ViewMode).Subscribe(viewMode =>
			{
				errMsgTextBlock.Visibility = Visibility.Collapsed;
				// The serial-offer check runs asynchronously and is not awaited.
				if (viewMode.Value == LoginViewModel.ViewModeEnum.FreeCredits)
				{
					this.CheckSerialNumOfferBtn();
				}
			});

			this.ViewModel.ObservableForProperty(x => x.Prices).Subscribe(prices =>
			{
				// The logo shows when at least one price is not a gift; an empty list hides it.
				paymentLogo.Visibility = prices.Value.Any(x => !x.IsGift) ? Visibility.Visible : Visibility.Collapsed;
			});

			// A PasswordBox cannot be bound: each hands its password to the view model.
			this.PasswordElement.PasswordChanged += (s, e) => ViewModel.Password = PasswordElement.Password;
			this.Password1Element.PasswordChanged += (s, e) => ViewModel.Password1 = Password1Element.Password;
			this.Password2Element.PasswordChanged += (s, e) => ViewModel.Password2 = Password2Element.Password;
			this.rest.MouseUp += rest_Click;
			// With handledEventsToo set to true, item clicks reach this handler even if something
			// else already marked them handled.
			this.pricesList.AddHandler(ClickableListBoxItem.ClickEvent, new RoutedEventHandler(pricesList_ItemClick), true);
		}

		private bool _isOpen;
		public bool IsOpen
		{
			get
			{
				return _isOpen;
			}
			set
			{
				_isOpen = value;
				// Each set re-runs GoToState with transitions, even when the value is unchanged.
				VisualStateManager.GoToState(this, value ? "Open" : "Close", true);
			}
		}

		void rest_Click(object sender, MouseButtonEventArgs e)
		{
			this.IsOpen = false;
		}

		private async void pricesList_ItemClick(object sender, RoutedEventArgs e)
		{
			// The cast expects the clicked item's data to arrive as OriginalSource; any other
			// source throws.
			var price = (cms.ProductPrice)e.OriginalSource;
			if (price.IsNotEnough)
			{
				var setting = ServiceProvider.Current.GetService<cms.ISettings>();
				var userInfo = await ServiceProvider.Current.GetService<cms.IAccount>().GetUserInfo();
				// The shortfall is requested credits minus fictive credits minus pack size.
				// Example: 50 requested, 10 held and a 25 pack shows 15.
				MessageBox.Show(String.Format(setting.GetRes("CreditPackNotEnough"), ViewModel.RequestedCredits - userInfo.FictiveCredits - price.Quantity), setting.GetRes("InstaCards"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			// A positive GiftId redeems a gift. During a send, the account page is closed and
			// TrySendCard retries the send; otherwise the view switches to free credits.
			if (price.GiftId > 0)
			{
				ViewModel.IsLoading = true;
				var success = await ServiceProvider.Current.GetService<cms.IAccount>().GetGift(price.GiftId);
				if (success)
				{
					await ViewModel.RefreshUserInfo(true);
					ServiceProvider.Current.GetService<ITracker>().TrackAppEvent("account", "gift", price.GiftId.ToString(), null);
					if (ViewModel.IsSendingProcess)
					{
						ServiceProvider.Current.GetService<cms.INavigationManager>().Request("Account-Close", null);
						Notifications.TrySendCard.OnNext(true);
					}
					else
					{
						ViewModel.ViewMode = LoginViewModel.ViewModeEnum.FreeCredits;
					}
				}
				else
				{
					var setting = ServiceProvider.Current.GetService<cms.ISettings>();
					MessageBox.Show(setting.GetRes("Error_GettingGift"), setting.GetRes("InstaCards"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
				ViewModel.IsLoading = false;
			}
			else
			{
				// Paid packs go to the PayPal flow.
				await ViewModel.ShowPaypal(price);
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			if (e.Uri.Scheme == "mailto")
			{
				var setting = ServiceProvider.Current.GetService<cms.ISettings>();
				// Only the link's scheme is used; the address and subject come from resources and
				// the app version.
				var MailString = "mailto:" + setting.GetRes("Command_SupportLink")
					+ "?subject=" + setting.GetRes("Command_Support") + " - InstaCards Windows Version " + setting.AppVersion
					+ " - "; //further info to be added from the user

				try
				{
					// Process.Start hands the URI to the shell's default handler. A mail failure
					// shows an error, while other link failures are ignored.
					Process.Start(MailString);
				}
				catch
				{
					MessageBox.Show(setting.GetRes("Error_Mailto"));
				}
			}
			else
			{
				try
				{
					Process.Start(e.Uri.ToString());
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Enter submits the sign-in form, and SignUp_KeyDown does the same for account creation.
		/// </summary>
		private void SignIn_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ViewModel.LoginOkCmd.Execute(null);
			}
		}

		private void SignUp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ViewModel.CreateOkCmd.Execute(null);
			}
		}

		private async void CheckSerialNumOfferBtn()
		{
			// The offer object is disposed once the check completes.
			using (var snoffer = new SerialNumOffer())
			{
				var offerAval = await snoffer.CheckSerials();
				snOfferBtn.Visibility = offerAval ? Visibility.Visible : Visibility.Collapsed;
			}
		}


		private async void snOfferBtn_Click(object sender, RoutedEventArgs e)
		{
			var userName = ServiceProvider.Current.GetService<cms.IAccount>().UserName;
			var settings = ServiceProvider.Current.GetService<cms.ISettings>();
			var dlgRes = MessageBox.Show(string.Format(settings.GetRes("Dlg_ConfirmFreeCredit"), userName), string.Empty, MessageBoxButton.YesNo);
			// Any answer but Yes returns before the loading flag is set.
			if (dlgRes != MessageBoxResult.Yes) return;

			ViewModel.IsLoading = true;
			using (var snoffer = new SerialNumOffer())
			{
				var success = await snoffer.CreditSerial(userName);

				// On success the button is hidden and user info is refreshed. On failure the error
				// goes through OnError, so the subscription displays it.
				if (success)
				{
					snOfferBtn.Visibility = Visibility.Collapsed;
					ServiceProvider.Current.GetService<cms.IUIManager>().ShowToast(settings.GetRes("Notify_FreeCredit"));
					await ViewModel.RefreshUserInfo(true);
				}
				else
				{
					ViewModel.OnError.OnNext(settings.GetRes("Error_NetFailed"));
				}

			}
			ViewModel.IsLoading = false;
		}

		private async void LoginFb_Click(object sender, RoutedEventArgs e)
		{
            ViewModel.IsLoading = true;
            // The same redirect URI goes into the login URL and into the window, which watches for
            // it to end the dialog.
            var redirectUri = ServiceProvider.Current.GetService<cms.ISettings>().PrintServiceUrl + "api/cards/fbredirect";
            var client = new FacebookClient { AppId = "YOUR_FACEBOOK_APP_ID" };
            var loginUrl = client.GetLoginUrl(new
            {
				scope = "basic_info,email",
				response_type = "code",
				display = "popup",
				redirect_uri = redirectUri
			});
            WebAuthWindow loginWindow = new WebAuthWindow(WebAuthWindow.AuthenticationOption.Url, loginUrl, new Uri(redirectUri));
            loginWindow.Owner = Application.Current.MainWindow;
            // Anything but a true dialog result counts as cancelled and only clears the loading
            // flag.
            if (loginWindow.ShowDialog() != true)
            {
                ViewModel.IsLoading = false;
                return;
            }
			var uiManager = ServiceProvider.Current.GetService<cms.IUIManager>();

			// ResponseData is parsed as a query string. An "error" key shows its description;
			// otherwise "code" is exchanged through FacebookLogin.
			QueryString qs = new QueryString(loginWindow.ResponseData);
			if (qs.ContainsKey("error"))
			{
				await uiManager.MessageDialog(qs["error_description"], "OK", null, null);
				ViewModel.IsLoading = false;
				return;
			}

			var response = await ServiceProvider.Current.GetService<cms.IAccount>().FacebookLogin(qs["code"]);
			if (response.Status != cms.KnownStatus.ok)
			{
				await uiManager.MessageDialog(response.ErrMessage, "OK", null, null);
				ViewModel.IsLoading = false;
				return;
			}
            else
            {
                // Switching to FreeCredits also fires the ViewMode subscription, which runs the
                // serial-offer check.
                ViewModel.ViewMode = LoginViewModel.ViewModeEnum.FreeCredits;
            }
            ViewModel.IsLoading = false;
        }
	}
}
