// Wrapper over the Windows device installation API. Imported functions:
//   CfgMgr32:     CM_Get_Parent, CM_Locate_DevNodeW, CM_Get_Device_IDW, CM_Get_Device_ID_List_SizeW,
//                 CM_Get_Device_ID_ListW, CM_Get_DevNode_PropertyW, CM_Set_DevNode_PropertyW,
//                 CM_Uninstall_DevNode (declared in CfgMgr32.cs)
//   setupapi.dll: SetupDiCreateDeviceInfoList, SetupDiOpenDeviceInfoW, SetupDiBuildDriverInfoList,
//                 SetupDiEnumDriverInfoW, SetupDiGetDriverInfoDetailW, SetupDiDestroyDeviceInfoList
//   newdev.dll:   UpdateDriverForPlugAndPlayDevicesW
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static AlbeRix.Native.CfgMgr32;

namespace AlbeRix.Native
{
    /// <summary>
    /// Static helpers over the Windows device APIs that address every device by its instance ID
    /// string and keep no state between calls: each public method looks the device node up again
    /// through Locate, so a device that disappears between calls just yields empty or failing
    /// results rather than a stale handle.
    /// </summary>
    public static class SetupAPI
    {
        /// <summary>
        /// The network adapter setup class. A hidden adapter has no active interface, so adapters
        /// are enumerated by class rather than by interface.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_NETWORK_ENUMERATOR = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");

        /// <summary>
        /// Selects the list of drivers compatible with one device, as opposed to a class driver
        /// list.
        /// </summary>
        private const uint SPDIT_COMPATDRIVER = 2;
        /// <summary>
        /// Installs the given INF even when Windows ranks the current driver as better.
        /// </summary>
        private const uint INSTALLFLAG_FORCE = 1;
        /// <summary>
        /// The Win32 error that SetupDiGetDriverInfoDetail sets when only the fixed part of the
        /// detail structure fits.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Layout must match the native structure; cbSize is set to Marshal.SizeOf before each
        /// call, and the IntPtr field makes that size differ between 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// With CharSet.Unicode each ByValTStr field is an inline array of 256 UTF-16 characters,
        /// which matches the W entry points imported below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SP_DRVINFO_DATA
        {
            public uint cbSize;
            public uint DriverType;
            public IntPtr Reserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string MfgName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProviderName;
            public long DriverDate;
            public ulong DriverVersion;
        }

