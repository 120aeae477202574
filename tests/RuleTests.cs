/*
 * Checks the alias rule model: location strings parsed into PCI, USB or plain Location objects and
 * compared, adapter aliases resolved by NICAlias from root devices and static entries, and TCP/IP
 * registry values converted by RegistryValueKind. The Alias helper fixes one Device for mainboard
 * "MB-C30" grouped by root location, so tests vary only the root and static lists.
 */
using System;
using System.Collections.Generic;
using AlbeRix;
using AlbeRix.Alias;
using Microsoft.Win32;
using RootDevice = AlbeRix.Alias.RootDevice;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void LocationsAreParsedAndComparedByKind()
        {
            // The text yields bus 2, device 0, function 1; equality compares all three numbers, so
            // (2, 1, 0) differs.
            Location pci = LocationFactory.CreateLocation("PCI bus 2, device 0, function 1");
            Assert.IsType<PCILocation>(pci);
            Assert.True(new PCILocation(2, 0, 1).Equals(pci));
            Assert.False(new PCILocation(2, 1, 0).Equals(pci));
            // Bus 1 ranks above bus 0 even though its device number 0 is below 28, so the bus
            // decides first.
            Assert.True(new PCILocation(1, 0, 0).CompareTo(new PCILocation(0, 28, 1)) > 0);

            // Leading zeros in "#0003" and "#0004" are dropped.
            Location usb = LocationFactory.CreateLocation("Port_#0003.Hub_#0004");
            Assert.IsType<USBLocation>(usb);
            Assert.True(new USBLocation(3, 4).Equals(usb));
            // (9, 1) ranks below (1, 2), so the second number decides before the first.
            Assert.True(new USBLocation(9, 1).CompareTo(new USBLocation(1, 2)) < 0);

            Location plain = LocationFactory.CreateLocation("Internal");
            // Text matching neither pattern gives the base Location itself, not a subclass.
            Assert.Equal(typeof(Location), plain.GetType());
            Assert.True(new Location("Internal").Equals(plain));
            // Plain locations compare their text case-sensitively.
            Assert.False(new Location("internal").Equals(plain));
            // PCI locations are equal by their numbers, plain ones by their text.
            Assert.True(new PCILocation(2, 0, 1).Equals(LocationFactory.CreateLocation("PCI Bus 02, Device 0, Function 1")));
        }

        /// <summary>
        /// Builds a NICAlias whose single Device carries the given root and static lists and has no
        /// required devices.
        /// </summary>
        private static NICAlias Alias(string name, List<RootDevice> roots, List<StaticNIC> statics)
        {
            return new NICAlias
            {
                Alias = new Alias { Name = name },
                Devices = new List<AlbeRix.Alias.Device>
                {
                    new AlbeRix.Alias.Device { Mainboard = "MB-C30", GroupBy = GroupBy.RootLocation, RequiredDevices = new List<RequiredDevice>(), RootDevices = roots, StaticNICDevices = statics }
                }
            };
        }

        [Fact]
        public void AliasesComeFromRootDevicesWithinMaxChilds()
        {
            NICAlias alias = Alias("LAN", new List<RootDevice> { new RootDevice { RootIdentifier = "ROOT-A", StartIndex = 1, MaxChilds = 3 }, new RootDevice { RootIdentifier = "ROOT-B" } }, new List<StaticNIC>());

            // Mainboard and root match case-insensitively; child 2 plus StartIndex 1 gives 3,
            // written as two digits after the name and a dash: "LAN-03". Child 3 is past MaxChilds
            // 3, so there is none.
            Assert.Equal("LAN-03", alias.GetAlias("", "mb-c30", "root-a", 2));
            Assert.Null(alias.GetAlias("", "MB-C30", "ROOT-A", 3));
            // With default StartIndex and MaxChilds, child 0 gets "LAN-00" and child 1 gets
            // nothing.
            Assert.Equal("LAN-00", alias.GetAlias("", "MB-C30", "ROOT-B", 0));
            Assert.Null(alias.GetAlias("", "MB-C30", "ROOT-B", 1));
            Assert.Null(alias.GetAlias("", "MB-C30", "ROOT-C", 0));
            Assert.Null(alias.GetAlias("", "MB-OTHER", "ROOT-A", 0));
            Assert.Equal(GroupBy.RootLocation, alias.GetGroupByFeature("MB-C30"));
            // A mainboard with no matching Device falls back to RootHardwareID.
            Assert.Equal(GroupBy.RootHardwareID, alias.GetGroupByFeature("MB-OTHER"));
            // A null alias name yields no alias even for a matching root.
            Assert.Null(Alias(null, new List<RootDevice> { new RootDevice { RootIdentifier = "ROOT-A" } }, new List<StaticNIC>()).GetAlias("", "MB-C30", "ROOT-A", 0));

            // An alias file without an Alias element, and no alias file at all, name no adapter.
            NICAlias withoutAlias = Alias("LAN", new List<RootDevice> { new RootDevice { RootIdentifier = "ROOT-A" } }, new List<StaticNIC>());
            withoutAlias.Alias = null;
            Assert.Null(withoutAlias.GetAlias("", "MB-C30", "ROOT-A", 0));
            Assert.Null(new NICAlias().GetAlias("", "MB-C30", "ROOT-A", 0));
            Assert.Equal(GroupBy.RootHardwareID, new NICAlias().GetGroupByFeature("MB-C30"));
        }

        [Fact]
        public void StaticNamesReplaceRootDevices()
        {
            NICAlias alias = Alias("LAN", new List<RootDevice> { new RootDevice { RootIdentifier = "ROOT-A" } }, new List<StaticNIC> { new StaticNIC { RootIdentifier = "ROOT-A", ChildIndex = 1, Name = "X1" } });

            // The static name is used as given, with no number or padding added.
            Assert.Equal("X1", alias.GetAlias("", "MB-C30", "root-a", 1));
            // Child 0 would get "LAN-00" from the root entry alone; here it gets nothing, so the
            // static entry replaces the root's numbered aliases.
            Assert.Null(alias.GetAlias("", "MB-C30", "ROOT-A", 0));
        }

        [Fact]
        public void TcpipRegistryValuesAreConvertedToTheirKind()
        {
            // DWord text becomes an int, QWord a long (8L), while String and ExpandString stay
            // text, with "%SystemRoot%" left unexpanded.
            Assert.Equal(7, new TCPIPRegistry("A", "7", RegistryValueKind.DWord).Value);
            Assert.Equal(8L, new TCPIPRegistry("B", "8", RegistryValueKind.QWord).Value);
            Assert.Equal("x", new TCPIPRegistry("C", "x", RegistryValueKind.String).Value);
            Assert.Equal("%SystemRoot%", new TCPIPRegistry("H", "%SystemRoot%", RegistryValueKind.ExpandString).Value);
            // Non-numeric DWord text throws FormatException; Binary, MultiString and Unknown kinds
            // are refused with NotSupportedException.
            Assert.Throws<FormatException>(() => new TCPIPRegistry("D", "x", RegistryValueKind.DWord));
            Assert.Throws<NotSupportedException>(() => new TCPIPRegistry("E", "00", RegistryValueKind.Binary));
            Assert.Throws<NotSupportedException>(() => new TCPIPRegistry("F", "a", RegistryValueKind.MultiString));
            Assert.Throws<NotSupportedException>(() => new TCPIPRegistry("G", "a", RegistryValueKind.Unknown));
        }
    }
}
