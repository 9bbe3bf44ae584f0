/*
 * Tests ExtenderManager by loading extender assemblies that are compiled at test time from source
 * strings into a temp folder. The constructor clears the shared Calls log, snapshots the published
 * IStatistics, and hooks AssemblyResolve so the compiled assemblies can be found by name; it
 * compiles them only once per process, guarded by _compiled. Each compiled extender appends
 * "Type.Method" to Calls, so the tests compare the exact order of PreInit, Init, PostInit and
 * ShutDown. Dispose unhooks the resolver and revokes every IStatistics published since the
 * snapshot, because each Initialize publishes one.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Braveren.AppFramework;
using Microsoft.CSharp;
using Xunit;

public class ExtenderManagerTests : IDisposable
{
    /// <summary>Calls the test extenders record, as "Name.Method".</summary>
    public static List<string> Calls = new List<string>();

    /// <summary>
    /// A fixed folder under the temp path that holds every compiled assembly; Compile, Resolve and
    /// Manager all use it.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "Braveren.AfExtenderTests");
    /// <summary>
    /// Static because xUnit builds a new instance for each test, and the three assemblies need
    /// compiling only for the first.
    /// </summary>
    static bool _compiled;

    // Ok: A waits for B's name, B asks for a Retry once, C depends on a name nobody publishes,
    // throws in Init and in ShutDown. Cycle: D and E wait for each other, F always retries.
    const string Base = @"
using System; using Braveren.AppFramework;
public class Ext : ExtenderRegistration {
    protected string[] Dep, Pub; protected int Inits;
    protected void Log(string m) { ExtenderManagerTests.Calls.Add(GetType().Name + ""."" + m); }
    public override Error GetDependencies(out string[] d, out string[] p) { d = Dep; p = Pub; return Error.OK; }
    public override Error PreInit(Guid id) { Log(""PreInit""); return Error.OK; }
    public override Error Init() { Log(""Init""); return Inits++ < Retries ? Error.Retry : Error.OK; }
    public override Error PostInit() { Log(""PostInit""); return Error.OK; }
    public override Error ShutDown() { Log(""ShutDown""); return Error.OK; }
    protected virtual int Retries { get { return 0; } }
}";
    /// <summary>
    /// B's Retries of 1 meets Ext.Init's Inits++ &lt; Retries: the first call sees 0 &lt; 1 and
    /// returns Retry, the second sees 1 &lt; 1 false and returns OK.
    /// </summary>
    const string Ok = @"
public class A : Ext { public A() { Dep = new[] { ""B-pub"" }; Pub = new[] { ""A-pub"" }; }
    public override Error ShutDown() { base.ShutDown(); throw new InvalidOperationException(""boom""); } }
public class B : Ext { public B() { Pub = new[] { ""B-pub"" }; } protected override int Retries { get { return 1; } } }
public class C : Ext { public C() { Dep = new[] { ""nobody"" }; }
    public override Error Init() { base.Init(); throw new Exception(""init failed""); } }";
    /// <summary>
    /// F's Retries of int.MaxValue makes every reachable Init call return Retry, and D and E each
    /// depend only on the other's published name.
    /// </summary>
    const string Cycle = @"
public class D : Ext { public D() { Dep = new[] { ""E-pub"" }; Pub = new[] { ""D-pub"" }; } }
public class E : Ext { public E() { Dep = new[] { ""D-pub"" }; Pub = new[] { ""E-pub"" }; } }
public class F : Ext { protected override int Retries { get { return int.MaxValue; } } }";

    /// <summary>
    /// Null when nothing was published before the test; Dispose and the first test both allow for
    /// that.
    /// </summary>
    readonly IList<IStatistics> _statsBefore;

    public ExtenderManagerTests()
    {
        Calls.Clear();
        PublicInterface.Get<IStatistics>(out _statsBefore);
        // Hooked per instance and unhooked in Dispose, so handlers do not pile up from one test to
        // the next.
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        if (_compiled)
            return;
        Directory.CreateDirectory(Dir);
        // Base is built first because the other two assemblies reference X_AfTestBase.dll.
        Compile("X_AfTestBase", Base);
        Compile("X_AfTestOk", Ok, "X_AfTestBase.dll");
        Compile("X_AfTestCycle", Cycle, "X_AfTestBase.dll");
        _compiled = true;
    }

    public void Dispose()
    {
        AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
        // Initialize publishes a Statistics of its own each time; take back the ones left over.
        IList<IStatistics> now;
        // ToList fixes the set to revoke before any Revoke runs; instances that were already
        // published before the test are left alone.
        if (PublicInterface.Get<IStatistics>(out now))
            foreach (IStatistics s in now.Where(s => _statsBefore == null || !_statsBefore.Contains(s)).ToList())
                PublicInterface.Revoke<IStatistics>(s);
    }

    /// <summary>
    /// References System, the framework assembly and this test assembly, which the extender code
    /// needs for Calls, plus any named files in Dir. Sources with references get the using
    /// directives prefixed, since Ok and Cycle carry none while Base has its own. A failed build
    /// fails the test with every error joined.
    /// </summary>
    static void Compile(string name, string code, params string[] refs)
    {
        var p = new CompilerParameters { OutputAssembly = Path.Combine(Dir, name + ".dll") };
        p.ReferencedAssemblies.Add("System.dll");
        p.ReferencedAssemblies.Add(typeof(ExtenderRegistration).Assembly.Location);
        p.ReferencedAssemblies.Add(typeof(ExtenderManagerTests).Assembly.Location);
        foreach (string r in refs)
            p.ReferencedAssemblies.Add(Path.Combine(Dir, r));
        CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(p, (refs.Length > 0 ? "using System; using Braveren.AppFramework;" : "") + code);
        Assert.False(res.Errors.HasErrors, string.Join("\n", res.Errors.Cast<CompilerError>().Select(e => e.ToString())));
    }

    // A host with its extenders outside the probing path lets the runtime find them by name.
    static Assembly Resolve(object sender, ResolveEventArgs args)
    {
        // Takes the simple name from the requested full name and looks for that file in Dir; a
        // null return leaves the request unresolved by this handler.
        string file = Path.Combine(Dir, new AssemblyName(args.Name).Name + ".dll");
        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
    }

    /// <summary>
    /// Pattern may list several files separated by commas, as the later tests do.
    /// </summary>
    static ExtenderManager Manager(string pattern)
    {
        return new ExtenderManager { Folder = Dir, Pattern = pattern };
    }

    [Fact]
    public void OwnAssembly_InitializesItsRegistrations_WithTimings()
    {
        var em = new ExtenderManager();
        em.Folder = Path.GetDirectoryName(typeof(ExtenderManager).Assembly.Location);
        em.Pattern = "Braveren.AppFramework.dll";
        // The number of IStatistics already present, so the counts below are measured relative to
        // it.
        int before = _statsBefore == null ? 0 : _statsBefore.Count;
        IList<IStatistics> stats;
        string err = DiagnosticsTests.CaptureStdErr(() =>
        {
            // Raising Extender.General lets the per-extender "Initializing ..." lines reach
            // stderr.
            using (new DiagnosticsTests.Levels(DebugUser.Af.Extender.General))
                Assert.Equal(ExtenderManager.Result.Ok, em.Initialize(false, Guid.NewGuid()));
        });
        try
        {
            // one Statistics from Initialize itself, one from StatisticsRegistration as an extender
            Assert.True(PublicInterface.Get<IStatistics>(out stats));
            Assert.Equal(before + 2, stats.Count);
            Assert.Contains("Initializing Braveren.AppFramework.ThumbnailGeneratorsRegistration (Braveren.AppFramework.dll)... done: result ==> OK", err);
            Assert.Contains("Braveren.AppFramework.dll", em.LoadTiming);
            Assert.Contains("Init Extenders", em.InitTiming);
            Assert.True(em.LoadTime > 0 && em.InitTime > 0);
            // Pattern cannot be changed while extenders are initialized.
            Assert.Throws<InvalidOperationException>(() => em.Pattern = "X_*.dll");
        }
        finally
        {
            Assert.Equal(ExtenderManager.Result.Ok, em.Shutdown());
        }
        PublicInterface.Get<IStatistics>(out stats);
        // After Shutdown only the Statistics that Initialize itself published remains; Dispose
        // revokes it.
        Assert.Equal(before + 1, stats.Count);
        em.Folder = Dir; // allowed again after Shutdown
        Assert.Equal(ExtenderManager.Result.Ok, em.Shutdown()); // repeated: nothing to do
    }

    [Fact]
    public void OwnExtenders_InitInDependencyOrder_ShutDownInReverse()
    {
        ExtenderManager em = Manager("X_AfTestOk.dll");
        string err = DiagnosticsTests.CaptureStdErr(() =>
        {
            using (new DiagnosticsTests.Levels(DebugUser.Af.Extender.Error))
                Assert.Equal(ExtenderManager.Result.Ok, em.Initialize(false, Guid.NewGuid()));
        });
        // PostInit follows only after every Init has settled, and runs in the order A, B, C rather
        // than in the order the Init calls finished; B's retry also repeats its PreInit.
        Assert.Equal(new[] {
            "B.PreInit", "B.Init", "C.PreInit", "C.Init",   // A waits for B-pub, B asks to retry, C's throw counts as done
            "B.PreInit", "B.Init", "A.PreInit", "A.Init",
            "A.PostInit", "B.PostInit", "C.PostInit" }, Calls);
        // C's exception message appears in its failure line at Error level.
        Assert.Contains("FAIL (init failed)", err);
        Assert.Contains("X_AfTestOk.dll", em.InitTiming);

        Calls.Clear();
        err = DiagnosticsTests.CaptureStdErr(() =>
        {
            using (new DiagnosticsTests.Levels(DebugUser.Af.Extender.Error))
                Assert.Equal(ExtenderManager.Result.Ok, em.Shutdown());
        });
        // The reverse of the order in which Init completed: C first (its throw counted as done),
        // then B, then A.
        Assert.Equal(new[] { "A.ShutDown", "B.ShutDown", "C.ShutDown" }, Calls);
        // A's throw comes after it logged, and it is reported with its file name while B and C
        // still shut down.
        Assert.Contains("SHUTDOWN EXCEPTION in X_AfTestOk.dll (boom)", err);

        // again after Shutdown: a fresh round, shut down exactly once each
        Assert.Equal(ExtenderManager.Result.Ok, em.Initialize(false, Guid.NewGuid()));
        // Cleared after Initialize, so only ShutDown calls are counted, showing that the first
        // round's extenders are not shut down again.
        Calls.Clear();
        Assert.Equal(ExtenderManager.Result.Ok, em.Shutdown());
        Assert.Equal(new[] { "A.ShutDown", "B.ShutDown", "C.ShutDown" }, Calls);
    }

    [Fact]
    public void UnresolvableExtenders_FailOrPartlyFail()
    {
        ExtenderManager em = Manager("X_AfTestCycle.dll");
        Assert.Equal(ExtenderManager.Result.Failed, em.Initialize(false, Guid.NewGuid()));
        Assert.Equal(new[] { "F.PreInit", "F.Init" }, Calls); // D and E block each other, F retries, the loop ends
        Assert.Equal(ExtenderManager.Result.Ok, em.Shutdown()); // never initialized: nothing shuts down
        // Shutdown added nothing to the two calls already recorded.
        Assert.Equal(2, Calls.Count);

        Calls.Clear();
        // Names are split on commas and the spaces around them trimmed.
        em = Manager(" X_AfTestOk.dll , X_AfTestCycle.dll");
        // Ok's extenders succeed and the Cycle ones do not, which gives PartlyFailed rather than
        // Failed.
        Assert.Equal(ExtenderManager.Result.PartlyFailed, em.Initialize(true, Guid.NewGuid()));
        // Only the extenders from the good file reach PostInit.
        Assert.Equal(new[] { "A.PostInit", "B.PostInit", "C.PostInit" }, Calls.Where(c => c.EndsWith("PostInit")));
        Assert.Contains("F.Init", Calls);
        Calls.Clear();
        em.Shutdown();
        // Only A, B and C, the extenders that initialized, are shut down.
        Assert.Equal(new[] { "A.ShutDown", "B.ShutDown", "C.ShutDown" }, Calls);
    }

    [Fact]
    public void BrokenFile_IsLoggedAndOtherFilesStillLoad()
    {
        string broken = Path.Combine(Dir, "X_AfTestBroken.dll");
        // A plain text file matching the pattern, so loading it fails.
        File.WriteAllText(broken, "not an assembly");
        ExtenderManager em = Manager("X_AfTestBroken.dll,X_AfTestOk.dll");
        string err = DiagnosticsTests.CaptureStdErr(() =>
        {
            using (new DiagnosticsTests.Levels(DebugUser.Af.Extender.Error))
                Assert.Equal(ExtenderManager.Result.Ok, em.Initialize(false, Guid.NewGuid()));
        });
        em.Shutdown();
        File.Delete(broken);
        Assert.Contains("FAIL (", err);
        // Three ShutDown calls show that A, B and C from the good file all ran despite the broken
        // one.
        Assert.Equal(3, Calls.Count(c => c.EndsWith("ShutDown")));
    }
}
