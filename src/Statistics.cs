/*
 * Collects usage statistics: the first constructed instance installs a mouse hook on its own
 * thread, and the hook passes each cursor position through a static multicast delegate to every
 * live instance. Each instance records recent move distances and intervals in three-slot ring
 * buffers and condenses them into a weighted distance and move rate on request. Uptime accumulates
 * only across activity gaps shorter than 60000 time units and is reset by each query. Memory
 * figures come from a native call plus the GC, and flush or background-suspend requests are raised
 * through two event objects that the constructor publishes.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Collects mouse, uptime, idle and memory statistics; the constructor installs a thread-local
    /// mouse hook that stays until the last instance calls UnhookMouse.
    /// </summary>
    class Statistics : IStatistics, IPublicInterface
    {
        Point _MS_LastPos = new Point(0, 0);
        double _MS_LastTime;
        /// <summary>
        /// Ring-buffer length; the averages in GetMouseStatistics divide by this.
        /// </summary>
        const int _MS_Depth = 3;
        /// <summary>
        /// Recent move distances, written at _MS_dstidx and kept in step with _MS_mpsarr.
        /// </summary>
        double[] _MS_dstarr = new double[_MS_Depth];
        /// <summary>
        /// Recent intervals between moves, in GetTime units, written at _MS_mpsidx.
        /// </summary>
        double[] _MS_mpsarr = new double[_MS_Depth];
        int _MS_dstidx;
        int _MS_mpsidx;

        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Held in a static field so the delegate stays referenced and is not garbage collected
        /// while native code still holds the hook pointer.
        /// </summary>
        static Braveren.AppFramework.Statistics.HookProc MouseHookProcedure;
        /// <summary>
        /// Hook handle; 0 means no hook is installed.
        /// </summary>
        static int hHook = 0;
        public const int WH_MOUSE = 7;
        public delegate void MouseCallback(Point p);
        /// <summary>
        /// Holds the callback of every instance that has not called UnhookMouse.
        /// </summary>
        static MouseCallback MouseCallbacks;

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout lets PtrToStructure fill the fields in declared order from the native
        /// data at lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MouseHookStruct
        {
            public Win32Point pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }

        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };

        static void HookMouse(bool bHook)
        {
            if (bHook)
            {
                // Repeated calls are ignored, so later instances reuse the existing hook instead
                // of installing another.
                if (hHook != 0) return;

#pragma warning disable CA1416
                MouseHookProcedure = new Braveren.AppFramework.Statistics.HookProc(MouseHookProc);
                // A null module handle plus the current thread id limits the hook to the thread
                // that constructed the first instance.
                hHook = SetWindowsHookEx(WH_MOUSE, MouseHookProcedure, (IntPtr)0, AppDomain.GetCurrentThreadId());
#pragma warning restore CA1416
            }
            else
            {
                // Unhooking when no hook exists does nothing, and resetting the handle to 0 lets a
                // later HookMouse(true) install a new one.
                if (hHook == 0) return;
                UnhookWindowsHookEx(hHook);
                hHook = 0;
            }
        }

        static int MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            MouseHookStruct MyMouseHookStruct = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
            // Negative codes must be handed straight on without processing.
            if (nCode < 0) return CallNextHookEx(hHook, nCode, wParam, lParam);

            // Throws if no callback is registered; in this library the constructor always adds
            // one before hooking, and UnhookMouse unhooks before it removes the last one.
            MouseCallbacks(new Point(MyMouseHookStruct.pt.X, MyMouseHookStruct.pt.Y));

            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }

        void MouseStatisticsCallback(Point p)
        {
            // An unchanged position is ignored, so it neither adds an entry nor advances
            // _MS_LastTime.
            if (p.Equals(_MS_LastPos)) return;

            double time = GBTools.GetTime();
            double dt = time - _MS_LastTime;
            // Long gaps push up to _MS_Depth-1 idle entries, each with a zero distance, before the
            // real move; with dt 120 the loop writes intervals 120 and 70 and stops at 20, then
            // the move adds 120, leaving intervals [120, 70, 120] and distances [0, 0, d].
            for (int i = _MS_Depth - 1; i > 0 && dt > 50; dt -= 50, i--)
            {
                _MS_mpsarr[_MS_mpsidx] = dt;
                _MS_mpsidx = (_MS_mpsidx + 1) % _MS_Depth;
                _MS_dstarr[_MS_dstidx] = 0;
                _MS_dstidx = (_MS_dstidx + 1) % _MS_Depth;
            }
            _MS_mpsarr[_MS_mpsidx] = time - _MS_LastTime;
            _MS_mpsidx = (_MS_mpsidx + 1) % _MS_Depth;
            _MS_LastTime = time;

            // Straight-line distance between the previous and current cursor positions.
            _MS_dstarr[_MS_dstidx] = Point.Subtract(p, _MS_LastPos).Length;
            _MS_dstidx = (_MS_dstidx + 1) % _MS_Depth;
            _MS_LastPos = p;
        }

        public Statistics()
        {
            // The callback is added before hooking so the hook procedure never finds the delegate
            // empty.
            MouseCallbacks += MouseStatisticsCallback;
            HookMouse(true);
            PublicEvent.Publish(_PEFlushCache);
            PublicEvent.Publish(_PEBackgroundActivity);
        }

        /// <summary>
        /// Undoes the constructor's hook: drops this instance's callback, and the hook itself
        /// first when no other callback is left, so the hook never calls in without one.
        /// </summary>
        internal void UnhookMouse()
        {
            // Delegate subtraction removes this instance's entry; if it is not there, the list
            // comes back unchanged, so a repeated call does not touch other instances' callbacks.
            MouseCallback rest = MouseCallbacks - new MouseCallback(MouseStatisticsCallback);
            if (rest == null) HookMouse(false);
            MouseCallbacks = rest;
        }

        public string Description => "IStatistics";

        Version _Build;
        string _SkuName;
        public bool bCustomerReleaseBuild = false;

        double _LastUserTime;
        double _LastSystemTime;
        double _LastClickTime;
        double _LastQueryTime;
        double _UpTime;

        public void ReportUptimeActivity(ActivityType type)
        {
            double time = GBTools.GetTime();
            // Only gaps under 60000 count as up time, measured from the later of the last query
            // and the last activity; with activity at 1000, no query and the next activity at
            // 31000, 30000 is added.
            if (time - _LastClickTime < 60000) _UpTime += time - Math.Max(_LastQueryTime, _LastClickTime);
            _LastClickTime = time;

            // Records the time of the last activity for its kind, which GetLastActivity reads.
            if (type == ActivityType.User) _LastUserTime = time;
            else _LastSystemTime = time;
        }
        public double QueryUptime()
        {
            double time = GBTools.GetTime();
            if (time - _LastClickTime < 60000) _UpTime += time - Math.Max(_LastQueryTime, _LastClickTime);
            // Returns what accumulated since the previous query, then restarts the count from now.
            double result = _UpTime;
            _UpTime = 0;
            _LastQueryTime = time;
            return result;
        }
        public double GetLastActivity(ActivityType type)
        {
            // Time elapsed since the last activity of that kind, counted from GetTime's zero if
            // none has been reported.
            if (type == ActivityType.User) return GBTools.GetTime() - _LastUserTime;
            else return GBTools.GetTime() - _LastSystemTime;
        }
        public bool GetMouseStatistics(out double Distance, out int MovesPerSecond)
        {
            Distance = 0;
            MovesPerSecond = 0;
            double secs = GBTools.GetTime() - _MS_LastTime;
            // More than 200 units without movement returns true with both outputs at zero.
            if (secs > 200) return true; // do not report distance and mps if there has been no movement

            // Weight falls linearly from 1 just after a move to 0 at 200 units.
            double weight = (200 - secs) / 200;
            double msecs = 0;
            for (int i = 0; i < _MS_Depth; i++)
            {
                Distance += _MS_dstarr[i];
                msecs += _MS_mpsarr[i];
            }
            Distance /= _MS_Depth;
            // Rate is 1000 divided by the average interval; intervals [120, 70, 120] sum to 310,
            // giving (int)(3000/310) = 9, which a weight of 0.75 then reduces to 6.
            MovesPerSecond = msecs > 0 ? (int)(1 / msecs * 1000 * _MS_Depth) : 0;

            Distance *= weight;
            MovesPerSecond = (int)(MovesPerSecond * weight);
            return true;
        }
        public bool GetVersionInfo(out Version Build, out string SKU)
        {
            Build = _Build;
            SKU = _SkuName;
            return true;
        }
        public bool SetVersionInfo(Version Build, string SKU)
        {
            _Build = Build;
            _SkuName = SKU;
            return true;
        }

        public bool IsCustomerReleaseBuild => bCustomerReleaseBuild;

        [DllImport("AfBaseToolsCPP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetMemoryStatus(out UInt64 TotalFree, out UInt64 TotalFreeBlocks, out UInt64 Largest, out UInt64 Commit, out UInt64 Private,
            out UInt32 h1, out UInt32 h2, out UInt32 h3, out UInt32 h4, out UInt32 h5, out UInt32 h6);
        public MemoryInfo GetMemoryInfo()
        {
            MemoryInfo info = new MemoryInfo();
            // The native call writes straight into the info fields and the six histogram slots.
            GetMemoryStatus(out info.virtTotalFree, out info.virtFreeBlocks, out info.virtLargestBlock, out info.virtCommit, out info.totalUsed,
                out info.virtHistogram[0], out info.virtHistogram[1], out info.virtHistogram[2], out info.virtHistogram[3], out info.virtHistogram[4], out info.virtHistogram[5]);
            // Passing false reads the managed heap size without forcing a collection.
            info.managedUsed = GC.GetTotalMemory(false);

            bool bHisto = ResDebug.Is_wPrintf_User_Level_Active(DebugUser.Perf.Misc.u, 10u);
            if (bHisto)
            {
                // The header is logged only when logging has just switched on, tracked by
                // bLastHisto across calls.
                if (!bLastHisto) DebugLog.Traceln(DebugUser.Perf.Misc.u, 10u, info.Header);
                DebugLog.Traceln(DebugUser.Perf.Misc.u, 10u, info.ToString());
            }
            bLastHisto = bHisto;

            return info;
        }
        bool bLastHisto = false;

        public void FlushCacheRequest(object Hint)
        {
            // Listeners are told to drop caches first; the collect, wait, collect sequence then
            // also frees objects released by finalizers.
            _PEFlushCache.Execute(Hint);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public void ControlBackgroundActivity(bool bSuspend, object Hint)
        {
            _PEBackgroundActivity.Execute(bSuspend, Hint);
        }

        /// <summary>
        /// Created at field initialization, before the constructor body publishes them.
        /// </summary>
        readonly PublishEvent_FlushCache _PEFlushCache = new PublishEvent_FlushCache();
        readonly PublishEvent_ControlBackgroundActivity _PEBackgroundActivity =new PublishEvent_ControlBackgroundActivity();
    }
}
