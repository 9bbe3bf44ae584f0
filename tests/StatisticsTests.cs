/*
 * Tests the Statistics service that StatisticsRegistration publishes: uptime and activity
 * tracking, memory info and its traced histogram, mouse statistics from real pointer moves under
 * X, and the DotNetVersion helpers. Start runs Init and takes the last published IStatistics. Stop
 * runs ShutDown on a new registration, which revokes the Statistics published last, so each test
 * pairs Start and Stop in try/finally. The mouse test moves the pointer with xdotool and also
 * builds and runs a small program under mono to check that it still exits. The registry test
 * points Mono's registry at a temp folder and restores the key afterward.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Braveren.AppFramework;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

public class StatisticsTests
{
    // Other tests may leave an IStatistics published, so the one just published is the last.
    static IStatistics Published()
    {
        IList<IStatistics> all;
        PublicInterface.Get(out all);
        return all.Last();
    }

    static IStatistics Start()
    {
        // Each Init publishes a new Statistics.
        new StatisticsRegistration().Init();
        return Published();
    }

    // Revokes the Statistics published last.
    static void Stop()
    {
        new StatisticsRegistration().ShutDown();
    }

    [Fact]
    public void Init_PublishesStatistics_ShutDownRevokes()
    {
        // The flag is true only while Init runs.
        StatisticsRegistration.bCustomerReleaseBuild = true;
        IStatistics s = Start();
        StatisticsRegistration.bCustomerReleaseBuild = false;
        try
        {
            // Init copied the flag once; the later change does not reach this instance.
            Assert.True(s.IsCustomerReleaseBuild);
        }
        finally
        {
            Stop();
        }
        IList<IStatistics> all;
        PublicInterface.Get(out all);
        // Get may leave the list null when nothing is published any more.
        Assert.DoesNotContain(s, all ?? new List<IStatistics>());
    }

    [Fact]
    public void Uptime_CountsEachSpanOnce_ReadingResets()
    {
        IStatistics s = Start();
        try
        {
            s.ReportUptimeActivity(ActivityType.User);
            Thread.Sleep(20);
            // This query resets the count, so the first 20 ms do not show up in the next reading.
            s.QueryUptime();
            Stopwatch w = Stopwatch.StartNew();
            Thread.Sleep(30);
            s.ReportUptimeActivity(ActivityType.FileIO);
            Thread.Sleep(30);
            // 30 ms before the FileIO report plus 30 ms after it come to about 60 ms, which must
            // lie between 55 and the stopwatch time plus 5 ms of slack.
            double up = s.QueryUptime();
            // Both spans count, the one before the activity report measured from the last query.
            Assert.InRange(up, 55, w.ElapsedMilliseconds + 5);
            // Reading again at once gives close to zero, since each reading resets the count.
            Assert.InRange(s.QueryUptime(), 0, 15);
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void LastActivity_UserAndOtherKindsKeptApart()
    {
        IStatistics s = Start();
        try
        {
            s.ReportUptimeActivity(ActivityType.User);
            Thread.Sleep(40);
            s.ReportUptimeActivity(ActivityType.Playback);
            // The user activity was about 40 ms ago, while the Playback report just now leaves the
            // user time untouched.
            Assert.InRange(s.GetLastActivity(ActivityType.User), 35, 5000);
            // Every kind other than User reads the same non-user time.
            Assert.InRange(s.GetLastActivity(ActivityType.Encoding), 0, 15);
        }
        finally
        {
            Stop();
        }
    }

    [Fact]
    public void MemoryInfo_FilledAndHistogramTracedWithHeaderWhenLevelTurnsOn()
    {
        IStatistics s = Start();
        // The returned flag is saved and restored in finally.
        bool was = ResDebug.Set_wPrintf_Level(301u, 10u, false);
        TextWriter old = Console.Error;
        StringWriter err = new StringWriter();
        try
        {
            MemoryInfo info = s.GetMemoryInfo();
            Assert.True(info.virtTotalFree > 0 && info.virtFreeBlocks > 0 && info.virtCommit > 0);
            Assert.True(info.totalUsed > 0 && info.managedUsed > 0);

            // The trace for the five calls: level off prints nothing; turned on, the first call
            // prints a header and a histogram line and the second a line only; off prints nothing;
            // on again prints a header and a line, giving 2 headers and 3 lines.
            Console.SetError(err);
            s.GetMemoryInfo();
            ResDebug.Set_wPrintf_Level(301u, 10u, true);
            s.GetMemoryInfo();
            s.GetMemoryInfo();
            ResDebug.Set_wPrintf_Level(301u, 10u, false);
            s.GetMemoryInfo();
            ResDebug.Set_wPrintf_Level(301u, 10u, true);
            s.GetMemoryInfo();
        }
        finally
        {
            Console.SetError(old);
            ResDebug.Set_wPrintf_Level(301u, 10u, was);
            Stop();
        }
        // Split on '\n', so each printed line is counted by itself.
        string[] lines = err.ToString().Split('\n');
        Assert.Equal(2, lines.Count(l => l.Contains("TASK MGR")));
        Assert.Equal(3, lines.Count(l => l.Contains(" MB   |")));
    }

    /// <summary>
    /// Runs xdotool and waits up to 2 s; its exit code is not checked.
    /// </summary>
    static void MovePointer(int x, int y)
    {
        ProcessStartInfo psi = new ProcessStartInfo("xdotool", "mousemove " + x + " " + y);
        psi.UseShellExecute = false;
        using (Process p = Process.Start(psi))
        {
            p.WaitForExit(2000);
        }
    }

    [Fact]
    public void MouseStatistics_FromPointerMovedUnderX()
    {
        // The pointer test needs an X display.
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run under xvfb-run");
        IStatistics s = Start();
        try
        {
            double distance = 0;
            int mps = 0;
            Stopwatch w = Stopwatch.StartNew();
            // x alternates between 100 and 160 until both statistics are nonzero or 5 s pass.
            for (int i = 0; (distance == 0 || mps == 0) && w.ElapsedMilliseconds < 5000; i++)
            {
                MovePointer(100 + (i % 2) * 60, 100);
                Thread.Sleep(20);
                Assert.True(s.GetMouseStatistics(out distance, out mps));
            }
            // Averaged over the last three moves of 60 px (the first from 0,0), faded by age.
            Assert.InRange(distance, 1, 100);
            Assert.True(mps > 0);

            // Without moves for over 200 ms nothing is reported.
            Thread.Sleep(250);
            Assert.True(s.GetMouseStatistics(out distance, out mps));
            Assert.Equal(0, distance);
            Assert.Equal(0, mps);
        }
        finally
        {
            Stop();
        }

        // A program whose pointer moved under the hook still ends when its Main returns.
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MouseHookExit.exe");
        // The child program runs Init and three moves, then returns from Main without calling
        // ShutDown.
        var options = new CompilerParameters { OutputAssembly = exe, GenerateExecutable = true };
        options.ReferencedAssemblies.Add("System.dll");
        options.ReferencedAssemblies.Add(typeof(IStatistics).Assembly.Location);
        CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, @"
class P { static void Main() {
    new Braveren.AppFramework.StatisticsRegistration().Init();
    foreach (int x in new[] { 100, 160, 100 }) {
        System.Diagnostics.Process.Start(""xdotool"", ""mousemove "" + x + "" 100"").WaitForExit();
        System.Threading.Thread.Sleep(50);
    } } }");
        Assert.False(built.Errors.HasErrors);
        using (Process child = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
        {
            // It waits up to 20 s and kills a child that has not ended, so it does not outlive the
            // test.
            bool ended = child.WaitForExit(20000);
            if (!ended)
                child.Kill();
            Assert.True(ended, "the process did not end");
        }
    }

    [Fact]
    public void DotNetVersion_ClrVersionFromRuntime()
    {
        Assert.Equal("v4.0.30319", DotNetVersion.GetCLRVersionString());
        Assert.Equal(4, DotNetVersion.GetCLRMajorVersion());
    }

    [Fact]
    public void CheckNetfx30BuildNumber_ComparesRegistryVersionPartByPart()
    {
        // Mono's registry goes to a temporary folder, if no registry access came before.
        string store = Path.Combine(Path.GetTempPath(), "StatisticsTests-registry-" + Guid.NewGuid().ToString("N"));
        // Set only when nothing set it before, so an existing choice of store is kept.
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
        const string root = @"Software\Microsoft\NET Framework Setup";
        const string key = root + @"\NDP\v3.0\Setup";
        // If the root key is missing, the whole tree created below is deleted in finally.
        bool created = Registry.LocalMachine.OpenSubKey(root) == null;
        object previous = null;
        // An existing Version value is saved so that finally can put it back.
        RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true);
        if (k == null)
            k = Registry.LocalMachine.CreateSubKey(key);
        else
            previous = k.GetValue("Version");
        try
        {
            // Each pair is a Version string and whether it must pass. Parts are compared from the
            // left: 4 beats 3 and 3.1 beats 3.0 at once, while under 3.0.4506 the fourth part
            // decides, with 26 passing and 25 failing. A string that stops before the deciding
            // part, such as 3, 3.0 or 3.0.4506, fails.
            var cases = new[]
            {
                Tuple.Create("4", true), Tuple.Create("2.9.9999.99", false),
                Tuple.Create("3.1", true), Tuple.Create("3", false),
                Tuple.Create("3.0.4507", true), Tuple.Create("3.0", false),
                Tuple.Create("3.0.4506.26", true), Tuple.Create("3.0.4506.25", false),
                Tuple.Create("3.0.4506", false), Tuple.Create("3.0.4505.99", false),
            };
            foreach (var c in cases)
            {
                k.SetValue("Version", c.Item1);
                Assert.True(c.Item2 == DotNetVersion.CheckNetfx30BuildNumber(), c.Item1);
            }
            // A value that is not a string fails.
            k.SetValue("Version", 4506, RegistryValueKind.DWord);
            Assert.False(DotNetVersion.CheckNetfx30BuildNumber());
            // So does an absent value under an existing key.
            k.DeleteValue("Version");
            Assert.False(DotNetVersion.CheckNetfx30BuildNumber());
        }
        finally
        {
            if (previous != null)
                k.SetValue("Version", previous);
            else
                k.DeleteValue("Version", false);
            k.Close();
            if (created)
                Registry.LocalMachine.DeleteSubKeyTree(root);
            if (Directory.Exists(store))
                Directory.Delete(store, true);
        }
    }
}
