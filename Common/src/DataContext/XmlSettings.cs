using System.IO;
using System.Xml.Serialization;

namespace Common.DataContext
{
    /// <summary>
    /// Settings kept as an XML file in the data folder; defaults when the file is missing.
    /// </summary>
    public abstract class XmlSettings<T> where T : XmlSettings<T>, new()
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private string _fileName;

        protected static T Load(string fileName)
        {
            string path = Path.Combine(SharedSettings.DataFolder, fileName);
            T settings = new T();
            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    settings = (T)Serializer.Deserialize(stream);
                }
            }
            // Set only after loading, so setters that save do nothing while the file is read.
            settings._fileName = path;
            return settings;
        }

        public void Save()
        {
            lock (this)
            {
                if (_fileName == null)
                    return;
                using (FileStream stream = File.Create(_fileName))
                {
                    Serializer.Serialize(stream, this);
                }
            }
        }
    }
}
