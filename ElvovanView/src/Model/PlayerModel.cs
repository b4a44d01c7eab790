/*
 * Joins track search through the injected data source with the local track list kept in the player
 * settings. It saves those settings after each change to that list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.DataContext;
using DAL;
using Elvovan.Common;

namespace Elvovan.Model
{
    public class PlayerModel
    {
        private readonly IDataSource<List<TrackModel>> _dataSource;

        public PlayerModel(IDataSource<List<TrackModel>> dataSource)
        {
            _dataSource = dataSource;
        }

        public ObservableCollection<TrackModel> LocalTracks => PlayerSettings.Instance.LocalTracks;

        public RequestStatusCode Search(string text, out List<TrackModel> tracks)
        {
            return _dataSource.TryGetData(text, out tracks);
        }

        public void AddLocalTrack(TrackModel track)
        {
            // Tracks are told apart by Id, so a track found again in a later search is not added
            // twice.
            if (LocalTracks.Any(t => t.Id == track.Id))
                return;
            LocalTracks.Add(track);
            PlayerSettings.Instance.Save();
        }

        public void RemoveLocalTrack(TrackModel track)
        {
            LocalTracks.Remove(track);
            // Removing a local track also drops its saved file from the track cache.
            SharedSettings.Instance.TrackCache.Remove(track.Id);
            PlayerSettings.Instance.Save();
        }
    }
}
