/*
 * Holds the settings that parsed commands fill in, so the rest of the program can read one object.
 * Nullable members keep "not given" apart from a given false or zero, and lists gather repeated
 * entries such as addresses, gateways, protocols and registry settings.
 */
using System;
using System.Collections.Generic;

namespace AlbeRix
{
    internal class Options
    {
        public Options()
        {
            // Protocols is set up here, but StaticDNS has no initializer and stays null until
            // something assigns it.
            Protocols = new List<Protocol>();
        }

        public string HardwareId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null means DHCP was not chosen either way, which a plain bool could not tell apart from
        /// false.
        /// </summary>
        public bool? EnableDHCP { get; set; }
        public List<IPAddress> IPs = new List<IPAddress>();
        public List<GatewayAddress> Gateways = new List<GatewayAddress>();
        public Location Location { get; set; }
        /// <summary>
        /// Pairs a protocol name with whether it should be turned on or off.
        /// </summary>
        public struct Protocol
        {
            public string Name;
            public bool Enable;

            public Protocol(string name, bool enable)
            {
                this.Name = name;
                this.Enable = enable;
            }
        }

        public enum eIPType
        {
            IPv4 = 0,
            IPv6 = 1
        }

        public List<Protocol> Protocols { get; set; }
        /// <summary>
        /// Defaults to IPv4, the enum's zero value, when nothing sets it.
        /// </summary>
        public eIPType IPType { get; set; }
        public string FriendlyName { get; set; }
        public bool List { get; set; }
        public bool ShowHidden { get; set; }
        public string PCIRootBusID { get; internal set; }
        public string PCIRootBusLocation { get; internal set; }
        public UInt32 PCIRootBusIndex { get; internal set; }
        public string NicAlias { get; internal set; }
        public bool ShowHelp { get; internal set; }
        public bool DisplayConfig { get; internal set; }
        public bool SetNameByAlias { get; internal set; }
        public bool SetFriendlyNameByAlias { get; internal set; }
        public bool RestoreNetwork { get; internal set; }
        public List<string> StaticDNS { get; set; }
        public string InstallDriver { get; internal set; }
        public bool RemoveAllHidden { get; internal set; }

        public List<TCPIPRegistry> TCPIPRegistrySettings { get; } = new List<TCPIPRegistry>();
        /// <summary>
        /// Null keeps the interface metric unset, unlike a given value of zero.
        /// </summary>
        public int? IFMetric { get; set; }
        public string InstallProtocol;
        public bool Force { get; internal set; }
    }
}
