using System;
using System.Threading;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A request made to a Cache. Its State is set by the cache; a cancelled request keeps the
	/// Cancelled state, and a Created or Failed one can no longer be cancelled.
	/// </summary>
	internal class CacheRequest : ICacheRequest
	{
		private ICacheInternal _owner;
		private CacheRequestState _state = CacheRequestState.Creating;
		private ManualResetEvent _completed = new ManualResetEvent(false);
		private object _stateLock = new object();

		public CacheRequest(ICacheInternal owner)
		{
			_owner = owner;
		}

		public event EventHandler<CacheRequestStateEventArgs> StateChanged;

		public object AsyncState { get; set; }

		public bool CompletedSynchronously { get; set; }

		public bool KeepAlive { get; set; }

		public CacheRequestState State
		{
			get { return _state; }
			set
			{
				lock (_stateLock)
				{
					// Once cancelled, the request refuses every other state (Creating among them).
					if ((_state == CacheRequestState.Cancelled) || (_state == value))
						return;

					_state = value;
				}

				OnStateChanged();
			}
		}

		public bool IsCompleted
		{
			get
			{
				CacheRequestState state = _state;
				return (state == CacheRequestState.Created) ||
					   (state == CacheRequestState.Failed) ||
					   (state == CacheRequestState.Cancelled);
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return _completed; }
		}

		public CancelCacheRequestResult Cancel()
		{
			lock (_stateLock)
			{
				if (_state == CacheRequestState.Created)
					return CancelCacheRequestResult.AlreadyCreated;
				if (_state == CacheRequestState.Failed)
					return CancelCacheRequestResult.AlreadyFailed;
				if (_state == CacheRequestState.Cancelled)
					return CancelCacheRequestResult.Cancelled;

				_state = CacheRequestState.Cancelled;
			}

			OnStateChanged();
			return CancelCacheRequestResult.Cancelled;
		}

		/// <summary>
		/// Releases the item kept for a KeepAlive request.
		/// </summary>
		public void Dispose()
		{
			if (KeepAlive)
				_owner.DisposeItemForRequest(this);
		}

		/// <summary>
		/// Raises StateChanged, then signals AsyncWaitHandle once the request is complete, so a
		/// caller that waited sees what the handlers did.
		/// </summary>
		private void OnStateChanged()
		{
			EventHandler<CacheRequestStateEventArgs> handler = StateChanged;
			if (handler != null)
				handler(this, new CacheRequestStateEventArgs());

			if (IsCompleted)
				_completed.Set();
		}
	}
}
