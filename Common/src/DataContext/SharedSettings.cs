using System;
using System.IO;

namespace Common.DataContext
{
    public class SharedSettings : XmlSettings<SharedSettings>
    {
        private static readonly Lazy<SharedSettings> Lazy = new Lazy<SharedSettings>(() => Load("SharedSettings.xml"));

        public static SharedSettings Instance => Lazy.Value;

        public static string DataFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Elvovan");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string CacheFolder
        {
            get
            {
                string folder = Path.Combine(DataFolder, "Cache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public TrackCache TrackCache { get; set; } = new TrackCache();
    }
}
