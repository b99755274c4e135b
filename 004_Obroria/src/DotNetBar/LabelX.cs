/*
 * Draws a Label's text itself with TextRenderer, applying a tooltip, ellipsis and anti-aliasing of
 * its own. OnPaint first maps TextAlign to TextFormatFlags and measures the text, so it can show
 * the full text in a tooltip when it is too wide. It then adds ellipsis or word-break flags and
 * draws the text with a temporary rendering hint. When ForeColor is left at
 * SystemColors.ControlText and the global DotNetBar renderer is an Office2007Renderer, the text
 * color comes from that renderer's color table instead. Both property setters repaint only when
 * the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DevComponents.DotNetBar.Rendering;

namespace Obroria.DotNetBar
{
    ///<summary>Text label.</summary>
    public class LabelX : Label
    {
        // Private Fields
        private bool _antiAlias;
        
        private EllipsisType _ellipsisType;
        /// <summary>
        /// Owned by this label and disposed with it; its text is set or cleared on every paint.
        /// </summary>
        private ToolTip _toolTip;

        public LabelX()
        {
            _antiAlias = true;
            _toolTip = new ToolTip();
            _ellipsisType = EllipsisType.EndEllipses;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _toolTip != null)
                _toolTip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Toggles whether or not the drawing will be antialiased.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool AntiAlias
        {
            get { return _antiAlias; }
            set
            {
                if (_antiAlias != value)
                {
                    _antiAlias = value;
                    this.Invalidate();
                }
            }
        }

        //
        // EllipsisType
        //
        [DefaultValue(EllipsisType.EndEllipses)]
        [Category("Behavior")]
        public EllipsisType EllipsisType
        {
            get { return _ellipsisType; }
            set
            {
                if (_ellipsisType != value)
                {
                    _ellipsisType = value;
                    this.Invalidate();
                }
            }
        }

        protected Color TextColor
        {
            get
            {
                // Only the untouched system default color is overridden, so any explicit
                // ForeColor, or any other renderer type, keeps ForeColor.
                if (ForeColor == SystemColors.ControlText &&
                    GlobalManager.Renderer is DevComponents.DotNetBar.Rendering.Office2007Renderer)
                    return ((DevComponents.DotNetBar.Rendering.Office2007Renderer)GlobalManager.Renderer).ColorTable.CheckBoxItem.Default.Text;
                return ForeColor;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The image is drawn first so the text paints on top of it.
            if (Image != null)
                DrawImage(g, Image, ClientRectangle, ImageAlign);

            // Default flags place text top-left, which is why the TopLeft case adds nothing.
            TextFormatFlags drawFormat = TextFormatFlags.Default;
            switch (TextAlign)
            {
                case System.Drawing.ContentAlignment.BottomCenter:
                    drawFormat |=
                        TextFormatFlags.Bottom |
                        TextFormatFlags.HorizontalCenter;
                    break;
                case System.Drawing.ContentAlignment.BottomLeft:
                    drawFormat |= TextFormatFlags.Bottom;
                    break;
                case System.Drawing.ContentAlignment.BottomRight:
                    drawFormat |=
                        TextFormatFlags.Bottom |
                        TextFormatFlags.Right;
                    break;
                case System.Drawing.ContentAlignment.MiddleCenter:
                    drawFormat |=
                        TextFormatFlags.HorizontalCenter |
                        TextFormatFlags.VerticalCenter;
                    break;
                case System.Drawing.ContentAlignment.MiddleLeft:
                    drawFormat |= TextFormatFlags.VerticalCenter;
                    break;
                case System.Drawing.ContentAlignment.MiddleRight:
                    drawFormat |=
                        TextFormatFlags.Right |
                        TextFormatFlags.VerticalCenter;
                    break;
                case System.Drawing.ContentAlignment.TopCenter:
                    drawFormat |= TextFormatFlags.HorizontalCenter;
                    break;
                case System.Drawing.ContentAlignment.TopLeft:
                    break;
                case System.Drawing.ContentAlignment.TopRight:
                    drawFormat |= TextFormatFlags.Right;
                    break;
            }

            // Measured before any ellipsis or word-break flag is added, against the full client
            // size; for example text 120 pixels wide in a 100-pixel label gets a tooltip, while
            // text at or below 100 pixels has its tooltip cleared.
            Size preferredSize = TextRenderer.MeasureText(g, Text, Font, this.ClientSize, drawFormat);
            if (preferredSize.Width > this.ClientSize.Width)
                _toolTip.SetToolTip(this, this.Text);
            else
                _toolTip.SetToolTip(this, null);

            // AutoEllipsis is inherited from Label; an EllipsisType value outside the three
            // handled cases throws during painting.
            if (AutoEllipsis)
            {
                switch (this.EllipsisType)
                {
                    case EllipsisType.EndEllipses:
                        drawFormat |= TextFormatFlags.EndEllipsis;
                        break;
                    case EllipsisType.WordEllipses:
                        drawFormat |= TextFormatFlags.WordEllipsis;
                        break;
                    case EllipsisType.PathEllipses:
                        drawFormat |= TextFormatFlags.PathEllipsis;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            else
                drawFormat |= TextFormatFlags.WordBreak;

            // The hint is restored after drawing so later painting on the same Graphics sees its
            // original setting.
            var saveHint = g.TextRenderingHint;
            g.TextRenderingHint = AntiAlias ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.SystemDefault;
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, TextColor, BackColor, drawFormat);
            g.TextRenderingHint = saveHint;
        }
    }
}
