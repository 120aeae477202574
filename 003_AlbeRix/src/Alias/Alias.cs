using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    /// <summary>
    /// Prefix for generated names; when it is null, only static names can be returned.
    /// </summary>
    public class Alias
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
