/*
 * Keeps a size-capped list of track files saved on disk, oldest first, inside the shared settings,
 * and deletes each file whose entry leaves the list. Every public method locks the SharedSettings
 * instance. Add and Remove also save the whole shared settings before releasing that lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Common.DataContext
{
    public class TrackCacheItem
    {
        public string TrackId { get; set; }

        public string FileName { get; set; }

        public long Length { get; set; }
    }

    /// <summary>
    /// Saved tracks, oldest first; changes are stored with the shared settings.
    /// </summary>
    public class TrackCache
    {
        /// <summary>
        /// 200 MB by default; the settings window edits it in whole megabytes.
        /// </summary>
        public long MaxCacheVolume { get; set; } = 200L * 1024 * 1024;

        public List<TrackCacheItem> Items { get; set; } = new List<TrackCacheItem>();

        public void Add(string trackId, string fileName, long length)
        {
            lock (SharedSettings.Instance)
            {
                // Drops any earlier entries for the same track, so it is listed once and now
                // counts as the newest.
                RemoveItems(trackId);
                Items.Add(new TrackCacheItem { TrackId = trackId, FileName = fileName, Length = length });
                // Evicts from the oldest end until the total fits. With a 200 MB cap, 150 MB held
                // and 60 MB added, the first entries go until at most 200 MB remain. A single item
                // bigger than the cap empties the list, itself included.
                while (Items.Count > 0 && Items.Sum(i => i.Length) > MaxCacheVolume)
                {
                    File.Delete(Items[0].FileName);
                    Items.RemoveAt(0);
                }
                SharedSettings.Instance.Save();
            }
        }

        /// <summary>
        /// The saved file of the track, or null when it is not saved or its file is gone.
        /// </summary>
        public string GetFileName(string trackId)
        {
            lock (SharedSettings.Instance)
            {
                TrackCacheItem item = Items.FirstOrDefault(i => i.TrackId == trackId);
                return item != null && File.Exists(item.FileName) ? item.FileName : null;
            }
        }

        public void Remove(string trackId)
        {
            lock (SharedSettings.Instance)
            {
                RemoveItems(trackId);
                SharedSettings.Instance.Save();
            }
        }

        private void RemoveItems(string trackId)
        {
            foreach (TrackCacheItem item in Items.Where(i => i.TrackId == trackId).ToList())
            {
                File.Delete(item.FileName);
                Items.Remove(item);
            }
        }
    }
}
