using Xunit;

namespace Tests
{
    [Collection("stand-in machine")]
    public class ListTests
    {
        [Fact]
        public void ListShowsPresentAdaptersAndListAllAlsoHiddenOnes()
        {
            using (StandInMachine machine = new StandInMachine())
            {
                var list = machine.Run("/list");
                Assert.Equal(0, list.ExitCode);
                Assert.Matches(@"Ethernet  \|PCI\\VEN_8086&DEV_15B7\|ACPI\\PNP0A08 .*\|0    \|NIC-00\|PCI bus 0, device 31, function 6", list.Output);
                Assert.Matches(@"Ethernet 2\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A110\|PCI bus 0, device 28, function 0\|0    \|NIC-01\|PCI bus 1, device 0", list.Output);
                Assert.Matches(@"Ethernet 3\|PCI\\VEN_8086&DEV_1533\|PCI\\VEN_8086&DEV_A111\|PCI bus 0, device 28, function 1\|0    \|NIC-02\|PCI bus 2, device 0", list.Output);
                Assert.DoesNotContain("Plant LAN", list.Output);

                var listAll = machine.Run("/listall");
                Assert.Equal(0, listAll.ExitCode);
                Assert.Contains("Ethernet 3|", listAll.Output);
                Assert.Matches(@"Plant LAN \|PCI\\VEN_8086&DEV_10D3\|PCI\\VEN_8086&DEV_A110\|", listAll.Output);
            }
        }
    }
}
