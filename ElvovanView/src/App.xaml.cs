/*
 * Runs the WPF application as a single instance, checks the published version when asked, and
 * shows then ends on an unhandled UI-thread exception. A named auto-reset event links the starts:
 * the first creates it and waits on it from the thread pool. A later start signals it and shuts
 * down, and each signal makes the first bring its window forward through PlayerAdapter.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Elvovan.Common;

namespace Elvovan.View
{
    public partial class App
    {
        private const string VersionUri = "http://player.example/version.txt";
        private EventWaitHandle _activateEvent;

        /// <summary>
        /// Null until a check succeeds; false when a newer version is published.
        /// </summary>
        public static bool? VersionChecked { get; private set; }

        public static bool HasArgument(string argument)
        {
            return Environment.GetCommandLineArgs().Skip(1).Contains(argument);
        }

        public static void CheckVersion()
        {
            // A finished check is not repeated, while a failed one leaves the value null, so the
            // next call tries again.
            if (VersionChecked.HasValue)
                return;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    // Blocks on the request; a timeout, unparsable text or network error lands in
                    // the catch, where it is logged and no dialog is shown.
                    Version published = Version.Parse(client.GetStringAsync(VersionUri).Result.Trim());
                    VersionChecked = published <= Assembly.GetExecutingAssembly().GetName().Version;
                }
            }
            catch (Exception e)
            {
                global::Common.ErrorTracer.Instance.LogError(e);
                return;
            }
            if (!VersionChecked.Value)
                new StartupDialog("Вышла новая версия плеера. Скачайте и установите её:", true).ShowDialog();
        }

        /// <summary>
        /// A second start hands over to the running player, which activates its window, and ends.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            _activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Elvovan.ActivateMainWindow", out createdNew);
            if (!createdNew)
            {
                _activateEvent.Set();
                // Clearing StartupUri keeps this second instance from opening a window before it
                // shuts down.
                StartupUri = null;
                Shutdown();
                return;
            }
            // executeOnlyOnce is false, so the wait re-arms after every signal. The callback runs
            // on a pool thread, so the activation is posted to the UI dispatcher, and it does
            // nothing until ActivateMainWindow is set.
            ThreadPool.RegisterWaitForSingleObject(_activateEvent,
                (state, timedOut) => Dispatcher.BeginInvoke(new Action(() => PlayerAdapter.Instance.ActivateMainWindow?.Invoke())),
                null, Timeout.Infinite, false);
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            base.OnStartup(e);
        }

        /// <summary>
        /// An error the window can't go on after, such as a missing playback device, is shown and ends the program.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception error = e.Exception.GetBaseException();
            global::Common.ErrorTracer.Instance.LogError(error);
            new StartupDialog(error.Message, false).ShowDialog();
            e.Handled = true;
            Shutdown();
        }
    }
}
