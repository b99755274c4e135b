using System;
using System.Windows.Forms;
using System.Drawing;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Text box painted in DimmedBackColor unless it is hovered or focused. The BackColor property
    /// holds the active color, not the color currently painted.
    /// </summary>
    public class TextBoxX : TextBox {
        private Color _backColor;
        private Color _dimmedBackColor;

        /// <summary>
        /// Starts dimmed. _backColor keeps its default value until BackColor is assigned.
        /// </summary>
        public TextBoxX() {
            _dimmedBackColor = Color.FromArgb(232, 232, 232);
            base.BackColor = _dimmedBackColor;
        }

        public event EventHandler DimmedBackColorChanged;

        /// <summary>
        /// Hides the base property. Setting it only stores the active color, which is painted at
        /// the next mouse enter or focus enter.
        /// </summary>
        public new Color BackColor {
            get { return _backColor; }
            set {
                if (_backColor != value) {
                    _backColor = value;
                    OnBackColorChanged(EventArgs.Empty);
                }
            }
        }

        protected Color DimmedBackColor {
            get { return _dimmedBackColor; }
            set {
                if (_dimmedBackColor != value) {
                    _dimmedBackColor = value;
                    OnDimmedBackColorChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnDimmedBackColorChanged(EventArgs e) {
            EventsHelper.Raise(DimmedBackColorChanged, this, e);
        }

        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            EnterControl();
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            LeaveControl();
        }

        protected override void OnEnter(EventArgs e) {
            base.OnEnter(e);
            EnterControl();
        }

        protected override void OnLeave(EventArgs e) {
            base.OnLeave(e);
            LeaveControl();
        }

        private void EnterControl() {
            base.BackColor = BackColor;
        }

        /// <summary>
        /// A focused box keeps the active color when the pointer leaves it.
        /// </summary>
        private void LeaveControl() {
            if (!Focused) {
                base.BackColor = DimmedBackColor;
            }
        }
    }
}
