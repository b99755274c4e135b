using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// A control that draws a border around its client area after the derived class has
    /// painted its content.
    /// </summary>
    public class ControlWithBorder : Control
    {
        private BorderStyle _borderStyle = BorderStyle.FixedSingle;

        /// <summary>
        /// Gets or sets the border drawn around the control.
        /// </summary>
        [DefaultValue(BorderStyle.FixedSingle)]
        [Category("Appearance")]
        public BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                if (_borderStyle != value)
                {
                    _borderStyle = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            switch (_borderStyle)
            {
                case BorderStyle.FixedSingle:
                    ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
                    break;
                case BorderStyle.Fixed3D:
                    ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
                    break;
            }
        }
    }
}
