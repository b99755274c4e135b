/*
 * Paints a horizontal strip that shows how one or two lookup tables turn a black-to-white ramp
 * into colors. It draws a gradient bar plus one bar per assigned table, and each table bar samples
 * its table column by column across the client width. Setting either table property moves the
 * change subscription to the new table and repaints, so later edits to a table also redraw the
 * strip. With both tables set, the gradient sits in the middle band between the two table bars;
 * otherwise the gradient fills the top third and the table bar fills the rest.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obroria.Windows.Forms;

namespace Obroria.Imaging.Forms
{
    public class LutMappingControl : ControlWithBorder
    {
        private LookUpTable _lookUpTable;
        private LookUpTable _lookUpTable2;

        public LutMappingControl()
        {
            DoubleBuffered = true;
        }

        public LookUpTable LookUpTable
        {
            get { return _lookUpTable; }
            set
            {
                // Assigning the instance already held does nothing; otherwise the handler is
                // removed from the old table first, so changes to a table no longer shown stop
                // repainting this control.
                if (_lookUpTable != value)
                {
                    if (_lookUpTable != null)
                        _lookUpTable.LookupTableChanged -= LookUpTableLookupTableChanged;
                    _lookUpTable = value;
                    if (_lookUpTable != null)
                        _lookUpTable.LookupTableChanged += LookUpTableLookupTableChanged;
                    Invalidate();
                }
            }
        }

        public LookUpTable LookUpTable2
        {
            get { return _lookUpTable2; }
            set
            {
                if (_lookUpTable2 != value)
                {
                    if (_lookUpTable2 != null)
                        _lookUpTable2.LookupTableChanged -= LookUpTableLookupTableChanged;
                    _lookUpTable2 = value;
                    if (_lookUpTable2 != null)
                        _lookUpTable2.LookupTableChanged += LookUpTableLookupTableChanged;
                    Invalidate();
                }
            }
        }

        protected override Size DefaultSize { get { return new Size(258, 14); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (_lookUpTable != null && _lookUpTable2 != null)
            {
                // Each table bar gets a third of the height, and the gradient gets what is left in
                // the middle; for a height of 14 the bars are 4 rows at y 0 and y 10, with the
                // gradient 6 rows from y 4.
                int height = ClientRectangle.Height / 3;

                Rectangle destRectangle = ClientRectangle;
                destRectangle.Y = height;
                destRectangle.Height = ClientRectangle.Height - 2 * height;
                using (LinearGradientBrush brush = new LinearGradientBrush(destRectangle,
                    Color.Black, Color.White, 0f))
                    g.FillRectangle(brush, destRectangle);

                DrawDestinationBar(g, 0, height, _lookUpTable.GetTable());
                DrawDestinationBar(g, ClientRectangle.Bottom - height, height, _lookUpTable2.GetTable());
            }
            else
            {
                // For a height of 14 this is 9, so the gradient takes the top 5 rows and the
                // single table bar takes rows 5 to 13.
                int height = 2 * ClientRectangle.Height / 3;

                // Draw the gradient bar.
                Rectangle gradientRectangle = ClientRectangle;
                gradientRectangle.Height = ClientRectangle.Height - height;
                using (LinearGradientBrush brush = new LinearGradientBrush(gradientRectangle,
                    Color.Black, Color.White, 0f))
                    g.FillRectangle(brush, gradientRectangle);


                // Draw the lookup table.
                if (_lookUpTable != null)
                {
                    DrawDestinationBar(g, gradientRectangle.Height, height, _lookUpTable.GetTable());
                }

                if (_lookUpTable2 != null)
                    DrawDestinationBar(g, ClientRectangle.Bottom - height, height, _lookUpTable2.GetTable());
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Draws one vertical line per client column, colored by the table entry at floor(x *
        /// length / width), so the table is stretched or squeezed to fit; with 256 entries and a
        /// width of 258, column 257 reads entry 255. Entries are used as ARGB values.
        /// </summary>
        private void DrawDestinationBar(Graphics g, int y, int height, int[] lut)
        {
            float s = lut.Length / (float)ClientSize.Width;
            for (int x = 0; x < ClientSize.Width; x++)
            {
                using (Pen pen = new Pen(Color.FromArgb(lut[(int)Math.Floor(x * s)])))
                    g.DrawLine(pen, x, y, x, y + height - 1);
            }
        }

        /// <summary>
        /// Both tables share this handler, so a change in either one repaints the whole control.
        /// </summary>
        private void LookUpTableLookupTableChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
    }
}
