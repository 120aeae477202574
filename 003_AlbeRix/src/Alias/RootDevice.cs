using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    public class RootDevice
    {
        [XmlAttribute]
        public string   RootIdentifier          { get; set; }

        [XmlAttribute]
        public uint     StartIndex              { get; set; }

        [XmlAttribute]
        public uint     MaxChilds               { get; set; }

        [XmlIgnore]
        public uint     LastIndex               { get => StartIndex + MaxChilds;}

        /// <summary>
        /// Applies when the MaxChilds attribute is absent, so each root names one adapter.
        /// </summary>
        public RootDevice()
        {
            MaxChilds = 1;
        }
    }
}
