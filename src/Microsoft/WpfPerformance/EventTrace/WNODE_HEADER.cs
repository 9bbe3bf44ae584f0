namespace Microsoft.WpfPerformance.EventTrace
{
    using global::System;
    using global::System.Runtime.InteropServices;

    /// <summary>
    /// Explicit offsets reproduce the 48-byte native header so a buffer pointer can be marshaled
    /// straight into this struct; changing any offset breaks reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    public struct WNODE_HEADER
    {
        [FieldOffset(0)]
        public int BufferSize;          // Size of entire buffer inclusive of this ULONG
        [FieldOffset(4)]
        public int ProviderId;          // Provider Id of driver returning this buffer
        /// <summary>
        /// HistoricalContext overlaps Version and Linkage; write either the long or the two ints,
        /// not both.
        /// </summary>
        [FieldOffset(8)]
        public long HistoricalContext;  // Logger use
        [FieldOffset(8)]
        public int Version;          // Event trace version (only used if the flag WNODE_FLAG.WNODE_FLAG_EVENT)
                                    // indicates that the wnode is a trace event
        [FieldOffset(12)]
        public int Linkage;          // Linkage field used by WMI
        /// <summary>
        /// CountLost, KernelHandle and TimeStamp share offset 16, so only one meaning is valid per
        /// record; in a 64-bit process KernelHandle covers all eight bytes.
        /// </summary>
        [FieldOffset(16)]
        public int CountLost;        // Number of times counter has been lost
        [FieldOffset(16)]
        public IntPtr KernelHandle;     // Kernel handle for data block
        [FieldOffset(16)]
        public long TimeStamp;          // Timestamp as returned in units of 100ns
                                    // since 1/1/1601
        [FieldOffset(24)]
        public Guid Guid;              // Guid for data block returned with results
        /// <summary>
        /// Guid spans 24 through 39, so ClientContext starts right after it.
        /// </summary>
        [FieldOffset(40)]
        public TIMER_RESOLUTION ClientContext;    // Clock Resolution (2.6+ only)
        [FieldOffset(44)]
        public WNODE_FLAG Flags;          // Flags (see WNODE_FLAG_xxx)
    }
}
