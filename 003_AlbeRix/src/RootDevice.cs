/*
 * Captures a device's instance id, location and friendly name as read-only values, taking the
 * location from LocationFactory, or a "ROOT" location when the factory returns null.
 */
using AlbeRix.Native;

namespace AlbeRix
{
    internal class RootDevice
    {
        public RootDevice(Device Device)
            : this(Device.DeviceInstanceId, LocationFactory.CreateLocation(Device) ?? new Location("ROOT"),
                Device.FriendlyName)
        {
        }

        /// <summary>
        /// Stores each argument as given, with no null checks, so a null here stays null.
        /// </summary>
        public RootDevice(string DeviceInstanceId, Location Location, string FriendlyName)
        {
            this.DeviceInstanceId = DeviceInstanceId;
            this.Location = Location;
            this.FriendlyName = FriendlyName;
        }

        public string DeviceInstanceId { get; }
        public Location Location { get; }
        public string FriendlyName { get; }
    }
}
