// Stand-in for the BASS audio library and its .NET wrapper (Un4seen.Bass), which drive the sound device and
// are not served here. It makes no sound: a channel keeps only its state, volume and position. URL streams
// are downloaded over HTTP for real, block by block to the DOWNLOADPROC, before the handle is returned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT
    }

    public enum BASSConfig
    {
        BASS_CONFIG_NET_TIMEOUT,
        BASS_CONFIG_NET_READTIMEOUT
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_SAMPLE_FLOAT = 1
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL
    }

    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED,
        BASS_ACTIVE_PLAYING,
        BASS_ACTIVE_PAUSED
    }

    public static class BassNet
    {
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    public static class Bass
    {
        private const int BytesPerSecond = 44100 * 2 * sizeof(float);
        private static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        private static readonly Dictionary<BASSConfig, int> Config = new Dictionary<BASSConfig, int>();
        private static int _lastHandle;

        private class Channel
        {
            public BASSActive State;
            public float Volume = 1;
            public long Position;
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            // Always succeeds and opens no device, whereas the real BASS_Init fails when the
            // device cannot be initialised.
            return true;
        }

        public static bool BASS_Free()
        {
            lock (Channels)
            {
                Channels.Clear();
            }
            return true;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newValue)
        {
            lock (Channels)
            {
                Config[option] = newValue;
            }
            return true;
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            // Only checks that the file exists. Real BASS also fails on a file it cannot decode,
            // and it honours offset and length.
            return File.Exists(file) ? CreateChannel() : 0;
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            IntPtr buffer = Marshal.AllocHGlobal(16384);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                lock (Channels)
                {
                    int timeout;
                    if (Config.TryGetValue(BASSConfig.BASS_CONFIG_NET_TIMEOUT, out timeout))
                        request.Timeout = timeout;
                    if (Config.TryGetValue(BASSConfig.BASS_CONFIG_NET_READTIMEOUT, out timeout))
                        request.ReadWriteTimeout = timeout;
                }
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    var block = new byte[16384];
                    int read;
                    while ((read = stream.Read(block, 0, block.Length)) > 0)
                    {
                        Marshal.Copy(block, 0, buffer, read);
                        proc?.Invoke(buffer, read, user);
                    }
                }
                proc?.Invoke(IntPtr.Zero, 0, user);
                return CreateChannel();
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Dispose();
                return 0;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Channels)
            {
                return Channels.Remove(handle);
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            // restart is ignored and Position is kept, whereas in BASS restart true plays from the
            // start.
            return Change(handle, c => c.State = BASSActive.BASS_ACTIVE_PLAYING);
        }

        public static bool BASS_ChannelPause(int handle)
        {
            return BASS_ChannelIsActive(handle) == BASSActive.BASS_ACTIVE_PLAYING
                   && Change(handle, c => c.State = BASSActive.BASS_ACTIVE_PAUSED);
        }

        public static bool BASS_ChannelStop(int handle)
        {
            return Change(handle, c => c.State = BASSActive.BASS_ACTIVE_STOPPED);
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            BASSActive state = BASSActive.BASS_ACTIVE_STOPPED;
            Change(handle, c => state = c.State);
            return state;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            // Any attribute sets the volume here, whereas BASS sets the one named by attrib.
            return Change(handle, c => c.Volume = value);
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            // Assumes 44100 Hz stereo float for every channel, whereas BASS uses the channel's own
            // format.
            return Change(handle, c => { }) ? (long)(pos * BytesPerSecond) : -1;
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            return pos >= 0 && Change(handle, c => c.Position = pos);
        }

        private static int CreateChannel()
        {
            lock (Channels)
            {
                Channels.Add(++_lastHandle, new Channel());
                return _lastHandle;
            }
        }

        /// <summary>
        /// Applies the change to the handle's channel; false for a handle that is not open.
        /// </summary>
        private static bool Change(int handle, Action<Channel> change)
        {
            lock (Channels)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel))
                    return false;
                change(channel);
                return true;
            }
        }
    }
}
