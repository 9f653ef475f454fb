/*
 * The browser starts at startUri and checks every navigation. The first whose scheme, host and
 * path match endUri, ignoring case, is cancelled, its query is kept without the '?', and the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cards.Framework
{
    /// <summary>
    /// Shows a sign-in page and closes with DialogResult true once the browser reaches the end
    /// URI, whose query is then in ResponseData.
    /// </summary>
    public class WebAuthWindow : Window
    {
        public enum AuthenticationOption
        {
            Url
        }

        private readonly Uri _endUri;

        public WebAuthWindow(AuthenticationOption option, Uri startUri, Uri endUri)
        {
            _endUri = endUri;
            Width = 600;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var browser = new WebBrowser();
            browser.Navigating += Browser_Navigating;
            Content = browser;
            browser.Navigate(startUri);
        }

        public string ResponseData { get; private set; }

        private void Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Comparing only up to the path lets any query the sign-in page appends still match.
            if (e.Uri == null || !e.Uri.GetLeftPart(UriPartial.Path).Equals(_endUri.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
                return;

            e.Cancel = true;
            ResponseData = e.Uri.Query.TrimStart('?');
            // Setting DialogResult closes the window; this works only when it was opened with
            // ShowDialog.
            DialogResult = true;
        }
    }
}
