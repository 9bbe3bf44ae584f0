using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Stores a unique key for identifying a cacheable item.
	/// </summary>
	public struct CacheKey
	{
		public long key;
		public static CacheKey None;

		public CacheKey(Type itemSourceType, int keyPart)
		{
			// The high 32 bits come from the type name's hash. The sign-extended keyPart is added
			// to them, not OR'd in, so a negative keyPart borrows from the hash bits, and
			// different inputs can still produce the same key.
			key = ((long)itemSourceType.FullName.GetHashCode()<<32)+keyPart;
		}

		/// <summary>
		/// Only key is compared; Equals and GetHashCode are not overridden, so dictionary lookups
		/// go through the default struct comparison.
		/// </summary>
		public static bool operator==(CacheKey a, CacheKey b)
		{
			return a.key == b.key;
		}

		public static bool operator!=(CacheKey a, CacheKey b)
		{
			return a.key != b.key;
		}
	}
}
