using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// One row of a ControlListBox. It hosts a single embedded control, with an optional title
    /// panel docked on the left, and restyles itself for hover, press and selection.
    /// </summary>
    internal class ControlListBoxRow<T> : PanelEx
        where T : Control, new()
    {
        private ControlListBox<T> _parent;
        private PanelEx _titlePanel;
        private T _embeddedControl;
        private string _title;

        private ItemStyle _normalStyle;
        private ItemStyle _hotStyle;
        private ItemStyle _selectedStyle;
        private ItemStyle _pressedStyle;

        private bool _selected;
        private bool _mouseEntered;
        private bool _mousePressed;

        /// <summary>
        /// The base Style is configured first and then cloned, so every state style starts from the
        /// panel look and overrides only its item colour parts.
        /// </summary>
        public ControlListBoxRow(ControlListBox<T> parent)
        {
            _parent = parent;
            SuspendLayout();

            CanvasColor = SystemColors.Control;
            ColorSchemeStyle = eDotNetBarStyle.Office2007;
            Style.Alignment = StringAlignment.Center;
            Style.BackColor1.ColorSchemePart = eColorSchemePart.PanelBackground;
            Style.BackColor2.ColorSchemePart = eColorSchemePart.PanelBackground2;
            Style.Border = eBorderType.SingleLine;
            Style.BorderColor.ColorSchemePart = eColorSchemePart.PanelBorder;
            Style.ForeColor.ColorSchemePart = eColorSchemePart.PanelText;
            Style.GradientAngle = 90;

            _normalStyle = (ItemStyle)Style.Clone();
            _hotStyle = (ItemStyle)Style.Clone();
            _pressedStyle = (ItemStyle)Style.Clone();
            _selectedStyle = (ItemStyle)Style.Clone();

            _hotStyle.Alignment = StringAlignment.Center;
            _hotStyle.BackColor1.ColorSchemePart = eColorSchemePart.ItemHotBackground;
            _hotStyle.BackColor2.ColorSchemePart = eColorSchemePart.ItemHotBackground2;
            _hotStyle.Border = eBorderType.SingleLine;
            _hotStyle.BorderColor.ColorSchemePart = eColorSchemePart.ItemHotBorder;
            _hotStyle.ForeColor.ColorSchemePart = eColorSchemePart.ItemHotText;
            _hotStyle.GradientAngle = 90;

            _pressedStyle.Alignment = StringAlignment.Center;
            _pressedStyle.BackColor1.ColorSchemePart = eColorSchemePart.ItemPressedBackground;
            _pressedStyle.BackColor2.ColorSchemePart = eColorSchemePart.ItemPressedBackground2;
            _pressedStyle.Border = eBorderType.SingleLine;
            _pressedStyle.BorderColor.ColorSchemePart = eColorSchemePart.ItemPressedBorder;
            _pressedStyle.ForeColor.ColorSchemePart = eColorSchemePart.ItemPressedText;
            _pressedStyle.GradientAngle = 90;

            _selectedStyle.Alignment = StringAlignment.Center;
            _selectedStyle.BackColor1.ColorSchemePart = eColorSchemePart.ItemCheckedBackground;
            _selectedStyle.BackColor2.ColorSchemePart = eColorSchemePart.ItemCheckedBackground2;
            _selectedStyle.Border = eBorderType.SingleLine;
            _selectedStyle.BorderColor.ColorSchemePart = eColorSchemePart.ItemCheckedBorder;
            _selectedStyle.ForeColor.ColorSchemePart = eColorSchemePart.ItemCheckedText;
            _selectedStyle.GradientAngle = 90;

            // Only the row itself is hooked here; the embedded control and title panel are hooked
            // when they are added.
            SubscribeMouseEvents(this);

            ResumeLayout();
        }

        public event EventHandler Selected;

        /// <summary>
        /// A title set before the title panel exists is picked up when the panel is created.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    if (_titlePanel != null) _titlePanel.Text = _title;
                }
            }
        }

        public bool ShowTitle {
            get { return _parent.ShowItemTitles; }
        }

        public StringAlignment TitleAlignment
        {
            get { return _parent.TitleAlignment; }
        }

        public int TitleWidth
        {
            get { return _parent.TitleWidth; }
        }

        public T EmbeddedControl
        {
            get { return _embeddedControl; }
            set
            {
                if (_embeddedControl != value)
                {
                    SuspendLayout();

                    if (_embeddedControl != null)
                    {
                        Controls.Remove(_embeddedControl);
                    }

                    _embeddedControl = value;

                    // The title panel is created at most once, on the first assignment while
                    // ShowTitle is true; later ShowTitle changes neither add nor remove it.
                    if (ShowTitle && (_titlePanel == null))
                    {
                        CreateTitleControl();
                        Controls.Add(_titlePanel);
                    }

                    if (_embeddedControl != null)
                    {
                        _embeddedControl.SuspendLayout();

                        // The control fills the width right of the title, e.g. client width 300
                        // and TitleWidth 80 give left 80 and width 220.
                        int embeddedControlLeft = (_titlePanel == null
                            ? 0
                            : _titlePanel.Right);

                        _embeddedControl.Location = new Point(embeddedControlLeft, 0);
                        _embeddedControl.Size = new Size(ClientSize.Width - embeddedControlLeft, ClientSize.Height);
                        _embeddedControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                        Controls.Add(_embeddedControl);
                        // Hooked after adding; the hook walks the control's current children, so
                        // children added later are not hooked.
                        SubscribeMouseEvents(_embeddedControl);

                        _embeddedControl.ResumeLayout();
                    }


                    ResumeLayout();
                }
            }
        }
        /// <summary>
        /// While selected, child controls stop driving the pressed look; deselecting hooks their
        /// button events again.
        /// </summary>
        internal bool IsSelected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;

                    // Requires EmbeddedControl to be set, since its child controls are enumerated.
                    if (_selected) UnsubscribeChildControlsMouseButtonEvents(EmbeddedControl);
                    else SubscribeChildControlsMouseButtonEvents(EmbeddedControl);

                    UpdateStyle();
                }
            }
        }
        /// <summary>
        /// Selected is raised only while the embedded control is enabled; requires EmbeddedControl
        /// to be set.
        /// </summary>
        protected void OnSelected()
        {
            if (_embeddedControl.Enabled)
                EventsHelper.Raise(Selected, this, EventArgs.Empty);
        }

        /// <summary>
        /// Recursive, so hover, press and click on any descendant count as the row's own.
        /// </summary>
        private void SubscribeMouseEvents(Control control)
        {
            control.MouseEnter += ControlListBoxItemMouseEnter;
            control.MouseLeave += ControlListBoxItemMouseLeave;
            control.MouseDown += ControlListBoxItemMouseDown;
            control.MouseUp += ControlListBoxItemMouseUp;
            control.Click += EmbeddedControlClick;

            foreach (Control child in control.Controls)
                SubscribeMouseEvents(child);
        }

        private void SubscribeChildControlsMouseButtonEvents(Control control)
        {
            foreach (Control child in control.Controls)
            {
                child.MouseDown += ControlListBoxItemMouseDown;
                child.MouseUp += ControlListBoxItemMouseUp;

                SubscribeChildControlsMouseButtonEvents(child);
            }
        }

        private void UnsubscribeChildControlsMouseButtonEvents(Control control)
        {
            foreach (Control child in control.Controls)
            {
                child.MouseDown -= ControlListBoxItemMouseDown;
                child.MouseUp -= ControlListBoxItemMouseUp;

                UnsubscribeChildControlsMouseButtonEvents(child);
            }
        }

        /// <summary>
        /// Priority is pressed, then hover, then selected; the selected look appears only while the
        /// row is enabled and not hovered.
        /// </summary>
        private void UpdateStyle()
        {
            if (_mousePressed)
                ChangeStyle(_pressedStyle);
            else if (_mouseEntered)
                ChangeStyle(_hotStyle);
            else if (_selected && Enabled)
                ChangeStyle(_selectedStyle);
            else
                ChangeStyle(_normalStyle);
        }

        /// <summary>
        /// On the row only the border is restyled; background and text colours reach the title
        /// panel alone.
        /// </summary>
        private void ChangeStyle(ItemStyle style)
        {
            SuspendLayout();

            Style.Border = style.Border;
            Style.BorderColor.ColorSchemePart = style.BorderColor.ColorSchemePart;

            if (_titlePanel != null) ChangeTitleStyle(style);

            ResumeLayout();
        }

        private void ChangeTitleStyle(ItemStyle style)
        {
            _titlePanel.SuspendLayout();

            _titlePanel.Style.Alignment = TitleAlignment;
            // Side margins of 2 apply only to near or far alignment; centred titles get none.
            _titlePanel.Style.MarginLeft = (TitleAlignment == StringAlignment.Center ? 0 : 2);
            _titlePanel.Style.MarginRight = _titlePanel.Style.MarginLeft;
            _titlePanel.Style.BackColor1.ColorSchemePart = style.BackColor1.ColorSchemePart;
            _titlePanel.Style.BackColor2.ColorSchemePart = style.BackColor2.ColorSchemePart;
            _titlePanel.Style.Border = style.Border;
            _titlePanel.Style.BorderColor.ColorSchemePart = style.BorderColor.ColorSchemePart;
            _titlePanel.Style.ForeColor.ColorSchemePart = style.ForeColor.ColorSchemePart;
            _titlePanel.Style.GradientAngle = style.GradientAngle;

            _titlePanel.ResumeLayout();
        }

        private void CreateTitleControl()
        {
            _titlePanel = new PanelEx
                          {
                              ColorSchemeStyle = eDotNetBarStyle.Office2007
                          };


            ChangeTitleStyle(_normalStyle);

            _titlePanel.Location = Point.Empty;
            _titlePanel.Size = new Size(TitleWidth, ClientRectangle.Height);
            _titlePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _titlePanel.Text = Title ?? "";
            // Dock is set last and governs the layout: the panel keeps TitleWidth and spans the
            // row height.
            _titlePanel.Dock = DockStyle.Left;

            SubscribeMouseEvents(_titlePanel);
            _titlePanel.Click += TitleControlClick;
        }

        #region Event Handlers

        private void ControlListBoxItemMouseEnter(object sender, EventArgs e)
        {
            _mouseEntered = true;
            UpdateStyle();
        }

        private void ControlListBoxItemMouseLeave(object sender, EventArgs e)
        {
            // Leaving also clears the pressed flag, so the row does not stay pressed when the
            // button is released outside it.
            _mouseEntered = false;
            _mousePressed = false;
            UpdateStyle();
        }

        private void ControlListBoxItemMouseDown(object sender, MouseEventArgs e)
        {
            _mousePressed = true;
            UpdateStyle();
        }

        private void ControlListBoxItemMouseUp(object sender, MouseEventArgs e)
        {
            _mousePressed = false;
            UpdateStyle();
        }

        private void TitleControlClick(object sender, EventArgs e)
        {
            OnSelected();
        }

        private void EmbeddedControlClick(object sender, EventArgs e)
        {
            OnSelected();
        }

        #endregion
    }
}
