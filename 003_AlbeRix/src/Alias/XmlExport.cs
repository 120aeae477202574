using System.IO;
using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    /// <summary>
    /// Diese Klasse stellt den Exporter dar, welcher eine Deserialisierbare Klasse in ein Dokument exportiert und importieren kann
    /// </summary>
    internal static class XmlExport
    {
        /// <summary>
        /// Diese Funktion exportiert eine Instanz der als Template gegebenen Struktur
        /// </summary>
        public static void Export<T>(string FilePath, T template)
        {
            var XmlFormatter = new XmlSerializer(typeof(T));

            // File.Create overwrites any existing file.
            using (var Stream = File.Create(FilePath))
            {
                XmlFormatter.Serialize(Stream, template);
            }
        }

        /// <summary>
        /// Diese Funktion importiert eine Instanz der als Template gegebenen Struktur
        /// </summary>
        public static T Import<T>(string FilePath)
        {
            var XmlFormatter = new XmlSerializer(typeof(T));

            using (var Stream = File.OpenRead(FilePath))
            {
                // Throws InvalidOperationException when the XML does not fit T, and
                // FileNotFoundException when the file is missing.
                return (T)XmlFormatter.Deserialize(Stream);
            }
        }
    }
}
