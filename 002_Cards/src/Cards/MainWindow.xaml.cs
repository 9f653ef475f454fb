/*
 * Main window that keeps the Growl notification window near its top-right corner by tracking moves
 * and width changes. Closing the window shuts down the whole application.
 */
using System;
using System.Windows;
using Cards.Controls;

namespace Cards
{
    public partial class MainWindow
    {
        public readonly GrowlNotifiactions Growl = new GrowlNotifiactions();

        public MainWindow()
        {
            InitializeComponent();

            Loaded += MainWindow_Loaded;
            LocationChanged += MainWindow_LocationChanged;
            SizeChanged += MainWindow_SizeChanged;

            // When the design size does not fit the primary screen, the window is shrunk to fit
            // and maximized. For example, a width of 1400 on a screen 1366 wide becomes 1346.
            if(SystemParameters.PrimaryScreenWidth <= Width ||
               SystemParameters.PrimaryScreenHeight <= Height)
            {
                Width = SystemParameters.PrimaryScreenWidth - 20;
                Height = SystemParameters.PrimaryScreenHeight - 50;
                WindowState = WindowState.Maximized;
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set here because WPF allows an owner only after it has been shown.
            Growl.Owner = this;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }

        private double _left;
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            _left = Left;
            _top = Top;
            SetGrowlLocation();
        }

        private double _top;
        private double _width;
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height changes are ignored because the Growl position depends only on width.
            if(!e.WidthChanged) return;

            // ActualWidth is 0 before layout, so the declared Width is used then.
            _width = ActualWidth > 0 ? ActualWidth : Width;
            SetGrowlLocation();
        }

        private void SetGrowlLocation()
        {
            Growl.Top = _top + 25;
            // Right-aligns with a 15 margin: left 100, width 1000, Growl width 300 gives 785.
            // _left and _top stay 0 until the first move.
            Growl.Left = _left + _width - Growl.Width - 15;
        }
    }
}
