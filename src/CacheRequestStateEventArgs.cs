using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Holds state information for a cache request.
	/// </summary>
	public class CacheRequestStateEventArgs : EventArgs
	{
		/// <summary>
		/// Holds no data; it exists only so a cache request can raise an EventArgs-derived event.
		/// </summary>
		public CacheRequestStateEventArgs()
		{
		}
	}
}
