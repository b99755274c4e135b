using System;
using System.Windows.Forms;

namespace Obroria.ComponentModel
{
	public class SpinWorker : Worker
	{
		protected override void WaitCancelCore(TimeSpan timeout)
		{
			var stopAt = DateTime.Now + timeout;
			while(!_signal){
				Application.DoEvents();
				// Zero or negative timeout means no limit.
				if(timeout>TimeSpan.Zero && DateTime.Now>stopAt)
					throw new TimeoutException();
				System.Threading.Thread.Sleep(0);
			}
			// Reset so the next wait blocks again.
			_signal = false;
		}

		protected override void SetSignals()
		{
			base.SetSignals();
			_signal = true;
		}
	}
}
