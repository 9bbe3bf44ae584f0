/*
 * Delegate signatures for the buffer and event callbacks that EVENT_TRACE_LOGFILE marshals as
 * function pointers.
 */
namespace Microsoft.WpfPerformance.EventTrace
{
    public delegate bool BufferCallback(ref EVENT_TRACE_LOGFILE logfile);

    public delegate void EventCallback(ref EVENT_TRACE eventTrace);

    public delegate void EventClassCallback(ref EVENT_TRACE eventTrace);
}
