/*
 * Exercises caches made through ClassTypeImplementingInterface with a counting generator (Gen), an
 * int-holding item (Item) and a recording target (Target), plus the static thumbnail, audio-sample
 * and import-times caches reached through Caches. Gen stamps each new item with its running update
 * count, so a target's Value shows which generation served a request: an unchanged number is a
 * hit, a higher one a fresh generation. Each test instance gets its own temporary folder. Every
 * cache made by NewCache is recorded and shut down in Dispose, after which the static caches are
 * reset and the folder is deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Braveren.AppFramework;
using Xunit;

public class CacheTests : IDisposable
{
    /// <summary>
    /// Id drives Gen's key. DerivedSrc checks that a generator registered for Src also serves a
    /// derived source type.
    /// </summary>
    public class Src { public int Id; public Src(int id) { Id = id; } }
    public class DerivedSrc : Src { public DerivedSrc(int id) : base(id) { } }

    /// <summary>
    /// Disposed records whether the cache disposed the item, which the KeepAlive test reads. Both
    /// file-name overloads report failure and do nothing.
    /// </summary>
    class Item : ICacheItem, IDisposable
    {
        public int Value;
        public bool Disposed;
        public bool IsPersistable { get { return true; } }
        public bool CanHandleStream { get { return true; } }
        /// <summary>
        /// Parses the whole stream as one decimal int, so an empty or non-numeric stream throws.
        /// The reader is not disposed, which leaves the stream to its owner.
        /// </summary>
        public bool Read(Stream s, object p) { Value = int.Parse(new StreamReader(s).ReadToEnd()); return true; }
        public bool Read(string f, object p) { return false; }
        /// <summary>
        /// Writes Value as decimal text. Flush is needed because the writer is never disposed, and
        /// without it the buffered text would not reach the stream.
        /// </summary>
        public bool Write(Stream s, object p) { var w = new StreamWriter(s); w.Write(Value); w.Flush(); return true; }
        public bool Write(string f, object p) { return false; }
        public void Dispose() { Disposed = true; }
    }

    class Gen : ICacheDataGenerator
    {
        public int Updates, Shutdowns;
        public bool Force, SmallKeys;
        public ManualResetEvent Gate, Entered = new ManualResetEvent(false);
        public List<int> Ids = new List<int>();
        /// <summary>
        /// Id 1 gives CacheKey(typeof(Src), 1001). An Id of 0 or less, or a source that is not a
        /// Src, gives CacheKey.None, which the tests expect to fail the request. With SmallKeys the
        /// raw Id becomes the key, so Id 1 gives key 1.
        /// </summary>
        public CacheKey CreateCacheKey(object src, object props)
        {
            Src s = src as Src;
            if (SmallKeys)
                return new CacheKey { key = s.Id };
            return (s != null && s.Id > 0) ? new CacheKey(typeof(Src), 1000 + s.Id) : CacheKey.None;
        }
        /// <summary>
        /// Regenerates only when nothing is cached or Force is set.
        /// </summary>
        public bool NeedUpdate(object src, object props, ICacheItem item) { return item == null || Force; }
        /// <summary>
        /// Entered tells a test that generation has begun. Gate, when set, holds the worker for up
        /// to 5 s so later requests queue behind it. The lock keeps Ids and the ++Updates numbering
        /// consistent across worker threads; the third generation, for example, yields Value 3.
        /// </summary>
        public void UpdateCacheData(object src, object props, ref ICacheItem item)
        {
            Entered.Set();
            if (Gate != null) Gate.WaitOne(5000);
            lock (Ids) { Ids.Add(((Src)src).Id); item = new Item { Value = ++Updates }; }
        }
        public bool Deliver(ICacheRequest r, object src, object props, ICacheItem item, ICacheDataTarget t) { return t.SetData(r, item); }
        public ICacheItem CreateCacheItem() { return new Item(); }
        public void Shutdown() { Shutdowns++; }
    }

    /// <summary>
    /// Value casts Data to Item, so it throws when nothing was delivered.
    /// </summary>
    class Target : ICacheDataTarget
    {
        public bool Refuse, KeepAlive;
        public object Data;
        public List<CacheRequestState> States = new List<CacheRequestState>();
        public int Value { get { return ((Item)Data).Value; } }
        /// <summary>
        /// Sets KeepAlive and subscribes to StateChanged before returning, so every later state
        /// lands in States. Returning false (Refuse) is expected to fail the request. States is
        /// locked because the events arrive on worker threads.
        /// </summary>
        public bool NotifyNewRequest(ICacheRequest r)
        {
            r.KeepAlive = KeepAlive;
            r.StateChanged += (s, e) => { lock (States) States.Add(((ICacheRequest)s).State); };
            return !Refuse;
        }
        public bool SetData(ICacheRequest r, object data) { Data = data; return true; }
    }

    /// <summary>
    /// Records the id and folder it is handed and always reports success. The shutdown tests then
    /// expect transient files to outlive the cache.
    /// </summary>
    class Maintenance : ICacheMaintenance
    {
        public string Id, Folder;
        public string Description { get { return "test maintenance"; } }
        public bool SetupTransientMaintenance(string id, string folder, uint limitKB, TimeSpan maxAge) { Id = id; Folder = folder; return true; }
    }

    /// <summary>An ISettings of the caller's that only expands paths (into the test folder).</summary>
    class SettingsProxy : RealProxy
    {
        readonly string _dir;
        public SettingsProxy(string dir) : base(typeof(ISettings)) { _dir = dir; }
        /// <summary>
        /// Answers ISettings calls by method name. ExpandSymbolicPath returns the test folder for
        /// any argument, Equals is reference equality with this proxy's transparent proxy, and
        /// GetHashCode uses the folder's hash. Every other call returns the string "settings".
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object ret = null;
            switch (call.MethodName)
            {
                case "ExpandSymbolicPath": ret = _dir; break;
                case "Equals": ret = ReferenceEquals(call.Args[0], GetTransparentProxy()); break;
                case "GetHashCode": ret = _dir.GetHashCode(); break;
                default: ret = "settings"; break;
            }
            return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// A fresh GUID per instance keeps each test's files apart; xUnit creates a new instance for
    /// every test.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "CacheTests_" + Guid.NewGuid().ToString("N"));
    readonly List<ICache> _caches = new List<ICache>();

    /// <summary>
    /// Runs once for the class, before the first test.
    /// </summary>
    static CacheTests()
    {
        new CacheRegistration().Init();
    }

    /// <summary>
    /// Shuts down every cache this test made, drops the static caches so the next test starts from
    /// new ones, then deletes the folder and everything written under it.
    /// </summary>
    public void Dispose()
    {
        foreach (ICache c in _caches)
            c.Shutdown();
        ResetCaches();
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The generator is registered for Src, so DerivedSrc requests reach it as well.
    /// </summary>
    ICache NewCache(out Gen gen)
    {
        ICache c = ClassTypeImplementingInterface.CreateInstance<ICache>();
        c.Directory = _dir;
        _caches.Add(c);
        gen = new Gen();
        c.RegisterGenerator<Src>(gen);
        return c;
    }

    /// <summary>
    /// Requires the synchronous request to end in Created, then returns the target so the caller
    /// can read Value.
    /// </summary>
    static Target Req(ICache c, int id, CacheOptions o)
    {
        Target t = new Target();
        Assert.Equal(CacheRequestState.Created, c.RequestData(new Src(id), t, null, o).State);
        return t;
    }

    /// <summary>Shuts down the static caches and lets Caches create them again.</summary>
    static void ResetCaches()
    {
        foreach (string name in new[] { "_thumbnailCache", "_audioSampleCache" })
        {
            FieldInfo f = typeof(Caches).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            ICache c = (ICache)f.GetValue(null);
            if (c != null)
                c.Shutdown();
            f.SetValue(null, null);
        }
    }

    /// <summary>
    /// Counts only .thb3 files, searching recursively. A null sub searches the whole folder,
    /// transient subfolder included. A folder that does not exist yields an empty array instead of
    /// throwing.
    /// </summary>
    string[] Files(string sub)
    {
        string dir = sub == null ? _dir : Path.Combine(_dir, sub);
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.thb3", SearchOption.AllDirectories) : new string[0];
    }

    /// <summary>
    /// GetField returns null for an unknown name, which would surface here as a
    /// NullReferenceException.
    /// </summary>
    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    [Fact]
    public void MemoryTier_ServesCachedItemUntilGeneratorWantsUpdate()
    {
        Gen g;
        ICache c = NewCache(out g);
        // The first request generates Value 1. The repeat is a memory hit, so Updates stays 1, and
        // the memory tier writes no files.
        Assert.Equal(1, Req(c, 1, CacheOptions.Memory).Value);
        Assert.Equal(1, Req(c, 1, CacheOptions.Memory).Value);
        Assert.Equal(1, g.Updates);
        Assert.Empty(Files(null));

        // Force makes NeedUpdate true despite the cached item, so the next request generates Value
        // 2.
        g.Force = true;
        Assert.Equal(2, Req(c, 1, CacheOptions.Memory).Value);
        g.Force = false;
        // No tier at all: every request generates.
        Assert.Equal(3, Req(c, 1, 0).Value);
        Assert.Equal(4, Req(c, 1, 0).Value);
    }

    /// <summary>
    /// Keeping these requests in their own non-inlined frame means nothing on the test's stack
    /// still references them or their targets once the call returns, so the GC can collect them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void RequestTwo(ICache c)
    {
        Req(c, 1, CacheOptions.Memory);
        Req(c, 2, CacheOptions.Memory);
    }

    [Fact]
    public void MemoryTier_RecentItemsKeepWeakEntriesAlive_CleanUpTimerDropsDeadOnes()
    {
        Gen g;
        ICache c = NewCache(out g);
        // With one request kept, only Src 2's item stays strongly held. The collect, finalize,
        // collect sequence lets Src 1's weak entry die.
        c.MemCacheKeepRequestsCount = 1;
        RequestTwo(c);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        // Fire the clean-up timer now instead of after its 10 s.
        ((Timer)Field(c, "_memCleanUpTimer")).Change(0, Timeout.Infinite);
        // Polls up to 100 × 50 ms = 5 s for the timer to remove dead entries, until one remains.
        IDictionary mem = (IDictionary)Field(c, "_memoryCache");
        for (int i = 0; i < 100 && mem.Count > 1; i++)
            Thread.Sleep(50);
        Assert.Single(mem);

        // Src 2 is still cached (Value 2), while Src 1 must be generated again (Value 3).
        Assert.Equal(2, Req(c, 2, CacheOptions.Memory).Value);
        Assert.Equal(3, Req(c, 1, CacheOptions.Memory).Value);
    }

    [Fact]
    public void FileTiers_WriteReadAndClear()
    {
        Gen g;
        ICache c = NewCache(out g);
        // The File tier writes one .thb3, and the repeat reads it back as Value 1 without
        // generating. No file whose name contains an underscore may be left behind.
        Req(c, 1, CacheOptions.File);
        Assert.Single(Files(null));
        Assert.Equal(1, Req(c, 1, CacheOptions.File).Value);
        Assert.Empty(Directory.GetFiles(_dir, "*_*", SearchOption.AllDirectories));

        // TransientFileOnly does not look at the regular files.
        Assert.Equal(2, Req(c, 1, CacheOptions.TransientFileOnly).Value);
        // TransientFileOnly writes under the "transient" subfolder, and the repeat reads Value 2
        // back from there.
        Assert.Single(Files("transient"));
        Assert.Equal(2, Req(c, 1, CacheOptions.TransientFileOnly).Value);

        // TransientFile reads the regular file first.
        Assert.Equal(1, Req(c, 1, CacheOptions.TransientFile).Value);
        // Src 2 has no file of either kind, so it generates (Updates 3) and adds a second
        // transient file.
        Req(c, 2, CacheOptions.TransientFile);
        Assert.Equal(3, g.Updates);
        Assert.Equal(2, Files("transient").Length);

        // Only the transient folder is emptied; the regular file still serves Value 1.
        c.ClearTransientFiles();
        Assert.Empty(Files("transient"));
        Assert.Equal(1, Req(c, 1, CacheOptions.File).Value);

        // Clear also empties the transient folder's buckets.
        Req(c, 2, CacheOptions.TransientFileOnly);
        // Src 2's transient file was cleared, so the request above generated 4. After Clear no
        // .thb3 remains anywhere, and Src 1 generates 5.
        c.Clear();
        Assert.Empty(Files(null));
        Assert.Equal(5, Req(c, 1, CacheOptions.File).Value);

        // A key below 0x10 still has a bucket.
        g.SmallKeys = true;
        // SmallKeys gives key 1. It generates 6 once, then reads 6 back from its file.
        Assert.Equal(6, Req(c, 1, CacheOptions.File).Value);
        Assert.Equal(6, Req(c, 1, CacheOptions.File).Value);
    }

    [Fact]
    public void GetCachedOnly_NeverGenerates()
    {
        Gen g;
        ICache c = NewCache(out g);
        Target t = new Target();
        // Nothing is cached yet, so cached-only fails without delivering data or generating.
        Assert.Equal(CacheRequestState.Failed, c.RequestData(new Src(1), t, null, CacheOptions.File | CacheOptions.GetCachedOnly).State);
        Assert.Null(t.Data);
        Assert.Equal(0, g.Updates);

        Req(c, 1, CacheOptions.File);
        // Even with Force, cached-only serves the stored Value 1 and does not regenerate.
        g.Force = true;
        Assert.Equal(1, Req(c, 1, CacheOptions.File | CacheOptions.GetCachedOnly).Value);
        Assert.Equal(1, g.Updates);
    }

    [Fact]
    public void GeneratorSelection_BaseTypeServesDerived_UntakenSourcesFail()
    {
        Gen g;
        ICache c = NewCache(out g);
        Target t = new Target();
        Assert.Equal(CacheRequestState.Created, c.RequestData(new DerivedSrc(5), t, null, CacheOptions.Memory).State);
        Assert.Equal(1, t.Value);

        // These fail for three separate reasons: a string has no generator, Src(-1) yields
        // CacheKey.None, and the target refuses. None of them generates, so Updates stays at 1.
        Assert.Equal(CacheRequestState.Failed, c.RequestData("no generator", new Target(), null, CacheOptions.Memory).State);
        Assert.Equal(CacheRequestState.Failed, c.RequestData(new Src(-1), new Target(), null, CacheOptions.Memory).State);
        Assert.Equal(CacheRequestState.Failed, c.RequestData(new Src(2), new Target { Refuse = true }, null, CacheOptions.Memory).State);
        Assert.Equal(1, g.Updates);
    }

    [Fact]
    public void RequestDataAsync_QueuedThenCreatedOrFailed()
    {
        Gen g;
        ICache c = NewCache(out g);
        Target t = new Target();
        object state = new object();
        // Background requests run on a worker, so the target sees Queued, Creating and Created in
        // that order and CompletedSynchronously is false.
        ICacheRequest r = c.RequestDataAsync(new Src(1), t, null, CacheRequestPriority.Background, CacheOptions.Memory, state);
        Assert.True(r.AsyncWaitHandle.WaitOne(5000));
        Assert.True(r.IsCompleted);
        Assert.False(r.CompletedSynchronously);
        Assert.Same(state, r.AsyncState);
        Assert.Equal(new[] { CacheRequestState.Queued, CacheRequestState.Creating, CacheRequestState.Created }, t.States.ToArray());
        Assert.Equal(1, t.Value);

        // A memory hit is served on the caller's thread.
        t = new Target();
        // A memory hit completes on the calling thread whatever the priority.
        r = c.RequestDataAsync(new Src(1), t, null, CacheRequestPriority.High, CacheOptions.Memory, null);
        Assert.True(r.CompletedSynchronously);
        Assert.Equal(CacheRequestState.Created, r.State);
        Assert.Equal(1, t.Value);

        t = new Target();
        // A cached-only miss still completes through the worker and fails; Src 2 is never
        // generated.
        r = c.RequestDataAsync(new Src(2), t, null, CacheRequestPriority.Idle, CacheOptions.File | CacheOptions.GetCachedOnly, null);
        Assert.True(r.AsyncWaitHandle.WaitOne(5000));
        Assert.Equal(CacheRequestState.Failed, r.State);
        Assert.Null(t.Data);
        Assert.Equal(1, g.Updates);
    }

    [Fact]
    public void CancelRequest_StopsQueuedRequest_NotFinishedOnes()
    {
        Gen g;
        ICache c = NewCache(out g);
        // Gate holds the first generation inside UpdateCacheData. Entered confirms it has begun,
        // so the cache is not idle.
        g.Gate = new ManualResetEvent(false);
        Target busyTarget = new Target(), cancelled = new Target();
        ICacheRequest busy = c.RequestDataAsync(new Src(1), busyTarget, null, CacheRequestPriority.Idle, CacheOptions.Memory, null);
        Assert.True(g.Entered.WaitOne(5000));
        Assert.False(c.IsIdle);

        // Queued behind the held generation, the second request can still be cancelled, and
        // cancelling completes it.
        ICacheRequest queued = c.RequestDataAsync(new Src(2), cancelled, null, CacheRequestPriority.Idle, CacheOptions.Memory, null);
        Assert.Equal(CacheRequestState.Queued, queued.State);
        Assert.Equal(CancelCacheRequestResult.Cancelled, c.CancelRequest(queued));
        Assert.True(queued.IsCompleted);

        // Releases the held generation, then polls IsIdle for up to 5 s.
        g.Gate.Set();
        Assert.True(busy.AsyncWaitHandle.WaitOne(5000));
        for (int i = 0; i < 100 && !c.IsIdle; i++)
            Thread.Sleep(50);
        Assert.True(c.IsIdle);
        Assert.Equal(CacheRequestState.Cancelled, queued.State);
        Assert.Equal(new[] { CacheRequestState.Queued, CacheRequestState.Cancelled }, cancelled.States.ToArray());
        // Only Src 1 was ever generated; the cancelled request saw Queued then Cancelled and
        // received no data.
        Assert.Equal(new List<int> { 1 }, g.Ids);
        Assert.Null(cancelled.Data);

        // Finished requests can no longer be cancelled. The result names the state they reached,
        // and Cancel on the request itself gives the same answer.
        Assert.Equal(CancelCacheRequestResult.AlreadyCreated, c.CancelRequest(busy));
        Assert.Equal(CacheRequestState.Created, busy.State);
        ICacheRequest failed = c.RequestData("no generator", new Target(), null, CacheOptions.Memory);
        Assert.Equal(CancelCacheRequestResult.AlreadyFailed, failed.Cancel());
    }

    [Fact]
    public void KeepAlive_ItemIsDisposedOnlyWhenRequestIsReleased()
    {
        Gen g;
        ICache c = NewCache(out g);
        // Without KeepAlive, a File-tier item is already disposed when RequestData returns.
        Target plain = Req(c, 1, CacheOptions.File);
        Assert.True(((Item)plain.Data).Disposed);
        // So is one read from its file, or generated again over it.
        Assert.True(((Item)Req(c, 1, CacheOptions.File).Data).Disposed);
        g.Force = true;
        Assert.True(((Item)Req(c, 1, CacheOptions.File).Data).Disposed);
        g.Force = false;

        // With KeepAlive the item survives until the request is disposed.
        Target kept = new Target { KeepAlive = true };
        ICacheRequest r = c.RequestData(new Src(2), kept, null, CacheOptions.File);
        Assert.False(((Item)kept.Data).Disposed);
        r.Dispose();
        Assert.True(((Item)kept.Data).Disposed);

        // An item the memory tier holds is not disposed.
        Assert.False(((Item)Req(c, 3, CacheOptions.MemoryAndFile).Data).Disposed);
        // The same holds for a later File-only request for that source.
        Assert.False(((Item)Req(c, 3, CacheOptions.File).Data).Disposed);
    }

    [Fact]
    public void FlushCacheRequest_EmptiesMemoryTier()
    {
        Gen g;
        ICache c = NewCache(out g);
        // Registers IStatistics for the flush. ShutDown in finally keeps that registration from
        // reaching other tests.
        StatisticsRegistration stats = new StatisticsRegistration();
        stats.Init();
        try
        {
            Req(c, 1, CacheOptions.Memory);
            // Flushing empties the memory tier, so Src 1 generates again as Value 2.
            PublicInterface.Get<IStatistics>().FlushCacheRequest(null);
            Assert.Equal(2, Req(c, 1, CacheOptions.Memory).Value);
        }
        finally
        {
            stats.ShutDown();
        }
    }

    [Fact]
    public void Shutdown_StopsCache_ClearsTransientFilesUnlessMaintained()
    {
        Gen g;
        ICache c = NewCache(out g);
        Req(c, 1, CacheOptions.File);
        Req(c, 2, CacheOptions.TransientFile);
        // Shutdown calls the generator's Shutdown once, removes transient files, keeps regular
        // ones, and makes later requests fail.
        c.Shutdown();
        Assert.Equal(1, g.Shutdowns);
        Assert.Empty(Files("transient"));
        Assert.Single(Files(null));
        Assert.Equal(CacheRequestState.Failed, c.RequestData(new Src(1), new Target(), null, CacheOptions.File).State);

        // With a maintenance published, the second cache's transient file for Src 3 survives
        // shutdown. The maintenance receives that folder and an id, and Revoke in finally
        // unpublishes it.
        Maintenance m = new Maintenance();
        PublicInterface.Publish<ICacheMaintenance>(m);
        try
        {
            c = NewCache(out g);
            Req(c, 3, CacheOptions.TransientFile);
            c.Shutdown();
        }
        finally
        {
            PublicInterface.Revoke<ICacheMaintenance>(m);
        }
        Assert.Single(Files("transient"));
        Assert.Equal(Path.Combine(_dir, "transient"), m.Folder);
        Assert.NotNull(m.Id);
    }

    class AudioGen : ICacheDataGenerator
    {
        public int Updates;
        /// <summary>
        /// The key is built from the source's hash code, and props must be AudioSampleProperties.
        /// </summary>
        public CacheKey CreateCacheKey(object src, object props) { return new CacheKey(GetType(), src.GetHashCode()); }
        public bool NeedUpdate(object src, object props, ICacheItem item) { return item == null; }
        public void UpdateCacheData(object src, object props, ref ICacheItem item) { Updates++; item = new AudioSampleCacheItem((string)src, (AudioSampleProperties)props); }
        public bool Deliver(ICacheRequest r, object src, object props, ICacheItem item, ICacheDataTarget t) { return t.SetData(r, item); }
        public ICacheItem CreateCacheItem() { return new AudioSampleCacheItem(); }
        public void Shutdown() { }
    }

    [Fact]
    public void AudioSampleCache_RequestSamplesReturnsCachedItem()
    {
        // Resets first so the static cache is new, then points it at this test's folder.
        ResetCaches();
        ICache c = Caches.AudioSampleCache;
        c.Directory = _dir;
        AudioGen g = new AudioGen();
        c.RegisterGenerator<string>(g);
        AudioSampleProperties props = new AudioSampleProperties(300);
        // Before anything is cached, RequestSamples returns null without generating; Updates ends
        // at 1.
        Assert.Null(c.RequestSamples("a.wav", props, CacheOptions.MemoryAndFile));

        Target t = new Target();
        Assert.Equal(CacheRequestState.Created, c.RequestData("a.wav", t, props, CacheOptions.MemoryAndFile).State);
        AudioSampleCacheItem item = (AudioSampleCacheItem)t.Data;
        Assert.Equal(300, item.SampleCount);
        // MemoryAndFile writes no .thb3 file here.
        Assert.Empty(Files(null));

        // The cached item itself is returned, while a source that was never requested gives null.
        Assert.Same(item, c.RequestSamples("a.wav", props, CacheOptions.MemoryAndFile));
        Assert.Null(c.RequestSamples(new object(), props, CacheOptions.MemoryAndFile));
        Assert.Equal(1, g.Updates);
    }

    class ThumbTarget : ICacheDataTarget
    {
        public Size Size;
        public bool NotifyNewRequest(ICacheRequest r) { return true; }
        public bool SetData(ICacheRequest r, object data) { Size = ((Bitmap)data).Size; return true; }
    }

    /// <summary>
    /// A synchronous request on the static thumbnail cache; returns the size of the bitmap it
    /// delivered.
    /// </summary>
    static Size Thumb(string path, int w, int h, CacheOptions o)
    {
        ThumbTarget t = new ThumbTarget();
        Assert.Equal(CacheRequestState.Created, Caches.ThumbnailCache.RequestData(path, t, new ThumbnailProperties(w, h), o).State);
        return t.Size;
    }

    /// <summary>
    /// Always saves PNG data, whatever extension the name carries.
    /// </summary>
    string Image(int w, int h, string name)
    {
        Directory.CreateDirectory(_dir);
        string path = Path.Combine(_dir, name);
        using (Bitmap bmp = new Bitmap(w, h))
        using (FileStream fs = new FileStream(path, FileMode.Create))
            bmp.Save(fs, ImageFormat.Png);
        return path;
    }

    [Fact]
    public void Thumbnails_FromImageFile_MemoryAndThb3File()
    {
        ResetCaches();
        // Initializes an ExtenderManager over the framework assembly in its own folder before the
        // thumbnail cache is used.
        ExtenderManager em = new ExtenderManager();
        em.Folder = Path.GetDirectoryName(typeof(Caches).Assembly.Location);
        em.Pattern = "Braveren.AppFramework.dll";
        em.Initialize(true, Guid.NewGuid());
        Maintenance m = new Maintenance();
        PublicInterface.Publish<ICacheMaintenance>(m);
        try
        {
            Caches.ThumbnailCache.Directory = _dir;
            string a = Image(40, 30, "a.PNG"), b = Image(20, 20, "b.jpg");

            // The thumbnail is scaled to exactly the requested size, so 40×30 becomes 16×12, and
            // one .thb3 file is written.
            Assert.Equal(new Size(16, 12), Thumb(a, 16, 12, CacheOptions.MemoryAndFile));
            Assert.Single(Files(null));
            Assert.Equal(new Size(8, 8), Thumb(a, 8, 8, CacheOptions.MemoryAndFile));
            // With the image deleted, the 8×8 thumbnail can only come from memory.
            File.Delete(a);
            Assert.Equal(new Size(8, 8), Thumb(a, 8, 8, CacheOptions.Memory));

            // b never enters memory: with the image gone, only its .thb3 file can serve it.
            Assert.Equal(new Size(10, 10), Thumb(b, 10, 10, CacheOptions.File));
            File.Delete(b);
            Assert.Equal(new Size(10, 10), Thumb(b, 10, 10, CacheOptions.File));
            Assert.Equal(2, Files(null).Length);

            // Two images of a large library whose paths have the same 32-bit hash code get an entry each.
            Dictionary<int, string> names = new Dictionary<int, string>();
            string twin = null, name = null;
            // Builds lowercased paths until two share a string hash code. names maps each hash to
            // its first path, and twin is set on the first clash, typically after tens of
            // thousands of names. Only those two images are actually written.
            for (int i = 0; twin == null; i++)
            {
                name = Path.Combine(_dir, "img_" + i + ".png");
                if (!names.TryGetValue(name.ToLower().GetHashCode(), out twin))
                    names.Add(name.ToLower().GetHashCode(), name);
            }
            Thumb(Image(4, 4, Path.GetFileName(twin)), 10, 10, CacheOptions.File);
            Thumb(Image(4, 4, Path.GetFileName(name)), 10, 10, CacheOptions.File);
            // Four .thb3 files show the clashing paths did not overwrite each other.
            Assert.Equal(4, Files(null).Length);

            string text = Path.Combine(_dir, "a.txt");
            File.WriteAllText(text, "x");
            // A text file cannot be loaded as an image, so the request fails.
            Assert.Equal(CacheRequestState.Failed, Caches.ThumbnailCache.RequestData(text, new ThumbTarget(), new ThumbnailProperties(8, 8), CacheOptions.File).State);
            Assert.Equal(new Size(6, 6), Thumb(Image(12, 12, "c.png"), 6, 6, CacheOptions.TransientFile));
        }
        finally
        {
            em.Shutdown();
            PublicInterface.Revoke<ICacheMaintenance>(m);
        }
        // The caller's maintenance took the transient file over, so shutting down leaves it.
        Assert.Single(Files("transient"));
    }

    [Fact]
    public void UpdateImportTimesCache_RecordsOnceAndRemoves()
    {
        Directory.CreateDirectory(_dir);
        string file = Path.Combine(_dir, "clip.avi");
        File.WriteAllText(file, "clip");
        // This proxy is published as ISettings; its ExpandSymbolicPath maps any path to the test
        // folder.
        ISettings settings = (ISettings)new SettingsProxy(_dir).GetTransparentProxy();
        PublicInterface.Publish<ISettings>(settings);
        try
        {
            // Recording a file succeeds once and then reports false. Passing true succeeds once,
            // then reports false, after which the file can be recorded again.
            Assert.True(Caches.UpdateImportTimesCache(file));
            Assert.False(Caches.UpdateImportTimesCache(file));
            Assert.True(Caches.UpdateImportTimesCache(file, true));
            Assert.False(Caches.UpdateImportTimesCache(file, true));
            Assert.True(Caches.UpdateImportTimesCache(file));
        }
        finally
        {
            PublicInterface.Revoke<ISettings>(settings);
        }
    }
}
