using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.InterOp
{
    /// <summary>
    /// Capabilities of a device.
    /// </summary>
    [Flags]
    public enum DEVICE_CAPABILITIES
    {
        /// <summary>
        /// Flags enum: a device reports several capabilities combined by bitwise OR, and zero means
        /// none are known.
        /// </summary>
        Unknown = 0x00000000,
        LockSupported = 0x00000001,
        EjectSupported = 0x00000002,
        Removable = 0x00000004,
        DockDevice = 0x00000008,
        UniqueId = 0x00000010,
        SilentInstall = 0x00000020,
        RawDeviceOk = 0x00000040,
        SurpriseRemovalOk = 0x00000080,
        HardwareDisabled = 0x00000100,
        NonDynamic = 0x00000200,
    }

    /// <summary>
    /// Extent of a volume on a disk.
    /// </summary>
    public struct DISK_EXTENT
    {
        /// <summary>
        /// Field order and types have to match the native layout expected when marshaling.
        /// </summary>
        public int DiskNumber;
        public long StartingOffset;
        public long ExtentLength;
    }

    /// <summary>
    /// Detail data of a device interface.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        /// <summary>
        /// Pack = 2 sets the native field alignment. devicePath holds only the first character of
        /// the variable-length path that follows cbSize in native memory.
        /// </summary>
        public int cbSize;
        public short devicePath;
    }
}
