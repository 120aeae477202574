/*
 * Enumerates network adapters through SetupAPI and reads each one's connection name, GUID, root
 * bus device, installed INF and IPv4/IPv6 TCP/IP settings from WMI and the registry. It can also
 * write such settings to an adapter. GetNetworkAdapters builds the list, groups adapters by root
 * and presence, and gives each a child index and an alias from NICAlias.xml. The private
 * constructor reads all settings once, so the per-IP-type dictionaries hold fixed snapshots.
 * ImportConfiguration copies an old adapter's driver, name, IPv4 addressing, DNS, metric and
 * protocol bindings onto this adapter in a fixed order and stops at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using AlbeRix.Alias;
using AlbeRix.Logger;
using AlbeRix.Mainboard;
using AlbeRix.Native;
using BkNetCfgDll.NET;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace AlbeRix
{
    class NetworkAdapter
    {
        /// <summary>
        /// Alias file in the application folder; when it does not exist, GetNetworkAdapters uses an
        /// empty NICAlias instead.
        /// </summary>
        private static readonly string NICXML = Helper.GetAppFolder + "\\NICAlias.xml";

        private ILogger Logger = null;
        /// <summary>
        /// Group 1 is the whole match, ending before the next &amp; after the DEV or PID segment.
        /// For example, PCI\VEN_1234&amp;DEV_5678&amp;SUBSYS_0 yields PCI\VEN_1234&amp;DEV_5678,
        /// and ACPI\PNPABCD\0 yields ACPI\PNPABCD.
        /// </summary>
        private Regex regex_HardwareId = new Regex("^((([\\w]+\\\\([\\w]+&)+(DEV|PID)[\\w]+))|(ACPI\\\\PNP[\\w]{4}))");
        /// <summary>
        /// Filled by ReadAdapterSettingsTcpIP with one IPv4 and one IPv6 entry per dictionary. The
        /// getters below index directly, so any other key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Options.eIPType, int> _IFMetric = new Dictionary<Options.eIPType, int>();
        private Dictionary<Options.eIPType, bool> _DHCP = new Dictionary<Options.eIPType, bool>();
        private Dictionary<Options.eIPType, List<IPAddress>> _IPAddress = new Dictionary<Options.eIPType, List<IPAddress>>();
        private Dictionary<Options.eIPType, List<GatewayAddress>> _GatewayAddress = new Dictionary<Options.eIPType, List<GatewayAddress>>();
        private Dictionary<Options.eIPType, List<string>> _DNSAddress = new Dictionary<Options.eIPType, List<string>>();

        /// <summary>
        /// Returns only the first match. Null means no Win32_NetworkAdapter has this PnP ID, which
        /// is exactly what IsPresent tests.
        /// </summary>
        private ManagementObject GetMgmtObject(string PnPDeviceID)
        {
            // Backslashes are doubled because WQL string literals use backslash as an escape;
            // PCI\VEN_1 is sent as PCI\\VEN_1.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE PnPDeviceID=\"" + PnPDeviceID.Replace("\\", "\\\\") + "\""))
            using (ManagementObjectCollection res = searcher.Get())
            {
                foreach (ManagementObject mgmtObject in res)
                {
                    return mgmtObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the IP configuration whose SettingID equals the adapter GUID stored by
        /// ReadAdapterSettings. SetDNS and EnableStatic give up with false when this returns null.
        /// </summary>
        private static ManagementObject getAdapterConfig(string Guid)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID=\"" + Guid + "\""))
            using (ManagementObjectCollection res = searcher.Get())
            {
                foreach (ManagementObject mgmtObject in res)
                {
                    return mgmtObject;
                }
            }

            return null;
        }

        private RegistryKey GetTcpipRegKey(Options.eIPType IPType)
        {
            // Opens the interface key writable, under Tcpip for IPv4 and Tcpip6 for any other
            // value. It reads the Guid property, so ReadAdapterSettings must set Guid before
            // reading TCP/IP settings. Null means the key does not exist.
            return Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + (IPType == Options.eIPType.IPv4 ? "Tcpip" : "Tcpip6") + "\\Parameters\\Interfaces\\" + Guid, true);
        }

        /// <summary>
        /// Used for adapters that WMI does not list. Returns the Connection subkey whose
        /// PnPInstanceId matches PnPDeviceID, ignoring case, and outputs its parent subkey name as
        /// the GUID. The caller owns and disposes the returned key. Keys that do not match are
        /// disposed here. Null and a null GUID mean no match.
        /// </summary>
        private RegistryKey GetCtrlNetworkRegistryKey(out string Guid)
        {
            using (RegistryKey networkKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}"))
            {
                foreach (string SubKeyName in networkKey.GetSubKeyNames())
                {
                    var subKey = networkKey.OpenSubKey(SubKeyName + "\\Connection");
                    // Class subkeys without a Connection child give a null subKey. The comparison
                    // then tests against null, is false, and skips them.
                    if (PnPDeviceID.Equals(subKey?.GetValue("PnPInstanceId") as string, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Guid = SubKeyName;
                        return subKey;
                    }
                    subKey?.Dispose();
                }
            }

            Guid = null;
            return null;
        }

        private string GetHardwareId(string DeviceInstanceId)
        {
            // PCIRootBusHardwareId passes null when no root device was found. An empty string
            // keeps grouping and alias keys non-null.
            if (DeviceInstanceId == null)
            {
                return "";
            }

            Match match = regex_HardwareId.Match(DeviceInstanceId);
            if (match.Success)
            {
                // An ID that fits neither pattern falls through to an empty string.
                return match.Groups[1].Value;
            }

            return "";
        }

        /// <summary>
        /// Connection name (NetConnectionID), not the device friendly name; empty when neither WMI
        /// nor the registry supplies one.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Stays empty unless GetNetworkAdapters assigns an alias.
        /// </summary>
        public string Alias { get; private set; } = "";
        public string Guid { get; private set; }

        /// <summary>
        /// These getters return the values read at construction, and the lists are the stored
        /// instances. Values written later by the setters are not re-read.
        /// </summary>
        public int GetInterfaceMetric(Options.eIPType IPType)
        {
            return _IFMetric[IPType];
        }

        public bool DHCPIsEnabled(Options.eIPType IPType)
        {
            return _DHCP[IPType];
        }

        public List<IPAddress> GetIPAddress(Options.eIPType IPType)
        {
            return _IPAddress[IPType];
        }

        public List<GatewayAddress> GetStaticGateway(Options.eIPType IPType)
        {
            return _GatewayAddress[IPType];
        }

        public List<string> GetDNS(Options.eIPType IPType)
        {
            return _DNSAddress[IPType];
        }

        public string HardwareId
        {
            get
            {
                return GetHardwareId(PnPDeviceID);
            }
        }

        public string PnPDeviceID { get; }
        public Location Location { get; }
        public string FriendlyName { get; }
        public List<BkNetCfgDll.NET.BkNetCfgDll.Binding> Bindings { get; }

        /// <summary>
        /// The last device in the parent chain that SetupAPI returns for this adapter; grouping and
        /// alias lookup use it as the root.
        /// </summary>
        public AlbeRix.Native.Device PCIRootBusDevice { get; private set; }
        public string PCIRootBusHardwareId
        {
            get
            {
                return GetHardwareId(PCIRootBusDevice?.DeviceInstanceId);
            }
        }

        /// <summary>
        /// Position inside the adapter's root and presence group, set by GetNetworkAdapters.
        /// </summary>
        public int PCIRootBusChildIndex { get; private set; }
        /// <summary>
        /// Runs a WMI query on every read, so it reflects the current state. GetNetworkAdapters
        /// calls it once more per adapter while grouping.
        /// </summary>
        public bool IsPresent {
            get
            {
                return GetMgmtObject(PnPDeviceID) != null;
            }
        }

        public string InfFile { get; set; }

        /// <summary>
        /// Private, so adapters come only from GetNetworkAdapters. Bindings are read here before
        /// ReadAdapterSettings fills the name, GUID and TCP/IP snapshots.
        /// </summary>
        private NetworkAdapter(string PnPDeviceID, Location Location, string FriendlyName, ILogger Logger = null)
        {
            this.PnPDeviceID = PnPDeviceID;
            this.Location = Location;
            this.FriendlyName = FriendlyName;

            Bindings = BkNetCfgDll.NET.BkNetCfgDll.GetBindings(PnPDeviceID);
            this.Logger = Logger;

            ReadAdapterSettings();
        }

        /// <summary>
        /// Devices with an empty location string are dropped, since Location drives both the sort
        /// and the child index. bShowHiddenDevices is passed on to SetupAPI to choose which devices
        /// are enumerated.
        /// </summary>
        public static List<NetworkAdapter> GetNetworkAdapters(bool bShowHiddenDevices, ILogger Logger = null)
        {
            Func<NetworkAdapter, string> GetRootIdentifier;

            NICAlias NICAlias = new NICAlias();
            if (File.Exists(NICXML))
            {
                NICAlias = XmlExport.Import<NICAlias>(NICXML);
            }

            List<NetworkAdapter> NetworkAdapters = new List<NetworkAdapter>();
            foreach (AlbeRix.Native.Device device in SetupAPI.GetDevices(SetupAPI.GUID_DEVINTERFACE_NETWORK_ENUMERATOR, bShowHiddenDevices))
            {
                if (!String.IsNullOrEmpty(device.Location))
                {
                    NetworkAdapters.Add(new NetworkAdapter(device.DeviceInstanceId, LocationFactory.CreateLocation(device.Location), device.FriendlyName, Logger));
                }
            }

            // Mainboard and device identity from WMI select the grouping mode and form part of
            // every alias lookup key.
            IDeviceIdentification deviceIdentification = new DeviceIdentificationWMI();
            string Mainboard = deviceIdentification.Mainboard;
            string Device = deviceIdentification.Device;

            // RootLocation groups by the root device's location. Any other setting groups by root
            // hardware ID, so two roots with the same hardware ID share one index sequence.
            if (NICAlias.GetGroupByFeature(Mainboard) == GroupBy.RootLocation)
            {
                GetRootIdentifier = x => x.PCIRootBusDevice?.Location;
            }
            else
            {
                GetRootIdentifier = x => x.PCIRootBusHardwareId;
            }

            // Within each group, ChildIndex counts from 0 in descending Location order. For
            // example, three adapters under one root get 0, 1 and 2, and the highest Location gets
            // 0. The alias lookup uses this index, so changing the sort changes every alias.
            // Present and hidden adapters are numbered apart, so an old adapter gets the index of
            // the present one that took its slot.
            NetworkAdapters.GroupBy(x => new { Root = GetRootIdentifier(x), x.IsPresent }).ToList().ForEach(x =>
            {
                int ChildIndex = 0;
                foreach (NetworkAdapter networkAdapter in x.OrderByDescending(n => n.Location))
                {
                    networkAdapter.PCIRootBusChildIndex = ChildIndex;
                    // The root identifier recomputed here equals the group's Root key, so the
                    // alias key matches the grouping.
                    networkAdapter.Alias = NICAlias.GetAlias(Device, Mainboard, GetRootIdentifier(networkAdapter), ChildIndex);
                    ChildIndex++;
                }
            });

            return NetworkAdapters;
        }

        /// <summary>
        /// Present adapters take name and GUID from Win32_NetworkAdapter. The others take them from
        /// the Connection registry key, because WMI does not list them. Guid must be set before the
        /// TCP/IP reads at the end, which open the interface key by GUID.
        /// </summary>
        private void ReadAdapterSettings()
        {
            if (IsPresent)
            {
                ManagementObject mgmtObject = GetMgmtObject(PnPDeviceID);
                // Missing values become empty strings, so Name and Guid are non-null after
                // construction on both branches.
                Name = mgmtObject?["NetConnectionID"] as string ?? "";
                Guid = mgmtObject?["Guid"] as string ?? "";
            }
            else
            {
                using (RegistryKey networkKey = GetCtrlNetworkRegistryKey(out string NetGuid))
                {
                    Name = networkKey?.GetValue("Name") as string ?? "";
                    Guid = networkKey != null ? NetGuid : "";
                }
            }

            List<string> parents = SetupAPI.GetParents(PnPDeviceID);
            PCIRootBusDevice = SetupAPI.GetDevice(parents.Last());

            // Null when SetupAPI reports no installed INF; ImportConfiguration then skips the
            // driver step.
            InfFile = SetupAPI.GetInstalledInf(PnPDeviceID)?.FilePath;

            ReadAdapterSettingsTcpIP(Options.eIPType.IPv4);
            ReadAdapterSettingsTcpIP(Options.eIPType.IPv6);
        }

        /// <summary>
        /// Without an interface key every value falls back to a default: metric 1, DHCP off, and
        /// empty address, gateway and DNS lists. Each dictionary gets a single Add per IP type, so
        /// a second call for the same type throws.
        /// </summary>
        private void ReadAdapterSettingsTcpIP(Options.eIPType IPType)
        {
            var regKey = GetTcpipRegKey(IPType);
            // The value is parsed from its string form, so a DWORD 25 gives 25 and a missing value
            // gives 1.
            int metric = int.Parse(regKey?.GetValue("InterfaceMetric", null)?.ToString() ?? "1");
            _IFMetric.Add(IPType, metric);
            var OldEnableDHCP =regKey?.GetValue("EnableDHCP", null) as int?;
            var OldDisableDhcpOnConnect =regKey?.GetValue("DisableDhcpOnConnect", null) as int?;

            // DisableDhcpOnConnect = 1 wins. Otherwise DHCP counts as on only when EnableDHCP is
            // exactly 1. For example, EnableDHCP 1 with DisableDhcpOnConnect 1 gives false, and
            // EnableDHCP 1 alone gives true. A missing value, or one that is not a DWORD, casts to
            // null and gives false.
            _DHCP.Add(IPType, OldDisableDhcpOnConnect == 1 ? false : OldEnableDHCP == 1);

            string[] IP = regKey?.GetValue("IPAddress", new string[] { }) as string[];
            string[] SubNet = regKey?.GetValue("SubnetMask", new string[] { }) as string[];

            // Addresses and masks are paired by position. If either is missing or not a
            // multi-string, or the counts differ, nothing is kept. For example, two IPs with one
            // mask give an empty list rather than a half-paired one.
            if (IP == null || SubNet == null || IP.Length != SubNet.Length)
            {
                _IPAddress.Add(IPType, new List<IPAddress>());
            }
            else
            {
                _IPAddress.Add(IPType, IP.Select((x, index) => new IPAddress(x, SubNet[index])).ToList());
            }

            string[] Gateway = regKey?.GetValue("DefaultGateway", new string[] { }) as string[];
            // Gateway metrics are stored as strings and converted to ushort. A non-numeric value
            // or one above 65535 makes Convert.ToUInt16 throw.
            ushort[] GatewayMetric = (regKey?.GetValue("DefaultGatewayMetric", new string[] { }) as string[])?.Select(x => Convert.ToUInt16(x)).ToArray();
            // Same pairing rule as addresses: a gateway list and a metric list of different
            // lengths give no gateways.
            if (Gateway == null || GatewayMetric == null || Gateway.Length != GatewayMetric.Length)
            {
                _GatewayAddress.Add(IPType, new List<GatewayAddress>());
            }
            else
            {
                _GatewayAddress.Add(IPType, Gateway.Select((x, index) => new GatewayAddress(x, GatewayMetric[index])).ToList());

            }

            // NameServer is one comma-separated string, so a,b becomes two entries. Empty or
            // missing means no static DNS, which SetDNS later sends as an empty list.
            string DNS = regKey?.GetValue("NameServer", null) as string;
            if (String.IsNullOrEmpty(DNS))
            {
                _DNSAddress.Add(IPType, new List<string>());

            }
            else
            {
                _DNSAddress.Add(IPType, DNS.Split(',').ToList());
            }
            regKey?.Dispose();
        }

        public override string ToString()
        {
            // This text prefixes every log message the class writes.
            return "Adapter " + PnPDeviceID + " " + (Alias != null ? " (" + Alias + ")" : "");
        }

        /// <summary>
        /// Renames Adapter, which need not be this instance, through the WMI NetConnectionID. The
        /// cached Name changes only after Put returns. Any exception, including the null lookup for
        /// an adapter WMI does not list, is reported on the console and gives false.
        /// </summary>
        private bool setName(NetworkAdapter Adapter, string Name)
        {
            try
            {
                Logger.LogMessage($"{Adapter} set name: {Name}", true, ELogMessageType.Info);

                ManagementObject mgmtObject = this.GetMgmtObject(Adapter.PnPDeviceID);
                mgmtObject.SetPropertyValue("NetConnectionID", Name);
                mgmtObject.Put();
                Adapter.Name = Name;
                return true;
            }
            catch (Exception)
            {
                ConsoleEx.WriteLine("Failed to set name. It's possible that a hidden adapter has the same name.\r\nUse /listall to find all adapters", ConsoleColor.Red);
            }

            return false;
        }

        /// <summary>
        /// Connection names must be unique. Any other adapter in AllAdapters whose cached Name
        /// equals Name, case-sensitively, is first renamed to NET_TEMP_ plus a random number below
        /// 10000, for example NET_TEMP_4821. The first failed rename returns false before this
        /// adapter is touched.
        /// </summary>
        public bool SetName(string Name, List<NetworkAdapter> AllAdapters)
        {
            foreach (NetworkAdapter Adapter in AllAdapters)
            {
                if (Adapter.PnPDeviceID != this.PnPDeviceID
                    && Name.Equals(Adapter.Name))
                {
                    if (!setName(Adapter, "NET_TEMP_" + new Random().Next(10000)))
                    {
                        return false;
                    }
                }
            }

            return setName(this, Name);
        }

        public bool SetFriendlyName(string FriendlyName)
        {
            Logger.LogMessage($"{this} set friendlyname: {FriendlyName}", true, ELogMessageType.Info);
            return SetupAPI.SetFriendlyName(this.PnPDeviceID, FriendlyName);
        }

        /// <summary>
        /// Every binding is attempted even after a failure. The result is false if any
        /// EnableProtocol call returned non-zero, and each outcome is logged with its status.
        /// </summary>
        public bool ConfigureBindings(List<BkNetCfgDll.NET.BkNetCfgDll.Binding> Bindings)
        {
            bool Success = true;
            foreach (var binding in Bindings)
            {
                string Message = $"{this} {(binding.Enabled ? "enable" : "disable")} protocol: {binding.Name}";
                if (BkNetCfgDll.NET.BkNetCfgDll.EnableProtocol(PnPDeviceID, binding.Name, binding.Enabled ? 1 : 0) != 0)
                {
                    Message += " - FAILED";
                    Success = false;
                }
                Logger.LogMessage(Message, true, ELogMessageType.Info);
            }

            return Success;
        }

        /// <summary>
        /// Removes double quotes so the name can be wrapped in quotes on the netsh command line;
        /// null becomes an empty string.
        /// </summary>
        private static string StripQuotes(string Value)
        {
            return (Value ?? "").Replace("\"", "");
        }

        /// <summary>
        /// Runs netsh interface ipv4 or ipv6 with Command, without a window. The result says only
        /// whether netsh exited within 5000 ms, not whether the command succeeded.
        /// </summary>
        private bool ExecNetsh(Options.eIPType IPType, string Command)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.FileName = "netsh";
            procInfo.Arguments = "interface " + (IPType == Options.eIPType.IPv4 ? "ipv4" : "ipv6") + " " + Command;
            procInfo.CreateNoWindow = true;
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procInfo.UseShellExecute = true;

            using (var proc = Process.Start(procInfo))
            {
                return proc.WaitForExit(5000);
            }
        }

        /// <summary>
        /// netsh finds the interface by its connection name, so Name must already be current;
        /// ImportConfiguration sets the name first for that reason.
        /// </summary>
        public bool SetInterfaceMetric(Options.eIPType IPType, int IFMetric)
        {
            Logger.LogMessage($"{this} set metric: {IFMetric}", true, ELogMessageType.Info);
            string QuotedName = StripQuotes(Name);
            return ExecNetsh(IPType, $"set interface \"{QuotedName}\" metric={IFMetric}");
        }

        /// <summary>
        /// Switches the interface to DHCP through netsh and then writes the interface key directly.
        /// It removes DisableDhcpOnConnect, sets EnableDHCP to 1 and empties the address, mask,
        /// gateway and gateway metric lists. ReadAdapterSettingsTcpIP would then read DHCP as on
        /// with no static entries. The netsh result is ignored; false comes only from a missing
        /// interface key.
        /// </summary>
        public bool EnableDHCP(Options.eIPType IPType)
        {
            Logger.LogMessage($"{this} enable dhcp for {IPType}", true, ELogMessageType.Info);
            ExecNetsh(IPType, "set address \"" + StripQuotes(Name) + "\" source=dhcp");

            using (var regKey = GetTcpipRegKey(IPType))
            {
                if (regKey == null)
                {
                    return false;
                }
                // Passing false makes DeleteValue skip a missing value instead of throwing.
                regKey.DeleteValue("DisableDhcpOnConnect", false);
                regKey.SetValue("EnableDHCP", 1, RegistryValueKind.DWord);
                regKey.SetValue("IPAddress", new string[] { }, RegistryValueKind.MultiString);
                regKey.SetValue("SubnetMask", new string[] { }, RegistryValueKind.MultiString);
                regKey.SetValue("DefaultGateway", new string[] { }, RegistryValueKind.MultiString);
                regKey.SetValue("DefaultGatewayMetric", new string[] { }, RegistryValueKind.MultiString);
            }
            return true;
        }

        /// <summary>
        /// Sets servers through the WMI SetDNSServerSearchOrder method on the adapter
        /// configuration; an empty list is logged as auto. A return of 0 is success. On 84, the
        /// list is written as a comma-separated NameServer value, the format
        /// ReadAdapterSettingsTcpIP reads back. Any other code gives false. IPType only chooses the
        /// registry key for that fallback.
        /// </summary>
        public bool SetDNS(Options.eIPType IPType, List<string> DNS)
        {
            ManagementObject ManagementObject = getAdapterConfig(Guid);
            if (ManagementObject != null)
            {
                Logger.LogMessage($"{this} set dns: {(DNS.Count == 0 ? "auto" : String.Join(",", DNS))}", true, ELogMessageType.Info);
                ManagementBaseObject setDNS = ManagementObject.GetMethodParameters("SetDNSServerSearchOrder");
                setDNS["DNSServerSearchOrder"] = DNS.ToArray();
                int ret = Convert.ToInt32(ManagementObject.InvokeMethod("SetDNSServerSearchOrder", setDNS, null)["ReturnValue"]);
                if (ret == 84)
                {
                    // Fall back to writing the name servers into the registry
                    using (RegistryKey tcpipKey = GetTcpipRegKey(IPType))
                    {
                        if (tcpipKey == null)
                        {
                            return false;
                        }
                        tcpipKey.SetValue("NameServer", String.Join(",", DNS.ToArray()));
                    }

                    return true;
                }

                return ret == 0;
            }

            return false;
        }

        /// <summary>
        /// Handles IPv4 only; any other IPType returns false without changes. Addresses and masks,
        /// and gateways and metrics, are sent as parallel arrays in list order. Both WMI calls must
        /// return 0, and exceptions are logged and give false.
        /// </summary>
        public bool EnableStatic(Options.eIPType IPType, List<IPAddress> IPs, List<GatewayAddress> Gateways)
        {
            ManagementObject ManagementObject = getAdapterConfig(Guid);
            if (ManagementObject != null && IPType == Options.eIPType.IPv4)
            {
                Logger.LogMessage($"{this} {IPType}", true, ELogMessageType.Info);
                IPs.ForEach(x => Logger.LogMessage($"{this} set IP/Subnet: " + x.ToString(), true, ELogMessageType.Info));
                Gateways.ForEach(x => Logger.LogMessage($"{this} set gateways: " + x.ToString(), true, ELogMessageType.Info));

                try
                {
                    ManagementBaseObject setIP = ManagementObject.GetMethodParameters("EnableStatic");
                    ManagementBaseObject newGateway = ManagementObject.GetMethodParameters("SetGateways");
                    newGateway["DefaultIPGateway"] = Gateways.Select(x => x.Gateway).ToArray();
                    newGateway["GatewayCostMetric"] = Gateways.Select(x => x.Metric).ToArray();

                    setIP["IPAddress"] = IPs.Select(x => x.IP).ToArray();
                    setIP["SubnetMask"] = IPs.Select(x => x.SubNet).ToArray();

                    // SetGateways runs even when EnableStatic fails, so gateways may change while
                    // the addresses do not.
                    int ret1 = Convert.ToInt32(ManagementObject.InvokeMethod("EnableStatic", setIP, null)["ReturnValue"]);
                    int ret2 = Convert.ToInt32(ManagementObject.InvokeMethod("SetGateways", newGateway, null)["ReturnValue"]);
                    return ret1 == 0 && ret2 == 0;
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes each setting with its own registry value kind, in list order, so a later entry
        /// with the same name overwrites an earlier one. Returns false only when the interface key
        /// is missing.
        /// </summary>
        public bool SetTCPIPRegSettings(Options.eIPType IPType, List<TCPIPRegistry> TCPIPRegistrySettings)
        {
            using (var regKey = GetTcpipRegKey(IPType))
            {
                if (regKey == null)
                {
                    return false;
                }

                foreach (var RegistrySetting in TCPIPRegistrySettings)
                {
                    Logger.LogMessage($"{this} set TcpIP RegistryValue: {RegistrySetting.Name} | {RegistrySetting.Value}", true, ELogMessageType.Info);
                    regKey.SetValue(RegistrySetting.Name, RegistrySetting.Value, RegistrySetting.Type);
                }
            }

            return true;
        }

        /// <summary>
        /// AllAdapters is read fresh with hidden devices excluded, so only those adapters are
        /// checked for name clashes. Steps run in a fixed order: driver, name, IPv4 DHCP or static
        /// addressing, DNS, metric, bindings. Each failure returns its own error level and skips
        /// the remaining steps. Only the old adapter's IPv4 settings are copied.
        /// </summary>
        public eErrorLevel ImportConfiguration(NetworkAdapter oldNIC)
        {
            List<NetworkAdapter> AllAdapters = NetworkAdapter.GetNetworkAdapters(false, Logger);

            if ((oldNIC.InfFile != null) && !InstallDriver(oldNIC.InfFile))
            {
                return eErrorLevel.ERROR_DRIVERINSTALL_FAILED;
            }

            if (!SetName(oldNIC.Name, AllAdapters))
            {
                return eErrorLevel.ERROR_NAME_FAILED;
            }

            bool IsDHCP = oldNIC.DHCPIsEnabled(Options.eIPType.IPv4);
            if (IsDHCP && !EnableDHCP(Options.eIPType.IPv4))
            {
                return eErrorLevel.ERROR_ENABLE_DHCP_FAILED;
            }
            if (!IsDHCP && !EnableStatic(Options.eIPType.IPv4, oldNIC.GetIPAddress(Options.eIPType.IPv4), oldNIC.GetStaticGateway(Options.eIPType.IPv4)))
            {
                return eErrorLevel.ERROR_STATIC_IP_FAILED;
            }

            if (!SetDNS(Options.eIPType.IPv4, oldNIC.GetDNS(Options.eIPType.IPv4)))
            {
                return eErrorLevel.ERROR_DNS_FAILED;
            }

            if (!SetInterfaceMetric(Options.eIPType.IPv4, oldNIC.GetInterfaceMetric(Options.eIPType.IPv4)))
            {
                return eErrorLevel.ERROR_IF_METRIC_FAILED;
            }

            if (!ConfigureBindings(oldNIC.Bindings))
            {
                return eErrorLevel.ERROR_PROTOCOLS_FAILED;
            }

            return eErrorLevel.ERROR_SUCCESS;
        }

        /// <summary>
        /// After SetupAPI installs the INF, a background task polls WMI until NetConnectionStatus
        /// is non-zero and then signals the event. The method returns true only if the install
        /// succeeded and that signal arrives within 8000 ms.
        /// </summary>
        public bool InstallDriver(string InfFile)
        {
            Logger.LogMessage($"{this} install driver: {InfFile}", true, ELogMessageType.Info);
            bool ret = SetupAPI.InstallDriver(this.PnPDeviceID, InfFile);

            if (ret)
            {
                Logger.LogMessage($"{this} wait adapter: {InfFile}", true, ELogMessageType.Info);
                ManualResetEvent WaitForEnable = new ManualResetEvent(false);
                Task.Factory.StartNew(delegate
                {
                    bool Enabled = false;
                    do
                    {
                        Enabled = Convert.ToInt32(GetMgmtObject(PnPDeviceID)["NetConnectionStatus"]) != 0;
                    } while (!Enabled);
                    WaitForEnable.Set();
                });

                // &= keeps a timed-out wait as false. The wait only runs when installation
                // succeeded.
                ret &= WaitForEnable.WaitOne(8000);
            }

            return ret;
        }

        /// <summary>
        /// Prints the result on the console rather than through Logger; the out value from
        /// RemoveDevice is discarded.
        /// </summary>
        public bool UninstallDevice()
        {
            Console.Write("Uninstall " + Name + ": ");
            if (SetupAPI.RemoveDevice(this.PnPDeviceID, out _))
            {
                ConsoleEx.WriteLine("Success", ConsoleColor.Green);
                return true;
            }

            ConsoleEx.WriteLine("Failed", ConsoleColor.Red);
            return false;
        }

        /// <summary>
        /// Static, so drivers can be listed from a PnP ID alone without building an adapter.
        /// </summary>
        public static List<Driver> GetCompatibleDriver(string PnPDeviceID)
        {
            return SetupAPI.GetCompatibleDrivers(PnPDeviceID);
        }
    }
}
