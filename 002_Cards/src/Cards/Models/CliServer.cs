/*
 * Passes commands between processes through a text file. Request appends lines such as action or
 * action:param to shell.txt in app data, and a CliServer holding that file open picks them up. The
 * server reads any pending lines on construction and again whenever its watcher sees the file
 * change. Each read takes every line and truncates the file, so each command runs once. Commands
 * run one after another on the dispatcher of the thread that built the server. Dispose stops
 * watching, closes the file and deletes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Cards.Common.Models;
using Cards.Common.ViewModels;

namespace Cards.Models
{
    public class CliServer : IDisposable
    {
        public const string FileName = "shell.txt";
        /// <summary>
        /// Captured at construction, so the server must be created on the UI thread for commands to
        /// run there.
        /// </summary>
        System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        FileSystemWatcher _watcher;

        string _filePath;
        FileStream _stream;
        TextReader _reader;

        public CliServer(string filePath)
        {
            _filePath = Directory.Exists(filePath) ? Path.Combine(filePath, FileName) : filePath;
           // ReadWrite sharing lets Request open the same file for appending while the server
           // keeps it open.
           _stream = File.Open(_filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _reader = TextReader.Synchronized(new StreamReader(_stream));

            ReadData();

             // Watcher
            _watcher =
                  new FileSystemWatcher(Path.GetDirectoryName(_filePath), Path.GetFileName(_filePath));
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            _watcher.Changed += _watcher_Changed;
            _watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            _watcher.Dispose();

            _reader.Close();
            _stream.Close();

            try
            {
                File.Delete(_filePath);
            }
            catch {}
        }

        /// <summary>
        /// The watcher raises this on a thread-pool thread. Events are paused during the read so
        /// the server's own truncation does not start another read; the finally re-enables them
        /// even if the read throws.
        /// </summary>
        void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                _watcher.EnableRaisingEvents = false;
                ReadData();
            }
            finally
            {
                _watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// On any I/O error the method returns without running anything. Otherwise the lines are
        /// handed to the UI thread at ContextIdle priority, after pending input and layout work.
        /// </summary>
        void ReadData()
        {
            if (_stream.Length == 0)
                return;

            var lines = new List<string>();
            try
            {
                _stream.Position = 0;
                string line;
                while ((line = _reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                _stream.SetLength(0);
                _stream.Flush();
            }
            catch (Exception)
            {
                return;
            }

            _dispatcher.Invoke(() => { Do(lines); }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Each non-blank line is lower-cased and split at its first colon, so "newcard:C:\a.jpg"
        /// gives action "newcard" and param "c:\a.jpg", and a line without a colon gets a null
        /// param. A failing command is swallowed so the rest still run.
        /// </summary>
        async void Do(IEnumerable<string> lines)
        {
            foreach (var cmd in lines)
            {
                if (!string.IsNullOrWhiteSpace(cmd))
                {
                    var q = cmd.ToLower().Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    var action = q[0];
                    var param = q.Length == 2 ? q[1] : null;
                    try
                    {
                        await Do(action, param);
                    }
                    catch { }
                }
            }
        }

        async Task Do(string action, string param)
        {
            switch (action)
            {
                case ("shutdown"):
                    Application.Current.Shutdown();
                    break;

                case ("bringtofront"):
                    // Minimizing and then restoring before Activate makes even a minimized window
                    // show and take focus.
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    Application.Current.MainWindow.Activate();
                    break;

                case ("gohome"):
                    ServiceProvider.Current.GetService<INavigationManager>().Request("Home");
                    break;

                case ("newcard"):
                    {
                        // The loading flag covers showing the editor and reading the optional
                        // photo. It is cleared whether or not the photo loaded, and a load error
                        // is shown in a message box.
                        var vm = new EditorViewModel(ServiceProvider.Current) { IsLoading = true };
                        vm.NewCard();
                        ServiceProvider.Current.GetService<INavigationManager>().Request("Editor", vm);
                        if (param != null && File.Exists(param))
                        {
                            try
                            {
                                vm.Image = await (vm.CardObject as CardObject).OpenNewPhoto(param);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message);
                            }
                        }
                        vm.IsLoading = false;
                    }
                    break;
            }
        }

        public static void Request(string action, string param = null)
        {
            Request(new Actions { { action, param } });
        }

        /// <summary>
        /// Each pair becomes its own line: ("newcard", "C:\a.jpg") is written as newcard:C:\a.jpg,
        /// and a pair with an empty value is written as the bare key.
        /// </summary>
        public static void Request(Actions actions)
        {
            // Always writes to AppData\shell.txt, which matches a server built with Paths.AppData.
            // Append keeps the lines the server has not read yet.
            var filePath = Path.Combine(Paths.AppData, FileName);
            using (FileStream stream = File.Open(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (TextWriter writer = TextWriter.Synchronized(new StreamWriter(stream)))
            {
                foreach (var item in actions)
                {
                    var line = string.IsNullOrEmpty(item.Value) ? item.Key : item.Key + ":" + item.Value;
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// The Add overload lets callers write collection initializers such as { "gohome" } or {
        /// "newcard", file }.
        /// </summary>
        public class Actions : List<KeyValuePair<string, string>>
        {
            public void Add(string action, string param = null)
            {
                base.Add(new KeyValuePair<string, string>(action, param));
            }
        }
    }
}
