/*
 * Checks the diagnostic tooling: wPrintf level switches that gate trace output to standard error,
 * nested GBMess timing scopes that print or hand off one report per tree, deferred disposal on an
 * idle dispatcher, the command dump file, the stopwatch and meter-scale helpers, and the
 * wait-cursor watcher. Output is captured in one of two ways: by swapping Console.Error in
 * CaptureStdErr, or, for text written straight to descriptor 2, by pointing that descriptor at a
 * temp file with libc dup/dup2. Levels switches debug users on for a using block and afterwards
 * restores the state Set_wPrintf_Level returned. The GBMess facts depend on each scope tree being
 * closed so that the next one starts fresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Braveren.AppFramework;
using Xunit;

public class DiagnosticsTests
{
    /// <summary>
    /// Switches the given user/levels on and, on Dispose, back to what they were.
    /// </summary>
    internal sealed class Levels : IDisposable
    {
        /// <summary>
        /// One entry per switched pair: the user, the level, and the earlier on/off state returned
        /// by Set_wPrintf_Level.
        /// </summary>
        readonly List<Tuple<uint, uint, bool>> _old = new List<Tuple<uint, uint, bool>>();
        public Levels(params DebugUser.UL[] uls)
        {
            foreach (var ul in uls)
                _old.Add(Tuple.Create((uint)ul.user, (uint)ul.level, ResDebug.Set_wPrintf_Level(ul.user, ul.level, true)));
        }
        public void Dispose()
        {
            foreach (var o in _old)
                ResDebug.Set_wPrintf_Level(o.Item1, o.Item2, o.Item3);
        }
    }

    /// <summary>
    /// Console.Error is replaced only for the call. The finally restores the old writer even if the
    /// action throws, and the captured text is returned afterwards.
    /// </summary>
    internal static string CaptureStdErr(Action action)
    {
        TextWriter old = Console.Error;
        var sw = new StringWriter();
        Console.SetError(sw);
        try { action(); }
        finally { Console.SetError(old); }
        return sw.ToString();
    }

    /// <summary>
    /// Probe's switch is expected to be off when the fact starts.
    /// </summary>
    static readonly DebugUser.UL Probe = new DebugUser.UL(900, 5);

    [Fact]
    public void WPrintfSwitches_GateTheTraceOutput()
    {
        Assert.False(ResDebug.Is_wPrintf_User_Level_Active(Probe));
        string off = CaptureStdErr(() =>
        {
            DebugLog.Trace(Probe, "hidden {0}\n", 1);
            ResDebug.wPrintf(Probe, "hidden\n");
        });
        Assert.Equal("", off);

        // Switched on only inside this try, and the finally switches it off again.
        ResDebug.Set_wPrintf_Level(900, 5, true);
        try
        {
            string on = CaptureStdErr(() =>
            {
                // Trace writes the formatted text as given and Traceln appends a newline. Traceln
                // without arguments keeps braces literal. bd at level 4 is not switched on and
                // adds nothing.
                DebugLog.Trace(Probe, "a={0} b={1}|", 1, "x");
                DebugLog.Traceln(900, 5, "n={0}", 2);
                DebugLog.Traceln(900, 5, "literal {braces}");
                ResDebug.wPrintfEx(900, 5, "ex|");
                ResDebug.bd(900, 4, "other level|");
            });
            Assert.Equal("a=1 b=x|n=2\nliteral {braces}\nex|", on);
        }
        finally
        {
            ResDebug.Set_wPrintf_Level(900, 5, false);
        }
    }

    /// <summary>
    /// A debug user level from the framework's perf set, switched on here only inside Levels
    /// blocks.
    /// </summary>
    static readonly DebugUser.UL Scope = DebugUser.Perf.Misc.OpenEditor;

    /// <summary>
    /// Keeps only table lines containing '|' and splits each one into trimmed cells.
    /// </summary>
    static List<string[]> Rows(string report)
    {
        return report.Split('\n').Where(l => l.Contains("|")).Select(l => l.Split('|').Select(c => c.Trim()).ToArray()).ToList();
    }

    [Fact]
    public void GBMess_NestedScopesPrintOneReportInStartOrder()
    {
        string err = CaptureStdErr(() =>
        {
            // Levels is created first and disposed last, so Scope is still on when the outer
            // GBMess disposes and prints the report.
            using (new Levels(Scope))
            using (new GBMess(Scope, "outer"))
            {
                using (new GBMess(Scope, "first")) { Thread.Sleep(5); }
                using (new GBMess(Scope, "second"))
                using (new GBMess(Scope, "inner")) { Thread.Sleep(5); }
            }
        });
        // The first line is the column header. Each remaining row reads depth | total | name.
        Assert.StartsWith("Dep----Total-----Func", err);
        var rows = Rows(err.Substring(err.IndexOf('\n') + 1));
        Assert.Equal(new[] { "0 outer", "1 first", "1 second", "2 inner" }, rows.Select(r => r[0] + " " + r[2]));
        double outer = double.Parse(rows[0][1]), first = double.Parse(rows[1][1]), second = double.Parse(rows[2][1]);
        // The 5 ms sleeps give 4 ms lower bounds. The outer total must cover both children, with
        // 0.2 ms slack.
        Assert.True(first >= 4 && second >= 4 && outer >= first + second - 0.2, err);

        // switched off and without a callback, nothing is printed and the next tree starts fresh
        string quiet = CaptureStdErr(() => { using (new GBMess(Scope, "quiet")) { } });
        Assert.Equal("", quiet);
    }

    [Fact]
    public void GBMess_RepeatsCombineIntoCountRows_AndGoToTheCallback()
    {
        double total = -1; string details = null; object param = null; int calls = 0;
        GBMessResult cb = (t, d, p) => { total = t; details = d; param = p; calls++; };
        string err = CaptureStdErr(() =>
        {
            // Only the root scope's callback and parameter are used. The callback on "single" must
            // never run, because that would add 100.
            using (new GBMess(Scope, "loop", cb, "P"))
            {
                for (int i = 0; i < 3; i++)
                    using (new GBMess(Scope, "step")) { Thread.Sleep(2 + 3 * i); }
                using (new GBMess(Scope, "single", (t, d, p) => calls += 100, "ignored")) { }
            }
        });
        Assert.Equal("", err); // level off: only the callback gets the report
        Assert.Equal(1, calls);
        Assert.Equal("P", param);
        var rows = Rows(details);
        Assert.Equal(new[] { "loop", "step", "single" }, rows.Select(r => r[6]));
        // In the callback table, the name is column 6 and the count is column 2, and the three
        // "step" scopes fold into one row with count 3.
        Assert.Equal(new[] { "1", "3", "1" }, rows.Select(r => r[2]));
        // Columns 1, 3, 4 and 5 hold sum, min, average and max. With 2/5/8 ms sleeps, min is at
        // least 1.5, max at least 7.5, and the average is about sum/3.
        double sum = double.Parse(rows[1][1]), min = double.Parse(rows[1][3]), avg = double.Parse(rows[1][4]), max = double.Parse(rows[1][5]);
        Assert.True(min >= 1.5 && min < avg && avg < max && max >= 7.5, details);
        Assert.InRange(avg, sum / 3 - 0.1, sum / 3 + 0.1);
        // The root total must cover the folded steps within 0.2 ms.
        Assert.True(total >= sum - 0.2, details);

        // the callback is dropped with its tree
        calls = 0;
        using (new GBMess(Scope, "after")) { }
        Assert.Equal(0, calls);

        // scopes opened and closed on two threads at once close their tree, so the next one reports
        for (int round = 1; round <= 10; round++)
        {
            // Two threads each open and close 20000 scopes. After both join, a fresh scope with a
            // callback must report exactly once per round.
            var threads = new[] { 0, 1 }.Select(_ => new Thread(() => { for (int i = 0; i < 20000; i++) using (new GBMess(Scope, "t")) { } })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            using (new GBMess(Scope, "next", cb, null)) { }
            Assert.Equal(round, calls);
        }
    }

    [Fact]
    public void GBMess_DisposeOnIdle_WaitsForTheIdleDispatcher()
    {
        bool done = false;
        var mess = new GBMess(Scope, "idle", (t, d, p) => done = true, null);
        // DisposeOnIdle only queues the disposal, so the callback has not run yet.
        GBMess.DisposeOnIdle(mess);
        Assert.False(done);

        // The disposal must run after the Background item, which records done, and before the
        // SystemIdle item ends the frame.
        var frame = new DispatcherFrame();
        bool? doneWhenBusy = null;
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => doneWhenBusy = done));
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)(() => frame.Continue = false));
        // The 5-second timer ends the frame anyway, so the fact cannot hang if the idle item never
        // runs.
        using (new Timer(_ => frame.Continue = false, null, 5000, Timeout.Infinite))
            Dispatcher.PushFrame(frame);
        Assert.False(doneWhenBusy);
        Assert.True(done);
    }

    [Fact]
    public void CommandDump_WritesFoldsRepeatsAndHonoursTheSwitch()
    {
        string file = Path.Combine(Path.GetTempPath(), "AfDiag-" + Guid.NewGuid().ToString("N") + " command.txt");
        CommandDump.DumpFileCommand = file;
        // Leftover content stands for an earlier run, and the file must be gone after the dump is
        // initialised as off.
        File.WriteAllText(file, "previous run\r\n");
        // Registered for the length of the dump checks and shut down in finally.
        var reg = new StatisticsRegistration();
        reg.Init();
        try
        {
            CommandDump.InitCommandDump("ignored", false);
            Assert.False(File.Exists(file));
            CommandDump.WriteCommand("Hidden");
            Assert.False(File.Exists(file));

            CommandDump.InitCommandDump("ignored", true);
            CommandDump.WriteCommand("Open a.txt");
            CommandDump.WriteCommand("Open b.txt");
            CommandDump.WriteCommand("Open c.txt");
            CommandDump.WriteCommand("Close");
            CommandDump.WriteCommand("Save");
            // The expected lines are two header lines equal to MemoryInfo's header, the Open a.txt
            // line, a fold line, Close, and a last line with MB figures.
            string[] lines = File.ReadAllLines(file);
            var memHeader = new MemoryInfo().Header.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(memHeader, lines.Take(2));
            Assert.Equal(6, lines.Length);
            // A command line holds memory figures, a time stamp and the text. Open b.txt and Open
            // c.txt are not written out but reported as two repeats.
            Assert.Matches(@"^ *\d+ MB +\d+ MB +\| .*\d\d:\d\d:\d\d:  Open a\.txt$", lines[2]);
            Assert.Equal("previous command repeated 2 times", lines[3].Trim());
            Assert.EndsWith(":  Close", lines[4]);
            Assert.Contains(" MB ", lines[5]);
        }
        finally
        {
            reg.ShutDown();
            // Switches the dump off again so later code does not write to the file.
            CommandDump.InitCommandDump("ignored", false);
        }
    }

    [Fact]
    public void StopWatch_MeasuresStartLapTimeStop_AndGetTimeIsTheProcessClock()
    {
        // GetTime is read before and after the roughly 40 ms of sleeps below, and must advance at
        // least 38.
        double t0 = GBTools.GetTime();
        uint sw = GBTools.OpenStopWatch();
        try
        {
            Assert.NotEqual(0u, sw);
            // A new stopwatch reads 0 before START.
            Assert.Equal(0, GBTools.StopWatch(sw, GBTools.SW_TIME));
            GBTools.StopWatch(sw, GBTools.SW_START);
            Thread.Sleep(20);
            // Each LAP returns the time since the previous lap or the start: about 20 ms, then
            // about 10 ms, with 1 ms slack.
            double lap1 = GBTools.StopWatch(sw, GBTools.SW_LAP);
            Thread.Sleep(10);
            double lap2 = GBTools.StopWatch(sw, GBTools.SW_LAP);
            // STOP returns the total since START, at least lap1 + lap2, and holds it: TIME after a
            // further 10 ms sleep still equals it.
            double stop = GBTools.StopWatch(sw, GBTools.SW_STOP);
            Thread.Sleep(10);
            Assert.True(lap1 >= 19 && lap2 >= 9 && lap2 < lap1 + 200, lap1 + " " + lap2);
            Assert.True(stop >= lap1 + lap2);
            Assert.Equal(stop, GBTools.StopWatch(sw, GBTools.SW_TIME));
        }
        finally
        {
            GBTools.CloseStopWatch(sw);
        }
        // After CloseStopWatch the handle reads 0.
        Assert.Equal(0, GBTools.StopWatch(sw, GBTools.SW_TIME));
        Assert.True(GBTools.GetTime() - t0 >= 38);
    }

    [Fact]
    public void NativeTools_MeterScale_UsbCheck()
    {
        // Full scale maps to 100, -0.1 to 50 and silence to 0. Any other amplitude matches
        // dB2Pixel of 20·log10 of the amplitude.
        Assert.Equal(100, ProTools.PCM2Pixel(1.0), 6);
        Assert.Equal(50, ProTools.PCM2Pixel(-0.1), 6);
        Assert.Equal(0, ProTools.PCM2Pixel(0));
        Assert.Equal(ProTools.dB2Pixel(20 * Math.Log10(0.3)), ProTools.PCM2Pixel(0.3), 9);
        // Across -80..+6 dB in 0.5 dB steps, the pixel value never decreases and stays within
        // 0..100.
        double last = -1;
        for (double db = -80; db <= 6; db += 0.5)
        {
            double px = ProTools.dB2Pixel(db);
            Assert.True(px >= last && px >= 0 && px <= 100, db + " dB");
            last = px;
        }
        Assert.Equal(30, ProTools.dB2Pixel(-30), 6);

        // A non-ASCII name under a directory that does not exist must give false rather than
        // throw.
        Assert.False(CheckDriveTools.IsUSBDrive(Path.Combine(Path.GetTempPath(), "no-such-dir-" + Guid.NewGuid(), "ä")));

    }

    /// <summary>
    /// libc imports used to point descriptor 2 (stderr) at a temp file, capturing output that does
    /// not go through Console.Error.
    /// </summary>
    [DllImport("libc", SetLastError = true)] static extern int dup(int fd);
    [DllImport("libc", SetLastError = true)] static extern int dup2(int fd, int fd2);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags, int mode);
    [DllImport("libc")] static extern int close(int fd);

    [Fact]
    public void AutoWaitCursor_WatcherTurnsTheWaitCursorOnWhenTheUIIsSilent()
    {
        string file = Path.Combine(Path.GetTempPath(), "AfDiag-" + Guid.NewGuid().ToString("N") + ".err");
        // Mode 420 is octal 0644: owner read-write, others read.
        int fd = open(file, 0x241 /* O_WRONLY|O_CREAT|O_TRUNC */, 420);
        // The original stderr is duplicated first so that finally can put it back with dup2.
        int saved = dup(2);
        dup2(fd, 2);
        string text = "";
        try
        {
            // The DispatcherTimer never ticks (this thread does not pump), so only the watcher runs.
            AutoWaitCursor.InitFromUIThread(30);
            // Polls up to 100 times, 20 ms apart, for the watcher's "on" message.
            for (int i = 0; i < 100 && !text.Contains("wait cursor on"); i++)
            {
                Thread.Sleep(20);
                text = File.ReadAllText(file);
            }
            Thread.Sleep(100); // further watcher ticks keep it on without repeating
            // Private static timers are reached by reflection. Disposing the watcher with a wait
            // handle waits up to 2 s for a running callback, so no tick follows
            // SetWaitCursor(false).
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            ((DispatcherTimer)typeof(AutoWaitCursor).GetField("_UITimer", flags).GetValue(null)).Stop();
            using (var stopped = new ManualResetEvent(false))
            {
                ((Timer)typeof(AutoWaitCursor).GetField("_Watcher", flags).GetValue(null)).Dispose(stopped);
                stopped.WaitOne(2000);
            }
            AutoWaitCursor.SetWaitCursor(false);
            text = File.ReadAllText(file);
        }
        finally
        {
            // Restored in finally so a failed assertion does not leave stderr redirected, and
            // before the file is deleted.
            dup2(saved, 2);
            close(saved);
            close(fd);
            File.Delete(file);
        }
        // Exactly one "on" and one "off" line are expected, showing that later watcher ticks did
        // not print "on" again.
        Assert.Equal(new[] { "AfBaseToolsCPP: wait cursor on", "AfBaseToolsCPP: wait cursor off" },
            text.Split('\n').Where(l => l.StartsWith("AfBaseToolsCPP:")));
    }
}
