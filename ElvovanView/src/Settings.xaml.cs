/*
 * Settings window that creates its own SettingsViewModel as data context and closes when that view
 * model raises CloseWindow; the title bar drags the window and the close button closes it.
 */
using System.Windows;
using System.Windows.Input;
using Elvovan.ViewModel;

namespace Elvovan.View
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();

            var viewModel = new SettingsViewModel();
            DataContext = viewModel;

            viewModel.CloseWindow += Close;
        }

        private  void PartTitlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PartClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
