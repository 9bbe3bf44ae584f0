using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// In TIME_ZONE_INFORMATION a zero wMonth means the zone has no daylight saving change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
