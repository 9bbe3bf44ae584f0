/*
 * Caches data that generators build for source objects, in a weak-reference memory cache kept
 * alive by a bounded queue and in key-named files under a cache folder with a transient subfolder.
 * A request finds a generator through the source's runtime type and builds a key. It then looks in
 * memory and then in files, asks the generator whether to rebuild, writes any new item back and
 * has the generator deliver it to the target. Synchronous requests do all of this on the caller's
 * thread. Asynchronous ones look only in memory there and queue the rest to one of three thread
 * pools chosen by priority. Start runs lazily on the first request and cannot run again after
 * Shutdown; items delivered without Memory caching may be disposed after delivery, at once or, for
 * keep-alive requests, when DisposeItemForRequest is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Braveren.AppFramework
{
	/// <summary>
	/// One instance owns its memory cache, thread pools, generator list and folder, while the
	/// keep-alive dispose map is static and shared by all instances.
	/// </summary>
	internal class Cache: ICache, IPublicInterface, ICacheInternal
	{
		/// <summary>
		/// Maps keep-alive requests to the item that must outlive delivery, until
		/// DisposeItemForRequest removes and disposes it; adding a request already present throws
		/// from Dictionary.Add.
		/// </summary>
		private static Dictionary<ICacheRequest, ICacheItem> _explicitDisposeRequests = new Dictionary<ICacheRequest, ICacheItem>();
		/// <summary>
		/// Index is the pool slot: RequestDataAsync maps Idle to 0, Background to 1 and High to 2,
		/// and Start builds one pool per entry with that thread priority.
		/// </summary>
		private static ThreadPriority[] _threadPriorities = { ThreadPriority.Lowest, ThreadPriority.BelowNormal, ThreadPriority.Normal };
		/// <summary>
		/// Subfolder of the cache directory for transient files; the write, read, clear and
		/// external-maintenance paths all build on it.
		/// </summary>
		private static String TRANSIENT_FOLDER = "transient";

		/// <summary>
		/// Carries everything a queued request needs from RequestDataAsync to
		/// CreateCacheItemThreaded, including any item already found in memory.
		/// </summary>
		class CacheThreadParams
		{
			public object cacheItemSource;
			public CacheKey cacheKey;
			public ICacheDataTarget target;
			public object requestProps;
			public ICacheDataGenerator generator;
			public ICacheItem cacheItem;
			public CacheOptions cacheOptions;
			public CacheRequest request;
		}

		private string _cacheDirectory = null;
		/// <summary>
		/// CacheUniqueID comes from the object's hash code and is handed to external transient
		/// maintenance in Start; the default limit of 40 * 1024 KB is 40960 KB.
		/// </summary>
		public Cache()
		{
			CacheUniqueID = GetHashCode().ToString();
			TransientFilesLimitKB = 40 * 1024;
		}

		// ICache
		public string Description
		{
			get { return "Cache"; }
		}

		public string CacheUniqueID
		{
			get; set;
		}

		/// <summary>
		/// Read each time a file name is built, so a change moves later reads and writes; Start
		/// only fills in a default when it is still null and creates the folder.
		/// </summary>
		public String Directory
		{
			get { return _cacheDirectory; }
			set { _cacheDirectory = value; }
		}

		/// <summary>
		/// Number of entries the MRU queue holds strongly; read on every add, so lowering it trims
		/// only one entry per later add.
		/// </summary>
		public int MemCacheKeepRequestsCount
		{
			get { return _mruListMaxCount; }
			set { _mruListMaxCount = value; }
		}

		/// <summary>
		/// Threads per pool; read only when Start builds the pools, so it must be set before the
		/// first request or Clear.
		/// </summary>
		public int WorkerThreadCount
		{
			get { return _poolThreadCount; }
			set { _poolThreadCount = value; }
		}

		/// <summary>
		/// Before Start the pools are null, so the cache reports busy; afterwards it is idle when
		/// no pool has an active thread.
		/// </summary>
		public bool IsIdle
		{
			get
			{
				foreach (ManagedThreadPool pool in _threadPool)
				{
					if ((pool == null) || (pool.ActiveThreads > 0))
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Passed once to external transient maintenance in Start; nothing else here reads it.
		/// </summary>
		public uint TransientFilesLimitKB { get; set; }

		/// <summary>
		/// Only looks up, memory then files; it never calls NeedUpdate or builds data, and returns
		/// null when no generator accepts the source or cacheOptions is 0.
		/// </summary>
		public ICacheItem RequestSamples(object srcObject, object requestProps, CacheOptions cacheOptions)
		{
			CacheKey key;
			ICacheDataGenerator generator = FindGenerator(srcObject, requestProps, out key);
			if (generator == null)
				return null;

			return GetItemFromCache(generator, key, requestProps, cacheOptions);
		}

		/// <summary>
		/// Runs the whole request on the caller's thread and returns a request in Created or Failed
		/// state: start the cache, let the target accept the request, find a generator and key,
		/// look in memory and files, rebuild if the generator asks (unless GetCachedOnly), then
		/// deliver.
		/// </summary>
		public ICacheRequest RequestData(object srcObject, ICacheDataTarget target, object requestProps, CacheOptions cacheOptions)
		{
			CacheRequest request = new CacheRequest(this);
			request.AsyncState = null;
			request.CompletedSynchronously = true; // fake sync
			request.State = CacheRequestState.Creating;

			if (!Start())
			{
				request.State = CacheRequestState.Failed;
				return request;
			}

			// The target may refuse; the request then fails before any lookup.
			if (!target.NotifyNewRequest(request))
			{
				request.State = CacheRequestState.Failed;
				return request;
			}

			CacheKey key;
			ICacheDataGenerator generator = FindGenerator(srcObject, requestProps, out key);
			if (generator == null)
			{
				request.State = CacheRequestState.Failed;
				return request;
			}

			ICacheItem cacheItem = GetItemFromCache(generator, key, requestProps, cacheOptions);

			// Remembers whether the item came from a cache, since UpdateCacheData may replace or
			// null it through the ref.
			bool haveCacheItem = cacheItem != null;

			if (((cacheOptions & CacheOptions.GetCachedOnly) == 0) &&
					generator.NeedUpdate(srcObject, requestProps, cacheItem))
			{
				generator.UpdateCacheData(srcObject, requestProps, ref cacheItem);
				if (cacheItem != null)
				{
					// Goes to files and memory according to the flags in cacheOptions.
					WriteItemToCache(key, requestProps, cacheItem, cacheOptions);
				}
				else if (haveCacheItem)
				{
					// outdated cacheItem was deleted or updated
					// we still can use - done by generator.Deliver()
					cacheItem = GetItemFromFileCache(generator, key, requestProps, cacheOptions);
				}
			}

			// With GetCachedOnly and nothing cached there is nothing to deliver, so the request
			// fails; otherwise the generator is asked to deliver even a null item.
			if ((cacheItem != null) || ((cacheOptions & CacheOptions.GetCachedOnly) == 0))
			{
				if (generator.Deliver(request, srcObject, requestProps, cacheItem, target))
				{
					// An item the memory cache holds is not disposed here, since later requests
					// may still get it. A new item, or one read from a file, is.
					if (((cacheOptions & CacheOptions.Memory) == 0) &&
							(!haveCacheItem || (cacheItem != GetItemFromMemoryCache(key, requestProps))))
					{
						// no memory caching requested and the item is not in the memory cache
						DisposeCacheItem(request, cacheItem);
					}
					request.State = CacheRequestState.Created;
					return request;
				}
			}

			request.State = CacheRequestState.Failed;
			return request;
		}

		/// <summary>
		/// Only IDisposable items are handled; for a KeepAlive request the item is parked in the
		/// shared map instead of being disposed now.
		/// </summary>
		private static void DisposeCacheItem(ICacheRequest request, ICacheItem cacheItem)
		{
			IDisposable disposable = cacheItem as IDisposable;
			if (disposable != null)
			{
				if (request.KeepAlive)
				{
					// this will cause a memory leak as long as Cache.DisposeItemForRequest(request) is not called
					lock (_explicitDisposeRequests)
					{
						_explicitDisposeRequests.Add(request, cacheItem);
					}
				}
				else
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Delegates wholly to the request object.
		/// </summary>
		public CancelCacheRequestResult CancelRequest(ICacheRequest request)
		{
			return request.Cancel(); // -> CacheRequest
		}

		/// <summary>
		/// Returns at once. CompletedSynchronously is true when the request fails early or is
		/// delivered here without a rebuild; otherwise it is queued with state Queued and completed
		/// by a pool thread.
		/// </summary>
		public ICacheRequest RequestDataAsync(
				object srcObject,
				ICacheDataTarget target,
				object requestProps,
				CacheRequestPriority prio,
				CacheOptions cacheOptions,
				object state)
		{
			CacheRequest request = new CacheRequest(this);
			request.AsyncState = state;

			if (!Start())
			{
				request.State = CacheRequestState.Failed;
				return request;
			}

			if (!target.NotifyNewRequest(request))
			{
				request.State = CacheRequestState.Failed;
				request.CompletedSynchronously = true;
				return request;
			}

			CacheKey key;
			ICacheDataGenerator generator = FindGenerator(srcObject, requestProps, out key);
			if (generator == null)
			{
				request.State = CacheRequestState.Failed;
				request.CompletedSynchronously = true;
				return request;
			}

			ICacheItem cacheItem = null;

			// Only the memory cache is checked on the caller's thread; file reads are left to the
			// worker.
			if ((cacheOptions & CacheOptions.Memory) != 0)
			{
				cacheItem = GetItemFromMemoryCache(key, requestProps);
			}
			// Example: GetCachedOnly with a memory hit delivers here; GetCachedOnly with no memory
			// hit skips delivery and falls through to the queue, where the worker tries the files.
			if (!generator.NeedUpdate(srcObject, requestProps, cacheItem) ||
					((cacheOptions & CacheOptions.GetCachedOnly) != 0))
			{
				request.CompletedSynchronously = true;
				if ((cacheItem != null) || ((cacheOptions & CacheOptions.GetCachedOnly) == 0))
				{
					// just use files
					if (generator.Deliver(request, srcObject, requestProps, cacheItem, target))
						request.State = CacheRequestState.Created;
					else
						request.State = CacheRequestState.Failed;

					return request;
				}
			}

			request.CompletedSynchronously = false;
			request.State = CacheRequestState.Queued;

			CacheThreadParams cacheThreadParams = new CacheThreadParams();
			cacheThreadParams.cacheItemSource = srcObject;
			cacheThreadParams.cacheKey = key;
			cacheThreadParams.requestProps = requestProps;
			cacheThreadParams.generator = generator;
			cacheThreadParams.cacheItem = cacheItem;
			cacheThreadParams.target = target;
			cacheThreadParams.cacheOptions = cacheOptions;
			cacheThreadParams.request = request;

			// A priority not listed in the switch falls back to slot 0, the Lowest-priority pool.
			int i = 0;
			switch(prio)
			{
				case CacheRequestPriority.Idle:		   i = 0; break;
				case CacheRequestPriority.Background:  i = 1; break;
				case CacheRequestPriority.High:		   i = 2; break;
			}

			// Start has built the pools by this point, so the chosen slot is not null.
			_threadPool[i].QueueUserWorkItemWithState(CreateCacheItemThreaded, cacheThreadParams, 0, false);
			return cacheThreadParams.request;
		}

		/// <summary>
		/// Uses the generator list of the first registered type assignable from the source's
		/// runtime type, then the first generator in it whose key is not CacheKey.None. The source
		/// must not be null; key is CacheKey.None whenever null is returned.
		/// </summary>
		private ICacheDataGenerator FindGenerator(object itemSource, object requestProps, out CacheKey key)
		{
			List<ICacheDataGenerator> generators = FindGeneratorsByType(itemSource.GetType());
			if (generators == null)
			{
				key = CacheKey.None;
				return null;
			}

			foreach (ICacheDataGenerator generator in generators)
			{
				CacheKey tryKey = generator.CreateCacheKey(itemSource, requestProps);
				if (tryKey != CacheKey.None)
				{
					key = tryKey;
					return generator;
				}
			}

			key = CacheKey.None;
			return null;
		}

		/// <summary>
		/// The file target is the transient folder when TransientFile or TransientFileOnly is set,
		/// even if File is set too, so an item goes to one folder only. Only persistable items are
		/// written, through a temp file that replaces the cache file on success; memory caching
		/// happens whether or not the file write succeeded.
		/// </summary>
		private void WriteItemToCache(CacheKey key, object requestProps, ICacheItem cacheItem, CacheOptions cacheOptions)
		{
			bool writeToTransientFileCache = ((cacheOptions & CacheOptions.TransientFile) != 0) ||
											 ((cacheOptions & CacheOptions.TransientFileOnly) != 0);

			if (((cacheOptions & CacheOptions.File) != 0) ||
				writeToTransientFileCache)
			{
				if (cacheItem.IsPersistable)
				{
					String cachePath;
					String cacheFilename = GetCacheFileName(key, requestProps, writeToTransientFileCache, out cachePath);
					// The thread id suffix keeps concurrent writers of the same key from sharing a
					// temp file.
					String tempFilename = cacheFilename + "_" + Thread.CurrentThread.ManagedThreadId.ToString();
					// Creates the two-hex-digit bucket folder on demand; an existing folder is
					// left as is.
					System.IO.Directory.CreateDirectory(cachePath);

					// Stream-capable items get a file opened here; others write to the temp path
					// themselves.
					if (cacheItem.CanHandleStream)
					{
						try
						{
							bool writeSuccessful = false;

							using (Stream stream = new System.IO.FileStream(tempFilename, FileMode.Create, FileAccess.Write, System.IO.FileShare.None))
							{
								if (cacheItem.Write(stream, requestProps))
									writeSuccessful = true;
							}
							if (writeSuccessful)
							{
								// File.Move fails if the destination exists, so the old file is
								// deleted first. A reader can keep it from being deleted, and
								// another thread can recreate it before the move; the IOException
								// handler covers both and removes the temp file.
								try
								{
									File.Delete(cacheFilename);
									File.Move(tempFilename, cacheFilename);
								}
								catch (IOException)
								{
									// destination exists or is in use, due to multi-thread race condition
									File.Delete(tempFilename);
								}
							}
							else
							{
								File.Delete(tempFilename);
							}
						}
						catch (IOException)
						{
						}
					}
					else
					{
						try
						{
							// Any exception from the item's own write or the rename is swallowed,
							// so a failed write leaves the cache file as it was.
							if (cacheItem.Write(tempFilename, requestProps))
							{
								try
								{
									File.Delete(cacheFilename);
									File.Move(tempFilename, cacheFilename);
								}
								catch (IOException)
								{
									// destination exists or is in use, due to multi-thread race condition
									File.Delete(tempFilename);
								}
							}
						}
						catch
						{
						}
					}
				}
			}

			if ((cacheOptions & CacheOptions.Memory) != 0)
			{
				// Replace mode, so an updated item overwrites the old reference for the key.
				AddToMemoryCache(key, requestProps, cacheItem, true); // allow update
			}
		}

		/// <summary>
		/// requestProps is not used; every request shares the one dictionary.
		/// </summary>
		private Dictionary<CacheKey, WeakReference> GetMemoryCache(object requestProps)
		{
			return _memoryCache;
		}

		/// <summary>
		/// Always true, so every lookup goes to the shared dictionary.
		/// </summary>
		private bool HaveMemoryCache(object requestProps)
		{
			return true;
		}

		/// <summary>
		/// Values are weak references, so items can be collected; the MRU queue holds the strong
		/// references that keep recent ones alive, and the cleanup timer drops dead entries.
		/// </summary>
		private Dictionary<CacheKey, WeakReference> _memoryCache = new Dictionary<CacheKey, WeakReference>();
		/// <summary>
		/// Lookups take the reader lock; adds, clears and cleanup take the writer lock.
		/// </summary>
		private ReaderWriterLock _memoryCacheLock = new ReaderWriterLock();
		/// <summary>
		/// With replace false an existing key throws from Dictionary.Add; the callers here all pass
		/// true. The item joins the MRU queue after the lock is released.
		/// </summary>
		private void AddToMemoryCache(CacheKey key, object requestProps, ICacheItem cacheItem, bool replace)
		{
			WeakReference cacheRef = new WeakReference(cacheItem);
			try
			{
				_memoryCacheLock.AcquireWriterLock(Timeout.Infinite);
				if (replace)
					GetMemoryCache(requestProps)[key] = cacheRef;
				else
					GetMemoryCache(requestProps).Add(key, cacheRef);
			}
			finally
			{
				_memoryCacheLock.ReleaseWriterLock();
			}

			AddToMruList(cacheItem);
		}

		/// <summary>
		/// The dictionary is read under the reader lock, while liveness and the target are checked
		/// after release. A hit is re-enqueued in the MRU list so recently used items stay strongly
		/// held.
		/// </summary>
		private ICacheItem GetItemFromMemoryCache(CacheKey key, object requestProps)
		{
			WeakReference cacheRef = null;

			bool itemFound;

			try
			{
				_memoryCacheLock.AcquireReaderLock(Timeout.Infinite);
				if (HaveMemoryCache(requestProps))
				{
					itemFound = GetMemoryCache(requestProps).TryGetValue(key, out cacheRef);
				}
				else
				{
					itemFound = false;
				}
			}
			finally
			{
				_memoryCacheLock.ReleaseReaderLock();
			}

			if (itemFound && cacheRef.IsAlive)
			{
				ICacheItem cacheItem = cacheRef.Target as ICacheItem;
				AddToMruList(cacheItem);
				return cacheItem;
			}

			return null;
		}

		/// <summary>
		/// FIFO of strong references. An item used repeatedly is enqueued once per use, so
		/// duplicates count toward the limit; with the limit at 1000, the 1001st add dequeues the
		/// oldest entry.
		/// </summary>
		private Queue<ICacheItem> _mruList = new Queue<ICacheItem>();
		private int _mruListMaxCount = 1000; // cache maximal n cacheItems
		private void AddToMruList(ICacheItem cacheItem)
		{
			lock (_mruList)
			{
				_mruList.Enqueue(cacheItem);
				if (_mruList.Count > _mruListMaxCount)
				{
					_mruList.Dequeue();
				}
			}
		}

		/// <summary>
		/// cacheOptions 0 skips both lookups; any other value checks memory first, even without the
		/// Memory flag, then files.
		/// </summary>
		private ICacheItem GetItemFromCache(ICacheDataGenerator generator, CacheKey key, object requestProps, CacheOptions cacheOptions)
		{
			if (cacheOptions == 0)
				return null;

			ICacheItem cacheItem = GetItemFromMemoryCache(key, requestProps);
			if (cacheItem != null)
				return cacheItem;

			return GetItemFromFileCache(generator, key, requestProps, cacheOptions);
		}


		/// <summary>
		/// Example: TransientFileOnly reads only the transient folder; TransientFile reads the
		/// regular folder and falls back to the transient one; other options read only the regular
		/// folder.
		/// </summary>
		private ICacheItem GetItemFromFileCache(ICacheDataGenerator generator, CacheKey key, object requestProps, CacheOptions cacheOptions)
		{
			ICacheItem cacheItem = null;
			if ((cacheOptions & CacheOptions.TransientFileOnly) != 0)
			{
				// only search transient file cache file cache
				cacheItem = GetItemFromFileCache(generator, key, requestProps, cacheOptions, true);
			}
			else
			{
				// search in regular file
				cacheItem = GetItemFromFileCache(generator, key, requestProps, cacheOptions, false);
				if ((cacheItem == null) && ((cacheOptions & CacheOptions.TransientFile) != 0))
				{
					// search also in transient file cache
					cacheItem = GetItemFromFileCache(generator, key, requestProps, cacheOptions, true);
				}
			}

			return cacheItem;
		}

		/// <summary>
		/// Builds an empty item from the generator and lets it read the file, by stream or by path.
		/// A missing file, a false return or any exception gives null; a successful read is also
		/// added to memory when Memory is set.
		/// </summary>
		private ICacheItem GetItemFromFileCache(ICacheDataGenerator generator, CacheKey key, object requestProps, CacheOptions cacheOptions, bool transientCache)
		{
			String path = GetCacheFileName(key, requestProps, transientCache);
			if (new FileInfo(path).Exists)
			{
				// need 2nd attempt to read
				ICacheItem cacheItem = generator.CreateCacheItem();
				if (cacheItem.CanHandleStream)
				{
					try
					{
						using (Stream stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							try
							{
								if (cacheItem.Read(stream, requestProps))
								{
									if ((cacheOptions & CacheOptions.Memory) != 0)
									{
										AddToMemoryCache(key, requestProps, cacheItem, true);
									}

									return cacheItem;
								}
							}
							catch (System.Exception)
							{
							}
						}
					}
					catch (IOException)
					{
					}
				}
				else
				{
					try
					{
						if (cacheItem.Read(path, requestProps))
						{
							if ((cacheOptions & CacheOptions.Memory) != 0)
							{
								AddToMemoryCache(key, requestProps, cacheItem, true);
							}

							return cacheItem;
						}
					}
					catch
					{
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Runs on a pool thread in this order: memory check, GetCachedOnly handling, file lookup,
		/// rebuild if needed, then delivery.
		/// </summary>
		private void CreateCacheItemThreaded(object threadParams)
		{
			CacheThreadParams p = threadParams as CacheThreadParams;

			// The state is read back after being set, and the worker stops unless it is still
			// Creating.
			p.request.State = CacheRequestState.Creating;
			if (p.request.State != CacheRequestState.Creating)
				// already cancelled
				return;

			ICacheItem cacheItem = p.cacheItem;

			// Another worker may have built the same key since the request was queued, so memory
			// is checked again when no item was passed in.
			if ((p.cacheOptions & CacheOptions.Memory) != 0 ||
				(p.cacheOptions & CacheOptions.MemoryAndFile) != 0)
			{
				// check if another thread has already continued here...
				if (cacheItem == null)
					cacheItem = GetItemFromMemoryCache(p.cacheKey, p.requestProps);
			}

			// True only for a memory hit, which must not be disposed after delivery.
			bool haveCacheItem = cacheItem != null;
	
			// Reads only files and delivers that item, failing when no file holds the key; the
			// file item may be disposed unless Memory is set.
			if ((p.cacheOptions & CacheOptions.GetCachedOnly) != 0)
			{
				cacheItem = GetItemFromFileCache(p.generator, p.cacheKey, p.requestProps, p.cacheOptions);
				if (cacheItem != null)
				{
					Deliver(p, cacheItem, (p.cacheOptions & CacheOptions.Memory) == 0);
				}
				else
				{
					p.request.State = CacheRequestState.Failed;
				}
				return;
			}

			// MemoryAndFile is tested alongside the file flags, so it also triggers a file lookup.
			if ((p.cacheOptions & CacheOptions.File) != 0 ||
				(p.cacheOptions & CacheOptions.TransientFile) != 0 ||
				(p.cacheOptions & CacheOptions.TransientFileOnly) != 0 ||
				(p.cacheOptions & CacheOptions.MemoryAndFile) != 0)
			{
				if (cacheItem == null)
				{
					cacheItem = GetItemFromFileCache(p.generator, p.cacheKey, p.requestProps, p.cacheOptions);
				}
			}

			// A null item always leads to a rebuild without asking NeedUpdate.
			if ((cacheItem == null) ||
				p.generator.NeedUpdate(p.cacheItemSource, p.requestProps, cacheItem))
			{
				bool deliverFromFile = cacheItem != null;

				p.generator.UpdateCacheData(p.cacheItemSource, p.requestProps, ref cacheItem);
				if (cacheItem != null)
				{
					WriteItemToCache(p.cacheKey, p.requestProps, cacheItem, p.cacheOptions);
				}
				else if (deliverFromFile)
				{
					// cacheItem was successfully deleted from file system
					// we can still serve the old item from file cache
					cacheItem = GetItemFromFileCache(p.generator, p.cacheKey, p.requestProps, p.cacheOptions);
					// The re-read item is not the memory-held one, so the flag is cleared to allow
					// disposal.
					haveCacheItem = false;
				}
			}

			// allow dispose, unless item is from memory cache or wants to remain in memory cache
			Deliver(p, cacheItem, ((p.cacheOptions & CacheOptions.Memory) == 0) && !haveCacheItem);
		}

		/// <summary>
		/// Sets Created or Failed from the generator's result, then hands the item to
		/// DisposeCacheItem only when mayDispose is set.
		/// </summary>
		static private void Deliver(CacheThreadParams p, ICacheItem cacheItem, bool mayDispose)
		{
			if (p.generator.Deliver(p.request, p.cacheItemSource, p.requestProps, cacheItem, p.target))
				p.request.State = CacheRequestState.Created;
			else
				p.request.State = CacheRequestState.Failed;

			if (mayDispose)
			{
				DisposeCacheItem(p.request, cacheItem);
			}
		}
		/// <summary>
		/// Holds a key found dead during enumeration; keys are removed after the loop because a
		/// Dictionary cannot change while it is enumerated.
		/// </summary>
		private struct DeadRef
		{
			public CacheKey key;
			public DeadRef(CacheKey k)
			{
				key = k;
			}
		};

		/// <summary>
		/// Set by Start and not cleared by Shutdown; Start returns early while it is true.
		/// </summary>
		private bool _running = false;
		private System.Threading.Timer _memCleanUpTimer = null;
		/// <summary>
		/// One pool per priority entry, null until Start.
		/// </summary>
		private ManagedThreadPool[] _threadPool = new ManagedThreadPool[_threadPriorities.Length];
		private int _poolThreadCount = 1;
		/// <summary>
		/// Cleared by Shutdown; from then on Start returns false, so requests fail and Clear does
		/// nothing.
		/// </summary>
		private bool _autoStart = true;
		/// <summary>
		/// True when external maintenance accepted the transient folder; Shutdown then leaves
		/// transient files in place.
		/// </summary>
		private bool _isUsingExternalTransientMaintenance;

		/// <summary>
		/// Pairs a registered source type with its generators, which FindGenerator tries in list
		/// order.
		/// </summary>
		private class TypeGeneratorsPair
		{
			public Type cacheItemSourceType;
			public List<ICacheDataGenerator> generators; // count >= 1
		}

		/// <summary>
		/// Searched in registration order by TryGetGenerators; the first pair whose type fits wins.
		/// </summary>
		private List<TypeGeneratorsPair> _generatorTypeList = new List<TypeGeneratorsPair>();

		/// <summary>
		/// Registers a generator for the specified cache item source type.
		/// </summary>
		/// <param name="generator"> generator that creates and delivers cache data for sources of type TSource </param>
		public void RegisterGenerator<TSource>(ICacheDataGenerator generator) where TSource : class
		{
			// If TSource is or derives from an already registered type, the generator joins that
			// type's list instead of a new pair, so registering a base type first means a later
			// derived type never gets its own pair.
			List<ICacheDataGenerator> generators;

			if (!TryGetGenerators(typeof(TSource), out generators))
			{
				generators = new List<ICacheDataGenerator>();
				AddGenerators(typeof(TSource), generators);
			}

			generators.Add(generator);
		}

		/// <summary>
		/// Clears the image Thumbnail Cache, both in memory and on disk. 
		/// </summary>
		/// <remarks>
		/// Clearing all the files recursively at once was causing
		/// an memory overflow.That's why instead of deleting the entire directory structure in 
		/// one single step, it's done iteratively at a seconed leval, going throu the secondary
		/// dir and deleting the their files.
		/// </remarks>
		public void Clear()
		{
			// Clear starts the cache if needed, so it does nothing after Shutdown.
			if (!Start())
				return;

			// Transient subfolders go first, so the transient folder is empty when the root pass
			// reaches it and its non-recursive delete succeeds; the reverse order leaves that
			// folder behind.
			ClearTransientFiles();
			ClearDirectoryTree(_cacheDirectory);
			ClearMemoryCache();
		}

		public void ClearTransientFiles()
		{
			ClearDirectoryTree(_cacheDirectory + "/" + TRANSIENT_FOLDER);
		}

		/// <summary>
		/// Goes exactly one level down: files directly in rootDir are kept, and a subfolder that
		/// still holds a folder stays because its Delete fails silently.
		/// </summary>
		private void ClearDirectoryTree(string rootDir)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(rootDir);
			if (!dirInfo.Exists)
				return;

			// Clearing all the files recursively at once, is causing memory overflow.
			// Thats why iterate one more level, and clear each secandary dir individually,
			foreach (DirectoryInfo di in dirInfo.GetDirectories())
			{
				DeleteFilesInDirectory(di);

				// Seems that "Directory.Delete(dir-root, true /*recursive*/)" internally uses
				// recursion to go down in the folders and deletes them iteratively. This is
				// causing memory overflow. That's why we delete them one by one bottom up.
				try
				{
					di.Delete();
				}
				catch (System.Exception)
				{
				}
			}
		}

		/// <summary>
		/// The writer lock keeps lookups from seeing the dictionary mid-clear; emptying the MRU
		/// queue releases the strong references too.
		/// </summary>
		private void ClearMemoryCache()
		{
			// Clear the the in memory cache
			_memoryCacheLock.AcquireWriterLock(Timeout.Infinite);
			_memoryCache.Clear();
			lock (_mruList)
			{
				_mruList.Clear();
			}
			_memoryCacheLock.ReleaseWriterLock();
		}

		private void DeleteFilesInDirectory(DirectoryInfo di)
		{
			foreach (FileInfo fi in di.GetFiles())
			{
				try
				{
					fi.Delete();
				}
				catch (System.Exception)
				{
				}
			}
		}

		/// <summary>
		/// Synchronized locks on the instance, so concurrent first requests start the cache only
		/// once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool Start()
		{
			if (!_autoStart)
				return false;

			if (_running)
				return true;

			CreateCacheFolder();

			// Dead-reference cleanup runs every 10 seconds, the first time 10 seconds after Start.
			_memCleanUpTimer = new Timer(new TimerCallback(OnMemCleanUpTimer), this, 10000, 10000);

			for (int i = 0; i < _threadPriorities.Length; i++)
			{
				// Each pool gets WorkerThreadCount threads at its slot's priority.
				_threadPool[i] = new ManagedThreadPool(_threadPriorities[i], _poolThreadCount, 1);
			}

			_running = true;

			// When no maintenance service is returned, or it declines, Shutdown clears transient
			// files itself.
			ICacheMaintenance cacheMaintenance = PublicInterface.Get<ICacheMaintenance>();
			if (cacheMaintenance != null)
			{
				if (cacheMaintenance.SetupTransientMaintenance(
					CacheUniqueID,
					System.IO.Path.Combine(_cacheDirectory, TRANSIENT_FOLDER),
					TransientFilesLimitKB,
					TimeSpan.FromDays(10)))
				{
					_isUsingExternalTransientMaintenance = true;
				}
			}

			// A FlushCache event clears the memory cache only; files stay.
			PublicEvent.Attach<FlushCache>(OnFlushCache);
			return true;
		}

		/// <summary>
		/// Generators shut down, pools stop, transient files are cleared unless maintained
		/// externally, the timer is disposed and the flush handler detached.
		/// </summary>
		public void Shutdown()
		{
			_autoStart = false;
			ShutdownGenerators();

			foreach (ManagedThreadPool pool in _threadPool)
			{
				if (pool != null)
					pool.Shutdown(100);
			}

			if (!_isUsingExternalTransientMaintenance)
				ClearTransientFiles();

			_isUsingExternalTransientMaintenance = false;

			if (_memCleanUpTimer != null)
				_memCleanUpTimer.Dispose();

			PublicEvent.Detach<FlushCache>(OnFlushCache);
		}

		private void OnFlushCache(object hint)
		{
			ClearMemoryCache();
		}

		/// <summary>
		/// When Directory is unset, the cache lives under the user's Internet cache folder.
		/// </summary>
		private void CreateCacheFolder()
		{
			// Create the Directory if It Does not Exist
			if (_cacheDirectory == null)
				_cacheDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache) + "\\ng_cache\\";

			DirectoryInfo di = new DirectoryInfo(_cacheDirectory);
			if (!di.Exists)
				di.Create();
		}

		private String GetCacheFileName(CacheKey cacheKey, object requestProps, bool transientCache)
		{
			// Files are bucketed by the last two hex digits of the key, which gives up to 256
			// subfolders. For example, key 0x1A2B goes to "2B/1A2B.thb3". The hex string has at
			// least 2 digits, so a key below 0x10 goes to "0A/0A.thb3".
			String hexPath = cacheKey.key.ToString("X2");
			String lastTwoDigits = hexPath.Substring(hexPath.Length - 2);

			if (transientCache)
				return String.Format("{0}/{1}/{2}/{3}.thb3", _cacheDirectory, TRANSIENT_FOLDER, lastTwoDigits, hexPath);

			return String.Format("{0}/{1}/{2}.thb3", _cacheDirectory, lastTwoDigits, hexPath);
		}

		/// <summary>
		/// Same naming as the other overload, but also returns the bucket folder so the writer can
		/// create it first.
		/// </summary>
		private String GetCacheFileName(CacheKey cacheKey, object requestProps, bool transientCache, out String path)
		{
			String hexPath = cacheKey.key.ToString("X2");
			String lastTwoDigits = hexPath.Substring(hexPath.Length - 2);

			if (transientCache)
				path = String.Format("{0}/{1}/{2}", _cacheDirectory, TRANSIENT_FOLDER, lastTwoDigits);
			else
				path = String.Format("{0}/{1}", _cacheDirectory, lastTwoDigits);

			return String.Format("{0}/{1}.thb3", path, hexPath);
		}

		/// <summary>
		/// Returns null rather than false when no registered type fits the source type.
		/// </summary>
		private List<ICacheDataGenerator> FindGeneratorsByType(Type sourceType)
		{
			List<ICacheDataGenerator> generators;
			if (!TryGetGenerators(sourceType, out generators))
				return null;

			return generators;
		}

		/// <summary>
		/// Runs on a timer thread; state is the Cache passed in Start.
		/// </summary>
		private static void OnMemCleanUpTimer(object state)
		{
			(state as Cache).CleanUpMemoryCache();
		}

		/// <summary>
		/// Holds the writer lock for both the scan and the removals, so lookups wait during
		/// cleanup.
		/// </summary>
		private void CleanUpMemoryCache()
		{
			// Collect all Dead Handles
			List<DeadRef> deadRefs = new List<DeadRef>();

			try
			{
				_memoryCacheLock.AcquireWriterLock(Timeout.Infinite);
				foreach (KeyValuePair<CacheKey, WeakReference> kvp in _memoryCache)
				{
					if (!kvp.Value.IsAlive)
					{
						deadRefs.Add(new DeadRef(kvp.Key));
					}
				}
			 
				DebugLog.Traceln(6u, 0u, "Removing {0} entries from memory cache", deadRefs.Count);
				foreach (DeadRef deadRef in deadRefs)
				{
					_memoryCache.Remove(deadRef.key);
				}
			}
			finally
			{
				_memoryCacheLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Calls Shutdown on each entry of every registered type's generator list.
		/// </summary>
		private void ShutdownGenerators()
		{
			if (_generatorTypeList == null)
				return;

			foreach (TypeGeneratorsPair pair in _generatorTypeList)
			{
				foreach (ICacheDataGenerator generator in pair.generators)
					generator.Shutdown();
			}
		}

		/// <summary>
		/// Gets an existing generator for cacheItemSource Type. 
		/// </summary>
		/// <param name="cacheItemSourceType"> .NET type of the object you're caching data for.  </param>
		private bool TryGetGenerators(Type cacheItemSourceType, out List<ICacheDataGenerator> generators)
		{
			// IsAssignableFrom lets a pair for a base class or interface match sources of derived
			// types.
			foreach (TypeGeneratorsPair pair in _generatorTypeList)
			{
				if (pair.cacheItemSourceType.IsAssignableFrom(cacheItemSourceType))
				{
					generators = pair.generators;
					return true;
				}
			}

			generators = null;
			return false;
		}

		/// <summary>
		/// Addas the cacheItemSourceType/generators pair to the list.  
		/// </summary>
		/// <param name="cacheItemSourceType"> .NET type of the object you're caching data for.  </param>
		private void AddGenerators(Type cacheItemSourceType, List<ICacheDataGenerator> generators)
		{
			// Appends, so the new pair is tried after all earlier ones.
			TypeGeneratorsPair pair = new TypeGeneratorsPair();

			pair.cacheItemSourceType = cacheItemSourceType;
			pair.generators = generators;
			_generatorTypeList.Add(pair);
		}


		// ICacheInternal

		public void DisposeItemForRequest(ICacheRequest request)
		{
			// The item is taken out under the lock and disposed after release; a request not in
			// the map leaves nothing to do.
			IDisposable disposable = null;
			lock (_explicitDisposeRequests)
			{
				ICacheItem cacheItem;
				if (_explicitDisposeRequests.TryGetValue(request, out cacheItem))
				{
					disposable = cacheItem as IDisposable;
					_explicitDisposeRequests.Remove(request);
				}
			}

			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
	}
}
