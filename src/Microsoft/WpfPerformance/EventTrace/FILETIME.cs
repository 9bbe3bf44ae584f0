using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// A 64-bit count of 100-nanosecond intervals since 1601-01-01 (UTC), split in two halves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
}
