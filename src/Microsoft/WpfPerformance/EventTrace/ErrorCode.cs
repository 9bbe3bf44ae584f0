using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Microsoft.WpfPerformance.EventTrace
{
    /// <summary>
    /// The 32-bit Win32 error code the event trace functions return; it marshals as a plain ULONG.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ErrorCode
    {
        private int code;

        public static explicit operator ErrorCode(ERROR error)
        {
            ErrorCode ret;
            ret.code = (int)error;
            return ret;
        }

        public static bool operator ==(ErrorCode a, ErrorCode b)
        {
            return a.code == b.code;
        }

        public static bool operator !=(ErrorCode a, ErrorCode b)
        {
            return a.code != b.code;
        }

        public override bool Equals(object obj)
        {
            return obj is ErrorCode && ((ErrorCode)obj).code == code;
        }

        public override int GetHashCode()
        {
            return code;
        }

        /// <summary>
        /// Writes the system's message for this code, prefixed by context, to the trace output.
        /// </summary>
        public void OutputErrorMessage(string context)
        {
            Trace.WriteLine(String.Format("{0}: error {1}: {2}",
                context, code, new Win32Exception(code).Message));
        }
    }
}
