/*
 * Numeric codes that mirror Windows event-tracing and Win32 values, so they can be compared with
 * native return codes and written into marshalled structs. EVENT_TRACE_FILE_MODE and
 * EVENT_TRACE_FLAG are bit flags meant to be OR-ed together, while the other enums hold single
 * values. EVENT_TRACE_TYPE is one byte wide and TRACE_LEVEL values fit in a byte, so both can sit
 * in EVENT_TRACE_HEADER_CLASS.
 */
using System;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// Names mirror Win32 system error codes, so an int returned by native code can be cast
    /// straight to this enum; a code not listed still casts, but has no name and ToString prints
    /// the number.
    /// </summary>
    public enum ERROR
    {
        SUCCESS = 0,
        PATH_NOT_FOUND = 3,
        ACCESS_DENIED = 5,
        INVALID_HANDLE = 6,
        NOT_ENOUGH_MEMORY = 8,
        INVALID_ACCESS = 12,
        INVALID_DATA = 13,
        OUTOFMEMORY = 14,
        BAD_LENGTH = 24,
        FILE_EXISTS = 80,
        CANNOT_MAKE = 82,
        INVALID_PARAMETER = 87,
        OPEN_FAILED = 110,
        BUFFER_OVERFLOW = 111,
        DISK_FULL = 112,
        CALL_NOT_IMPLEMENTED = 120,
        INSUFFICIENT_BUFFER = 122,
        INVALID_NAME = 123,
        ERROR_MOD_NOT_FOUND = 126,
        ERROR_PROC_NOT_FOUND = 127,
        PATH_BUSY = 148,
        BAD_ARGUMENTS = 160,
        BAD_PATHNAME = 161,
        BUSY = 170,
        ALREADY_EXISTS = 183,
        MORE_DATA = 234,
        CANCELLED = 1223,
        ERROR_INVALID_WINDOW_HANDLE = 1400,
        ERROR_INVALID_FILTER_PROC = 1427,
        NO_SYSTEM_RESOURCES = 1450,
        NONPAGED_SYSTEM_RESOURCES = 1451,
        PAGED_SYSTEM_RESOURCES = 1452,
        TIMEOUT = 1460,
        RESTART_APPLICATION = 1467,
        EVENTLOG_FILE_CORRUPT = 1500,
        EVENTLOG_CANT_START = 1501,
        LOG_FILE_FULL = 1502,
        EVENTLOG_FILE_CHANGED = 1503,
        INVALID_HANDLE_STATE = 1609,
        INVALID_TIME = 1901,
        WMI_GUID_NOT_FOUND = 4200,
        WMI_INSTANCE_NOT_FOUND = 4201,
        WMI_ITEMID_NOT_FOUND = 4202,
        WMI_TRY_AGAIN = 4203,
        WMI_DP_NOT_FOUND = 4204,
        WMI_ALREADY_ENABLED = 4205,
        WMI_GUID_DISCONNECTED = 4207,
        WMI_SERVER_UNAVAILABLE = 4208,
        WMI_DP_FAILED = 4209,
        WMI_INVALID_MOF = 4210,
        WMI_INVALID_REGINFO = 4211,
        WMI_ALREADY_DISABLED = 4212,
        WMI_READ_ONLY = 4213,
        WMI_SET_FAILURE = 4214,
    }

    /// <summary>
    /// Native code reads the numbers themselves, not the declaration order, so changing a value
    /// breaks the mapping to the control operation.
    /// </summary>
    public enum EVENT_TRACE_CONTROL
    {
        QUERY = 0,
        STOP = 1,
        UPDATE = 2,
        FLUSH = 3,
    }

    /// <summary>
    /// Bits combine with OR, for example SEQUENTIAL | REAL_TIME_MODE is 0x101; this type fills
    /// LogFileMode in both EVENT_TRACE_LOGFILE and EVENT_TRACE_PROPERTIES.
    /// </summary>
    [Flags]
    public enum EVENT_TRACE_FILE_MODE
    {
        NONE = 0x00000000,
        SEQUENTIAL = 0x00000001,
        CIRCULAR = 0x00000002,
        APPEND = 0x00000004,
        NEWFILE = 0x00000008,
        PREALLOCATE = 0x00000020,
        SECURE_MODE = 0x00000080,
        REAL_TIME_MODE = 0x00000100,
        DELAY_OPEN_FILE_MODE = 0x00000200,
        BUFFERING_MODE = 0x00000400,
        PRIVATE_LOGGER_MODE = 0x00000800,
        ADD_HEADER_MODE = 0x00001000,
        USE_KBYTES_FOR_SIZE = 0x00002000,
        USE_GLOBAL_SEQUENCE = 0x00004000,
        USE_LOCAL_SEQUENCE = 0x00008000,
        RELOG_MODE = 0x00010000,
        PRIVATE_IN_PROC = 0x00020000,
        USE_PAGED_MEMORY = 0x01000000,
    }

    [Flags]
    public enum EVENT_TRACE_FLAG
    {
        NONE = 0x00000000,
        PROCESS = 0x00000001,
        THREAD = 0x00000002,
        IMAGE_LOAD = 0x00000004,
        PROCESS_COUNTERS = 0x00000008,
        CSWITCH = 0x00000010,
        DPC = 0x00000020,
        INTERRUPT = 0x00000040,
        DISK_IO = 0x00000100,
        DISK_FILE_IO = 0x00000200,
        MEMORY_PAGE_FAULTS = 0x00001000,
        MEMORY_HARD_FAULTS = 0x00002000,
        NETWORK_TCPIP = 0x00010000,
        REGISTRY = 0x00020000,
        DBGPRINT = 0x00040000,
        SPLIT_IO = 0x00200000,
        /// <summary>
        /// VOLMGR has the same value as SPLIT_IO, so ToString on 0x00200000 yields only one of the
        /// two names and the enum cannot tell them apart.
        /// </summary>
        VOLMGR = 0x00200000,
        DRIVER = 0x00800000,
        PROFILE = 0x01000000,
        FILE_IO = 0x02000000,
        FILE_IO_INIT = 0x04000000,

        /// <summary>
        /// The WPF_ values reuse the low bits of the kernel flags above (WPF_DEBUGGING equals
        /// PROCESS, WPF_RESPONSE equals DPC), so a flag word means one set or the other depending
        /// on where it is sent.
        /// </summary>
        WPF_DEBUGGING = 0x00000001,
        WPF_PERFORMANCE = 0x00000002,
        WPF_STRESS = 0x00000004,
        WPF_SECURITY = 0x00000008,
        WPF_UIAUTOMATION = 0x00000010,
        WPF_RESPONSE = 0x00000020,
        WPF_TRACE = 0x00000040,
        WPF_PERTOOLSUPPORT = 0x00000080,
        /// <summary>
        /// Sets every bit except the sign bit: 0x7FFFFFFF is int.MaxValue.
        /// </summary>
        WPF_ALL = 0x7FFFFFFF,

        /// <summary>
        /// 0x80000000 is above int.MaxValue, so the unchecked cast is needed to compile; the stored
        /// value is int.MinValue, -2147483648.
        /// </summary>
        EXTENSION = unchecked((int)0x80000000),
        FORWARD_WMI = 0x40000000,
        ENABLE_RESERVE = 0x20000000,
    }

    /// <summary>
    /// Backed by sbyte so it takes exactly one byte in EVENT_TRACE_HEADER_CLASS; every value here
    /// lies between 0 and 85, inside the sbyte range.
    /// </summary>
    public enum EVENT_TRACE_TYPE : sbyte
    {
        INFO = 0,
        START = 1,
        END = 2,
        DC_START = 3,
        DC_END = 4,
        EXTENSION = 5,
        REPLY = 6,
        DEQUEUE = 7,
        CHECKPOINT = 8,
        RESERVED9 = 9,

        LOAD = 10,

        /// <summary>
        /// From 10 upward, values repeat across groups: LOAD, IO_READ, MM_TF, SEND, GUIDMAP,
        /// REGCREATE and CONFIG_CPU are all 10, so a type value has meaning only together with the
        /// event class it came from.
        /// </summary>
        IO_READ = 10,
        IO_WRITE = 11,
        IO_READ_INIT = 12,
        IO_WRITE_INIT = 13,
        IO_FLUSH = 14,
        IO_FLUSH_INIT = 15,

        MM_TF = 10,
        MM_DZF = 11,
        MM_COW = 12,
        MM_GPF = 13,
        MM_HPF = 14,
        MM_AV = 15,

        SEND = 10,
        RECEIVE = 11,
        CONNECT = 12,
        DISCONNECT = 13,
        RETRANSMIT = 14,
        ACCEPT = 15,
        RECONNECT = 16,
        CONNFAIL = 17,
        COPY_TCP = 18,
        COPY_ARP = 19,
        ACKFULL = 20,
        ACKPART = 21,
        ACKDUP = 22,

        GUIDMAP = 10,
        CONFIG = 11,
        SIDINFO = 12,
        SECURITY = 13,

        REGCREATE = 10,
        REGOPEN = 11,
        REGDELETE = 12,
        REGQUERY = 13,
        REGSETVALUE = 14,
        REGDELETEVALUE = 15,
        REGQUERYVALUE = 16,
        REGENUMERATEKEY = 17,
        REGENUMERATEVALUEKEY = 18,
        REGQUERYMULTIPLEVALUE = 19,
        REGSETINFORMATION = 20,
        REGFLUSH = 21,
        REGKCBDMP = 22,

        CONFIG_CPU = 10,
        CONFIG_PHYSICALDISK = 11,
        CONFIG_LOGICALDISK = 12,
        CONFIG_NIC = 13,
        CONFIG_VIDEO = 14,
        CONFIG_SERVICES = 15,
        CONFIG_POWER = 16,
        CONFIG_NETINFO = 17,
        CONFIG_IRQ = 21,
        CONFIG_PNP = 22,
        CONFIG_IDECHANNEL = 23,

        CSWITCH = 36,

        UCE_BASE = 50,
        UCE_BITMAP_START = 56,
        UCE_BITMAP_END = 57,
        UCE_RECTANGLE_START = 58,
        UCE_RECTANGLE_END = 59,
        UCE_GEOMETRY_START = 60,
        UCE_GEOMETRY_END = 61,
        UCE_IMAGE_START = 62,
        UCE_IMAGE_END = 63,
        UCE_GLYPHRUN_START = 64,
        UCE_GLYPHRUN_END = 65,
        UCE_GLASS_START = 66,
        UCE_GLASS_END = 67,
        UCE_BEGINLAYER_START = 68,
        UCE_BEGINLAYER_END = 69,
        UCE_ENDLAYER_START = 70,
        UCE_ENDLAYER_END = 71,
        UCE_MESH2D_START = 72,
        UCE_MESH2D_END = 73,
        UCE_SCENE3D_START = 74,
        UCE_SCENE3D_END = 75,
        UCE_SURFACE_START = 76,
        UCE_SURFACE_END = 77,
        UCE_CLIPPEDBITMAP_START = 78,
        UCE_CLIPPEDBITMAP_END = 79,
        UCE_FLIPCHAIN_SET_PRESENT_PARAMETERS = 80,
        UCE_FLIPCHAIN_SOURCE_FRAME_CHANGE = 81,
        UCE_FLIPCHAIN_BUFFER = 82,
        /// <summary>
        /// 82 is followed by 84; no member has the value 83.
        /// </summary>
        UCE_WINDOWNODE_DX_UPDATE_PENDING = 84,
        UCE_WINDOWNODE_DX_UPDATE_COMPLETE = 85,
    }

    public enum TIMER_RESOLUTION
    {
        DEFAULT = 0,
        PERFORMANCE = 1,
        SYSTEM = 2,
        CPU = 3,
    }

    /// <summary>
    /// Lower numbers are more severe, from FATAL at 1 to VERBOSE at 5; the values fit the byte
    /// Level field of EVENT_TRACE_HEADER_CLASS.
    /// </summary>
    public enum TRACE_LEVEL
    {
        NONE = 0,
        FATAL = 1,
        ERROR = 2,
        WARNING = 3,
        INFORMATION = 4,
        VERBOSE = 5,
        RESERVED6 = 6,
        RESERVED7 = 7,
        RESERVED8 = 8,
        RESERVED9 = 9,
    }
}
