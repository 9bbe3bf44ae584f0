/*
 * Measures nested timing scopes and prints them as one indented report when the outermost scope
 * ends. Each constructor opens a scope on a record shared by all instances with the same user and
 * level, and each Dispose closes it. Closing a scope appends its elapsed time in completion order,
 * so children come before their parent. When the depth returns to zero, Print reorders the entries
 * parent-first, merges repeated call paths, writes the table in chunks and hands it to the first
 * registered result callback. It then resets the record for the next run.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace Braveren.AppFramework
{

    public class GBMess : IDisposable
    {
        #region Subclass

        /// <summary>
        /// One finished scope, where Level is its nesting depth and 0 is the outermost. Time starts
        /// as the scope's elapsed time and becomes the sum once Combine merges repeats into this
        /// entry, with Count, Min and Max tracking them.
        /// </summary>
        private class GBMessMsg
        {
            public string Text;
            public int Level;
            public double Time;
            public double Min;
            public double Max;
            public int Count = 1;

            public GBMessMsg(int level, double time, string text)
            {
                Text = text;
                Level = level;
                Min = Max = Time = time;
            }
        }

        /// <summary>
        /// Per-key record. Msgs is in completion order, MsgsOrdered is parent-first and
        /// MsgsCombined is the merged list. Depth counts scopes still open, and TotalTime is the
        /// outermost scope's elapsed time.
        /// </summary>
        private class GBMessThread
        {
            public ArrayList Msgs = new ArrayList(); // list of GBMessMsgs
            public ArrayList MsgsOrdered = new ArrayList();
            public ArrayList MsgsCombined = new ArrayList();
            public GBMessResult Result;
            public object Param;
            public int Depth;
            public double TotalTime;

        }

        #endregion

        #region Attributes

        bool _bDisposed;

        uint _key;
        string _text;
        double _time;

        /// <summary>
        /// Records are found or added under a lock on the dictionary and changed under a lock on
        /// the record itself. They stay in the dictionary, and Print resets them between runs.
        /// </summary>
        static Dictionary<uint, GBMess.GBMessThread> MessDict = new Dictionary<uint, GBMess.GBMessThread>();

        #endregion

        #region Methods

        public GBMess(DebugUser.UL ul, string Text)
            : this(ul.user, ul.level, Text, null, null)
        {            
        }

        public GBMess(DebugUser.UL ul, string Text, GBMessResult result, object Param)
            : this(ul.user, ul.level, Text, result, Param)
        {
        }

        public GBMess(uint user, uint level, string Text)
            : this(user, level, Text, null, null)
        {}

        public GBMess(uint user, uint level, string Text, GBMessResult result, object Param)
        {
            GBMess.GBMessThread mia = null;
            // user sits in the low 16 bits and level above them, and Print splits them back with &
            // 0xffff and >> 16. For example, user 5 and level 2 give 0x20005.
            _key = user | (level << 16);
            lock (MessDict)
            {
                if (!MessDict.TryGetValue(_key, out mia))
                {
                    mia = new GBMessThread();
                    MessDict.Add(_key, mia);
                }
            }

            lock (mia)
            {
                mia.Depth++;

                // Only the first callback of a run is kept. Print clears it again, so each run
                // must pass its own.
                if (result != null && mia.Result == null)
                {
                    mia.Result = result;
                    mia.Param = Param;
                }
            }
            
            _text = Text;
            _time = GBTools.GetTime();
        }

        ~GBMess()
        {
            Dispose(false);
        }


        // Dispose() calls Dispose(true)
        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private delegate void GBMessDelegate(GBMess gbm);

        /// <summary>
        /// Queues Dispose on the current thread's dispatcher at ApplicationIdle priority, so the
        /// scope ends and its time is taken only once that dispatcher has no higher-priority work
        /// left.
        /// </summary>
        public static void DisposeOnIdle(GBMess gbm)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                (GBMessDelegate)delegate(GBMess mess) { if (mess != null) {DebugLog.Traceln(0,0,"Dispose " + gbm._text); mess.Dispose(); mess = null; }}, gbm);
        }

        protected virtual void Dispose(bool bDisposing) // bDisposing = true: called from Dispose, = false: called from finalizer
        {
            lock (this)
            {
                if (_bDisposed)
                    return;
                double time = GBTools.GetTime() - _time;

                GBMess.GBMessThread mia = null;
                lock (MessDict)
                {
                    if (!MessDict.TryGetValue(_key, out mia))
                        return;
                }

                lock (mia)
                {
                    // Depth 0 means no scope is open on this record, for example because Print
                    // already reset it, so the instance is only marked disposed.
                    if (mia.Depth == 0)
                    {
                        _bDisposed = true;
                        return;
                    }

                    if (mia.Depth > 0)
                        mia.Depth--;

                    if (mia.Depth == 0)
                        mia.TotalTime = time;

                    // The level is the depth after decrementing, so the outermost scope is level
                    // 0, and entries arrive as scopes close, innermost first.
                    mia.Msgs.Add(new GBMess.GBMessMsg(mia.Depth, time, _text));

                    Print(mia);
                }

                _bDisposed = true;
            }
        }

        private void Print(GBMessThread mia)
        {
            
            string strText;
            bool bCombined = false;

            // Nothing is printed while outer scopes on this record are still open.
            if (mia.Depth > 0)
                return;

			// A report is built when the check passes for this user and level, or when a callback
			// is waiting. In a customer release build none is built, but the record is still reset
			// below.
			if (ResDebug.Is_wPrintf_User_Level_Active(_key & 0xffff, _key >> 16) || mia.Result != null)
            {
				if(!StatisticsRegistration.bCustomerReleaseBuild)
				{
					// For example, closing a(0) around b(1) and c(1) stores b, c, a, and ReOrder
					// turns this into a, b, c.
					ReOrder(mia, 0, 0, mia.Msgs.Count - 1);
					ArrayList msgs = mia.MsgsOrdered;

					// msgs always ends up as the combined list. bCombined only chooses the wide
					// format with count, min, average (Time / Count) and max, used when any
					// entries were merged.
					bCombined = Combine(mia);
					msgs = mia.MsgsCombined;


					string ostr = "";

					for (int i = 0; i < msgs.Count; i++)
					{
						GBMessMsg msg = msgs[i] as GBMessMsg;

						if (bCombined)
						{
							strText = string.Format("{0,2:d} | {1,9:0.0} | {2,4} | {3,9:0.0} | {4,9:0.0} | {5,9:0.0} | {6}{7}\n", msg.Level, msg.Time, msg.Count, msg.Min, msg.Time / msg.Count, msg.Max, new string(' ', msg.Level), msg.Text);
						}
						else
						{
							strText = string.Format("{0,2:d} | {1,9:0.0} | {2}{3}\n", msg.Level, msg.Time, new string(' ', msg.Level), msg.Text);
						}
						ostr += strText;
					}

					if (bCombined)
					{
						ResDebug.bd(_key & 0xffff, _key >> 16, "Dep----Total------Cnt------Min---------Avg---------Max------Func-----------------------------------------------\n");
					}
					else
					{
						ResDebug.bd(_key & 0xffff, _key >> 16, "Dep----Total-----Func-----------------------------------------------\n");
					}

					int len = ostr.Length;
					if (len < 1024)
					{
						ResDebug.bd(_key & 0xffff, _key >> 16, ostr);
					}
					else
					{
						// Long output goes out in pieces of at most 1024 characters, so 2500
						// characters are sent as 1024, 1024 and 452.
						for (int i = 0; i < len; i += 1024)
						{
							ResDebug.bd(_key & 0xffff, _key >> 16, ostr.Substring(i, Math.Min(1024, len - i)));
						}
					}

					// The callback gets the outermost scope's time and the full text, not the
					// chunks.
					if (mia.Result != null)
						mia.Result(mia.TotalTime, ostr, mia.Param);
				}
            }
            // The reset runs whether or not anything was printed, so the next outermost scope
            // starts an empty run.
            mia.Msgs.Clear();
            mia.MsgsOrdered.Clear();
            mia.MsgsCombined.Clear();
            mia.Depth = 0;
            mia.Result = null;
        }

        /// <summary>
        /// Copies Msgs into MsgsOrdered parent-first. Each entry at iDepth in the range is added,
        /// and its children are then collected by recursing one level deeper over the span from the
        /// previous sibling up to it, since children were stored after that sibling and before
        /// their parent.
        /// </summary>
        private void ReOrder(GBMessThread mia, int iDepth, int iStartIdx, int iEndIdx)
        {
            for (int i = iStartIdx; i <= iEndIdx; i++)
            {
                GBMessMsg msg = mia.Msgs[i] as GBMessMsg;
                if (msg.Level == iDepth)
                {
                    mia.MsgsOrdered.Add(msg);
                    ReOrder(mia, iDepth + 1, iStartIdx, i);
                    iStartIdx = i;
                }
            }
        }

        /// <summary>
        /// Walks the parent-first list. An entry whose text path agrees down to its own level with
        /// the entry BestMatch finds is merged into it. Otherwise it is inserted right after that
        /// entry, or appended when no entry shares its root. Returns true if anything was merged.
        /// </summary>
        private bool Combine(GBMessThread mia)
        {
            int i = 0, ic;
            bool bCount = false;
            for (i = 0; i < mia.MsgsOrdered.Count; i++)
            {
                GBMessMsg msg = mia.MsgsOrdered[i] as GBMessMsg;
                if ((ic = BestMatch(mia, i)) >= 0)
                {
                    GBMessMsg msgComb = mia.MsgsCombined[ic] as GBMessMsg;
                    if (MatchLevel(mia, ic, i) == msg.Level)
                    {
                        msgComb.Count++;
                        msgComb.Time += msg.Time;
                        if (msg.Time > msgComb.Max)
                            msgComb.Max = msg.Time;
                        if (msg.Time < msgComb.Min)
                            msgComb.Min = msg.Time;
                        bCount = true;
                    }
                    else
                    {
                        mia.MsgsCombined.Insert(ic + 1, msg);
                    }
                }
                else
                {
                    mia.MsgsCombined.Add(msg);
                }
            }

            return bCount;

        }

        /// <summary>
        /// Builds the root-first ancestor chains of combined entry c and ordered entry o and
        /// returns the last depth at which their texts agree, or -1 if the roots differ. When every
        /// compared text agrees, the result is the shorter chain's length minus one.
        /// </summary>
        private int MatchLevel(GBMessThread mia, int c, int o)
        {
            List<int> lcs = new List<int>();
            List<int> los = new List<int>();
            int lc = c;
            lcs.Add(lc);
            while ((lc = Parent(mia.MsgsCombined, lc)) >= 0)
            {
                lcs.Insert(0, lc);
            }
            lc = o;
            los.Add(lc);
            while ((lc = Parent(mia.MsgsOrdered, lc)) >= 0)
            {
                los.Insert(0, lc);
            }
            lc = Math.Min(lcs.Count, los.Count);
            int i;
            for (i = 0; i < lc; i++)
            {
                if ((mia.MsgsCombined[lcs[i]] as GBMessMsg).Text != (mia.MsgsOrdered[los[i]] as GBMessMsg).Text)
                    return i - 1;
            }
            return i - 1;


        }

        /// <summary>
        /// Returns the index of the nearest earlier entry with a smaller level, which in a
        /// parent-first list is the parent. Returns -1 for a root, an index past the end or an
        /// entry that is not a message.
        /// </summary>
        private int Parent(ArrayList Msgs, int i)
        {
            if (i >= Msgs.Count)
                return -1;
            GBMessMsg msg = Msgs[i] as GBMessMsg;
            if (msg == null)
                return -1;
            int c = msg.Level;
            while (true)
            {
                i -= 1;
                if (i < 0)
                    return -1;
                msg = Msgs[i] as GBMessMsg;
                if (msg == null)
                    return -1;
                if (msg.Level < c)
                    return i;

            }

        }

        /// <summary>
        /// Scans MsgsCombined from the end and returns the first entry that matches the whole path
        /// at the same level. Failing that, it returns the entry with the deepest partial match,
        /// the later one on ties, or -1 when no entry shares even the root.
        /// </summary>
        private int BestMatch(GBMessThread mia, int o)
        {
            // find a position in the combined list where the current msg logically belongs to
            int best = -1;
            int bestLevel = -1;
            int matchLevel;
            int level = (mia.MsgsOrdered[o] as GBMessMsg).Level;

            for (int i = mia.MsgsCombined.Count - 1; i >= 0; i--)
            {
                matchLevel = MatchLevel(mia, i, o);
                if (matchLevel == level && matchLevel == (mia.MsgsCombined[i] as GBMessMsg).Level)
                    return i;
                else if (matchLevel > bestLevel)
                {
                    bestLevel = matchLevel;
                    best = i;
                }
            }
            return best;
        }

        private static void MyMessResult(double Time, string Details, object Name)
        {
			ResDebug.bd(0,0, Details);
			ResDebug.bd(0, 0, string.Format("total time = {0}, name = {1}\n", Time, Name as string));
        }

        /// <summary>
        /// Ten identical subtrees run inside one outer scope, so Combine merges them and the wide
        /// format is printed.
        /// </summary>
        public static void Test()
        {
            using (GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Thousands"))
            {
                for (int i = 0; i < 10; i++)
                {
                    using (GBMess m = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "To Combine"))
                    {
                        Thread.Sleep(1);
                        Animals1();
                        Animals2();

                    }
                }
            }
        }
     
        private static void Animals1()
        {
            using (GBMess f = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Cats"))
            {
                Thread.Sleep(2);
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Pünktchen"))
                {
                    Thread.Sleep(2);
                }
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Blacky"))
                {
                    Thread.Sleep(2);
                }
                using (GBMess x = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Whitey"))
                {
                    Thread.Sleep(2);
                }
            }
            using (GBMess f = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Dogs"))
            {
                Thread.Sleep(2);
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Wuff"))
                {
                    Thread.Sleep(2);
                }

                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Kläff"))
                {
                    Thread.Sleep(2);
                }

            }
        }
        private static void Animals2()
        {
            using (GBMess f = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Cats"))
            {
                Thread.Sleep(2);
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Pünktchen"))
                {
                    Thread.Sleep(2);
                }
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Blacky"))
                {
                    Thread.Sleep(2);
                }
                using (GBMess x = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Pfötchen"))
                {
                    Thread.Sleep(2);
                }
            }
            using (GBMess f = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Dogs"))
            {
                Thread.Sleep(2);
                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Wolf"))
                {
                    Thread.Sleep(2);
                }

                using (GBMess b = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "Kläff"))
                {
                    Thread.Sleep(2);
                }
            }
        }

        /// <summary>
        /// Each loop pass is its own outermost scope, so it prints and calls MyMessResult once per
        /// pass and registers the callback anew each time.
        /// </summary>
        public static void Test2()
        {
            for (int i = 0; i < 10; i++) // with loop it works like a charm
            using (GBMess g = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "aaa 200", MyMessResult, "Sepp"))
            {
                Thread.Sleep(10);

                bbb();
                ccc();
                ddd();
            }
        }

        private static void bbb()
        {
            using(GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "bbb 20"))
            {
                Thread.Sleep(20);
            }
        }

        private static void ccc()
        {
            using (GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "ccc 140"))
            {
                Thread.Sleep(30);
                eee();
            }
        }

        private static void ddd()
        {
            using (GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "ddd 40"))
            {
                Thread.Sleep(40);
            }
        }

        private static void eee()
        {
            using (GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "eee 110"))
            {
                Thread.Sleep(50);
                fff();
            }
        }

        private static void fff()
        {
            using (GBMess ggg = new GBMess(DebugUser.Perf.Misc.LoadExtenders, "fff 60"))
            {
                Thread.Sleep(60);
            }
        }


        #endregion
    }
}
