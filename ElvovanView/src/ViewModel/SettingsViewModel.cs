/*
 * Edits the track cache's limit in megabytes. On save it writes the limit back in bytes, saves the
 * shared settings and asks the window to close.
 */
using System;
using System.Windows.Input;
using Common.DataContext;

namespace Elvovan.ViewModel
{
    public class SettingsViewModel
    {
        private const long BytesInMegabyte = 1024 * 1024;

        public SettingsViewModel()
        {
            // Integer division drops a partial megabyte: a cap of 200.5 MB shows as 200.
            CacheSize = SharedSettings.Instance.TrackCache.MaxCacheVolume / BytesInMegabyte;
            SaveCommand = new RelayCommand(o => Save());
        }

        public event Action CloseWindow;

        /// <summary>
        /// The track cache's volume in megabytes.
        /// </summary>
        public long CacheSize { get; set; }

        public ICommand SaveCommand { get; private set; }

        private void Save()
        {
            SharedSettings.Instance.TrackCache.MaxCacheVolume = CacheSize * BytesInMegabyte;
            SharedSettings.Instance.Save();
            CloseWindow?.Invoke();
        }
    }
}
