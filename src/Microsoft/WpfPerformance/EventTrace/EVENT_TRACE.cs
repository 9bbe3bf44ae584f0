using System;
using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// One event as delivered to the event callbacks; MofData points to MofLength bytes of event
    /// data owned by the native side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EVENT_TRACE
    {
        public EVENT_TRACE_HEADER Header;
        public uint InstanceId;
        public uint ParentInstanceId;
        public Guid ParentGuid;
        public IntPtr MofData;
        public uint MofLength;
        public uint ClientContext;
    }
}
