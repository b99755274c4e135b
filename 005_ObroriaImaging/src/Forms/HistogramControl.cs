namespace Obroria.Imaging.Forms
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using Obroria.Windows.Forms;
    using Obroria.Drawing;
    using System.ComponentModel;
    using System.Collections.Generic;

    /// <summary>
    /// Displays a histogram (a graphical representation of pixel distribution within an image).
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class HistogramControl : ControlWithBorder, IModifierKeysHandler
    {
        /// <summary>
        /// All histograms share one bin count, which the setter enforces. Bin i is drawn at x = i *
        /// _xScale.
        /// </summary>
        Histogram[] _histograms;

        /// <summary>
        /// The largest bin count over all histograms, recomputed on every paint. It is never below
        /// 1.
        /// </summary>
        int _max;

        HistogramMode _mode;
        Color[] _graphColors;

        bool _logarithmical;
        float _linearScale;

        private bool _verticalFitting;

        /// <summary>
        /// Client pixels per bin. For example, a 512-pixel-wide control showing 256 bins gives 2.
        /// </summary>
        float _xScale = 1f;

        private bool _allowSelection;
        bool _tracking;
        int[] _selectedHistograms;


        /// <summary>
        /// Selection endpoints in client pixels. -1 means no drag is active.
        /// </summary>
        int _selectionStart = -1;
        int _selectionStop = -1;

        /// <summary>
        /// Selection endpoints as bin indexes, clamped to [0, BinCount - 1]. -1 means no selection.
        /// </summary>
        int _binSelectionLeft = -1;
        int _binSelectionRight = -1;

        /// <summary>
        /// Entry i is painted with GraphColors[i], so its indexes line up with histogram indexes.
        /// </summary>
        int[] _externalHotBins;

        int _positionX = -1;
        int _hotBin = -1;

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramControl"/> class.
        /// </summary>
        public HistogramControl()
        {
            DoubleBuffered = true;

            // custom appearance settings
            ForeColor = Color.DarkBlue;

            _logarithmical = false;
            _linearScale = 1f;
            Mode = HistogramMode.Bar;
            _allowSelection = true;
            VerticalFitting = true;
        }
        #endregion

        #region Events
        //-----------------------------------------------
        //** Hot bin changed **
        //-----------------------------------------------
        private EventHandler HotBinChangedEvent;
        /// <summary>
        /// Raises when the hot bin changed.
        /// </summary>
        public event EventHandler HotBinChanged
        {
            add { this.HotBinChangedEvent += value; }
            remove { this.HotBinChangedEvent -= value; }
        }
        //-----------------------------------------------
        //** Selection changed **
        //-----------------------------------------------
        private EventHandler SelectionChangedEvent;
        /// <summary>
        /// Raises when the selection interval has been changed.
        /// </summary>
        public event EventHandler SelectionChanged
        {
            add { this.SelectionChangedEvent += value; }
            remove { this.SelectionChangedEvent -= value; }
        }
        //-----------------------------------------------
        //** Modifier Key down pressed **
        //-----------------------------------------------
        private KeyEventHandler ModifierKeyDownEvent;
        /// <summary>
        /// Raises when a modifier key down has been pressed.
        /// </summary>
        public event KeyEventHandler ModifierKeyDown
        {
            add { this.ModifierKeyDownEvent += value; }
            remove { this.ModifierKeyDownEvent -= value; }
        }
        //-----------------------------------------------
        //** Modifier Key up pressed **
        //-----------------------------------------------
        private KeyEventHandler ModifierKeyUpEvent;
        /// <summary>
        /// Raises when a modifier key up has been pressed.
        /// </summary>
        public event KeyEventHandler ModifierKeyUp
        {
            add { this.ModifierKeyUpEvent += value; }
            remove { this.ModifierKeyUpEvent -= value; }
        }
        #endregion

        #region Properties
        //-----------------------------------------------
        //** ForeColor **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets the foreground color of the control.
        /// </summary>
        [DefaultValue("Color.DarkBlue")]
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }
        //-----------------------------------------------
        //** Graph colors **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets the array of colors the different histograms are drawn in.
        /// </summary>
        public Color[] GraphColors
        {
            get { return _graphColors; }
            set
            {
                // Only assigning a different array repaints. Changing elements of the current
                // array in place does not invalidate.
                if (_graphColors != value)
                {
                    _graphColors = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Mode **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets how the histograms are displayed.
        /// </summary>
        [DefaultValue(HistogramMode.Bar)]
        public HistogramMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Selected histograms **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets the indexes of the selected histograms.
        /// </summary>
        /// <remarks>
        /// <para>This property is used in case of multiple histograms.
        /// Default value (<i>null</i> reference) means that all histograms with index 0..HistogramCount-1 are selected.</para>
        /// </remarks>
        public int[] SelectedHistograms
        {
            get { return _selectedHistograms; }
            set
            {
                // Every index must be valid both for Histograms and for GraphColors.
                if (_selectedHistograms != value)
                {
                    _selectedHistograms = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Logarithmic **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets whether the histograms are displayed with a logarithmical vertical axis.
        /// </summary>
        [DefaultValue(false)]
        public bool Logarithmical
        {
            get { return _logarithmical; }
            set
            {
                if (_logarithmical != value)
                {
                    _logarithmical = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Linear scale factor **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets the scaling factor to display the histograms with appropriate size.
        /// </summary>
        [DefaultValue(1f)]
        public float LinearScaleFactor
        {
            get { return _linearScale; }
            set
            {
                if (_linearScale != value)
                {
                    _linearScale = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Vertical fitting **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets whether the gistograms are scaled automatically to the available height.
        /// </summary>
        [DefaultValue(true)]
        public bool VerticalFitting
        {
            get { return _verticalFitting; }
            set
            {
                if (_verticalFitting != value)
                {
                    _verticalFitting = value;
                    Invalidate();
                }
            }
        }
        //-----------------------------------------------
        //** Allow selection **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets whether the user is able to select a subrange the histogram(s).
        /// </summary>
        [DefaultValue(true)]
        public bool AllowSelection
        {
            get { return _allowSelection; }
            set { _allowSelection = value; }
        }
        //-----------------------------------------------
        //** Histograms **
        //-----------------------------------------------
        /// <summary>
        /// Gets or sets the histograms to display.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// <para>The histograms do not all have the same number of bins.</para>
        /// </exception>
        [Browsable(false)]
        public Histogram[] Histograms
        {
            get { return _histograms; }
            set
            {
                // histograms need all equal number of bins
                if (value != null)
                {
                    // Validate all bin counts before assigning, so a rejected array leaves the
                    // previous histograms in place.
                    int binCount = value[0].BinCount;
                    foreach (Histogram h in value)
                        if (h.BinCount != binCount)
                            throw new ArgumentException();
                }

                if (_histograms != value)
                {
                    _histograms = value;
                    // Recompute the scale before repainting, because the new histograms may have a
                    // different bin count.
                    UpdateXScale();
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public bool Selected
        {
            // Mouse up resets SelectionStart to -1, which also clears both bin indexes. So this is
            // true only while a drag is in progress.
            get { return _binSelectionLeft != -1; }
        }

        [Browsable(false)]
        public int SelectionLeft
        {
            get { return _binSelectionLeft; }
            private set
            {
                if (_binSelectionLeft != value)
                {
                    _binSelectionLeft = value;
                    OnSelectionChanged();
                }
            }
        }

        [Browsable(false)]
        public int SelectionRight
        {
            get { return _binSelectionRight; }
            private set
            {
                if (_binSelectionRight != value)
                {
                    _binSelectionRight = value;
                    OnSelectionChanged();
                }
            }
        }

        [Browsable(false)]
        public int HotBin
        {
            get { return _hotBin; }
            set
            {
                if (_hotBin != value)
                {
                    // Repaint both the old and the new column. The width adds Ceiling + 1 to cover
                    // fractional bin positions. For example, scale 2.5 and bin 3 invalidate from x
                    // 7 with width 4.
                    if (_hotBin != -1)
                        Invalidate(new Rectangle((int)(_hotBin * _xScale), 0, (int)Math.Ceiling(_xScale) + 1, ClientSize.Height));
                    _hotBin = value;
                    if (_hotBin != -1)
                        Invalidate(new Rectangle((int)(_hotBin * _xScale), 0, (int)Math.Ceiling(_xScale) + 1, ClientSize.Height));

                    OnHotBinChanged();
                }
            }
        }

        [Browsable(false)]
        public int[] ExternalHotBins
        {
            get { return _externalHotBins; }
            set
            {
                if (_externalHotBins != value)
                {
                    if (_externalHotBins != null)
                    {
                        foreach (int hotBin in _externalHotBins)
                        {
                            Invalidate(new Rectangle((int)(hotBin * _xScale), 0, (int)Math.Ceiling(_xScale) + 1, ClientSize.Height));
                        }
                    }

                    _externalHotBins = value;
                    if (_externalHotBins != null)
                    {
                        foreach (int hotBin in _externalHotBins)
                        {
                            Invalidate(new Rectangle((int)(hotBin * _xScale), 0, (int)Math.Ceiling(_xScale) + 1, ClientSize.Height));
                        }
                    }
                }
            }
        }

        protected int SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                if (_selectionStart != value)
                {
                    _selectionStart = value;
                    // A new start collapses the stop onto it, so a selection begins as a single
                    // bin.
                    _selectionStop = _selectionStart;
                    UpdateBinSelection();
                }
            }
        }

        protected int SelectionStop
        {
            get { return _selectionStop; }
            set
            {
                if (_selectionStop != value)
                {
                    _selectionStop = value;
                    UpdateBinSelection();
                }
            }
        }

        protected int PositionX
        {
            get { return _positionX; }
            set
            {
                if (_positionX != value)
                {
                    _positionX = value;
                    // Map the pixel to its bin by truncation. For example, x 9 at scale 2.5 is bin
                    // 3.
                    HotBin = (_positionX != -1) ? (int)(_positionX / _xScale) : -1;
                    // Paint the invalidated columns now, so the hot bin follows the pointer
                    // without waiting for the message queue.
                    Update();
                }
            }
        }
        #endregion

        #region Events (Protected)
        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.Resize"/> event.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // Update the scale before the base call, so Resize handlers already see the new value.
            UpdateXScale();

            base.OnResize(e);
        }
        void UpdateXScale()
        {
            _xScale = (_histograms != null && _histograms.Length > 0)
                ? ((float)ClientSize.Width / (float)_histograms[0].BinCount)
                : 1;
        }

        #region On Paint
        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_histograms != null && GraphColors != null)
            {
                Graphics g = e.Graphics;

                // Start at 1 so the linear scale never divides by zero and the log of max + 1
                // stays positive.
                _max = 1;
                foreach (Histogram histogram in _histograms)
                    _max = Math.Max(_max, histogram.Max);

                // In log mode a count of max maps to 1, because log10(max + 1) is divided by
                // itself. For example, max 999 gives yScale 1/3. In linear mode one count maps to
                // LinearScaleFactor / max.
                float yScale = Logarithmical
                    ? 1f / (float)Math.Log(_max + 1, 10)
                    : LinearScaleFactor / (float)_max;

                // Fitting turns the scale into pixels of client height. With factor 1, the tallest
                // bin then fills the height.
                if (VerticalFitting)
                    yScale *= (float)ClientSize.Height;

                float x;
                float y = 0;

                int[] histogramIndexes = SelectedHistograms;
                // A null selection means every histogram is drawn in index order.
                if (histogramIndexes == null)
                {
                    histogramIndexes = new int[Histograms.Length];
                    for (int i = 0; i < histogramIndexes.Length; ++i)
                        histogramIndexes[i] = i;
                }

                if (Mode == HistogramMode.Line)
                {
                    foreach (int i in histogramIndexes)
                    {
                        // Each histogram's curve starts on its own, without a riser from the last.
                        float lastX = 0;
                        float lastY = 0;
                        Color color = GraphColors[i];
                        using (Pen pen = new Pen(color))
                        {
                            IList<int> bins = _histograms[i].Bins;
                            for (int j = 0; j < bins.Count; ++j)
                            {
                                // Draw a step curve: a vertical riser at the previous x up or down
                                // to this bin's level, then a horizontal run to this bin's x.
                                x = j * _xScale;
                                y = GetY(bins[j], yScale);
                                // lastX is 0 only at the start, so the first point gets no riser.
                                if (lastX != 0)
                                    g.DrawLine(pen, lastX, lastY, lastX, y);
                                g.DrawLine(pen, lastX, y, x, y);
                                lastX = x;
                                lastY = y;
                            }
                        }
                    }
                }
                else if (Mode == HistogramMode.OrBar)
                {
                    // For each bin, heights are sorted descending, and each band between
                    // consecutive heights is filled with the OR of the colors of all histograms
                    // reaching that high. For example, red at 10 and blue at 5 give red from 10 to
                    // 5 and magenta below 5.
                    List<Pair<int, int>> values = new List<Pair<int, int>>();

                    for (int i = 0; i < _histograms[0].BinCount; ++i)
                    {
                        foreach (int histogramIndex in histogramIndexes)
                        {
                            int[] bins = _histograms[histogramIndex].Bins;
                            values.Add(new Pair<int, int>(bins[i], histogramIndex));
                        }
                        // List.Sort is not stable, so histograms with equal counts fall in no
                        // fixed order.
                        values.Sort(new DecendingPairComparer<Pair<int, int>>());

                        // Black has all channels 0, so OR-ing into it accumulates only the graph
                        // colors.
                        Color color = Color.Black;
                        x = i * _xScale;
                        float nextY = 0;
                        // With one histogram there are no bands between heights. Only the fill
                        // down to the bottom edge is drawn.
                        if (values.Count > 1)
                        {
                            for (int j = 0; j < values.Count - 1; j++)
                            {
                                y = GetY(values[j].First, yScale);
                                nextY = GetY(values[j + 1].First, yScale);
                                int index = values[j].Second;
                                Color graphColor = GraphColors[index];

                                color = Color.FromArgb(color.R | graphColor.R, color.G | graphColor.G, color.B | graphColor.B);
                                using (SolidBrush brush = new SolidBrush(color))
                                    g.FillRectangle(brush, x, y, _xScale, nextY - y);
                            }
                        }
                        else
                        {
                            nextY = GetY(values[values.Count - 1].First, yScale);
                        }

                        int index2 = values[values.Count - 1].Second;
                        Color graphColor2 = GraphColors[index2];
                        color = Color.FromArgb(color.R | graphColor2.R, color.G | graphColor2.G, color.B | graphColor2.B);
                        using (SolidBrush brush = new SolidBrush(color))
                            g.FillRectangle(brush, x, nextY, _xScale, ClientRectangle.Bottom - nextY);

                        values.Clear();
                    }
                }
                else
                {
                    // Brushes are indexed by histogram index. Alpha 128 lets overlapping bars show
                    // through each other.
                    SolidBrush[] brushes = new SolidBrush[_histograms.Length];
                    for (int i = 0; i < brushes.Length; ++i)
                    {
                        int alpha = 128;
                        Color color = Color.FromArgb(alpha, GraphColors[i]);
                        brushes[i] = new SolidBrush(color);
                    }

                    if (Mode == HistogramMode.Bar)
                    {
                        for (int i = 0; i < _histograms[0].BinCount; ++i)
                        {
                            x = i * _xScale;
                            foreach (int index in histogramIndexes)
                            {
                                y = GetY(_histograms[index].Bins[i], yScale);
                                float h = ClientRectangle.Bottom - y;
                                g.FillRectangle(brushes[index], x, y, _xScale, h);
                            }
                        }
                    }
                    else if (Mode == HistogramMode.SortedBar)
                    {
                        // Descending order draws the tallest bar first, so shorter bars land on
                        // top and stay visible.
                        SortedList<int, int> values = new SortedList<int, int>(
                            new DecendingComparer<int>());
                        for (int i = 0; i < _histograms[0].BinCount; ++i)
                        {
                            x = i * _xScale;
                            foreach (int histIndex in histogramIndexes)
                            {
                                int[] bins = _histograms[histIndex].Bins;
                                // Only the first histogram with a given count is kept, so tied
                                // bars are drawn once, in the color of the earlier index.
                                if (!values.ContainsKey(bins[i]))
                                    values.Add(bins[i], histIndex);
                            }

                            foreach (KeyValuePair<int, int> entry in values)
                            {
                                y = GetY(entry.Key, yScale);
                                float h = ClientRectangle.Bottom - y;
                                var brushIndex = entry.Value;
                                g.FillRectangle(brushes[brushIndex], x, y, _xScale, h);
                            }
                            values.Clear();
                        }
                    }

                    foreach (SolidBrush brush in brushes)
                    {
                        brush.Dispose();
                    }

                }

                // While dragging, mark the two end bins. The orange tint is added only when at
                // least one bin lies between them.
                if (_tracking)
                {
                    DrawHotBin(g, SelectionLeft);
                    if (SelectionRight > SelectionLeft)
                        DrawHotBin(g, SelectionRight);
                    if (SelectionRight > SelectionLeft + 1)
                    {
                        Color c = Color.FromArgb(64, Color.Orange);
                        Brush brush = new SolidBrush(c);

                        // Width spans right - left + 1 bins, so both end bins are included.
                        g.FillRectangle(brush, SelectionLeft * _xScale, 0, (SelectionRight - SelectionLeft + 1) * _xScale, (float)ClientSize.Height);
                    }
                }
                else
                {
                    DrawHotBin(g, HotBin);
                }

                if (ExternalHotBins != null)
                {
                    for (var i = 0; i < ExternalHotBins.Length; i++)
                    {
                        var externalHotBin = ExternalHotBins[i];
                        // Uses GraphColors[i], so ExternalHotBins may not be longer than
                        // GraphColors.
                        Color c = Color.FromArgb(196, ControlPaint.Light(GraphColors[i]));
                        DrawHotBin(g, externalHotBin, c);
                    }

                }
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Returns the vertical position based on provided intensity <paramref name="value"/>.
        /// </summary>
        int GetY(int value, float yScale)
        {
            // Heights round up, so a nonzero count in linear mode gets at least one pixel when
            // yScale is positive. In log mode the height is log10(value + 1), and a count of 0
            // gets height 0.
            int y = Logarithmical
                ? (value > 0 ? (int)Math.Ceiling(Math.Log(value + 1, 10) * yScale) : 0)
                : (int)Math.Ceiling(value * yScale);

            // Convert the height to a top coordinate. For example, bottom 100 and height 30 give y
            // 70.
            return ClientRectangle.Bottom - y;
        }

        void DrawHotBin(Graphics g, int hotBin)
        {
            DrawHotBin(g, hotBin, Color.FromArgb(64, Color.Black));
        }

        void DrawHotBin(Graphics g, int hotBin, Color color)
        {
            using (Brush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, hotBin * _xScale, 0, _xScale, ClientSize.Height);
            }
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_allowSelection && _histograms != null)
            {
                _tracking = true;
                Capture = true;
                // The SelectionStart setter also sets the stop and recomputes the bin selection.
                SelectionStart = e.X;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_tracking)
            {
                _tracking = false;
                Capture = false;
                Invalidate();
                // Clearing the start also clears both bin indexes, so SelectionChanged reports -1
                // after the button is released.
                SelectionStart = -1;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.MouseMove"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_allowSelection && _histograms != null)
            {
                if (_tracking == false)
                {
                    Cursor = Cursors.Cross;
                    PositionX = e.X;
                }
                else
                {
                    // Repaint synchronously, then drop the hover position, so no hot bin is drawn
                    // during a drag.
                    Refresh();
                    PositionX = -1;
                    SelectionStop = e.X;
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.Control.MouseLeave"/> event.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (_allowSelection && _histograms != null && _tracking == false)
                PositionX = -1;
            base.OnMouseLeave(e);
        }




        /// <summary>
        /// Raises the <see cref="HotBinChanged"/> event.
        /// </summary>
        protected virtual void OnHotBinChanged()
        {
            EventsHelper.Raise(HotBinChangedEvent, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="SelectionChanged"/> event.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            EventsHelper.Raise(SelectionChangedEvent, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ModifierKeyDown"/> event.
        /// </summary>
        protected virtual void OnModifierKeyDown(Control sender, KeyEventArgs e)
        {
            EventsHelper.Raise(ModifierKeyDownEvent, sender, e);
        }

        /// <summary>
        /// Raises the <see cref="ModifierKeyUp"/> event.
        /// </summary>
        protected virtual void OnModifierKeyUp(Control sender, KeyEventArgs e)
        {
            EventsHelper.Raise(ModifierKeyUpEvent, sender, e);
        }
        #endregion
        #endregion

        #region Private
        /// <summary>
        /// Bin indexes come from the pixel endpoints in either drag direction. For example, start
        /// 50 and stop 10 at scale 2 give bins 5 to 25.
        /// </summary>
        void UpdateBinSelection()
        {
            if (_selectionStart == -1)
            {
                // Set the right index through its field so that clearing raises SelectionChanged
                // at most once, through SelectionLeft.
                _binSelectionRight = -1;
                SelectionLeft = -1;
            }
            else
            {
                int left = (int)(Math.Min(_selectionStart, _selectionStop) / _xScale);
                SelectionLeft = Math.Max(0, Math.Min(left, _histograms[0].BinCount - 1));

                int right = (int)(Math.Max(_selectionStart, _selectionStop) / _xScale);
                SelectionRight = Math.Max(0, Math.Min(right, _histograms[0].BinCount - 1));
            }
        }
        #endregion

        #region Implement interface IModifierKeysHandler
        void IModifierKeysHandler.OnModifierKeyDown(Control sender, KeyEventArgs e)
        {
            OnModifierKeyDown(sender, e);
        }
        void IModifierKeysHandler.OnModifierKeyUp(Control sender, KeyEventArgs e)
        {
            OnModifierKeyUp(sender, e);
        }
        #endregion

        private class DecendingComparer<T> : IComparer<T>
                where T : IComparable
        {

            public int Compare(T value1, T value2)
            {
                // Negating the comparison reverses the natural order, giving a descending sort.
                return value1.CompareTo(value2) * -1;
            }

        }

        private class DecendingPairComparer<T> : IComparer<T>
            where T : Pair<int, int>
        {

            public int Compare(T x, T y)
            {

                // Only First is compared, so pairs with equal First compare as equal whatever
                // their Second.
                return x.First.CompareTo(y.First) * -1;
            }

        }



    }



}
