namespace Microsoft.WpfPerformance.EventTrace
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines "unsafe" methods for reading and writing ETW data. The name is 
    /// meant to distinguish these from the "safe" Avtrace methods, which 
    /// actually do not add any memory safety.
    /// </summary>
    public static class UnsafeEventTrace
    {
        #region Constants

        /// <summary>
        /// Invalid handle returned from trace handle methods.
        /// </summary>
        public const long INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Maximum number of simultaneous trace sessions.
        /// </summary>
        internal const int MaxTraceSessions = 64;

        #endregion

        #region Static fields

        /// <summary>
        /// Empty instance of EVENT_TRACE_PROPERTIES.
        /// </summary>
        private static EVENT_TRACE_PROPERTIES EmptyProperties;

        /// <summary>
        /// Dictionary of callback objects.
        /// </summary>
        private static Dictionary<Guid, EventClassCallback> EventClassCallbacks;
        #endregion

        #region DllImports

        /// <summary>
        /// Creates a new trace session.
        /// </summary>
        /// <param name="traceHandle">Out. Pointer to an TRACEHANDLE data type. 
        /// After StartTrace, traceHandle is controller trace handle corresponding 
        /// to the instanceName instance.
        /// </param>
        /// <param name="instanceName">
        /// String that defines the instance name of the new tracing session.
        /// </param>
        /// <param name="properties">
        /// Pointer to an EVENT_TRACE_PROPERTIES structure. Upon the first 
        /// function call, the calling process provides one EVENT_TRACE_PROPERTIES 
        /// structure that is filled with the information describing the buffering 
        /// mechanism for the session and the identification of the event tracing 
        /// providers to enable or disable.
        /// </param>
        /// <returns>
        /// Returns (ERRORCODE)ERROR_SUCCESS if the trace session was created.
        /// Returns GetLastError if it failed.
        /// </returns>
        [DllImport("Advapi32.dll", EntryPoint="StartTraceW", CharSet=CharSet.Unicode)]
        public static extern ErrorCode StartTrace(
            out long traceHandle, 
            string instanceName, 
            ref EVENT_TRACE_PROPERTIES properties);

        /// <summary>
        /// P/Invoke for ControlTrace. Not meant for use outside this class. 
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint="ControlTraceW", CharSet=CharSet.Unicode)]
        private static extern ErrorCode ControlTrace(
            long traceHandle,
            string instanceName,
            IntPtr properties,
            EVENT_TRACE_CONTROL controlCode);

        /// <summary>
        /// Gets a pointer to the session handle corresponding to the data 
        /// stream used by an aggregated event tracing provider.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet=CharSet.Unicode)]
        public static extern long GetTraceLoggerHandle(
            ref EVENT_TRACE_PROPERTIES properties);

        /// <summary>
        /// Gets a pointer to the flags corresponding to the events being 
        /// collected by a logger session.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern EVENT_TRACE_FLAG GetTraceEnableFlags(
            long traceHandle);

        /// <summary>
        /// Gets a pointer to the enable level corresponding to the data stream 
        /// used by an aggregated event tracing provider.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern TRACE_LEVEL GetTraceEnableLevel(
            long traceHandle);

        /// <summary>
        /// P/Invoke method. Not meant for direct use outside this class.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint="QueryAllTracesW", CharSet=CharSet.Unicode)]
        private static extern ErrorCode QueryAllTraces(
            IntPtr[] propertyArray, 
            int propertyArrayCount, 
            out int loggerCount);

        /// <summary>
        /// Starts or stops delivery from the provider identified by controlGuid to the session
        /// behind traceHandle, at the given flags and level.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern ErrorCode EnableTrace(
            bool enable, 
            EVENT_TRACE_FLAG enableFlag, 
            TRACE_LEVEL enableLevel, 
            ref Guid controlGuid, 
            long traceHandle);

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE on failure; SetLastError is set so the cause can be read
        /// with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint="OpenTraceW", CharSet=CharSet.Unicode, SetLastError=true)]
        public static extern long OpenTrace(
            ref EVENT_TRACE_LOGFILE logfile);

        [DllImport("Advapi32.dll")]
        public static extern ErrorCode CloseTrace(
            long traceHandle);

        /// <summary>
        /// Blocks while delivering events from every handle in handleArray to the registered
        /// callbacks; handleCount must match the number of opened handles passed.
        /// </summary>
        [DllImport("Advapi32.dll")]
        public static extern ErrorCode ProcessTrace(
            long[] handleArray, 
            int handleCount, 
            FILETIME startTime, 
            FILETIME endTime);
        /// <summary>
        /// The delegate passed here is handed to native code, which keeps calling it after this
        /// returns, so it must stay referenced from managed code.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern ErrorCode SetTraceCallback(
            ref Guid eventClassGuid, 
            EventClassCallback eventCallback);

        /// <summary>
        /// Unregisters the native callback for eventClassGuid.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern ErrorCode RemoveTraceCallback(
            ref Guid eventClassGuid);

        #endregion

        #region Static constructor

        /// <summary>
        /// Every properties buffer this class allocates is copied from EmptyProperties, so its
        /// BufferSize decides how much room native code may use for the fixed structure plus the
        /// logger and log file name strings written after it.
        /// </summary>
        static UnsafeEventTrace()
        {
            EmptyProperties = new EVENT_TRACE_PROPERTIES();
            EventClassCallbacks = new Dictionary<Guid, EventClassCallback>();
            EmptyProperties.Wnode.BufferSize = EVENT_TRACE_PROPERTIES.UnmanagedSize;
        }

        #endregion

        #region Public static method

        /// <summary>
        /// Copies properties to native memory, runs the control call, and reads the updated
        /// structure back into properties. The native block is always freed, even if the call or
        /// the copy back throws.
        /// </summary>
        public static ErrorCode ControlTrace(
            long traceHandle,
            string instanceName,
            ref EVENT_TRACE_PROPERTIES properties,
            EVENT_TRACE_CONTROL controlCode)
        {
            // For UPDATE, the log file name is dropped when it matches the session's current file,
            // so an unchanged name is not sent back to the session.
            IntPtr mem = CopyPropertiesToIntPtr(
                traceHandle, 
                instanceName,
                properties,
                controlCode == EVENT_TRACE_CONTROL.UPDATE);
            try
            {
                ErrorCode ret = ControlTrace(
                    traceHandle,
                    instanceName,
                    mem,
                    controlCode);
                CopyIntPtrToProperties(mem, out properties);
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        /// <summary>
        /// Queries the properties of all event tracing sessions for the specified sessions.
        /// </summary>
        public static ErrorCode QueryAllTraces(
            out EVENT_TRACE_PROPERTIES[] propertiesArray)
        {
            // A fixed buffer is allocated for MaxTraceSessions sessions; sessions beyond that
            // count are not returned.
            IntPtr[] mem = new IntPtr[MaxTraceSessions];
            int loggerCount;
            ErrorCode ret;

            for (int j=0; j<MaxTraceSessions; ++j)
            {
                mem[j] = CopyValueToIntPtr(EmptyProperties);
            }
            // Each slot must already hold a properties block with BufferSize set so native code
            // knows how much it may fill.
            ret = QueryAllTraces(mem, MaxTraceSessions, out loggerCount);
            // loggerCount is used as given to size the result, so it must not exceed
            // MaxTraceSessions.
            propertiesArray = new EVENT_TRACE_PROPERTIES[loggerCount];
            for (int j=0; j<loggerCount; ++j)
            {
                CopyIntPtrToProperties(mem[j], out propertiesArray[j]);
            }
            // All MaxTraceSessions blocks are freed, not just the loggerCount that were read. If
            // an earlier step throws, they are not freed.
            for (int j=0; j<MaxTraceSessions; ++j)
            {
                Marshal.FreeHGlobal(mem[j]);
            }
            return ret;
        }

        /// <summary>
        /// Registers a callback routine for guid-based event trace data.
        /// </summary>
        /// <param name="eventClassGuid">
        /// Reference to the GUID that identifies a group of events.
        /// </param>
        /// <param name="eventCallback">
        /// Pointer to a Event class callback routine for guid-based event trace data.
        /// </param>
        public static ErrorCode SetTraceCallback(
            Guid eventClassGuid,
            EventClassCallback eventCallback)
        {
            // Keeping the delegate in this static dictionary stops the garbage collector from
            // collecting it while native code still holds its pointer.
            EventClassCallbacks[eventClassGuid] = eventCallback;
            return SetTraceCallback(ref eventClassGuid, eventCallback);
        }

        /// <summary>
        /// Removes a callback routine.
        /// </summary>
        /// <param name="eventClassGuid">
        /// Reference to the GUID that identifies a group of events.
        /// </param>
        public static ErrorCode RemoveTraceCallback(
            Guid eventClassGuid)
        {
            // Native code lets go of the delegate first. The key is kept with a null value rather
            // than removed, so a later lookup for this GUID finds null and does not throw.
            ErrorCode ret = RemoveTraceCallback(ref eventClassGuid);
            EventClassCallbacks[eventClassGuid] = null;
            return ret;
        }
        #endregion

        #region Internal static method
        /// <summary>
        /// Reports whether newProps names a different log file than the running session. Names are
        /// compared ignoring case, and a zero offset counts as no file.
        /// </summary>
        internal static bool HasLogFileChanged(
            long traceHandle,
            string instanceName,
            ref EVENT_TRACE_PROPERTIES newProps)
        {
            EVENT_TRACE_PROPERTIES current = EmptyProperties;
            ErrorCode err;
            string currentFile, newFile;

            err = ControlTrace(
                traceHandle,
                instanceName,
                ref current,
                EVENT_TRACE_CONTROL.QUERY);
            if (err != (ErrorCode)ERROR.SUCCESS)
            {
                err.OutputErrorMessage(
                    "UnsafeEventTrace.HasLogFileChanged->UnsafeEventTrace.QueryTrace");
                // If the current session cannot be queried, a change is assumed, so the new name
                // is still sent.
                return true;
            }
            currentFile = (current.LogFileNameOffset == 0) ?
                null : current.LogFileName;
            newFile = (newProps.LogFileNameOffset == 0) ?
                null : newProps.LogFileName;
            return !String.Equals(currentFile, newFile, 
                                  StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Helpers for marshaling data to and from native memory

        /// <summary>
        /// Copies the specified value to heap memory and returns a pointer 
        /// to the memory.
        /// </summary>
        /// <param name="value">
        /// The value to copy into unmanaged memory.
        /// </param>
        /// <returns>
        /// A pointer to unmanaged memory containing the input value. The 
        /// caller is responsible for deallocating this memory using FreeHGlobal.
        /// </returns>
        internal static IntPtr CopyValueToIntPtr(object value)
        {
            // The caller owns the returned block and must free it with FreeHGlobal. If marshaling
            // fails, the block is freed here before the exception is rethrown.
            IntPtr ret = Marshal.AllocHGlobal(Marshal.SizeOf(value.GetType()));
            try
            {
                // The true argument frees whatever the block already points to before writing,
                // even though the block was just allocated.
                Marshal.StructureToPtr(value, ret, true);
            }
            catch
            {
                Marshal.FreeHGlobal(ret);
                throw;
            }
            return ret;
        }

        private static IntPtr CopyPropertiesToIntPtr(
            long traceHandle,
            string instanceName,
            EVENT_TRACE_PROPERTIES properties,
            bool isUpdate)
        {
            // If this is an UPDATE, we want to remove the log file name offset
            // (meaning the caller didn't specify), if the log file name hasn't 
            // changed.
            if (isUpdate && 
                !HasLogFileChanged(traceHandle, instanceName, ref properties))
            {
                // A zero offset tells the native call that no log file name was given.
                properties.LogFileNameOffset = 0;
            }

            if (properties.LogFileNameOffset == 0)
            {
                properties.LogFileName = null;
            }
            return CopyValueToIntPtr(properties);
        }

        /// <summary>
        /// Not called in this class.
        /// </summary>
        private static IntPtr CopyPropertiesToIntPtr(
            EVENT_TRACE_PROPERTIES properties)
        {
            if (properties.LogFileNameOffset == 0)
            {
                properties.LogFileName = null;
            }
            return CopyValueToIntPtr(properties);
        }

        /// <summary>
        /// Copies the value in unmanaged memory to a managed value.
        /// </summary>
        internal static void CopyIntPtrToValue<T>(
            IntPtr value, out T dup) where T : struct
        {
            dup = (T)Marshal.PtrToStructure(value, typeof(T));
        }

        private static void CopyIntPtrToProperties(
            IntPtr value, out EVENT_TRACE_PROPERTIES properties)
        {
            CopyIntPtrToValue(value, out properties);
            // The string offsets are byte offsets from the start of the native block, so they are
            // added to the raw address, e.g. block 0x1000 plus offset 0x78 gives 0x1078.
            Int64 memAddr = (Int64)value;
            properties.LoggerName = Marshal.PtrToStringUni(
                new IntPtr(memAddr + properties.LoggerNameOffset));
            // A zero LogFileNameOffset means no file name, so LogFileName becomes null rather than
            // text read from the block's start.
            if (properties.LogFileNameOffset != 0)
            {
                properties.LogFileName = Marshal.PtrToStringUni(
                    new IntPtr(memAddr + properties.LogFileNameOffset));
            }
            else
            {
                properties.LogFileName = null;
            }
        }
        #endregion
    }
}
