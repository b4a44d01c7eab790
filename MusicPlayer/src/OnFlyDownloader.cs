/*
 * Caches a track while it streams: BASS calls DownloadProc with each downloaded chunk, and the
 * chunk is appended to a temporary file with a random name in the cache folder. A null buffer
 * marks the end of the stream, and the file is then registered with the track cache. An error, or
 * a call to SetFailed, disposes the object, and the unsaved file is deleted.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Common;
using Common.DataContext;
using Un4seen.Bass;

namespace MusicPlayer
{
	public class OnFlyDownloader : IDisposable
	{
		private readonly string _trackId;
		private readonly Action<string> _playerErrorOccurred;
		private readonly string _fileName;
		private FileStream _fileStream;
		public bool IsSaved;
		public bool IsFailed;
		/// <summary>
		/// Held in a field so the delegate stays alive while native code may still call it.
		/// </summary>
		public DOWNLOADPROC DownloadProc;

		public OnFlyDownloader(string trackId, Action<string> playerErrorOccurred)
		{
			_trackId = trackId;
			_playerErrorOccurred = playerErrorOccurred;

			_fileName = Path.Combine(SharedSettings.CacheFolder,Guid.NewGuid().ToString());

			_fileStream = new FileStream(_fileName, FileMode.Create, FileAccess.Write);
			DownloadProc = DownloadCallBack;

			// A cache limit of zero or less marks the download failed at once, so no data is
			// written.
			IsFailed = SharedSettings.Instance.TrackCache.MaxCacheVolume <= 0;


		}

		private void DownloadCallBack(IntPtr buffer, int length, IntPtr user)
		{
			if (IsFailed || IsSaved)
				return;

			try
			{
				// BASS passes a null buffer when the download ends.
				if (buffer == IntPtr.Zero)
				{
					try
					{
						Save();
					}
					catch (IOException ex)
					{
						ReportError(ex.Message);
					}
					return;
				}
				var bytes = new byte[length];
				Marshal.Copy(buffer, bytes, 0, length);
				if(!IsFailed && _fileStream != null)
					_fileStream.Write(bytes, 0, bytes.Length);

			}
			catch (Exception ex)
			{
				ErrorTracer.Instance.LogError(ex);
                IsFailed = true;

				try
				{
					Dispose();
				}
				catch (Exception){}
			}

		}

		private void Save()
		{
			SharedSettings.Instance.TrackCache.Add(_trackId, _fileName, _fileStream.Length);
			// Set before Dispose so the cached file is not deleted.
			IsSaved = true;
			Dispose();
		}

		public void SetFailed()
		{
			IsFailed = true;
			Dispose();
		}

		private void ReportError(string errorMessage)
		{
			if(_playerErrorOccurred!=null)
				_playerErrorOccurred(errorMessage);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (_fileStream != null)
					{
						_fileStream.Close();
						_fileStream.Dispose();
						_fileStream = null;
					}
				}
				// Also runs from the finalizer, which leaves the stream alone but still removes an
				// unsaved file.
				if (!IsSaved && !string.IsNullOrEmpty(_fileName) && File.Exists(_fileName))
				{
					File.Delete(_fileName);
				}
			}
			catch (Exception)
			{
				//ignore
			}
		}

		~OnFlyDownloader()
		{
			Dispose(false);
		}
	}
}
