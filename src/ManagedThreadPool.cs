using System;
using System.Collections.Generic;
using System.Threading;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A pool of background worker threads of one ThreadPriority that run queued work items.
	/// minThreads threads start at once; more start on demand, up to maxThreads.
	/// </summary>
	internal class ManagedThreadPool
	{
		private class WorkItem
		{
			public WaitCallback callback;
			public object state;
			public int priority;
			public bool done;
		}

		private ThreadPriority _priority;
		private int _maxThreads;
		private List<Thread> _threads = new List<Thread>();
		private List<WorkItem> _queue = new List<WorkItem>();
		private int _busyThreads = 0;
		private bool _shutdown = false;

		public ManagedThreadPool(ThreadPriority priority, int maxThreads, int minThreads)
		{
			_priority = priority;
			_maxThreads = maxThreads;

			lock (_queue)
			{
				while (_threads.Count < Math.Min(minThreads, maxThreads))
					StartThread();
			}
		}

		/// <summary>
		/// Threads that run a work item, counting queued items a thread is about to take.
		/// </summary>
		public int ActiveThreads
		{
			get
			{
				lock (_queue)
				{
					return Math.Min(_threads.Count, _busyThreads + _queue.Count);
				}
			}
		}

		/// <summary>
		/// Queues callback(state). Items of higher priority are taken first, items of equal
		/// priority in queue order. With waitForCompletion the call returns when the item has run.
		/// </summary>
		public void QueueUserWorkItemWithState(WaitCallback callback, object state, int priority, bool waitForCompletion)
		{
			WorkItem item = new WorkItem();
			item.callback = callback;
			item.state = state;
			item.priority = priority;

			lock (_queue)
			{
				if (_shutdown)
					return;

				int index = _queue.Count;
				while ((index > 0) && (_queue[index - 1].priority < priority))
					index--;
				_queue.Insert(index, item);

				if ((_busyThreads + _queue.Count > _threads.Count) && (_threads.Count < _maxThreads))
					StartThread();

				// PulseAll, since callers waiting for completion wait on the same lock.
				Monitor.PulseAll(_queue);

				if (waitForCompletion)
				{
					while (!item.done && !_shutdown)
						Monitor.Wait(_queue);
				}
			}
		}

		/// <summary>
		/// Drops the queued items and waits up to timeout ms for the running ones to end.
		/// </summary>
		public void Shutdown(int timeout)
		{
			List<Thread> threads;
			lock (_queue)
			{
				_shutdown = true;
				_queue.Clear();
				Monitor.PulseAll(_queue);
				threads = new List<Thread>(_threads);
			}

			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			foreach (Thread thread in threads)
			{
				TimeSpan left = end - DateTime.Now;
				thread.Join(left > TimeSpan.Zero ? left : TimeSpan.Zero);
			}
		}

		private void StartThread()
		{
			Thread thread = new Thread(WorkerLoop);
			thread.Priority = _priority;
			thread.IsBackground = true;
			thread.Name = "ManagedThreadPool " + _priority.ToString();
			_threads.Add(thread);
			thread.Start();
		}

		private void WorkerLoop()
		{
			while (true)
			{
				WorkItem item;
				lock (_queue)
				{
					while ((_queue.Count == 0) && !_shutdown)
						Monitor.Wait(_queue);

					if (_shutdown)
						return;

					item = _queue[0];
					_queue.RemoveAt(0);
					_busyThreads++;
				}

				try
				{
					item.callback(item.state);
				}
				catch (Exception exc)
				{
					DebugLog.Traceln(6u, 0u, "ManagedThreadPool: work item failed: {0}", exc.Message);
				}
				finally
				{
					lock (_queue)
					{
						_busyThreads--;
						item.done = true;
						Monitor.PulseAll(_queue);
					}
				}
			}
		}
	}
}
