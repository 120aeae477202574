/*
 * Wraps a native network-configuration library whose x86 and x64 builds sit in separate folders,
 * choosing which one to call on every call from the process's pointer size. Enabling and
 * installing a protocol pass strings to the native code as Unicode and return its UInt32 result
 * unchanged. Reading a device's bindings uses two native calls: one with a null array to get the
 * count, then one that fills an array of that size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BkNetCfgDll.NET
{
    public static class BkNetCfgDll
    {
        /// <summary>
        /// Both constants name the same file in different folders; a DllImport library is loaded
        /// only when one of its functions is first called, so only the DLL matching the process
        /// bitness is loaded.
        /// </summary>
        private const string BkNetCfgDllName = "x86\\BkNetCfgDll.dll";
        private const string BkNetCfgDllName64 = "x64\\BkNetCfgDll.dll";

        [DllImport(BkNetCfgDllName, EntryPoint = "EnableProtocol", CharSet = CharSet.Unicode)]
        private static extern UInt32 EnableProtocolx86(
            string PnPDeviceID,
            string protocol,
            int Enable);

        [DllImport(BkNetCfgDllName64, EntryPoint = "EnableProtocol", CharSet = CharSet.Unicode)]
        private static extern UInt32 EnableProtocolx64(
             string PnPDeviceID,
             string protocol,
             int Enable);

        [DllImport(BkNetCfgDllName, EntryPoint = "InstallProtocol", CharSet = CharSet.Unicode)]
        private static extern UInt32 InstallProtocolx86(string protocol);

        [DllImport(BkNetCfgDllName64, EntryPoint = "InstallProtocol", CharSet = CharSet.Unicode)]
        private static extern UInt32 InstallProtocolx64(string protocol);

        /// <summary>
        /// ListBindings is declared Cdecl while the other imports use the default convention; on
        /// x64 there is only one convention, so the difference matters only in a 32-bit process.
        /// </summary>
        [DllImport(BkNetCfgDllName,
            EntryPoint = "ListBindings",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode)]
        private static extern void ListBindingsx86(
            string PnPDeviceID,
            [In, Out] Binding[] bindings,
            ref int size);

        [DllImport(BkNetCfgDllName64,
            EntryPoint = "ListBindings",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode)]
        private static extern void ListBindingsx64(
            string PnPDeviceID,
            [In, Out] Binding[] bindings,
            ref int size);

        /// <summary>
        /// Field order and sizes must match the native struct: a one-byte bool followed by two
        /// wide-string pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Binding
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool Enabled;
            public string Name;
            public string DisplayName;
        }

        private static Boolean Is64BitProcess()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so an AnyCPU build on
            // 64-bit Windows calls the x64 DLL.
            return IntPtr.Size == 8;
        }

        public static UInt32 EnableProtocol(string PnPDeviceID, string protocol, int Enable)
        {
            if (Is64BitProcess())
            {
                return EnableProtocolx64(PnPDeviceID, protocol, Enable);
            }
            else
            {
                return EnableProtocolx86(PnPDeviceID, protocol, Enable);
            }
        }

        public static UInt32 InstallProtocol(string protocol)
        {
            if (Is64BitProcess())
            {
                return InstallProtocolx64(protocol);
            }
            else
            {
                return InstallProtocolx86(protocol);
            }
        }

        private static void ListBindingsNative(
        string PnPDeviceID,
        Binding[] bindings,
        ref int size)
        {
            if (Is64BitProcess())
            {
                ListBindingsx64(PnPDeviceID, bindings, ref size);
            }
            else
            {
                ListBindingsx86(PnPDeviceID, bindings, ref size);
            }
        }

        public static List<Binding> GetBindings(string DeviceInstanceId)
        {
            int size = 0;

            // A null array asks the native side only to report how many bindings exist, through
            // size.
            ListBindingsNative(DeviceInstanceId, null, ref size);

            List<Binding> bindings = new List<Binding>();

            // A zero or negative count skips the second call and returns an empty list.
            if (size > 0)
            {
                // The array is sized from the count returned by the first call; the native side
                // fills it in place and may update size again, so only that many are kept.
                Binding[] listedBindings = new Binding[size];
                ListBindingsNative(DeviceInstanceId, listedBindings, ref size);
                // If the first call reports 3 and the second sets size to 2, only the first two
                // entries are kept; Take also stops at the array length if size grows.
                bindings = new List<Binding>(listedBindings.Take(size));
            }

            return bindings;
        }
    }
}
