using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Forms.Tests
{
	/// <summary>
	/// Drives modal dialogs without a person: a timer runs one step per tick on the form opened
	/// last (the dialog, or a message box it shows). A failing step closes the forms and fails
	/// the test. Once the steps are done, any form still open
	/// after a few seconds is closed, so no test waits for ever.
	/// </summary>
	static class Ui
	{
		public static T Modal<T>(Func<T> show, params Action<Form>[] steps)
		{
			int step = 0, idle = 0;
			Exception failure = null;
			var timer = new System.Windows.Forms.Timer { Interval = 150 };
			timer.Tick += (s, e) => {
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				if (top == null)
					return;
				// Run after the tick returns: under Mono a timer does not tick again while its
				// handler runs, and a step may open a nested modal loop (a message box).
				if (step < steps.Length) {
					Action<Form> next = steps[step++];
					top.BeginInvoke((Action)(() => {
						try {
							next(top);
						}
						catch (Exception ex) {
							failure = ex;
							step = steps.Length;
							foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToArray())
								f.Close();
						}
					}));
				}
				else if (++idle > 30)
					top.Close();
			};
			timer.Start();
			T result;
			try {
				result = show();
			}
			finally {
				timer.Dispose();
			}
			if (failure != null)
				throw new Exception("A step failed", failure);
			return result;
		}

		/// <summary>Clicks the button whose text (without the mnemonic) is text.</summary>
		public static void Click(Control parent, string text)
		{
			Button button = Find<Button>(parent, b => b.Text.Replace("&", "") == text);
			Assert.NotNull(button);
			button.PerformClick();
		}

		public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control c in parent.Controls) {
				var t = c as T;
				if (t != null && match(t))
					return t;
				T found = Find(c, match);
				if (found != null)
					return found;
			}
			return null;
		}

		public static T Named<T>(Control parent, string name) where T : Control
		{
			return Find<T>(parent, c => c.Name == name);
		}

		/// <summary>Pumps messages for the given time, so timers and paints run.</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}

namespace Forms.Tests
{
	static class Input
	{
		/// <summary>Calls a protected On... method, as the control does for a real event.</summary>
		public static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
				.Invoke(control, new object[] { e });
		}

		public static void Click(Control control)
		{
			Raise(control, "OnClick", EventArgs.Empty);
		}
	}
}
