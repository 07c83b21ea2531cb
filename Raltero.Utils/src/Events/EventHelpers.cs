/*
 * Invokes each handler of a multicast delegate in turn and discards any exception a handler
 * throws, so later handlers still run. Every overload packs its arguments into the params version,
 * and DoFireAndForgetTask has the WaitCallback shape, unpacking a FireEventTargetInfo state object
 * before firing it the same way.
 */
using System;
using System.Threading;

namespace Raltero.Utils.Events
{
	public abstract class EventHelpers
	{
		private static WaitCallback fireAndForgetDelegate = DoFireAndForgetTask;

		public static void FireEvent(Delegate theEvent, params object[] eventArgs)
		{
			if (theEvent == null) return;
			Delegate[] delegates = null;

			// Only the copy of the invocation list is taken under the lock; the handlers
			// themselves run outside it.
			lock(theEvent)
			{
				delegates = theEvent.GetInvocationList();
			}

			foreach (Delegate del in delegates)
			{
				try
				{
					del.DynamicInvoke(eventArgs);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void FireEvent(Delegate theEvent, object eventArgs)
		{
			FireEvent(theEvent, new object[] { eventArgs });
		}

		public static void FireEvent(Delegate theEvent, object sender, EventArgs eventArgs)
		{
			FireEvent(theEvent, new object[] { sender, eventArgs });
		}

		public static void DoFireAndForgetTask(object state)
		{
			FireEventTargetInfo notificationTargetInfo = (FireEventTargetInfo)state;
			FireEvent(notificationTargetInfo.theEvent, notificationTargetInfo.eventArgs);

		}
		private class FireEventTargetInfo
		{
			internal readonly Delegate theEvent;
			internal readonly object[] eventArgs;
		}
	}
}
