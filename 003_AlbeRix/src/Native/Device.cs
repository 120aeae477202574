/*
 * Immutable device record whose constructor sets an assembly-internal instance ID plus a public
 * location and friendly name.
 */
namespace AlbeRix.Native
{
	public class Device
	{
		internal Device(string DeviceInstanceId, string Location, string FriendlyName)
		{
			this.DeviceInstanceId = DeviceInstanceId;
			this.Location = Location;
			this.FriendlyName = FriendlyName;
		}

		internal string DeviceInstanceId { get; }

		public string Location { get; }

		public string FriendlyName { get; }
	}
}
