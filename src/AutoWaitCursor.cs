/*
 * Shows a wait cursor while the UI thread is blocked. A dispatcher timer on the UI thread keeps
 * restarting a thread-pool timer, so that timer fires and sets the wait cursor only after the UI
 * thread has missed its ticks for the whole delay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace Braveren.AppFramework
{
    public class AutoWaitCursor
    {
        static int _delay;
        static DispatcherTimer _UITimer;
        static Timer _Watcher;

		[DllImport("AfBaseToolsCPP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetWaitCursor(bool bWait);

        public static void InitFromUIThread(int delay) // must be called from UI thread
        {
            SetWaitCursor(false);

            _delay = delay;
            // delay / 3000 seconds is a third of the delay in milliseconds, so a delay of 300
            // gives a 100 ms tick and the UI normally ticks about three times per watcher period.
            _UITimer = new DispatcherTimer(TimeSpan.FromSeconds((double) delay / 3000), DispatcherPriority.Normal, OnUILifeSign, Dispatcher.CurrentDispatcher);
            _Watcher = new Timer(OnWatcher, null, delay, delay);
        }

        static void OnUILifeSign(object sender, EventArgs e) // runs on UI thread
        {
            SetWaitCursor(false);
            _Watcher.Change(_delay, _delay);
        }

        static void OnWatcher(Object stateInfo) // runs on timer specific thread -> does not disturb UI thread
        {
            SetWaitCursor(true);
        }
    }
}
