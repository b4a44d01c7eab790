/*
 * Main player window that gives the player view model a search source which retries XML feed
 * requests. It remembers its size and position in the player settings and hides to a tray icon
 * when minimized. The constructor builds the data source, restores the saved rectangle, and hands
 * the model and a version check to the view model. It also registers the window with PlayerAdapter
 * so code outside the window can bring it back. The tray icon is visible while the window is
 * hidden, and clicking it restores the last non-minimized state unless the version check closes
 * the window. Double-clicks and Delete key presses on list items pass the name of the owning
 * ListBox to view model commands.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DAL;
using DragDrop.Utilities;
using Elvovan.Common;
using Elvovan.CommonUI;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;

namespace Elvovan.View
{
    public partial class PlayerWindow
    {
        /// <summary>
        /// WinForms tray icon. It is null when InitTray failed or after a close has disposed it, so
        /// every use checks for null.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private bool showBalloon = true;
        /// <summary>
        /// Last window state other than Minimized, used when the window returns from the tray.
        /// Until the first state change it keeps the enum default, Normal.
        /// </summary>
        private WindowState storedWindowState;

        private readonly ViewModel.PlayerViewModel viewModel;

        public PlayerWindow()
        {
            // Gives FeedDataSource 2 as the maximum number of request attempts and 3 seconds
            // between attempts, with an XML source built with a 15-second span; BuildRequestUri
            // turns each search text into the request URI.
            const int MaxRequestAttempts = 2;
            var timeLimitBetweenAttempts = TimeSpan.FromSeconds(3);
            var xmlDataSource = new FeedDataSource<Model.TrackModel>(
                searchText => BuildRequestUri(searchText),
                new XmlFeedDataSource(new TimeSpan(0, 0, 0, 15)),
                MaxRequestAttempts, 
                timeLimitBetweenAttempts
                );

            InitializeComponent();
            // Called after InitializeComponent, so the size check uses whatever MinWidth and
            // MinHeight the markup sets.
            RestoreWindowRectangle();

            // The markup must create a PlayerViewModel as DataContext; the version check is handed
            // over before SetModel gives it the model.
            viewModel = (ViewModel.PlayerViewModel) DataContext;
            viewModel.IsVersionOutdated = IsVersionOutdated;
            viewModel.SetModel(new Model.PlayerModel(xmlDataSource));

            PlayerAdapter.Instance.InitPlayer(viewModel);
            // Outside activation takes the same path as a tray click, including its version check,
            // and then brings the window to the front.
            PlayerAdapter.Instance.ActivateMainWindow = () =>
                                                           {
                                                               NotifyIcon_Click(null, null);
                                                               this.Activate();
                                                           };

            // Closing handlers run in subscription order: the view model's handler first, then
            // Window_Closing.
            this.Closing += viewModel.OnWindowClosing;
            this.Closing += Window_Closing;
            this.SizeChanged += Window_SizeChanged;

            InitTray();

            // With the -m argument the window is hidden at startup, leaving only the tray icon
            // that InitTray made visible.
            if(App.HasArgument("-m"))
            {
                Hide();
            }
        }

        /// <summary>
        /// Saves the rectangle on each size change; a move alone is saved only when the window
        /// closes.
        /// </summary>
        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PlayerSettings.Instance.PlayerWindowRectangle = GetWindowRectangle();
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            PlayerSettings.Instance.PlayerWindowRectangle = GetWindowRectangle();
            // Any close also removes the tray icon, so the hide that follows does not show it again.
            notifyIcon?.Dispose();
            notifyIcon = null;
        }

        /// <summary>
        /// A saved rectangle smaller than the minimum size in either dimension is ignored, and the
        /// markup's placement stays. For example, a width of 300 with a MinWidth of 400 is skipped.
        /// The position is not compared with the screens.
        /// </summary>
        private void RestoreWindowRectangle()
        {
            var rectangle = PlayerSettings.Instance.PlayerWindowRectangle;
            if(rectangle.Height >= MinHeight && rectangle.Width >= MinWidth)
            {
                Left = rectangle.X;
                Top = rectangle.Y;
                Width = rectangle.Width;
                Height = rectangle.Height;
            }
        }

        /// <summary>
        /// When maximized, stores the working area of the window's current monitor, because Left
        /// and Top do not describe the maximized bounds. Otherwise it truncates the values to ints,
        /// so 10.7 becomes 10.
        /// </summary>
        private Rectangle GetWindowRectangle()
        {
            Rectangle rectangle;
            if(WindowState == WindowState.Maximized)
            {
                rectangle = GetScreen(this).WorkingArea;
            }
            else
            {
                rectangle = new Rectangle((int) Left, (int) Top, (int) ActualWidth, (int) ActualHeight);
            }
            return rectangle;
        }

        /// <summary>
        /// Finds the WinForms Screen that holds the window through its native handle.
        /// </summary>
        private static System.Windows.Forms.Screen GetScreen(Window window)
        {
            return System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// Each call opens a new modeless settings window owned by this one, so it stays above the
        /// player and closes with it.
        /// </summary>
        private void ShowSettings(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            var settings = new Settings{Owner = this};
            settings.Show();
        }

        private void ShowHelp(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            var help = new Help { Owner = this };
            help.Show();   
        }

        private void PartTitlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// An explicit close hides and releases the tray icon first; Window_Closing repeats the
        /// disposal for closes started elsewhere.
        /// </summary>
        private void PartClose_Click(object sender, RoutedEventArgs e)
        {
            ShowTrayIcon(false);
            notifyIcon?.Dispose();
            notifyIcon = null;

            Close();
        }

        private void PartMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void PartMaximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Window_StateChanged(object sender, EventArgs args)
        {
            // Minimizing hides the window to the tray. The 2000 ms balloon appears only until the
            // first restore from the tray clears showBalloon.
            if(WindowState == WindowState.Minimized)
            {
                Hide();
                if(showBalloon && notifyIcon != null)
                    notifyIcon.ShowBalloonTip(2000);
            }
            else
            {
                // Only Normal or Maximized reaches this branch, so NotifyIcon_Click never restores
                // to Minimized.
                storedWindowState = WindowState;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Keeps the tray icon visible exactly while the window is hidden.
            ShowTrayIcon(!IsVisible);
        }

        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            // An outdated version has already closed the window, so restoring stops here.
            if(IsVersionOutdated())
                return;

            // The first restore turns the balloon off for later minimizes, then shows the window
            // activated in its last non-minimized state.
            showBalloon = false;
            ShowActivated = true;
            Show();
            WindowState = storedWindowState;
        }

        /// <summary>
        /// Only an explicit false from the version check counts as outdated; null or true keeps the
        /// window. When the result is false, the window closes before true is returned.
        /// </summary>
        public bool IsVersionOutdated()
        {
            App.CheckVersion();
            if(App.VersionChecked.HasValue && !App.VersionChecked.Value)
            {
                Close();
                return true;
            }
            return false;
        }

        private void ShowTrayIcon(bool show)
        {
            if(notifyIcon != null)
                notifyIcon.Visible = show;
        }

        /// <summary>
        /// Uses a separate icon resource when IsXp reports OS major version 5. Any failure is
        /// logged and leaves notifyIcon null, which every later use tolerates.
        /// </summary>
        private void InitTray()
        {
            try
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon
                {
                    BalloonTipText = "Кликните по иконке, чтобы развернуть плеер.",
                    BalloonTipTitle = @"Selreto плеер",
                    Text = @"Selreto плеер",
                    Icon =
                        IsXp()
                            ? Properties.Resources.SelretoTrayXP
                            : Properties.Resources.SelretoTray
                };
                notifyIcon.Click += NotifyIcon_Click;
                // storedWindowState still holds Normal here, so the window starts in the normal
                // state.
                WindowState = storedWindowState;
                ShowTrayIcon(true);
            }
            catch(Exception e)
            {
                global::Common.ErrorTracer.Instance.LogError(e, global::Common.LogPoint.InitTray);
            }
        }

        private static bool IsXp()
        {
            return Environment.OSVersion.Version.Major == 5;
        }

        private static string BuildRequestUri(string query)
        {
            // The query is escaped with Uri.EscapeDataString, so spaces or an ampersand cannot
            // break the query string; "a b" becomes "a%20b".
            return string.Format("http://mp3xml.com/search-xml.php?q={0}&key=YOUR_API_KEY&subid=soft", Uri.EscapeDataString(query));
        }

        private void TbSearch_EnterPressed()
        {
            viewModel.BeginSearchCommand.Execute(null);
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The ListBox name tells the command which list the item belongs to; null is passed
            // when no ListBox can be found.
            viewModel.LoadAndPlayCommand.Execute(GetParentListBoxName(sender));
        }

        private void ListBoxItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                viewModel.DeleteSelectedTrackCommand.Execute(GetParentListBoxName(sender));
            }
        }

        /// <summary>
        /// Walks up the visual tree with GetVisualAncestor. It returns null when the sender is not
        /// a ListBoxItem or has no ListBox above it.
        /// </summary>
        private string GetParentListBoxName(object sender)
        {
            var item = sender as ListBoxItem;

            if (item == null) 
                return null;

            var listBox = item.GetVisualAncestor(typeof(ListBox)) as ListBox;

            if (listBox == null)
                return null;

            return listBox.Name;
        }
    }
}