        /// <summary>
        /// Native variable-length structure: only the fixed fields and the first character of the
        /// trailing hardware ID list are declared, so passing its own size as the buffer size makes
        /// the call report an insufficient buffer whenever the list is longer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SP_DRVINFO_DETAIL_DATA
        {
            public uint cbSize;
            public uint InfDateLow;
            public uint InfDateHigh;
            public uint CompatIDsOffset;
            public uint CompatIDsLength;
            public IntPtr Reserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string SectionName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string InfFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DrvDescription;
            /// <summary>
            /// The first character of the trailing hardware ID list; the rest of the list is never
            /// read.
            /// </summary>
            public char HardwareID;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiCreateDeviceInfoList(IntPtr ClassGuid, IntPtr hwndParent);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiOpenDeviceInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiOpenDeviceInfo(IntPtr DeviceInfoSet, string DeviceInstanceId, IntPtr hwndParent, uint OpenFlags, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiBuildDriverInfoList(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint DriverType);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDriverInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiEnumDriverInfo(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint DriverType, uint MemberIndex, ref SP_DRVINFO_DATA DriverInfoData);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDriverInfoDetailW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiGetDriverInfoDetail(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, ref SP_DRVINFO_DATA DriverInfoData, ref SP_DRVINFO_DETAIL_DATA DriverInfoDetailData, uint DriverInfoDetailDataSize, out uint RequiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("newdev.dll", EntryPoint = "UpdateDriverForPlugAndPlayDevicesW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent, string HardwareId, string FullInfPath, uint InstallFlags, out bool bRebootRequired);

        /// <summary>
        /// Locates present and hidden devices alike; 0 when the instance ID is unknown.
        /// </summary>
        private static uint Locate(string instanceId)
        {
            // The phantom flag lets hidden devices be found too. Callers pass a 0 result on
            // unchecked, so the later CfgMgr32 calls fail and give empty or null results.
            return CM_Locate_DevNode(out uint devInst, instanceId, CM_LOCATE_DEVNODE_PHANTOM) == CR_SUCCESS ? devInst : 0;
        }

        private static string GetDeviceId(uint devInst)
        {
            StringBuilder id = new StringBuilder(MAX_DEVICE_ID_LEN);
            // Gives null on failure, which GetParents can add to its list as an entry.
            return CM_Get_Device_ID(devInst, id, id.Capacity, 0) == CR_SUCCESS ? id.ToString() : null;
        }

        /// <summary>
        /// Reads a string or string-list property; a list is returned one entry per element, and a
        /// missing property gives an empty array.
        /// </summary>
        private static string[] GetProperty(uint devInst, DEVPROPKEY key)
        {
            uint size = 0;
            // Size query with a null buffer; its result code is ignored, since only the required
            // byte count in size matters.
            CM_Get_DevNode_Property(devInst, ref key, out _, null, ref size, 0);
            byte[] buffer = new byte[size];
            // If the size query leaves size at 0, for example for devInst 0, the second call is
            // skipped. Every failure gives an empty array, so FirstOrDefault in the callers gives
            // null.
            if (size == 0 || CM_Get_DevNode_Property(devInst, ref key, out _, buffer, ref size, 0) != CR_SUCCESS)
            {
                return new string[] { };
            }
            return SplitMultiString(buffer);
        }

        private static string[] SplitMultiString(byte[] buffer)
        {
            // The buffer is decoded as UTF-16 and split on NUL with empty entries dropped, so a
            // plain string yields one entry and a list "a\0b\0\0" yields ["a", "b"].
            return Encoding.Unicode.GetString(buffer).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static List<string> GetDeviceIds(string filter, uint flags)
        {
            // The reported length counts UTF-16 characters, hence the byte buffer of twice that
            // size; either failing call gives an empty list.
            if (CM_Get_Device_ID_List_Size(out uint length, filter, flags) != CR_SUCCESS)
            {
                return new List<string>();
            }
            byte[] buffer = new byte[length * 2];
            if (CM_Get_Device_ID_List(filter, buffer, length, flags) != CR_SUCCESS)
            {
                return new List<string>();
            }
            return SplitMultiString(buffer).ToList();
        }

        public static List<Device> GetDevices(Guid classGuid, bool showHidden)
        {
            // Format "B" gives the GUID in braces, the form the class filter takes. The class
            // filter is always set; the present-only filter is added unless showHidden is true.
            return GetDeviceIds(classGuid.ToString("B"), CM_GETIDLIST_FILTER_CLASS | (showHidden ? 0 : CM_GETIDLIST_FILTER_PRESENT))
                .Select(GetDevice)
                .ToList();
        }

        public static Device GetDevice(string instanceId)
        {
            uint devInst = Locate(instanceId);
            // An unknown instance ID still gives a Device, with null location and friendly name.
            return new Device(instanceId, GetProperty(devInst, DEVPKEY_Device_LocationInfo).FirstOrDefault(), GetProperty(devInst, DEVPKEY_Device_FriendlyName).FirstOrDefault());
        }

        /// <summary>
        /// Walks up from the device's parent and stops at the first ancestor whose own parent is no
        /// PCI device, so the last entry is the topmost PCI bridge or the PCI root bus.
        /// </summary>
        public static List<string> GetParents(string instanceId)
        {
            List<string> parents = new List<string>();
            uint devInst = Locate(instanceId);
            // Example: for an adapter under a root port whose parent is ACPI\PNP0A08\0, the first
            // pass adds the root port; that root port's parent ID does not start with "PCI\", so
            // devInst becomes 0 and the list holds one entry.
            while (devInst != 0 && CM_Get_Parent(out uint parent, devInst, 0) == CR_SUCCESS)
            {
                parents.Add(GetDeviceId(parent));
                bool parentOnPCI = CM_Get_Parent(out uint grandParent, parent, 0) == CR_SUCCESS
                    && (GetDeviceId(grandParent)?.StartsWith("PCI\\", StringComparison.InvariantCultureIgnoreCase) ?? false);
                devInst = parentOnPCI ? parent : 0;
            }
            return parents;
        }

        /// <summary>
        /// Whether a present device lists the hardware ID, ignoring case.
        /// </summary>
        public static bool FindDevice(string hardwareId)
        {
            // Every present device is located and its hardware IDs read once per call, so the cost
            // grows with the number of devices on the machine.
            return GetDeviceIds(null, CM_GETIDLIST_FILTER_PRESENT)
                .Any(id => GetProperty(Locate(id), DEVPKEY_Device_HardwareIds).Contains(hardwareId, StringComparer.InvariantCultureIgnoreCase));
        }

        public static bool SetFriendlyName(string instanceId, string name)
        {
            DEVPROPKEY key = DEVPKEY_Device_FriendlyName;
            // The explicit NUL terminator is part of the byte length passed on, as a
            // DEVPROP_TYPE_STRING value requires.
            byte[] buffer = Encoding.Unicode.GetBytes(name + "\0");
            return CM_Set_DevNode_Property(Locate(instanceId), ref key, DEVPROP_TYPE_STRING, buffer, (uint)buffer.Length, 0) == CR_SUCCESS;
        }

        /// <summary>
        /// Uninstalls a device that is no longer present; no restart is needed for that.
        /// </summary>
        public static bool RemoveDevice(string instanceId, out bool needReboot)
        {
            needReboot = false;
            uint devInst = Locate(instanceId);
            // An unknown instance ID gives false without calling CM_Uninstall_DevNode; needReboot
            // is false on every path.
            return devInst != 0 && CM_Uninstall_DevNode(devInst, 0) == CR_SUCCESS;
        }

        /// <summary>
        /// The INF that the device was installed from, as a path in the system's INF folder.
        /// </summary>
        public static Driver GetInstalledInf(string instanceId)
        {
            uint devInst = Locate(instanceId);
            // The property holds only the INF file name, which is joined to %windir%\INF below; a
            // device with no recorded INF gives null.
            string infName = GetProperty(devInst, DEVPKEY_Device_DriverInfPath).FirstOrDefault();
            if (infName == null)
            {
                return null;
            }
            return new Driver(Path.Combine(Environment.GetEnvironmentVariable("windir"), "INF", infName), GetProperty(devInst, DEVPKEY_Device_DriverDesc).FirstOrDefault());
        }

        public static List<Driver> GetCompatibleDrivers(string instanceId)
        {
            List<Driver> drivers = new List<Driver>();
            // An empty set not bound to a device class; the finally block destroys it on every
            // path, including the early return.
            IntPtr deviceInfoSet = SetupDiCreateDeviceInfoList(IntPtr.Zero, IntPtr.Zero);
            try
            {
                SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };
                // The device must be opened into the set and its compatible list built before the
                // list can be enumerated; if either step fails, the empty list is returned.
                if (!SetupDiOpenDeviceInfo(deviceInfoSet, instanceId, IntPtr.Zero, 0, ref devInfo)
                    || !SetupDiBuildDriverInfoList(deviceInfoSet, ref devInfo, SPDIT_COMPATDRIVER))
                {
                    return drivers;
                }

                SP_DRVINFO_DATA drvInfo = new SP_DRVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DRVINFO_DATA)) };
                // MemberIndex counts up from 0 until the enumeration returns false past the last
                // driver; drvInfo is reused, and its cbSize stays set.
                for (uint index = 0; SetupDiEnumDriverInfo(deviceInfoSet, ref devInfo, SPDIT_COMPATDRIVER, index, ref drvInfo); index++)
                {
                    // The fixed part is filled even when the hardware ID list does not fit.
                    SP_DRVINFO_DETAIL_DATA detail = new SP_DRVINFO_DETAIL_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DRVINFO_DETAIL_DATA)) };
                    // A success or ERROR_INSUFFICIENT_BUFFER both leave InfFileName filled; any
                    // other error skips that driver.
                    if (SetupDiGetDriverInfoDetail(deviceInfoSet, ref devInfo, ref drvInfo, ref detail, detail.cbSize, out _)
                        || Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                    {
                        drivers.Add(new Driver(detail.InfFileName, drvInfo.Description));
                    }
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return drivers;
        }

        /// <summary>
        /// Installs the INF for the device's first hardware ID that it names; Windows copies the
        /// INF into the driver store when it is not there yet.
        /// </summary>
        public static bool InstallDriver(string instanceId, string infPath)
        {
            // The INF path is made absolute before the install call, so a relative path given by
            // the caller still works.
            string fullPath = Path.GetFullPath(infPath);
            // Hardware IDs are tried in property order, and Any stops at the first one for which
            // the install succeeds; a device with no hardware IDs gives false.
            return GetProperty(Locate(instanceId), DEVPKEY_Device_HardwareIds)
                .Any(hardwareId => UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, hardwareId, fullPath, INSTALLFLAG_FORCE, out _));
        }
    }
}
