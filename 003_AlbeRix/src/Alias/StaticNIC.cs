using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    /// <summary>
    /// Fixed adapter name, found by root identifier plus child index; the XML element text is the
    /// name.
    /// </summary>
    public class StaticNIC
    {
        [XmlAttribute]
        public string RootIdentifier { get; set; }

        [XmlAttribute]
        public int ChildIndex { get; set; }

        [XmlText]
        public string Name { get; set; }
    }
}
