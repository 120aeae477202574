/*
 * Runs the AlbeRix command line end to end: each test creates a fresh StandInMachine in a using
 * block, starts the program with switches through Run or with typed menu answers through Answer,
 * and checks the exit code and printed output. Later state is checked by running the program
 * again, usually /list or /display through the Display helper, or by reading the machine's files
 * such as the devices list and registry values through Read. Some tests edit those files before
 * running, and one edits NICAlias.xml in the shared build output and restores its bytes in a
 * finally block. The xUnit collection attribute keeps these tests from running in parallel with
 * each other.
 */
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each AlbeRix job started as the README starts it, on a fresh copy of the sample machine.
    /// </summary>
    [Collection("stand-in machine")]
    public class JobTests
    {
        /// <summary>
        /// Instance IDs of the sample adapters: A is the onboard port (Ethernet, NIC-00), B and C
        /// share hardware ID DEV_1533 (Ethernet 2 on bus 1 and Ethernet 3 on bus 2), and D is the
        /// hidden old DEV_10D3 card (Plant LAN).
        /// </summary>
        private const string A = @"PCI\VEN_8086&DEV_15B7&SUBSYS_06A41028&REV_31\3&11583659&0&FE";
        private const string B = @"PCI\VEN_8086&DEV_1533&SUBSYS_00008086&REV_03\4&1e2b0d5&0&00E0";
        private const string C = @"PCI\VEN_8086&DEV_1533&SUBSYS_00008086&REV_03\4&2a1b3c4&0&00E1";
        private const string D = @"PCI\VEN_8086&DEV_10D3&SUBSYS_00008086&REV_00\4&1e2b0d5&0&00E0";

        private static string Display(StandInMachine machine, string alias)
        {
            // Asserts exit code 0 so that a failing filter is reported here rather than as a
            // missing line in the output.
            var display = machine.Run("/alias=" + alias, "/display");
            Assert.Equal(0, display.ExitCode);
            return display.Output;
        }

        [Fact]
        public void Help()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Both /? and a run with no switch at all must print the general help and exit
                // with 0.
                foreach (var help in new[] { machine.Run("/?"), machine.Run() })
                {
                    Assert.Equal(0, help.ExitCode);
                    Assert.Contains("Configuration commands:", help.Output);
                }

                var command = machine.Run("/name", "/?");
                Assert.Equal(0, command.ExitCode);
                Assert.Contains("/name - change the name of the adapter", command.Output);
                // Only the message is checked for an unknown command; its exit code is not
                // asserted.
                Assert.Contains("Unknown command", machine.Run("/nosuchcommand", "/?").Output);

                // A word without a leading slash is refused with exit code 1, and the help text is
                // printed.
                var noSlash = machine.Run("list");
                Assert.Equal(1, noSlash.ExitCode);
                Assert.Contains("Standalone commands:", noSlash.Output);
            }
        }

        [Fact]
        public void ListShowsPresentAdaptersAndListAllAlsoHiddenOnes()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                var list = machine.Run("/list");
                Assert.Equal(0, list.ExitCode);
                // Rows are pipe-separated columns (name padded to a fixed width, hardware ID, root
                // hardware ID, root location, index, alias, location); for the onboard port A, the
                // root is the ACPI bus itself.
                Assert.Matches(@"Ethernet  \|PCI\\VEN_8086&DEV_15B7\|ACPI\\PNP0A08 .*\|0    \|NIC-00\|PCI bus 0, device 31, function 6", list.Output);
                Assert.Matches(@"Ethernet 2\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A110\|PCI bus 0, device 28, function 0\|0    \|NIC-01\|PCI bus 1, device 0", list.Output);
                Assert.Matches(@"Ethernet 3\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A111\|PCI bus 0, device 28, function 1\|0    \|NIC-02\|PCI bus 2, device 0", list.Output);
                Assert.DoesNotContain("Plant LAN", list.Output);

                // The hidden old card keeps the index and alias of the slot that B took over.
                var listAll = machine.Run("/listall");
                Assert.Equal(0, listAll.ExitCode);
                Assert.Matches(@"Ethernet 2\|.*\|0    \|NIC-01\|", listAll.Output);
                Assert.Matches(@"Plant LAN \|PCI\\VEN_8086&DEV_10D3\|PCI\\VEN_8086&DEV_A110\|.*\|0    \|NIC-01\|", listAll.Output);
            }
        }

        [Fact]
        public void InstallProtocolBindsItOnEveryAdapter()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Binding a protocol takes no adapter filter and applies to every adapter; an
                // unknown protocol gives exit code 4.
                Assert.Equal(0, machine.Run("/iprotocol=ms_lldp").ExitCode);
                Assert.Matches(@"ms_lldp +True +Microsoft LLDP Protocol Driver", Display(machine, "NIC-02"));
                Assert.Equal(4, machine.Run("/iprotocol=ms_unknown").ExitCode);
            }
        }

        [Fact]
        public void SetNameAndFriendlyNameByAlias()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Both commands run without a filter and set each adapter's name and friendly name
                // to its alias.
                Assert.Equal(0, machine.Run("/setnamebyalias").ExitCode);
                Assert.Equal(0, machine.Run("/setfriendlynamebyalias").ExitCode);

                string list = machine.Run("/list").Output;
                Assert.Matches(@"NIC-00\|PCI\\VEN_8086&DEV_15B7", list);
                Assert.Matches(@"NIC-01\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A110", list);
                Assert.Matches(@"NIC-02\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A111", list);
                Assert.Contains("FriendlyName (device manager): NIC-01", Display(machine, "NIC-01"));
            }
        }

        [Fact]
        public void RestoreNetworkMovesTheOldCardsConfigurationOntoItsSuccessor()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Answers: driver-0 opens the driver choice for row 0, 0 picks the first listed
                // driver, and startrestore runs the restore.
                var restore = machine.Answer("driver-0\n0\nstartrestore\n", "/restorenetwork");
                Assert.Equal(0, restore.ExitCode);
                // Row 0 pairs the hidden Plant LAN with Ethernet 2, with driver in its last
                // column.
                Assert.Matches(@"\|0 +\|Plant LAN +\|Ethernet 2 +\|driver", restore.Output);
                Assert.Contains("0: Intel(R) I210 Gigabit Network Connection", restore.Output);
                Assert.Contains("Import succeed Plant LAN", restore.Output);

                // The old card has been uninstalled, and its name, addresses, metric and DNS now
                // show on NIC-01.
                Assert.DoesNotContain(D, machine.Read("devices"));
                string display = Display(machine, "NIC-01");
                Assert.Contains("Name: Plant LAN", display);
                Assert.Matches(@"Driver: .*INF.oem2\.inf", display);
                Assert.Contains("Metric: 25", display);
                Assert.Contains("IPs: 198.51.100.20 255.255.255.0", display);
                Assert.Contains("Gateway: 198.51.100.1", display);
                Assert.Contains("DNS: 198.51.100.53", display);
                Assert.Matches(@"ms_server +False", display);
            }
        }

        [Fact]
        public void RestoreNetworkMenuShowsRemovesAndAborts()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                string devices = machine.Read("devices");
                // An unknown answer does not end the menu; show-0 prints adapter details, and
                // abort leaves without changes.
                var shown = machine.Answer("unknown\nshow-0\nabort\n", "/restorenetwork");
                Assert.Equal(0, shown.ExitCode);
                Assert.Equal(3, shown.Output.Split(new[] { "---Adapters---" }, System.StringSplitOptions.None).Length - 1);
                Assert.Contains("DeviceInstanceId: " + D, shown.Output);

                // After remove-0 drops the only slot, the input ends and the tool aborts with exit
                // code 0.
                var removed = machine.Answer("remove-0\n", "/restorenetwork");
                Assert.Equal(0, removed.ExitCode);
                Assert.Contains("User disabled all nics for restore...abort", removed.Output);

                // With no answers to give, /force stops at B's missing driver with exit code 16,
                // and the devices file still equals the snapshot taken before, so nothing was
                // uninstalled.
                var forced = machine.Run("/restorenetwork", "/force");
                Assert.Equal(16, forced.ExitCode);
                Assert.Contains(B + ": driver", forced.Output);
                Assert.Equal(devices, machine.Read("devices"));

                // With no driver in the store that fits Ethernet 2, the driver step has nothing to offer.
                File.WriteAllText(Path.Combine(machine.Folder, "INF", "oem2.inf"), machine.Read("INF/oem2.inf").Replace("DEV_1533", "DEV_FFFF"));
                // abort ends the menu after the message, so exit code 0 is expected.
                var noDriver = machine.Answer("driver-0\nabort\n", "/restorenetwork");
                Assert.Equal(0, noDriver.ExitCode);
                Assert.Contains("No compatible driver found for Ethernet 2", noDriver.Output);
            }
        }

        [Fact]
        public void RestoreNetworkWithTwoOldCardsInOneSlot()
        {
            // A second old card sits on a third root port with root port 1's hardware ID; grouped
            // by root location, both old cards share the slot of Ethernet 2. A third old card, with
            // a binding that Ethernet 3 lacks, takes the slot of Ethernet 3.
            string aliasFile = Path.Combine(StandInMachine.Root, "003_AlbeRix", "bin", "Debug", "net48", "NICAlias.xml");
            // The alias file sits in the build output shared by all machines, so its bytes are
            // saved to be written back in finally.
            byte[] alias = File.ReadAllBytes(aliasFile);
            const string F = @"PCI\VEN_8086&DEV_1533&SUBSYS_00008086&REV_03\4&5d5d5d5&0&00E1";
            using (StandInMachine machine = new StandInMachine())
            {
                try
                {
                    // Switches the alias file's grouping key from RootHardwareID to RootLocation
                    // for this run.
                    File.WriteAllText(aliasFile, File.ReadAllText(aliasFile).Replace("RootHardwareID", "RootLocation"));
                    // Lines are tab-separated once '|' is replaced, with the instance ID first,
                    // the parent ID second and the present flag third ("1" for present). They add
                    // a present root port under the ACPI bus, an old DEV_10D3 card under it, and
                    // F, an old I210 under the DEV_A111 root port.
                    File.AppendAllText(Path.Combine(machine.Folder, "devices"), string.Join("\n",
                        @"PCI\VEN_8086&DEV_A110&SUBSYS_72708086&REV_F1\3&11583659&0&E2|ACPI\PNP0A08\0|1|{4D36E97D-E325-11CE-BFC1-08002BE10318}|PCI bus 0, device 28, function 2|PCI Express Root Port|PCI\VEN_8086&DEV_A110|",
                        @"PCI\VEN_8086&DEV_10D3&SUBSYS_00008086&REV_00\4&3c3c3c3&0&00E2|PCI\VEN_8086&DEV_A110&SUBSYS_72708086&REV_F1\3&11583659&0&E2|0|{4D36E972-E325-11CE-BFC1-08002BE10318}|PCI bus 3, device 0, function 0|Intel(R) 82574L Gigabit Network Connection|PCI\VEN_8086&DEV_10D3|oem3.inf",
                        F + @"|PCI\VEN_8086&DEV_A111&SUBSYS_72708086&REV_F1\3&11583659&0&E1|0|{4D36E972-E325-11CE-BFC1-08002BE10318}|PCI bus 2, device 0, function 0|Intel(R) I210 Gigabit Network Connection|PCI\VEN_8086&DEV_1533|oem2.inf").Replace('|', '\t') + "\n");
                    File.AppendAllText(Path.Combine(machine.Folder, "bindings"), F + "\tms_lldp\t1\n");

                    var driverFirst = machine.Answer("driver-0\n0\nabort\n", "/restorenetwork");
                    Assert.Equal(0, driverFirst.ExitCode);
                    // Slot 0 now lists two old cards and waits for select; asking for a driver
                    // before choosing the old card is refused.
                    Assert.Matches(@"\|0 +\|Plant LAN, +\|Ethernet 2 +\|select", driverFirst.Output);
                    Assert.Contains("Select the old network adapter first", driverFirst.Output);

                    // The removed slot has no old card selected; the retry commands still come.
                    var retry = machine.Answer("remove-0\nstartrestore\n", "/restorenetwork");
                    // The retry command names the slot as a /pcirootbusid filter: the root
                    // hardware ID followed by ,0.
                    Assert.Equal(11, retry.ExitCode);
                    Assert.Contains(@"""/pcirootbusid=PCI\VEN_8086&DEV_A111,0""", retry.Output);
                }
                finally
                {
                    File.WriteAllBytes(aliasFile, alias);
                }
            }
        }

        [Fact]
        public void RestoreNetworkPrintsRetryCommandsWhenAStepFails()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // The old card had a binding that its successor lacks, so the bindings step fails.
                File.AppendAllText(Path.Combine(machine.Folder, "bindings"), D + "\tms_lldp\t1\n");
                var restore = machine.Answer("driver-0\n0\nstartrestore\n", "/restorenetwork");
                // The failed step gives exit code 11, and the output prints commands that reapply
                // the old card's settings to its successor through a root filter.
                Assert.Equal(11, restore.ExitCode);
                Assert.Contains("Import-failed: Plant LAN Failed to configure protocols", restore.Output);
                Assert.Contains(@"""/pcirootbusid=PCI\VEN_8086&DEV_A110,0""", restore.Output);
                Assert.Contains(@"""/address=198.51.100.20,255.255.255.0"" ""/gateway=198.51.100.1,10""", restore.Output);
                // The old card had a static address, so the retry commands carry /address and
                // /gateway instead of the DHCP switch.
                Assert.DoesNotContain(" /d", restore.Output);
            }
        }

        [Fact]
        public void RemoveHiddenUninstallsTheOldCardOnly()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                var remove = machine.Run("/removehidden");
                Assert.Equal(0, remove.ExitCode);
                Assert.Contains("Uninstall Plant LAN: Success", remove.Output);

                string listAll = machine.Run("/listall").Output;
                Assert.DoesNotContain("Plant LAN", listAll);
                // Names are padded to the column width, so the onboard port shows as "Ethernet"
                // followed by two spaces.
                Assert.Contains("Ethernet  |", listAll);
                Assert.Contains("Ethernet 2|", listAll);
                Assert.Contains("Ethernet 3|", listAll);
            }
        }

        /// <summary>
        /// /location takes bus, device and function. The root filters take the root's hardware ID
        /// or location followed by a number after the last comma, since the location itself
        /// contains commas.
        /// </summary>
        [Theory]
        [InlineData(@"/hardwareid=PCI\VEN_8086&DEV_15B7", A)]
        [InlineData("/alias=nic-02", C)]
        [InlineData("/location=1,0,0", B)]
        [InlineData(@"/pcirootbusid=PCI\VEN_8086&DEV_A111,0", C)]
        [InlineData("/pcirootbuslocation=PCI bus 0, device 28, function 0,0", B)]
        public void EachFilterSelectsOneAdapter(string filter, string instanceId)
        {
            using (StandInMachine machine = new StandInMachine())
            {
                var display = machine.Run(filter, "/display");
                Assert.Equal(0, display.ExitCode);
                Assert.Contains("DeviceInstanceId: " + instanceId, display.Output);
            }
        }

        [Fact]
        public void FilterMatchingNoneOrSeveralAdaptersFails()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Exit code 2 means no adapter matched and 3 means several did; the partial ID
                // DEV_1533 matches both B and C, and a /location with four numbers matches
                // nothing.
                Assert.Equal(2, machine.Run("/alias=NIC-09", "/display").ExitCode);
                Assert.Equal(3, machine.Run("/hardwareid=DEV_1533", "/display").ExitCode);
                Assert.Equal(2, machine.Run("/location=1,0,0,0", "/display").ExitCode);
            }
        }

        [Fact]
        public void NameMovesAPresentHolderAsideAndFailsOnAHiddenOne()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Machine.Put refuses a name held by any connection still in the devices list, so
                // the present holder B is first renamed to NET_TEMP_ plus a number. The hidden
                // holder Plant LAN is not moved, which gives exit code 9 and leaves the name
                // unchanged.
                Assert.Equal(0, machine.Run("/alias=NIC-00", "/name=Ethernet 2").ExitCode);
                string list = machine.Run("/list").Output;
                Assert.Matches(@"Ethernet 2 +\|PCI\\VEN_8086&DEV_15B7", list);
                Assert.Matches(@"NET_TEMP_\d+ *\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A110", list);

                var hidden = machine.Run("/alias=NIC-02", "/name=Plant LAN");
                Assert.Equal(9, hidden.ExitCode);
                Assert.Contains("Name: Ethernet 3", Display(machine, "NIC-02"));
            }
        }

        [Fact]
        public void FriendlyName()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                Assert.Equal(0, machine.Run("/alias=NIC-00", "/friendlyname=Onboard port").ExitCode);
                Assert.Contains("FriendlyName (device manager): Onboard port", Display(machine, "NIC-00"));
            }
        }

        [Fact]
        public void StaticAddressGatewayDnsAndMetricThenDhcp()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // /gateway takes the address and its metric; /dns takes a comma-separated server
                // list.
                Assert.Equal(0, machine.Run("/alias=NIC-00", "/address=192.0.2.20,255.255.255.0", "/gateway=192.0.2.1,5", "/dns=192.0.2.53,192.0.2.54", "/metric=40").ExitCode);
                string display = Display(machine, "NIC-00");
                Assert.Contains("Metric: 40", display);
                Assert.Contains("IPs: 192.0.2.20 255.255.255.0", display);
                Assert.Contains("Gateway: 192.0.2.1", display);
                Assert.Contains("DNS: 192.0.2.53 | 192.0.2.54", display);

                // /d switches to DHCP and /dns=auto returns DNS to automatic, while the metric set
                // earlier stays.
                Assert.Equal(0, machine.Run("/alias=NIC-00", "/d", "/dns=auto").ExitCode);
                display = Display(machine, "NIC-00");
                Assert.Contains("IPs: DHCP", display);
                Assert.Contains("DNS: automatic", display);
                Assert.Contains("Metric: 40", display);
            }
        }

        [Fact]
        public void EnableAndDisableProtocols()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                Assert.Equal(0, machine.Run("/alias=NIC-01", "/dprotocol=ms_server,ms_msclient", "/eprotocol=ms_tcpip").ExitCode);
                string display = Display(machine, "NIC-01");
                Assert.Matches(@"ms_server +False", display);
                Assert.Matches(@"ms_msclient +False", display);
                Assert.Matches(@"ms_tcpip +True", display);
                // Enabling ms_lldp, which NIC-01 has no binding for, gives exit code 11.
                Assert.Equal(11, machine.Run("/alias=NIC-01", "/eprotocol=ms_lldp").ExitCode);
            }
        }

        [Fact]
        public void TcpipRegistrySettingIsWritten()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                // Each value is written as name#value#type.
                Assert.Equal(0, machine.Run("/alias=NIC-00", "/tcpipreg=TcpAckFrequency#1#REG_DWORD", "/tcpipreg=Domain#plant.example#REG_SZ").ExitCode);
                // The registry lives on disk in lowercased key folders; this is the Tcpip
                // interface key of NIC-00's connection GUID.
                string values = machine.Read("registry/LocalMachine/system/currentcontrolset/services/tcpip/parameters/interfaces/{6b1f0a8e-3c52-4d2b-9f41-0a7e5c3d1b01}/values.xml");
                // A REG_DWORD value is stored with type int and a REG_SZ value with type string.
                Assert.Matches("name=\"TcpAckFrequency\"\\s+type=\"int\">1<", values);
                Assert.Matches("name=\"Domain\"\\s+type=\"string\">plant.example<", values);
            }
        }

        [Fact]
        public void InstallDriverAddsItToTheStoreAndRefusesOneThatDoesNotFit()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                string inf = Path.Combine(machine.Folder, "i210-new.inf");
                // The edited copy differs from oem2.inf, so its own copy in the store can be told
                // apart below.
                File.WriteAllText(inf, machine.Read("INF/oem2.inf").Replace("E1533.ndi", "N1533.ndi"));
                Assert.Equal(0, machine.Run("/alias=NIC-01", "/installdriver=" + inf).ExitCode);
                // The new INF lands in the store as oem0.inf, byte for byte the same as the file
                // given.
                Assert.Equal(File.ReadAllText(inf), machine.Read("INF/oem0.inf"));
                Assert.Matches(@"Driver: .*INF.oem0\.inf", Display(machine, "NIC-01"));

                // Installing an INF that is already in the store succeeds and switches NIC-01 back
                // to oem2.inf.
                Assert.Equal(0, machine.Run("/alias=NIC-01", "/installdriver=" + Path.Combine(machine.Folder, "INF", "oem2.inf")).ExitCode);
                Assert.Matches(@"Driver: .*INF.oem2\.inf", Display(machine, "NIC-01"));

                // An INF that does not fit the adapter gives exit code 15, and the installed
                // driver stays oem2.inf.
                Assert.Equal(15, machine.Run("/alias=NIC-01", "/installdriver=" + Path.Combine(machine.Folder, "INF", "oem3.inf")).ExitCode);
                Assert.Matches(@"Driver: .*INF.oem2\.inf", Display(machine, "NIC-01"));
            }
        }
    }
}
