// Stand-in for WMI (System.Management.dll) on the stand-in Windows machine, loaded through MONO_PATH
// in place of Mono's own: only the types and members that AlbeRix calls. The four classes AlbeRix
// queries are computed from the machine folder (windir: its device list) and the registry.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            // A property that was never set gives null here, and the setter adds any name, unlike
            // System.Management, which throws ManagementException for a property the class does
            // not define.
            get { return Properties.TryGetValue(propertyName, out object value) ? value : null; }
            set { Properties[propertyName] = value; }
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            this[propertyName] = propertyValue;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal string ClassName;

        public ManagementPath Put()
        {
            Machine.Put(this);
            return new ManagementPath();
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // The method name is ignored and the object returned is empty and accepts any
            // property, whereas System.Management returns an object holding the method's declared
            // in-parameters.
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            ManagementBaseObject result = new ManagementBaseObject();
            result["ReturnValue"] = Machine.Invoke(this, methodName, inParameters);
            return result;
        }
    }

    public class ManagementPath
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string Query;

        public ManagementObjectSearcher(string queryString)
        {
            Query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Machine.Query(Query));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> Objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            Objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(Objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> Objects;
            private int Index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                Objects = objects;
            }

            public ManagementBaseObject Current => Objects[Index];

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                return ++Index < Objects.Count;
            }

            public void Reset()
            {
                Index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    internal static class Machine
    {
        private const string NetworkClass = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}";
        private const string TcpipInterfaces = "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\";
        private static readonly Regex Wql = new Regex("^SELECT\\s+.+?\\s+FROM\\s+(\\w+)(?:\\s+WHERE\\s+(\\w+)\\s*=\\s*\"(.*)\")?\\s*$", RegexOptions.IgnoreCase);

        private static ManagementObject NewObject(string className, params (string Name, object Value)[] properties)
        {
            ManagementObject o = new ManagementObject { ClassName = className };
            foreach (var property in properties)
            {
                o[property.Name] = property.Value;
            }
            return o;
        }

        /// <summary>
        /// Instance ID to present, for every device of the machine's device list.
        /// </summary>
        private static Dictionary<string, bool> Devices()
        {
            return File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("windir"), "devices"))
                .Select(line => line.Split('\t'))
                .ToDictionary(f => f[0], f => f[2] == "1", StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The network connections of devices still on the machine: GUID, name, instance ID, present.
        /// </summary>
        private static List<(string Guid, string Name, string PnPDeviceID, bool Present)> Connections()
        {
            var connections = new List<(string, string, string, bool)>();
            Dictionary<string, bool> devices = Devices();
            using (RegistryKey network = Registry.LocalMachine.OpenSubKey(NetworkClass))
            {
                foreach (string guid in network.GetSubKeyNames())
                {
                    using (RegistryKey connection = network.OpenSubKey(guid + "\\Connection"))
                    {
                        string id = connection?.GetValue("PnPInstanceId") as string;
                        if (id != null && devices.TryGetValue(id, out bool present))
                        {
                            connections.Add((guid, connection.GetValue("Name") as string, id, present));
                        }
                    }
                }
            }
            return connections;
        }

        private static IEnumerable<ManagementObject> Adapters()
        {
            // Only present adapters are returned, each with NetConnectionStatus fixed at 2,
            // whereas the real class reports each adapter's own status.
            return Connections().Where(c => c.Present).Select(c => NewObject("Win32_NetworkAdapter",
                ("PnPDeviceID", c.PnPDeviceID), ("NetConnectionID", c.Name), ("GUID", c.Guid), ("NetConnectionStatus", (ushort)2)));
        }

        private static string Bios(string name)
        {
            using (RegistryKey bios = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS"))
            {
                return bios?.GetValue(name) as string;
            }
        }

        /// <summary>
        /// Answers SELECT ... FROM class [WHERE property="value"]; a backslash in the value is
        /// written doubled, as WQL escapes it.
        /// </summary>
        internal static List<ManagementObject> Query(string query)
        {
            Match match = Wql.Match(query);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }

            IEnumerable<ManagementObject> instances;
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "win32_networkadapter":
                    instances = Adapters();
                    break;
                case "win32_networkadapterconfiguration":
                    instances = Adapters().Select(a => NewObject("Win32_NetworkAdapterConfiguration", ("SettingID", a["GUID"])));
                    break;
                case "win32_baseboard":
                    instances = new[] { NewObject("Win32_BaseBoard", ("Product", Bios("BaseBoardProduct"))) };
                    break;
                case "win32_computersystemproduct":
                    instances = new[] { NewObject("Win32_ComputerSystemProduct", ("Name", Bios("SystemProductName"))) };
                    break;
                default:
                    // An unknown class throws ArgumentException here; WMI reports it as a
                    // ManagementException.
                    throw new ArgumentException("Invalid class: " + match.Groups[1].Value);
            }

            string value = match.Groups[3].Value.Replace("\\\\", "\\");
            return instances.Where(o => !match.Groups[2].Success || value.Equals(o[match.Groups[2].Value] as string, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Renames the adapter's connection; the name must not be held by another adapter still on
        /// the machine, present or hidden.
        /// </summary>
        internal static void Put(ManagementObject adapter)
        {
            string name = adapter["NetConnectionID"] as string;
            string guid = adapter["GUID"] as string;
            if (Connections().Any(c => !c.Guid.Equals(guid, StringComparison.OrdinalIgnoreCase) && name.Equals(c.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException("The name " + name + " is already used by another connection");
            }
            using (RegistryKey connection = Registry.LocalMachine.OpenSubKey(NetworkClass + "\\" + guid + "\\Connection", true))
            {
                connection.SetValue("Name", name);
            }
        }

        /// <summary>
        /// The Win32_NetworkAdapterConfiguration methods write the interface's Tcpip values;
        /// 0 is success.
        /// </summary>
        internal static uint Invoke(ManagementObject configuration, string method, ManagementBaseObject parameters)
        {
            using (RegistryKey tcpip = Registry.LocalMachine.OpenSubKey(TcpipInterfaces + configuration["SettingID"], true))
            {
                switch (method)
                {
                    case "EnableStatic":
                        tcpip.SetValue("EnableDHCP", 0, RegistryValueKind.DWord);
                        tcpip.SetValue("IPAddress", (string[])parameters["IPAddress"], RegistryValueKind.MultiString);
                        tcpip.SetValue("SubnetMask", (string[])parameters["SubnetMask"], RegistryValueKind.MultiString);
                        // Each known method returns 0 without validating its arguments, whereas
                        // the real methods return nonzero codes for invalid input.
                        return 0;
                    case "SetGateways":
                        tcpip.SetValue("DefaultGateway", (string[])parameters["DefaultIPGateway"], RegistryValueKind.MultiString);
                        tcpip.SetValue("DefaultGatewayMetric", ((ushort[])parameters["GatewayCostMetric"]).Select(m => m.ToString()).ToArray(), RegistryValueKind.MultiString);
                        return 0;
                    case "SetDNSServerSearchOrder":
                        tcpip.SetValue("NameServer", string.Join(",", (string[])parameters["DNSServerSearchOrder"]));
                        return 0;
                    default:
                        throw new ArgumentException("Invalid method: " + method);
                }
            }
        }
    }
}
