// Stand-in for Windows' netsh, started through the script netsh beside this file: only
//   netsh interface ipv4|ipv6 set interface "<name>" metric=<n>
//   netsh interface ipv4|ipv6 set address "<name>" source=dhcp
// writing InterfaceMetric or EnableDHCP in the Tcpip (Tcpip6) interface key of the connection with
// that name, in the registry of the stand-in machine.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

static class Program
{
    const string NetworkClass = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}";

    static int Main(string[] args)
    {
        if (args.Length != 6 || args[0] != "interface" || (args[1] != "ipv4" && args[1] != "ipv6") || args[2] != "set"
            || !((args[3] == "interface" && args[5].StartsWith("metric=")) || (args[3] == "address" && args[5] == "source=dhcp")))
        {
            Console.WriteLine("The following command was not found: " + string.Join(" ", args));
            return 1;
        }

        // The connection of a device still on the machine (the device list in windir) that has the name.
        var devices = File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("windir"), "devices")).Select(line => line.Split('\t')[0]);
        string guid;
        using (RegistryKey network = Registry.LocalMachine.OpenSubKey(NetworkClass))
        {
            guid = network.GetSubKeyNames().FirstOrDefault(g =>
            {
                using (RegistryKey connection = network.OpenSubKey(g + "\\Connection"))
                {
                    return args[4].Equals(connection?.GetValue("Name") as string, StringComparison.OrdinalIgnoreCase)
                        && devices.Contains(connection.GetValue("PnPInstanceId") as string, StringComparer.OrdinalIgnoreCase);
                }
            });
        }

        using (RegistryKey tcpip = guid == null ? null : Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + (args[1] == "ipv4" ? "Tcpip" : "Tcpip6") + "\\Parameters\\Interfaces\\" + guid, true))
        {
            if (tcpip == null)
            {
                Console.WriteLine("Element not found.");
                return 1;
            }
            if (args[3] == "interface")
            {
                tcpip.SetValue("InterfaceMetric", int.Parse(args[5].Substring("metric=".Length)), RegistryValueKind.DWord);
            }
            else
            {
                tcpip.SetValue("EnableDHCP", 1, RegistryValueKind.DWord);
            }
        }
        return 0;
    }
}
