using System.Management;

namespace AlbeRix.Mainboard
{
    public class DeviceIdentificationWMI : IDeviceIdentification
    {
        /// <summary>
        /// Each read runs a new WMI query. The first instance wins; the result is null when none is
        /// returned or Product is not a string.
        /// </summary>
        public string Mainboard 
        { 
            get
            {
                using (var Searcher = new ManagementObjectSearcher("SELECT Product FROM Win32_BaseBoard"))
                {
                    using (var Collection = Searcher.Get())
                    {
                        foreach (var Instance in Collection)
                        {
                            return Instance["Product"] as string;
                        }
                    }
                }


                return null;
            }
        }

        /// <summary>
        /// Same pattern, using the Name of Win32_ComputerSystemProduct.
        /// </summary>
        public string Device
        { 
            get
            {
                using (var Searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_ComputerSystemProduct"))
                {
                    using (var Collection = Searcher.Get())
                    {
                        foreach (var Instance in Collection)
                        {
                            return Instance["Name"] as string;
                        }
                    }
                }


                return null;
            }
        }
    }
}
