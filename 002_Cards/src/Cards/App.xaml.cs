/*
 * Starts the application as a single instance, routes command-line input, and runs the optional
 * self-update hook. The first argument is read before the instance check: an executable path is
 * kept to start on exit, and an image path queues a "newcard" action and hides the home tutorial.
 * A later instance forwards its actions plus "bringtofront" through CliServer and shuts down. The
 * first instance sets the UI culture and services, builds the main window, and shows it later in
 * Loaded, where the update check and CliServer begin. OnExit releases the mutex, disposes the
 * server and starts the kept executable.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;
using Cards.Common.Models;
using Cards.Models;
using Cards.Controls;
using ReactiveUI;
using System.Reactive.Concurrency;
using FontFamily = System.Windows.Media.FontFamily;

namespace Cards
{
    /// <summary>
    ///     Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Name of the system-wide mutex that CheckSingleInstance uses to detect a running
        /// instance.
        /// </summary>
        public const string Guid = "3a680db4-75c7-4388-94b3-4f764bc334ef";

        private CliServer _cliServer;
        private string _execToLaunchAtEnd;
        private Mutex _instanceMutex;
        private LiveUpdateEx _liveUpdate;

        public App()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Sends a crash report for any exception not handled on the UI thread; the exception is
        /// not marked handled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            using(var report = new CrashReport())
            {
                report.Send("InstaCards WPF", e.Exception);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var args = new CliServer.Actions();
            if(e.Args.Length != 0)
            {
                if(e.Args[0].IsExec())
                    _execToLaunchAtEnd = e.Args[0];
                else if(e.Args[0].IsImage())
                {
                    LocalSettings.Current.Set("Tuto.Home", "hidden");
                    args.Add("newcard", e.Args[0]);
                }
            }
            // Arguments are parsed before this check so that a second instance can pass its image
            // to the running one.
            if(!CheckSingleInstance())
            {
                args.Add("bringtofront", null);
                CliServer.Request(args);
                Shutdown();
                return;
            }
            if(args.Count > 0)
                CliServer.Request(args);

            var splashscreen = new SplashScreen("/Assets/SplashScreen.png");
            splashscreen.Show(true);

            // With no saved language, the culture of the current UI is kept as the default for all
            // new threads.
            var langId = LocalSettings.App.Get("LangId") as string;
            if(langId == null)
                CultureInfo.DefaultThreadCurrentUICulture =
                    CultureInfo.CurrentUICulture;
            else
                CultureInfo.DefaultThreadCurrentUICulture =
                    CultureInfo.CreateSpecificCulture(langId);

            ServiceProvider.Initialize();
            var tracker =
                ServiceProvider.Current.GetService<ITracker>() as Tracker;
            tracker.TrackCampaignFromRegistry();
            if(LocalSettings.Current.Get("firstLaunchTag") == null)
            {
                tracker.TrackAppEvent(null, "app", "firstLaunch", null, -1);
                LocalSettings.Current.Set("firstLaunchTag", true);
                LocalSettings.Current.Save();
            }

            // Reactive notifications then run on the calling thread; this must be set before any
            // view models are built by the window.
            RxApp.MainThreadScheduler = CurrentThreadScheduler.Instance;
            MainWindow = new MainWindow();
            ServiceProvider.Current.GetService<INavigationManager>()
                .Request("Home", null);
            // Defers showing the window until the dispatcher reaches Loaded priority, after
            // OnStartup has returned.
            Dispatcher.InvokeAsync(Loaded, DispatcherPriority.Loaded);
            base.OnStartup(e);
        }

        private void Loaded()
        {
            MainWindow.Show();
            // Show has already run, so the window handle exists for the update hook.
            var wih = new WindowInteropHelper(MainWindow);
            CheckUpdate(wih.Handle);
            _cliServer = new CliServer(Paths.AppData);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null in an instance that did not create the mutex, so only the owner releases it.
            if(_instanceMutex != null) _instanceMutex.ReleaseMutex();
            if(_cliServer != null) _cliServer.Dispose();
            if(!string.IsNullOrEmpty(_execToLaunchAtEnd))
                Process.Start(_execToLaunchAtEnd);

            base.OnExit(e);
        }

        private bool CheckSingleInstance()
        {
            var createdNew = false;
            // Requests initial ownership; createdNew is false when another process already created
            // the mutex.
            _instanceMutex = new Mutex(true, Guid, out createdNew);
            if(!createdNew) _instanceMutex = null;

            return createdNew;
        }

        /// <summary>
        /// Runs only when the update library is in the application folder and a registration key is
        /// saved; otherwise nothing is hooked.
        /// </summary>
        private void CheckUpdate(IntPtr handle)
        {
            var liveUpdateDllPath = Path.Combine(Paths.App,
                "LiveUpdateClientToolsu.dll");
            if(File.Exists(liveUpdateDllPath))
            {
                var regKey = LocalSettings.App.Get("RegKey") as string;
                if(regKey != null)
                {
                    _liveUpdate = new LiveUpdateEx(regKey, handle);
                    // Lets update messages sent to the main window reach the updater through
                    // HwndSourceHookHandler.
                    HwndSource.FromHwnd(handle)
                        .AddHook(HwndSourceHookHandler);
                    _liveUpdate.OnLiveUpdateAuto();
                }
            }
        }

        private IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam, ref bool handled)
        {
            if(msg == (int)LiveUpdateEx.wm_LiveUpdateInstall)
                _liveUpdate.OnLiveUpdateInstall();
            else if(msg == (int)LiveUpdateEx.wm_LUFullSilentFinish)
                _liveUpdate.OnLUFullSilentFinish(wParam, lParam);

            // Leaves handled unset, so WPF still processes every message, including the update
            // messages.
            return IntPtr.Zero;
        }
    }
}
