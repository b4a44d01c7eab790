/*
 * Exercises the shared BassPlayer and the TrackCache from SharedSettings against tracks that a
 * TestServer serves or that are written to temporary files. Each test gets its own class instance
 * and therefore its own server. Dispose puts back the cache limit read at construction, stops
 * playback and closes the server. This keeps a changed MaxCacheVolume or a playing stream from
 * carrying over into the next test, which runs after this one because the assembly disables test
 * parallelization.
 */
using System;
using System.IO;
using Common.DataContext;
using MusicPlayer;
using Xunit;

namespace Tests
{
    public class PlayerTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly TrackCache _trackCache = SharedSettings.Instance.TrackCache;
        /// <summary>
        /// Read before any test changes the limit, so that Dispose can restore it.
        /// </summary>
        private readonly long _maxCacheVolume = SharedSettings.Instance.TrackCache.MaxCacheVolume;
        /// <summary>
        /// These bytes are both served and written to disk, and their length of 5 sets the cache
        /// limit in the eviction test.
        /// </summary>
        private readonly byte[] _track = { 1, 2, 3, 4, 5 };

        public void Dispose()
        {
            _trackCache.MaxCacheVolume = _maxCacheVolume;
            BassPlayer.Instance.StopSong();
            _server.Dispose();
        }

        [Fact]
        public void PlaysTrackFromUriAndSavesIt()
        {
            string id = Guid.NewGuid().ToString();
            _server.Serve("/track.mp3", 200, _track);

            Assert.True(BassPlayer.Instance.LoadSongFromUri(_server.Url + "/track.mp3", id));
            Assert.True(BassPlayer.Instance.PlaySong());

            Assert.True(BassPlayer.Instance.IsStreamActive());
            // The id passed to LoadSongFromUri is the key the cache stores under, so GetFileName
            // resolves the saved copy. It must sit directly in CacheFolder and hold the served
            // bytes unchanged.
            string fileName = _trackCache.GetFileName(id);
            Assert.Equal(SharedSettings.CacheFolder, Path.GetDirectoryName(fileName));
            Assert.Equal(_track, File.ReadAllBytes(fileName));
        }

        [Fact]
        public void PlaysWithoutSavingWhenCacheIsOff()
        {
            string id = Guid.NewGuid().ToString();
            _server.Serve("/track.mp3", 200, _track);
            // With a limit of zero the asserts below expect playback to work but no cache entry to
            // be made for the id.
            _trackCache.MaxCacheVolume = 0;

            Assert.True(BassPlayer.Instance.LoadSongFromUri(_server.Url + "/track.mp3", id));
            Assert.True(BassPlayer.Instance.PlaySong());

            Assert.True(BassPlayer.Instance.IsStreamActive());
            Assert.Null(_trackCache.GetFileName(id));
        }

        [Fact]
        public void PlaysFileFromDisk()
        {
            // GetTempFileName creates the file, so the path exists when it is loaded.
            string fileName = Path.GetTempFileName();

            Assert.True(BassPlayer.Instance.LoadSongFromDisk(fileName));
            Assert.True(BassPlayer.Instance.PlaySong());

            Assert.True(BassPlayer.Instance.IsStreamActive());
        }

        [Fact]
        public void MissingFileReportsUnavailableTrack()
        {
            // The handler keeps the last message raised. It is detached in finally so that a
            // failed assert does not leave it subscribed to the singleton.
            string error = null;
            Action<string> onError = message => error = message;
            BassPlayer.Instance.PlayerErrorOccurred += onError;
            try
            {
                // A fresh GUID name under the temp folder names a file that does not exist. Both
                // this load and the play after it are expected to fail.
                Assert.False(BassPlayer.Instance.LoadSongFromDisk(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
                Assert.False(BassPlayer.Instance.PlaySong());
            }
            finally
            {
                BassPlayer.Instance.PlayerErrorOccurred -= onError;
            }

            Assert.Equal("Трек недоступен.", error);
        }

        [Fact]
        public void ControlsLoadedStream()
        {
            // These results are not asserted, because the test checks the controls below. After
            // StopSong the stream is inactive and PauseSong returns false.
            BassPlayer.Instance.LoadSongFromDisk(Path.GetTempFileName());
            BassPlayer.Instance.PlaySong();

            Assert.True(BassPlayer.Instance.PauseSong());
            Assert.True(BassPlayer.Instance.IsStreamActive());
            Assert.True(BassPlayer.Instance.SetVolumeLevel(0.5f));
            Assert.True(BassPlayer.Instance.Seek(10));
            Assert.True(BassPlayer.Instance.StopSong());
            Assert.False(BassPlayer.Instance.IsStreamActive());
            Assert.False(BassPlayer.Instance.PauseSong());
        }

        [Fact]
        public void AddingPastMaxCacheVolumeDeletesOldestFile()
        {
            string oldest = Path.Combine(SharedSettings.CacheFolder, Guid.NewGuid().ToString());
            string newest = Path.Combine(SharedSettings.CacheFolder, Guid.NewGuid().ToString());
            File.WriteAllBytes(oldest, _track);
            File.WriteAllBytes(newest, _track);
            // With 5-byte tracks the limit is 9. The first Add totals 5. The second would total
            // 10, which is more than 9, so the oldest entry is dropped and its file deleted,
            // leaving 5.
            _trackCache.MaxCacheVolume = 2 * _track.Length - 1;

            _trackCache.Add("oldest", oldest, _track.Length);
            _trackCache.Add("newest", newest, _track.Length);

            Assert.False(File.Exists(oldest));
            Assert.Null(_trackCache.GetFileName("oldest"));
            Assert.Equal(newest, _trackCache.GetFileName("newest"));
            // Removes the remaining entry so it does not count toward the cache in later tests.
            _trackCache.Remove("newest");
        }
    }
}
