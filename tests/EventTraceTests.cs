/*
 * Exercises the managed event-tracing wrappers against live trace sessions. Each test starts
 * uniquely named sessions through StartTrace, drives ControlTrace, QueryAllTraces, callback
 * registration or a real-time consumer, and stops its sessions in a finally block. Props builds
 * the properties block that every call shares: the unmanaged buffer size, plus name offsets
 * pointing at the struct's own inline LoggerName and LogFileName fields. Start asserts success and
 * returns the handle, and Query reads a session back by handle. Stop ignores its result, so
 * stopping a session twice, as some tests do, cannot fail a test.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WpfPerformance.EventTrace;
using Xunit;
using FILETIME = Microsoft.WpfPerformance.EventTrace.FILETIME;

public class EventTraceTests
{
	/// <summary>
	/// The expected result of every call that must succeed, typed as ErrorCode so it compares
	/// directly with what the wrappers return.
	/// </summary>
	static readonly ErrorCode Success = (ErrorCode)ERROR.SUCCESS;
	/// <summary>
	/// Byte offset of the inline LoggerName field in the marshalled struct; Props stores it in
	/// LoggerNameOffset so a name written there is found where the struct itself holds it.
	/// </summary>
	static readonly int LoggerNameAt = (int)Marshal.OffsetOf(typeof(EVENT_TRACE_PROPERTIES), "LoggerName");
	static readonly int LogFileNameAt = (int)Marshal.OffsetOf(typeof(EVENT_TRACE_PROPERTIES), "LogFileName");

	/// <summary>
	/// With a null logFile, LogFileNameOffset keeps its default of 0 and no file name is set; the
	/// tests use this both for real-time sessions and for control calls that carry no file.
	/// </summary>
	static EVENT_TRACE_PROPERTIES Props(string logFile)
	{
		var p = new EVENT_TRACE_PROPERTIES();
		p.Wnode.BufferSize = EVENT_TRACE_PROPERTIES.UnmanagedSize;
		p.LoggerNameOffset = LoggerNameAt;
		if (logFile != null)
		{
			p.LogFileNameOffset = LogFileNameAt;
			p.LogFileName = logFile;
		}
		return p;
	}

	/// <summary>
	/// The 32 hex digits of the "N" format keep names unique across tests and runs, so no two
	/// sessions share a name.
	/// </summary>
	static string NewName() { return "EtTest" + Guid.NewGuid().ToString("N"); }

	static long Start(string name, string logFile)
	{
		long handle;
		var p = Props(logFile);
		Assert.Equal(Success, UnsafeEventTrace.StartTrace(out handle, name, ref p));
		return handle;
	}

	static void Stop(string name)
	{
		var p = Props(null);
		// Stops by name with handle 0 and discards the result, so a session that was already
		// stopped does not fail the test.
		UnsafeEventTrace.ControlTrace(0, name, ref p, EVENT_TRACE_CONTROL.STOP);
	}

	static EVENT_TRACE_PROPERTIES Query(long handle)
	{
		var p = Props(null);
		Assert.Equal(Success, UnsafeEventTrace.ControlTrace(handle, null, ref p, EVENT_TRACE_CONTROL.QUERY));
		return p;
	}

	[Fact]
	public void ControlTrace_Query_ReadsNamesAtTheOffsetsAndNullForZeroFileOffset()
	{
		// withFile logs to a file and realTime has no file, so the two sessions cover both cases
		// of LogFileName.
		string withFile = NewName(), realTime = NewName();
		long h1 = Start(withFile, "/tmp/query.etl"), h2 = Start(realTime, null);
		try
		{
			// Offsets away from the inline fields: the names can only come from the offsets.
			var p = Props(null);
			// With the offsets moved 200 bytes past the inline fields, a wrapper that only read
			// those fields back would return the wrong names.
			p.LoggerNameOffset = LoggerNameAt + 200;
			p.LogFileNameOffset = LogFileNameAt + 200;
			Assert.Equal(Success, UnsafeEventTrace.ControlTrace(h1, null, ref p, EVENT_TRACE_CONTROL.QUERY));
			Assert.Equal(withFile, p.LoggerName);
			Assert.Equal("/tmp/query.etl", p.LogFileName);

			// A stale file name is set but its offset is cleared; LogFileName then coming back
			// null shows that a zero offset means no file, not the old value.
			var q = Props("stale.etl");
			q.LogFileNameOffset = 0;
			// Queried by name with handle 0; the wrapper must then report the session's handle in
			// Wnode.HistoricalContext, equal to what StartTrace returned.
			Assert.Equal(Success, UnsafeEventTrace.ControlTrace(0, realTime, ref q, EVENT_TRACE_CONTROL.QUERY));
			Assert.Equal(realTime, q.LoggerName);
			Assert.Null(q.LogFileName);
			Assert.Equal(h2, q.Wnode.HistoricalContext);
		}
		finally { Stop(withFile); Stop(realTime); }
	}

	[Fact]
	public void ControlTrace_Update_SendsTheLogFileOnlyWhenItChanged()
	{
		string name = NewName();
		long handle = Start(name, "/tmp/Update.etl");
		try
		{
			// The same name in other case is dropped, so the session keeps its own spelling.
			var p = Props("/TMP/UPDATE.ETL");
			// FlushTimer travels with the update, so the update as a whole must succeed even
			// though its file name is ignored.
			p.FlushTimer = 9;
			Assert.Equal(Success, UnsafeEventTrace.ControlTrace(handle, null, ref p, EVENT_TRACE_CONTROL.UPDATE));
			Assert.Equal(9, p.FlushTimer);
			Assert.Equal("/tmp/Update.etl", Query(handle).LogFileName);

			// A truly different path is sent and becomes the session's file, while the FlushTimer
			// of 9 from the earlier update is kept.
			p = Props("/tmp/other.etl");
			Assert.Equal(Success, UnsafeEventTrace.ControlTrace(handle, null, ref p, EVENT_TRACE_CONTROL.UPDATE));
			Assert.Equal("/tmp/other.etl", Query(handle).LogFileName);
			Assert.Equal(9, Query(handle).FlushTimer);
		}
		finally { Stop(name); }
	}

	/// <summary>
	/// Collects everything written to System.Diagnostics.Trace so the test can search the
	/// diagnostic text.
	/// </summary>
	class Capture : TraceListener
	{
		public readonly StringBuilder Text = new StringBuilder();
		public override void Write(string message) { Text.Append(message); }
		public override void WriteLine(string message) { Text.AppendLine(message); }
	}

	[Fact]
	public void ControlTrace_UpdateOfUnknownSession_ReportsTheFailedQueryAndTheError()
	{
		var capture = new Capture();
		// Trace.Listeners is process-wide, so the listener is removed in finally to keep later
		// tests from feeding it.
		Trace.Listeners.Add(capture);
		try
		{
			var p = Props("/tmp/none.etl");
			// An unknown name with handle 0 must fail with WMI_INSTANCE_NOT_FOUND, and the trace
			// text must show the HasLogFileChanged-to-QueryTrace call chain together with 4201.
			ErrorCode err = UnsafeEventTrace.ControlTrace(0, NewName(), ref p, EVENT_TRACE_CONTROL.UPDATE);
			Assert.Equal((ErrorCode)ERROR.WMI_INSTANCE_NOT_FOUND, err);
			string text = capture.Text.ToString();
			Assert.Contains("UnsafeEventTrace.HasLogFileChanged->UnsafeEventTrace.QueryTrace", text);
			Assert.Contains("4201", text);
		}
		finally { Trace.Listeners.Remove(capture); }
	}

	[Fact]
	public void QueryAllTraces_ListsTheRunningSessions()
	{
		string a = NewName(), b = NewName();
		Start(a, "/tmp/all.etl");
		Start(b, null);
		EVENT_TRACE_PROPERTIES[] all;
		try
		{
			Assert.Equal(Success, UnsafeEventTrace.QueryAllTraces(out all));
			// Single also proves that each session is listed exactly once.
			Assert.Equal("/tmp/all.etl", all.Single(x => x.LoggerName == a).LogFileName);
			Assert.Null(all.Single(x => x.LoggerName == b).LogFileName);
			// Stopped mid-test to show the list shrinks; the second Stop in finally is harmless
			// because Stop ignores its result.
			Stop(a);
			Assert.Equal(Success, UnsafeEventTrace.QueryAllTraces(out all));
			Assert.DoesNotContain(all, x => x.LoggerName == a);
		}
		finally { Stop(a); Stop(b); }
	}

	/// <summary>
	/// NoInlining keeps the delegate's only local reference in this frame, which ends on return, so
	/// afterwards only the wrapper can keep the delegate alive.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static WeakReference SetCallback(Guid eventClass)
	{
		// A capturing lambda, so that the compiler does not cache the delegate in a static field.
		int events = 0;
		EventClassCallback callback = (ref EVENT_TRACE e) => { events++; };
		Assert.Equal(Success, UnsafeEventTrace.SetTraceCallback(eventClass, callback));
		return new WeakReference(callback);
	}

	[Fact]
	public void SetTraceCallback_KeepsTheDelegateUntilRemoved()
	{
		Guid eventClass = Guid.NewGuid();
		WeakReference callback = SetCallback(eventClass);
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// Surviving a full collection with finalizers run proves that SetTraceCallback holds a
		// strong reference; RemoveTraceCallback then releases it.
		Assert.True(callback.IsAlive);
		Assert.Equal(Success, UnsafeEventTrace.RemoveTraceCallback(eventClass));
	}

	[Fact]
	public void EnableThenOpenProcessAndCloseARealTimeSession()
	{
		string name = NewName();
		long handle = Start(name, null);
		try
		{
			Guid provider = Guid.NewGuid();
			// A freshly made provider GUID is enabled at verbose level with the WPF_TRACE flag on
			// the session handle.
			Assert.Equal(Success, UnsafeEventTrace.EnableTrace(true, EVENT_TRACE_FLAG.WPF_TRACE, TRACE_LEVEL.VERBOSE, ref provider, handle));
			var logfile = new EVENT_TRACE_LOGFILE();
			logfile.LoggerName = name;
			// Real-time mode together with LoggerName makes the consumer attach to the live
			// session instead of a file.
			logfile.LogFileMode = EVENT_TRACE_FILE_MODE.REAL_TIME_MODE;
			logfile.EventCallback = (ref EVENT_TRACE e) => { };
			long consumer = UnsafeEventTrace.OpenTrace(ref logfile);
			// OpenTrace reports failure through INVALID_HANDLE_VALUE rather than through an error
			// code.
			Assert.NotEqual(UnsafeEventTrace.INVALID_HANDLE_VALUE, consumer);
			// One handle, a count of 1, and zeroed FILETIMEs for the start and end time.
			Assert.Equal(Success, UnsafeEventTrace.ProcessTrace(new[] { consumer }, 1, new FILETIME(), new FILETIME()));
			Assert.Equal(Success, UnsafeEventTrace.CloseTrace(consumer));
		}
		finally { Stop(name); }
	}
}
