/*
 * Builds a PlayerViewModel on a PlayerModel whose feed source turns a query into the server URL
 * plus "/" plus the query, and reads XML with a 15 second timeout. The constructor serves a
 * two-item feed at "/rock" and the song its first item links to. Tests drive the view model
 * through its properties and commands and wait for its SearchResults change notification. Dispose
 * runs the window-closing handler and closes the server.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.DataContext;
using DAL;
using Elvovan.Common;
using Elvovan.Model;
using Elvovan.ViewModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The view models joined as PlayerWindow and Settings join them, against a feed and tracks served here.
    /// </summary>
    public class ViewTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly PlayerViewModel _viewModel = new PlayerViewModel();
        private readonly string _trackId = Guid.NewGuid().ToString();

        public ViewTests()
        {
            _viewModel.SetModel(new PlayerModel(new FeedDataSource<TrackModel>(
                query => _server.Url + "/" + query, new XmlFeedDataSource(TimeSpan.FromSeconds(15)), 2, TimeSpan.FromMilliseconds(10))));
            // Links the PlayerAdapter singleton to this view model before any command runs.
            PlayerAdapter.Instance.InitPlayer(_viewModel);
            // The second item has no artist or url, which is why it is listed as " - Other".
            _server.Serve("/rock", 200, "<feed><items><item><id>" + _trackId + "</id><artist>Artist</artist><title>Song</title><url>"
                + _server.Url + "/song.mp3</url></item><item><id>other</id><title>Other</title></item></items></feed>");
            _server.Serve("/song.mp3", 200, new byte[] { 1, 2, 3 });
        }

        public void Dispose()
        {
            _viewModel.OnWindowClosing(this, new CancelEventArgs());
            _server.Dispose();
        }

        private async Task SearchAsync(string text)
        {
            // Completed by the first SearchResults notification. TrySetResult is used because
            // later notifications would make SetResult throw.
            var searched = new TaskCompletionSource<bool>();
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SearchResults")
                    searched.TrySetResult(true);
            };
            _viewModel.SearchText = text;
            _viewModel.BeginSearchCommand.Execute(null);
            // WhenAny yields the search task only if the notification arrives within 20 seconds.
            // Otherwise the delay wins and Assert.Same fails.
            Assert.Same(searched.Task, await Task.WhenAny(searched.Task, Task.Delay(TimeSpan.FromSeconds(20))));
        }

        private void PlayFromSearch()
        {
            _viewModel.SelectedSearchTrack = _viewModel.SearchResults.First(t => t.Id == _trackId);
            // The argument names the list the selection comes from: "LbSearch" goes with
            // SelectedSearchTrack and "LbLocal" with SelectedLocalTrack.
            _viewModel.LoadAndPlayCommand.Execute("LbSearch");
        }

        [Fact]
        public async Task SearchFillsResultsOrMessage()
        {
            // An empty query would map to "/". The zero count for "/" asserted below shows that an
            // empty search sends no request.
            _viewModel.SearchText = "";
            _viewModel.BeginSearchCommand.Execute(null);
            await SearchAsync("rock");

            Assert.Equal(new[] { "Artist - Song", " - Other" }, _viewModel.SearchResults.Select(t => t.ToString()));
            Assert.Equal(0, _server.Requests("/"));

            _server.Serve("/nothing", 200, "<feed><items /></feed>");
            await SearchAsync("nothing");

            Assert.Empty(_viewModel.SearchResults);
            Assert.Equal("Ничего не найдено.", _viewModel.Message);
        }

        [Fact]
        public async Task PlayedSearchTrackIsSavedAndJoinsLocalTracksOnce()
        {
            await SearchAsync("rock");

            // Played twice, yet the asserts expect one local entry and a single download of
            // song.mp3.
            PlayFromSearch();
            PlayFromSearch();

            Assert.True(MusicPlayer.BassPlayer.Instance.IsStreamActive());
            TrackModel local = Assert.Single(_viewModel.LocalTracks, t => t.Id == _trackId);
            Assert.NotNull(SharedSettings.Instance.TrackCache.GetFileName(_trackId));
            Assert.Equal(1, _server.Requests("/song.mp3"));

            _viewModel.SelectedLocalTrack = local;
            // Playing the saved copy leaves the song.mp3 count at 1, so it is read from the cache,
            // not downloaded again.
            _viewModel.LoadAndPlayCommand.Execute("LbLocal");

            Assert.True(MusicPlayer.BassPlayer.Instance.IsStreamActive());
            Assert.Equal(1, _server.Requests("/song.mp3"));
            // Deletes the saved track so it does not remain in local tracks for later tests.
            _viewModel.DeleteSelectedTrackCommand.Execute("LbLocal");
        }

        [Fact]
        public async Task DeletedLocalTrackLosesItsFile()
        {
            await SearchAsync("rock");
            PlayFromSearch();
            // Read before deleting, so the file's absence can be checked afterwards.
            string fileName = SharedSettings.Instance.TrackCache.GetFileName(_trackId);

            _viewModel.SelectedLocalTrack = _viewModel.LocalTracks.First(t => t.Id == _trackId);
            _viewModel.DeleteSelectedTrackCommand.Execute("LbLocal");

            Assert.DoesNotContain(_viewModel.LocalTracks, t => t.Id == _trackId);
            Assert.DoesNotContain(PlayerSettings.Instance.LocalTracks, t => t.Id == _trackId);
            Assert.False(File.Exists(fileName));
        }

        [Fact]
        public void SettingsSaveCacheSize()
        {
            long maxCacheVolume = SharedSettings.Instance.TrackCache.MaxCacheVolume;
            var settings = new SettingsViewModel();
            bool closed = false;
            settings.CloseWindow += () => closed = true;

            // CacheSize is in megabytes. Saving 3 sets MaxCacheVolume to 3 × 1024 × 1024 = 3145728
            // bytes and raises CloseWindow.
            settings.CacheSize = 3;
            settings.SaveCommand.Execute(null);

            Assert.Equal(3 * 1024 * 1024, SharedSettings.Instance.TrackCache.MaxCacheVolume);
            Assert.True(closed);
            // Restores the limit, since SharedSettings is shared with the other tests.
            SharedSettings.Instance.TrackCache.MaxCacheVolume = maxCacheVolume;
        }
    }
}
