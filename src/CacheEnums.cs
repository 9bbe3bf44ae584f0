using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// The tiers a request reads from and writes to.
	/// </summary>
	[Flags]
	public enum CacheOptions
	{
		Memory = 1,
		File = 2,
		MemoryAndFile = Memory | File,
		/// <summary>
		/// Files go to the transient folder; reads look there after the regular files.
		/// </summary>
		TransientFile = 4,
		/// <summary>
		/// Files are read from and written to the transient folder only.
		/// </summary>
		TransientFileOnly = 8,
		/// <summary>
		/// Only what is already cached is delivered; nothing is generated.
		/// </summary>
		GetCachedOnly = 16
	}

	/// <summary>
	/// Selects the worker pool of an asynchronous request.
	/// </summary>
	public enum CacheRequestPriority
	{
		Idle,
		Background,
		High
	}

	public enum CacheRequestState
	{
		Creating,
		Queued,
		Created,
		Failed,
		Cancelled
	}

	public enum CancelCacheRequestResult
	{
		Cancelled,
		AlreadyCreated,
		AlreadyFailed
	}
}
