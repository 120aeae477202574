using System.Xml.Serialization;

namespace AlbeRix.Alias
{
    public class RequiredDevice
    {
        /// <summary>
        /// Element text is the hardware ID passed to SetupAPI.FindDevice.
        /// </summary>
        [XmlText]
        public string   HardwareID      { get; set; }
    }
}
