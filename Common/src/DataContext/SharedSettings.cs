/*
 * Holds the settings shared by the program, read once from SharedSettings.xml on first use of
 * Instance. It also gives the data folder under ApplicationData and the cache folder inside it,
 * creating each on every read.
 */
using System;
using System.IO;

namespace Common.DataContext
{
    public class SharedSettings : XmlSettings<SharedSettings>
    {
        private static readonly Lazy<SharedSettings> Lazy = new Lazy<SharedSettings>(() => Load("SharedSettings.xml"));

        public static SharedSettings Instance => Lazy.Value;

        public static string DataFolder => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Elvovan")).FullName;

        public static string CacheFolder => Directory.CreateDirectory(Path.Combine(DataFolder, "Cache")).FullName;

        public TrackCache TrackCache { get; set; } = new TrackCache();
    }
}
