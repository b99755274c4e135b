using DevComponents.DotNetBar;
using System;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
	public class VScrollBarX : VScrollBarAdv
	{
		/// <summary>
		/// The user-facing maximum. base.Maximum is kept LargeChange - 1 higher so that this value
		/// stays reachable.
		/// </summary>
		int _maximum;

		public VScrollBarX()
		{
			_maximum = 100;
		}

		public new int LargeChange
		{
			get {
				return base.LargeChange;
			}
			set {
				if (value != base.LargeChange) {
					base.LargeChange = value;
					// The base maximum depends on LargeChange, so it is recomputed here.
					SetMaximum(_maximum);
				}
			}
		}

		public new int Maximum
		{
			get {
				return _maximum;
			}
			set {
				if (value != Maximum) {
					_maximum = value;
					SetMaximum(_maximum);
				}
			}
		}

		public new int Value
		{
			get {
				return base.Value;
			}
			set {
				if (value > Maximum)
					throw new ArgumentOutOfRangeException();
				base.Value = value;
			}
		}

		public int SafeValue
		{
			get {
				return base.Value;
			}
			set {
				// Clamps into Minimum..Maximum instead of throwing.
				base.Value = Math.Max(Minimum, Math.Min(value, Maximum));
			}
		}

		/// <summary>
		/// Gets the "length" of the scrollbar, which is the effective range of user values.
		/// </summary>
		public int Length
		{
			get {
				return Maximum - Minimum;
			}
		}

		void SetMaximum(int maximum)
		{
			// Clamped first so that Value never exceeds the new maximum.
			if (base.Value > maximum)
				base.Value = maximum;

			// Workaround: Setting to 0 requires a two-step process
			base.Maximum = 65536;

			// Example: Maximum 100 with LargeChange 10 gives base.Maximum 109. A maximum of 0
			// stays 0.
			base.Maximum = (maximum != 0) ? maximum + Math.Max(0, LargeChange - 1) : 0; // ScrollBar feature
		}
	}
}
