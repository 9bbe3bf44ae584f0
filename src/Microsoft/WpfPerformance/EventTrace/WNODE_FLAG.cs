namespace Microsoft.WpfPerformance.EventTrace
{
    using global::System;

    ///////////////////////////////////////////////////////////////////////////
    // See the structure definition in wmistr.h
    // There is no definition outside of ntddk.h.
    [Flags]
    public enum WNODE_FLAG
    {
        /// <summary>
        /// Values are single bits, so a header's Flags may combine several with bitwise OR; test
        /// one with a mask, not with equality.
        /// </summary>
        ALL_DATA = 0x00000001,            // set for data blocks
        SINGLE_INSTANCE = 0x00000002,     // set if instance names are specified
        SINGLE_ITEM = 0x00000004,         // set if this is a single item request
        EVENT_ITEM = 0x00000008,          // set if this is an event. The Guid in
                                          // wnode header indicates the type of event
        FIXED_INSTANCE_SIZE = 0x00000010, // Fixed instance size
        TOO_SMALL = 0x00000020,           // Buffer Too Small
        INSTANCES_SAME = 0x00000040,      // All instance names are the same
        STATIC_INSTANCE_NAMES = 0x00000080, // Static instances names used
        INTERNAL = 0x00000100,            // Used internally by WMI
        USE_TIMESTAMP = 0x00000200,       // timestamp is filled in by WMI
        PERSIST_EVENT = 0x00000400,       // used with USE_TIMESTAMP to persist event
        /// <summary>
        /// Values skip 0x800 and 0x1000, so those bits carry no name here and show up only as raw
        /// numbers.
        /// </summary>
        EVENT_REFERENCE = 0x00002000,     // Used to specify that this is a reference
                                          // to a trace event
        ANSI_INSTANCENAMES = 0x00004000,  // Names are ANSI strings. Offset to name
                                          // has an ANSI string
        METHOD_ITEM = 0x00008000,         // Wnode contains Method call(s)
        PDO_INSTANCE_NAMES = 0x00010000,  // Instance names specify a PDO, data
                                          // providers should register for PnPEvents
        TRACED_GUID = 0x00020000,         // GUID refers to a set of kernel trace
                                          // events
        LOG_WNODE = 0x00040000,           // Request to circular log WNODE session
                                          // must be set
        USE_GUID_PTR = 0x00080000,        // Guid field points to caller allocated
                                          // memory
        USE_MOF_PTR = 0x00100000,         // MOF data are dereferenced from mof pointers
        /// <summary>
        /// All named bits sit below 0x01000000, leaving the top byte free for SEVERITY_MASK.
        /// </summary>
        NO_HEADER = 0x00200000,           // Trace messages have no headers

        //
        // Note: these must stay as the last values in order for the
        // MAX_KERNEL_TRACE_EVENTS macro to work.
        //
        SEVERITY_MASK = unchecked((int)0xff000000)  // severity for event tracing

        //
        // Note that the ntmodem callback defines high bit to indicate
        // a fatal error. If WMI wants to use a bit in this range, it
        // must be coordinated with the callback
        //
    };
}
