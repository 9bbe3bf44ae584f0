/*
 * Managed layouts of event-tracing structures, declared with explicit offsets or sequential order
 * so the marshaller copies them byte for byte to and from native memory. Several types overlay
 * fields at one offset to reproduce C unions, so writing one field changes the bytes of the
 * others.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// Fields sharing an offset are alternative views of the same bytes. FieldTypeFlags covers
    /// HeaderType and MarkerFlags, Class overlays Version, and GuidPtr sits in the first 8 bytes of
    /// Guid. ProcessorTime spans KernelTime and UserTime, so on a little-endian machine it equals
    /// (UserTime &lt;&lt; 32) | KernelTime.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    public struct EVENT_TRACE_HEADER
    {
        [FieldOffset(0)]
        public ushort Size;
        [FieldOffset(2)]
        public ushort FieldTypeFlags;
        [FieldOffset(2)]
        public byte HeaderType;
        [FieldOffset(3)]
        public byte MarkerFlags;
        [FieldOffset(4)]
        public uint Version;
        [FieldOffset(4)]
        public EVENT_TRACE_HEADER_CLASS Class;
        [FieldOffset(8)]
        public uint ThreadId;
        [FieldOffset(12)]
        public uint ProcessId;
        [FieldOffset(16)]
        public long TimeStamp;
        [FieldOffset(24)]
        public Guid Guid;
        [FieldOffset(24)]
        public ulong GuidPtr;
        [FieldOffset(40)]
        public uint ClientContext;
        [FieldOffset(44)]
        public WNODE_FLAG Flags;
        [FieldOffset(40)]
        public uint KernelTime;
        [FieldOffset(44)]
        public uint UserTime;
        [FieldOffset(40)]
        public ulong ProcessorTime;
    }

    /// <summary>
    /// Four bytes wide, so it exactly overlays the uint Version at offset 4 of EVENT_TRACE_HEADER.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct EVENT_TRACE_HEADER_CLASS
    {
        /// <summary>
        /// Type and Level occupy one byte each (Level holds a TRACE_LEVEL value), followed by a
        /// 16-bit version at offset 2.
        /// </summary>
        [FieldOffset(0)]
        public EVENT_TRACE_TYPE Type;
        [FieldOffset(1)]
        public byte Level;
        [FieldOffset(2)]
        public ushort Version;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EVENT_TRACE_LOGFILE
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string LogFileName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string LoggerName;
        public long CurrentTime;
        public int BuffersRead;
        public EVENT_TRACE_FILE_MODE LogFileMode;
        public EVENT_TRACE CurrentEvent;
        public TRACE_LOGFILE_HEADER LogfileHeader;
        /// <summary>
        /// The delegate is turned into a native function pointer, and the delegate object must stay
        /// referenced while native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public BufferCallback BufferCallback;
        public int BufferSize;
        public int Filled;
        public int EventsLost;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public EventCallback EventCallback;
        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL, not a 1-byte bool.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsKernelTrace;
        public IntPtr Context;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EVENT_TRACE_PROPERTIES
    {
        public const int MaxNameLength = 1024;
        public const int NameSize = MaxNameLength * 2;
        public const int StructSize = 120;
        /// <summary>
        /// UnmanagedSize = 120 + 2048 * 2 = 4216 bytes; NameSize is 1024 UTF-16 characters at 2
        /// bytes each, reserved once for each of the two names.
        /// </summary>
        public const int UnmanagedSize = StructSize + NameSize * 2;

        public WNODE_HEADER Wnode;
        public int BufferSize;
        public int MinimumBuffers;
        public int MaximumBuffers;
        public int MaximumFileSize;
        public EVENT_TRACE_FILE_MODE LogFileMode;
        public int FlushTimer;
        public EVENT_TRACE_FLAG EnableFlags;
        public int AgeLimit;
        public int NumberOfBuffers;
        public int FreeBuffers;
        public int EventsLost;
        public int BuffersWritten;
        public int LogBuffersLost;
        public int RealTimeBuffersLost;
        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the offsets of the
        /// fields after it differ between the two.
        /// </summary>
        public IntPtr LoggerThreadId;
        public int LogFileNameOffset;
        public int LoggerNameOffset;
        private int Unused;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
        public string LoggerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxNameLength)]
        public string LogFileName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TIME_ZONE_INFORMATION
    {
        public int Bias;
        /// <summary>
        /// Fixed 32-character inline buffer; longer names are cut to fit when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string StandardName;
        public SYSTEMTIME StandardDate;
        public int StandardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DaylightName;
        public SYSTEMTIME DaylightDate;
        public int DaylightBias;
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct TRACE_LOGFILE_DATA
    {
        /// <summary>
        /// The 16 bytes of LogInstanceGuid are the same bytes as the four ints at offsets 0, 4, 8
        /// and 12, so only one view is meaningful at a time.
        /// </summary>
        [FieldOffset(0)]
        internal Guid LogInstanceGuid;
        [FieldOffset(0)]
        internal int StartBuffers;
        [FieldOffset(4)]
        internal int PointerSize;
        [FieldOffset(8)]
        internal int EventsLost;
        [FieldOffset(12)]
        internal int CpuSpeedInMHz;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct VERSION_DETAIL
    {
        /// <summary>
        /// Version shares its 4 bytes with the byte fields; on a little-endian machine, Version
        /// 0x04030201 reads as MajorVersion 1, MinorVersion 2, SubVersion 3 and SubMinorVersion 4.
        /// </summary>
        [FieldOffset(0)]
        internal int Version;
        [FieldOffset(0)]
        public byte MajorVersion;
        [FieldOffset(1)]
        public byte MinorVersion;
        [FieldOffset(2)]
        public byte SubVersion;
        [FieldOffset(3)]
        public byte SubMinorVersion;
    }
}
