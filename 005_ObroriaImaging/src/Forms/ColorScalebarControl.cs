namespace Obroria.Imaging.Forms
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using Obroria.Windows.Forms;
    using Obroria.Drawing;

    /// <summary>
    /// Control to display a scalebar of a colormap such as false color images.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class ColorScalebarControl : ControlWithBorder
    {
        /// <summary>
        /// Color1 is drawn at the left edge and Color2 at the right edge.
        /// </summary>
        Color _color1;
        Color _color2;

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorScalebarControl"/> class.
        /// </summary>
        public ColorScalebarControl()
        {
            _color1 = Color.Black;
            _color2 = Color.White;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the first color (displayed on the left) of the color scalebar.
        /// </summary>
        public Color Color1
        {
            get { return _color1; }
            set
            {
                // Repaint only when the color actually changes.
                if(_color1 != value)
                {
                    _color1 = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the second color (displayed on the right) of the color scalebar.
        /// </summary>
        public Color Color2
        {
            get { return _color2; }
            set
            {
                if(_color2 != value)
                {
                    _color2 = value;
                    Invalidate();
                }
            }
        }
        #endregion

        #region Events (Protected)
        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Angle 0 makes the gradient run horizontally across the client area. A new brush is
            // created on every paint.
            Brush brush = new LinearGradientBrush(ClientRectangle, _color1, _color2, 0f);
            g.FillRectangle(brush, ClientRectangle);

            base.OnPaint(e);
        }
        #endregion
    }
}
