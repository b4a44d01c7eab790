/*
 * Startup dialog that shows the given message and, only when asked, a download link. Following the
 * link starts its absolute URI as a process and marks the navigation handled. The title bar drags
 * the dialog, and the close button closes it.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Elvovan.View
{
    public partial class StartupDialog
    {
        public StartupDialog(string message, bool showDownloadLink)
        {
            InitializeComponent();
            Message.Text = message;
            if (!showDownloadLink)
            {
                LinkText.Visibility = Visibility.Collapsed;
                Link.Visibility = Visibility.Collapsed;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hyperlink from also navigating by itself.
            e.Handled = true;
        }

        private void PartTitlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PartClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
