/*
 * Help window with a custom title bar: pressing the left mouse button on the title bar drags the
 * window, and the close button closes it.
 */
using System.Windows;
using System.Windows.Input;

namespace Elvovan.View
{
    public partial class Help
    {
        public Help()
        {
            InitializeComponent();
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
