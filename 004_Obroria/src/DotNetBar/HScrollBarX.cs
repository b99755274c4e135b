using System;

namespace Obroria.DotNetBar
{
    public class HScrollBarX : DevComponents.DotNetBar.ScrollBar.HScrollBarAdv
    {
        private int _maximum;

        public HScrollBarX()
        {
            _maximum = 100;
        }

        public int LargeChange
        {
            get { return base.LargeChange; }
            set
            {
                if (value != base.LargeChange)
                {
                    base.LargeChange = value;
                    // The base maximum's padding depends on LargeChange, so it is recomputed.
                    SetMaximum(_maximum);
                }
            }
        }

        public int Maximum
        {
            get { return _maximum; }
            set
            {
                if (value != Maximum)
                {
                    _maximum = value;
                    SetMaximum(_maximum);
                }
            }
        }

        public int Value
        {
            get { return base.Value; }
            set
            {
                if (value > Maximum)
                    throw new ArgumentOutOfRangeException();
                base.Value = value;
            }
        }

        public int SafeValue
        {
            get { return base.Value; }
            // Clamps into Minimum..Maximum instead of throwing.
            set { base.Value = Math.Max(base.Minimum, Math.Min(value, Maximum)); }
        }

        public int Length
        {
            get { return Maximum - base.Minimum; }
        }

        private void SetMaximum(int maximum)
        {
            if (base.Value > maximum) base.Value = maximum;
            base.Maximum = 65536;
            // Base maximum is padded by LargeChange - 1 so the highest scroll value equals
            // Maximum, e.g. Maximum 100 with LargeChange 10 gives 109; zero stays zero.
            base.Maximum = maximum != 0 ? maximum + Math.Max(0, LargeChange - 1) : 0;
        }
    }
}
