/*
 * Connects the view model to the BassPlayer singleton: player error messages become the view
 * model's message. A track loads from its track-cache file when one exists, and otherwise from its
 * URL.
 */
using System;
using Common.DataContext;
using Elvovan.Model;
using Elvovan.ViewModel;
using MusicPlayer;

namespace Elvovan.Common
{
    public class PlayerAdapter
    {
        public static PlayerAdapter Instance { get; } = new PlayerAdapter();

        public Action ActivateMainWindow { get; set; }

        public void InitPlayer(PlayerViewModel viewModel)
        {
            BassPlayer.Instance.PlayerErrorOccurred += message => viewModel.Message = message;
        }

        /// <summary>
        /// A saved track plays from its file, any other from its URL while it is saved.
        /// </summary>
        public bool PlayTrack(TrackModel track)
        {
            string fileName = SharedSettings.Instance.TrackCache.GetFileName(track.Id);
            bool loaded = fileName != null
                ? BassPlayer.Instance.LoadSongFromDisk(fileName)
                : BassPlayer.Instance.LoadSongFromUri(track.Url, track.Id);
            // Playing is attempted only after a successful load, and a failure of either step
            // gives false.
            return loaded && BassPlayer.Instance.PlaySong();
        }

        public void StopTrack()
        {
            BassPlayer.Instance.StopSong();
        }
    }
}
