/*
 * Checks that Raise tolerates a null delegate, calls every handler with the shared args, and lets
 * a handler's exception propagate.
 */
using System;
using System.ComponentModel;
using Obroria;
using Xunit;

namespace Obroria.Tests
{
	public class EventsHelperTests
	{
		[Fact]
		public void RaiseCallsEverySubscriberAndToleratesNone()
		{
			EventHandler<CancelEventArgs> handler = null;
			// Raise is an extension method, so calling it on a null delegate returns without
			// throwing.
			handler.Raise(this, new CancelEventArgs());
			int calls = 0;
			handler += (s, e) => calls++;
			handler += (s, e) => { calls++; e.Cancel = true; };
			var args = new CancelEventArgs();
			EventsHelper.Raise(handler, this, args);
			Assert.Equal(2, calls);
			Assert.True(args.Cancel);
			EventHandler<EventArgs> failing = (s, e) => { throw new InvalidOperationException(); };
			Assert.Throws<InvalidOperationException>(() => failing.Raise(this, EventArgs.Empty));
		}
	}
}
