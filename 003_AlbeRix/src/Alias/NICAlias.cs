using System;
using System.Collections.Generic;
using System.Linq;
using AlbeRix.Native;

namespace AlbeRix.Alias
{
    public class NICAlias
    {
        public Alias                Alias       { get; set; }
        public List<Device>         Devices     { get; set; }


        /// <summary>
        /// Null when no entry matches. Mainboard is compared case-insensitively, and a null
        /// Mainboard attribute never matches. SingleOrDefault throws InvalidOperationException if
        /// two entries match both the mainboard and all required devices.
        /// </summary>
        private Device GetDevice(string Mainboard)
            => Devices?
                .Where(x => x.Mainboard?.Equals(Mainboard, StringComparison.InvariantCultureIgnoreCase) ?? false)
                .Where(x => x.RequiredDevices.All(d => SetupAPI.FindDevice(d.HardwareID)))
                .SingleOrDefault();


        public string GetAlias(string DeviceName, string Mainboard, string RootIdentifier, int ChildIndex)
        {
            var Device = GetDevice(Mainboard);
            

            if (Device != null)
            {
                if (Device.StaticNICDevices.Count > 0)
                {
                    // Once any static names are listed, root devices are not consulted, so an
                    // unmatched root or child yields null.
                    return (
                        from static_nic in Device.StaticNICDevices
                        where(static_nic.RootIdentifier?
                                .Equals(RootIdentifier, StringComparison.InvariantCultureIgnoreCase) ?? false) 
                            && static_nic.ChildIndex == ChildIndex
                        select static_nic.Name
                    ).FirstOrDefault();
                }
                else
                {
                    var RootDevice =
                        Device
                            .RootDevices
                            .FirstOrDefault(x =>
                                x.RootIdentifier?.Equals(RootIdentifier, StringComparison.InvariantCultureIgnoreCase) ??
                                false);
                    // MaxChilds bounds the child index; with the default of 1, only index 0 gets a
                    // name.
                    if (RootDevice != null && RootDevice.MaxChilds > ChildIndex && Alias?.Name != null)
                    {
                        // Padded to two digits, e.g. Name "LAN", StartIndex 1, ChildIndex 2 gives
                        // "LAN-03". From 100 upward the number has three digits.
                        return $"{Alias.Name}-{(RootDevice.StartIndex + ChildIndex).ToString().PadLeft(2, '0')}";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Falls back to RootHardwareID when no device entry matches.
        /// </summary>
        public GroupBy GetGroupByFeature(string Mainboard)
            => GetDevice(Mainboard)?.GroupBy ?? GroupBy.RootHardwareID;
    }
}
