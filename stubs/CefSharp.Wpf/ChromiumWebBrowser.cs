// Plain stand-in for CefSharp's ChromiumWebBrowser, whose engine is not served: it hosts WPF's
// WebBrowser and reports page loads with the events the program listens to.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class FrameLoadStartEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private readonly WebBrowser _browser = new WebBrowser();
        private string _address;

        public ChromiumWebBrowser()
        {
            Content = _browser;
            _browser.Navigating += (s, e) => FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs { Url = e.Uri?.ToString() ?? "" });
            _browser.LoadCompleted += (s, e) => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs { Url = e.Uri?.ToString() ?? "" });
        }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>
        /// Setting it navigates there.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                _browser.Navigate(value);
            }
        }
    }
}
