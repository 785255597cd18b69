using System.IO;
using System.Xml.Serialization;

namespace SPAInternal
{
    /// <summary>
    /// Reads and writes the user's XML files (XmlSerializer).
    /// </summary>
    internal static class XmlStore
    {
        /// <summary>
        /// The path of a file under Globals.AppDataPath.
        /// </summary>
        public static string PathOf(string fileName)
        {
            return Path.Combine(Globals.AppDataPath, fileName);
        }

        /// <summary>
        /// The object the file holds; a new one when the file is missing or empty.
        /// </summary>
        public static T Load<T>(string path) where T : new()
        {
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                return new T();
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Save<T>(string path, T value)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
