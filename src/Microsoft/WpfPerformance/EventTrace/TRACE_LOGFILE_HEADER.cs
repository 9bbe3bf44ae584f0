using System;
using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TRACE_LOGFILE_HEADER
    {
        public int BufferSize;
        /// <summary>
        /// VersionDetail is the union of the logger version and its four version bytes.
        /// </summary>
        public VERSION_DETAIL VersionDetail;
        public int ProviderVersion;
        public int NumberOfProcessors;
        public long EndTime;
        public int TimerResolution;
        public int MaximumFileSize;
        public EVENT_TRACE_FILE_MODE LogFileMode;
        public int BuffersWritten;
        internal TRACE_LOGFILE_DATA LogfileData;
        /// <summary>
        /// The names point into memory the native side owns, so they stay raw pointers rather than
        /// strings the marshaler would try to free.
        /// </summary>
        public IntPtr LoggerName;
        public IntPtr LogFileName;
        public TIME_ZONE_INFORMATION TimeZone;
        public long BootTime;
        public long PerfFreq;
        public long StartTime;
        public int ReservedFlags;
        public int BuffersLost;
    }
}
