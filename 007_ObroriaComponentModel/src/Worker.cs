using System;
using System.ComponentModel;
using System.Threading;

namespace Obroria.ComponentModel
{
	/// <summary>
	/// A BackgroundWorker with a Tag and a Cancel that waits until DoWork has ended.
	/// </summary>
	public class Worker : BackgroundWorker
	{
		// Unset from RunWorkerAsync until DoWork has ended.
		private readonly ManualResetEvent _done = new ManualResetEvent(true);
		protected volatile bool _signal;

		public object Tag { get; set; }

		public new void RunWorkerAsync()
		{
			RunWorkerAsync(null);
		}

		/// <summary>Resets the signals before the run starts, so a Cancel right after this call waits for DoWork.</summary>
		public new void RunWorkerAsync(object argument)
		{
			if(!IsBusy){
				_done.Reset();
				_signal = false;
			}
			base.RunWorkerAsync(argument);
		}

		/// <summary>Cancels the work and waits without limit until DoWork has ended.</summary>
		public void Cancel()
		{
			Cancel(TimeSpan.Zero);
		}

		/// <summary>Cancels the work and waits until DoWork has ended; zero or negative timeout means no limit.</summary>
		public void Cancel(TimeSpan timeout)
		{
			if(!IsBusy)
				return;
			CancelAsync();
			WaitCancelCore(timeout);
		}

		protected virtual void WaitCancelCore(TimeSpan timeout)
		{
			if(!_done.WaitOne(timeout > TimeSpan.Zero ? timeout : Timeout.InfiniteTimeSpan))
				throw new TimeoutException();
		}

		protected virtual void SetSignals()
		{
			_done.Set();
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			try{
				base.OnDoWork(e);
			}
			finally{
				SetSignals();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				_done.Close();
			base.Dispose(disposing);
		}
	}
}
