using System.Collections.Generic;
using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    /// <summary>
    /// One rule set per mainboard, chosen only if every required hardware ID is found on the
    /// machine.
    /// </summary>
    public class Device
    {
        [XmlAttribute]
        public string                       Mainboard           { get; set; }

        [XmlAttribute]
        public GroupBy                      GroupBy             { get; set; }

        
        public List<RequiredDevice>         RequiredDevices     { get; set; }

        public List<RootDevice>             RootDevices         { get; set; }

        public List<StaticNIC>              StaticNICDevices    { get; set; }




    }
}
