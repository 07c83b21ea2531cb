/*
 * Keeps one download's state, expected size and byte count up to date from download callbacks, and
 * reports changes to StateChanged listeners. Start, completion, cancel and failure each notify
 * only when the state actually changes. Progress sets Active and notifies on every call, so
 * listeners see new byte counts. Listeners run inside a lock that trackers can share, and each new
 * subscriber is called once straight away with the current state.
 */
using System;

namespace Raltero.Utils.Net
{
	public class DownloadTracker : IDownloadEvents, IDownloadTrackerEvents
	{
		private DownloadState				state;
		private EventHandler< EventArgs >	stateChangeListeners;
		private object						stateChangeLockObject;
		
		public DownloadTracker( string url, object userData, object stateChangeLockObj )
		{
			Validation.CheckString(url, "url");

			Url = url;
			UserData = userData;
			State = DownloadState.Pending;
			// Size stays -1 until OnStart reports the expected size.
			Size = -1;
			
			// A shared lock object serializes notifications across trackers; when none is given,
			// the tracker locks on itself.
			stateChangeLockObject = stateChangeLockObj != null ? stateChangeLockObj : this;
		}
		
		public DownloadState State
		{
			get
			{
				return state;
			}
			private set
			{
				if ( state != value || value == DownloadState.Active )
				{
					lock ( stateChangeLockObject )
					{
						state = value;
						if ( stateChangeListeners != null )
						{
							stateChangeListeners( this, EventArgs.Empty );
						}
					}
				}
			}
		}
		
		public event EventHandler< EventArgs > StateChanged
		{
			add
			{
				stateChangeListeners += value;
				// This first call runs outside the lock.
				value( this, EventArgs.Empty );
			}
			
			remove
			{
				stateChangeListeners -= value;
			}
		}
		
		private string Url { get; set; }
		
		public object UserData { get; private set; }
		
		public T GetUserData< T >()
		{
			return (T) UserData;
		}
		
		public long Size { get; private set; }
		
		public ulong BytesRead { get; private set; }

		private Exception Error { get; set; }

		#region Event Overrides
		
		void IDownloadEvents.OnStart( string url, long expectedSize )
		{
			Size = expectedSize;
			State = DownloadState.Started;
		}
		
		void IDownloadEvents.OnComplete()
		{
			State = DownloadState.Complete;
		}
		
		void IDownloadEvents.OnCancel()
		{
			State = DownloadState.Cancelled;
		}
		
		void IDownloadEvents.OnFailed( Exception error )
		{
			Error = error;
			State = DownloadState.Failed;
		}
		
		void IDownloadTrackerEvents.OnActive( ulong bytesReceived, float percentComplete )
		{
			BytesRead = bytesReceived;
			State = DownloadState.Active;
		}
		
		public bool IsFinal
		{
			// This relies on enum order: Complete, Cancelled and Failed are declared last.
			get { return State >= DownloadState.Complete;  }
		}
		
		public enum DownloadState
		{
			Pending,
			Started,
			Active,
			Paused,
			Complete,
			Cancelled,
			Failed
		};
		
		#endregion Event Overrides
	}
}
