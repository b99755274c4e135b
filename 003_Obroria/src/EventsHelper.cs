using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Obroria
{
	/// <summary>
	/// Raises events whose handler may have no subscribers.
	/// </summary>
	public static class EventsHelper
	{
		/// <summary>
		/// Calls each subscriber of <paramref name="handler"/>; does nothing when there is none.
		/// </summary>
		public static void Raise(this Delegate handler, object sender, EventArgs e)
		{
			if(handler == null)
				return;
			foreach(Delegate subscriber in handler.GetInvocationList()){
				var eventHandler = subscriber as EventHandler;
				if(eventHandler != null){
					eventHandler(sender, e);
					continue;
				}
				try{
					subscriber.DynamicInvoke(sender, e);
				}
				catch(TargetInvocationException ex){
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
			}
		}

		/// <summary>
		/// Raises the event on the thread pool, so the caller does not wait for the subscribers.
		/// </summary>
		public static void RaiseAsync(this Delegate handler, object sender, EventArgs e)
		{
			if(handler == null)
				return;
			ThreadPool.QueueUserWorkItem(state => Raise(handler, sender, e));
		}
	}
}
