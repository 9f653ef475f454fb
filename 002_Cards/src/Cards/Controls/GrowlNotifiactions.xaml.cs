/*
 * Shows toasts in a window that appears for the first one and hides once the last has gone. Each
 * added notification gets its own timer that removes it after Duration, so toasts leave in the
 * order they arrived.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Cards.Controls
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Toasts shown at the main window's top right (MainWindow places this window), each for a few
    /// seconds.
    /// </summary>
    public partial class GrowlNotifiactions
    {
        private static readonly TimeSpan Duration = TimeSpan.FromSeconds(4);
        private readonly ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();

        public GrowlNotifiactions()
        {
            InitializeComponent();
            notificationsControl.ItemsSource = _notifications;
        }

        public void AddNotification(Notification notification)
        {
            _notifications.Add(notification);
            if (!IsVisible) Show();

            var timer = new DispatcherTimer { Interval = Duration };
            timer.Tick += (s, e) =>
            {
                // Stopping makes each timer fire once; the window hides only when no other toast
                // remains.
                timer.Stop();
                _notifications.Remove(notification);
                if (_notifications.Count == 0) Hide();
            };
            timer.Start();
        }
    }
}
