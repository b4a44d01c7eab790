/*
 * Wraps the BASS audio library as one lazily created player that owns a single stream handle at a
 * time. Loading frees the previous stream, creates a new one from a local file or a URL, then
 * reapplies the remembered volume. For URLs, an OnFlyDownloader's callback is passed to BASS.
 * Playback calls run through ExecuteAction, which catches exceptions, clears the handle, logs and
 * raises PlayerErrorOccurred. Stopping, seeking and any reported error mark the current downloader
 * as failed.
 */
using System;
using Common;
using Un4seen.Bass;

namespace MusicPlayer {
    public sealed class BassPlayer {
        /// <summary>
        /// The constructor, and so BASS initialisation, runs on the first read of Instance.
        /// </summary>
        private static readonly Common.Lazy<BassPlayer> Lazy = new Common.Lazy<BassPlayer>(() => new BassPlayer());

        /// <summary>
        /// BASS stream handle; 0 means no usable track, which IsPlayerReady and the load methods
        /// test.
        /// </summary>
        private int _stream;
        /// <summary>
        /// Stored even when no stream exists, so LoadSong can apply it to the next track.
        /// </summary>
        private float _currentVolumeLevel;
        private OnFlyDownloader _currentDownloader;

        public static BassPlayer Instance => Lazy.Value;

        public event Action<string> PlayerErrorOccurred;

        private BassPlayer() {
            try {
                BassNet.Registration("registered.user@mail.example", "BASS_REGISTRATION_KEY");
                // Device -1 selects the default output, at 44100 Hz; any failure here is logged
                // and rethrown, so reading Instance throws.
                if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero))
                    throw new Exception("BASS_Init failed.");
                // Timeouts are in milliseconds: 10 s to connect, 5 s for reads.
                Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_TIMEOUT, 10000);
                Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_READTIMEOUT, 5000);
            } catch (Exception e) {
                ErrorTracer.Instance.LogError(e);
                throw new Exception("Устройсво воспроизведения не найдено.");
            }
        }

        public bool LoadSongFromUri(string location, string id) {
            ExecuteAction(() => LoadSong(() => CreateRemoteFileStream(location, id)));
            // Success is judged from _stream, because the Action overload of ExecuteAction always
            // returns false; an exception leaves _stream at 0.
            return _stream != 0;
        }

        public bool LoadSongFromDisk(string location) {
            ExecuteAction(() => LoadSong(() => CreateLocalFileStream(location)));
            return _stream != 0;
        }

        public bool PlaySong() {
            return IsPlayerReady()
                   && ExecuteAction(() => Bass.BASS_ChannelPlay(_stream, false));
        }

        public bool StopSong() {
            if (_currentDownloader != null) {
                _currentDownloader.SetFailed();
            }
            return IsPlayerReady()
                   && ExecuteAction(() => Bass.BASS_ChannelStop(_stream));
        }

        public bool PauseSong() {
            return IsPlayerReady()
                   && ExecuteAction(() => Bass.BASS_ChannelPause(_stream));
        }

        public bool SetVolumeLevel(float volumeLevel) {
            _currentVolumeLevel = volumeLevel;
            // Without a stream the value is only remembered and false is returned.
            return _stream != 0 
                   && ExecuteAction(() => Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, _currentVolumeLevel));
        }

        public bool Seek(double seconds) {
            if (_currentDownloader != null) {
                _currentDownloader.SetFailed();
            }
            return ExecuteAction(() => {
                long pos = Bass.BASS_ChannelSeconds2Bytes(_stream, seconds);
                return Bass.BASS_ChannelSetPosition(_stream, pos);
            });
        }

        public bool IsStreamActive() {
            // Playing, paused or stalled all count as active.
            return Bass.BASS_ChannelIsActive(_stream) != BASSActive.BASS_ACTIVE_STOPPED;
        }

        private bool IsPlayerReady() {
            if (_stream == 0) {
                OnPlayerErrorOccurred("Трек недоступен.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the action's own result, or false after an exception, which also drops the
        /// handle to 0.
        /// </summary>
        private bool ExecuteAction(Func<bool> action) {
            try {
                return action();
            } catch (Exception e) {
                _stream = 0;
                ErrorTracer.Instance.LogError(e);
                OnPlayerErrorOccurred("Ошибка при воспроизведении.");
            }
            return false;
        }

        private void ExecuteAction(Action action) {
            ExecuteAction(() => {
                action();
                return false;
            });
        }

        private void FreeStream() {
            Bass.BASS_StreamFree(_stream);
            _stream = 0;
        }

        /// <summary>
        /// The old handle is freed first so it is never leaked or reused; if loading yields 0,
        /// IsPlayerReady raises the error instead of setting volume.
        /// </summary>
        private void LoadSong(Action loadTrack) {
            FreeStream();
            loadTrack();
            if (IsPlayerReady()) {
                SetVolumeLevel(_currentVolumeLevel);
            }
        }

        private void CreateLocalFileStream(string location) {
            _stream = Bass.BASS_StreamCreateFile(location, 0, 0, BASSFlag.BASS_SAMPLE_FLOAT);
        }

        private void OnPlayerErrorOccurred(string errorMessage) {
            if (_currentDownloader != null) {
                _currentDownloader.SetFailed();
            }
            PlayerErrorOccurred?.Invoke(errorMessage);
        }

        private void CreateRemoteFileStream(string location, string id) {
            // A previous downloader is cancelled only if it has not finished saving.
            if (_currentDownloader != null
                && !_currentDownloader.IsSaved) {
                _currentDownloader.SetFailed();
            }
            // The event's handlers at this moment are passed, since delegates are immutable; later
            // subscribers are not included.
            _currentDownloader = new OnFlyDownloader(id, PlayerErrorOccurred);
            // Up to five attempts, stopping at the first nonzero handle; once the downloader has
            // failed, later attempts stream without the download callback.
            for (var i = 5; i > 0 && _stream == 0; i--) {
                _stream = Bass.BASS_StreamCreateURL(location, 0, BASSFlag.BASS_SAMPLE_FLOAT, (_currentDownloader.IsFailed ? null : _currentDownloader.DownloadProc), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Releases BASS when the singleton is finalized.
        /// </summary>
        ~BassPlayer() {
            Bass.BASS_Free();
        }
    }
}
