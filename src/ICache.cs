using System;
using System.IO;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A cache that serves data for source objects through registered generators, from memory,
	/// regular files or transient files.
	/// </summary>
	public interface ICache
	{
		/// <summary>
		/// Root folder of the file tiers; set it before the first request.
		/// </summary>
		String Directory { get; set; }

		/// <summary>
		/// How many recently used items are kept alive in memory.
		/// </summary>
		int MemCacheKeepRequestsCount { get; set; }

		/// <summary>
		/// Worker threads per priority pool; set it before the first request.
		/// </summary>
		int WorkerThreadCount { get; set; }

		/// <summary>
		/// True when the cache has started and no worker is busy.
		/// </summary>
		bool IsIdle { get; }

		/// <summary>
		/// Returns the cached item for srcObject, or null when no generator takes it or nothing
		/// is cached.
		/// </summary>
		ICacheItem RequestSamples(object srcObject, object requestProps, CacheOptions cacheOptions);

		/// <summary>
		/// Serves the request on the caller's thread and delivers the data to target.
		/// </summary>
		ICacheRequest RequestData(object srcObject, ICacheDataTarget target, object requestProps, CacheOptions cacheOptions);

		/// <summary>
		/// Serves the request on the worker pool of the given priority, unless the memory tier
		/// can serve it at once.
		/// </summary>
		ICacheRequest RequestDataAsync(object srcObject, ICacheDataTarget target, object requestProps, CacheRequestPriority prio, CacheOptions cacheOptions, object state);

		CancelCacheRequestResult CancelRequest(ICacheRequest request);

		/// <summary>
		/// Registers a generator for sources of type TSource (and types derived from it).
		/// </summary>
		void RegisterGenerator<TSource>(ICacheDataGenerator generator) where TSource : class;

		/// <summary>
		/// Clears the memory tier and all cache files.
		/// </summary>
		void Clear();

		void ClearTransientFiles();

		/// <summary>
		/// Stops the workers and generators; the cache does not start again.
		/// </summary>
		void Shutdown();
	}

	/// <summary>
	/// Members of a cache that only the framework sets or calls.
	/// </summary>
	internal interface ICacheInternal
	{
		string CacheUniqueID { get; set; }

		uint TransientFilesLimitKB { get; set; }

		/// <summary>
		/// Disposes the item held for a KeepAlive request.
		/// </summary>
		void DisposeItemForRequest(ICacheRequest request);
	}

	/// <summary>
	/// Data held by a cache. A persistable item writes itself to and reads itself from a stream
	/// (when CanHandleStream) or a file.
	/// </summary>
	public interface ICacheItem
	{
		bool IsPersistable { get; }

		bool CanHandleStream { get; }

		bool Read(Stream inputStream, object requestProps);

		bool Read(string fileName, object requestProps);

		bool Write(Stream outputStream, object requestProps);

		bool Write(string fileName, object requestProps);
	}

	/// <summary>
	/// Creates, updates and delivers the cache items for one kind of source object.
	/// </summary>
	public interface ICacheDataGenerator
	{
		/// <summary>
		/// Returns the key for srcObject, or CacheKey.None when this generator does not take it.
		/// </summary>
		CacheKey CreateCacheKey(object srcObject, object requestProps);

		/// <summary>
		/// True when cacheItem (null if nothing is cached) must be generated again.
		/// </summary>
		bool NeedUpdate(object srcObject, object requestProps, ICacheItem cacheItem);

		void UpdateCacheData(object srcObject, object requestProps, ref ICacheItem cacheItem);

		/// <summary>
		/// Hands the data of cacheItem to target; false fails the request.
		/// </summary>
		bool Deliver(ICacheRequest request, object srcObject, object requestProps, ICacheItem cacheItem, ICacheDataTarget target);

		/// <summary>
		/// Returns an empty item to be read from a cache file.
		/// </summary>
		ICacheItem CreateCacheItem();

		void Shutdown();
	}

	/// <summary>
	/// Receives the data of a cache request.
	/// </summary>
	public interface ICacheDataTarget
	{
		/// <summary>
		/// Called first for every request; false fails it.
		/// </summary>
		bool NotifyNewRequest(ICacheRequest request);

		/// <summary>
		/// Receives the data for request; false fails it.
		/// </summary>
		bool SetData(ICacheRequest request, object data);
	}

	/// <summary>
	/// A request made to a cache. It completes when it is Created, Failed or Cancelled; Dispose
	/// releases the item a KeepAlive request kept.
	/// </summary>
	public interface ICacheRequest : IAsyncResult, IDisposable
	{
		CacheRequestState State { get; }

		/// <summary>
		/// When set before delivery, the delivered item is not disposed until the request is
		/// disposed.
		/// </summary>
		bool KeepAlive { get; set; }

		/// <summary>
		/// Raised on every change of State.
		/// </summary>
		event EventHandler<CacheRequestStateEventArgs> StateChanged;

		CancelCacheRequestResult Cancel();
	}

	/// <summary>
	/// Published by the caller to take over the maintenance of a cache's transient files.
	/// </summary>
	public interface ICacheMaintenance : IPublicInterface
	{
		/// <summary>
		/// Returns true when the caller keeps transientFolder below limitKB and removes files
		/// older than maxAge; the cache then leaves the files at shutdown.
		/// </summary>
		bool SetupTransientMaintenance(string cacheUniqueID, string transientFolder, uint limitKB, TimeSpan maxAge);
	}
}
