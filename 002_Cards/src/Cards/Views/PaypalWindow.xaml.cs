/*
 * Hosts a CefSharp browser for a PayPal checkout and shows a progress indicator while frames load.
 * A load that starts on the Cancel path closes the window with DialogResult false; a finished load
 * on the Return path closes it with true. CefSharp raises these events off the UI thread, so each
 * handler marshals its work through the dispatcher. The Navigating and LoadCompleted handlers
 * apply the same rules, using case-insensitive LocalPath comparisons.
 */
using Cards.Common;
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using cms = Cards.Common.Models;

namespace Cards.Views
{
	/// <summary>
	/// Interaction logic for PaypalWindow.xaml
	/// </summary>
	public partial class PaypalWindow : Window
	{
		string _printServiceUrl;

		public PaypalWindow()
		{
			InitializeComponent();
			_printServiceUrl = ServiceProvider.Current.GetService<cms.ISettings>().PrintServiceUrl;
            browser.FrameLoadStart += Browser_FrameLoadStart;
            browser.FrameLoadEnd += Browser_FrameLoadEnd;

        }

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                progress.Visibility = Visibility.Collapsed;
                // Contains is case-sensitive and matches the path anywhere in the URL.
                if (e.Url.Contains("/backend/PayPalResponse/Return"))
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }));
        }

        private void Browser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                progress.Visibility = Visibility.Visible;
                if (e.Url.Contains("/backend/PayPalResponse/Cancel"))
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }));
            
            
        }

        private void browser_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			progress.Visibility = Visibility.Visible;
			if (String.Equals(e.Uri.LocalPath, "/backend/PayPalResponse/Cancel", StringComparison.OrdinalIgnoreCase))
			{
				// Cancelling keeps the cancel page from loading before the window closes.
				e.Cancel = true;
				this.DialogResult = false;
				this.Close();
			}
		}

		private void browser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			progress.Visibility = Visibility.Collapsed;
			if (String.Equals(e.Uri.LocalPath, "/backend/PayPalResponse/Return", StringComparison.OrdinalIgnoreCase))
			{
				this.DialogResult = true;
				this.Close();
			}

		}

		void HideScriptErrors(WebBrowser wb, bool Hide)
		{
		}
	}
}
