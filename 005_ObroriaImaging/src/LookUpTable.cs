using System;

using UInt8 = System.Byte;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

using Int8 = System.SByte;
using Int16 = System.Int16;
using Int32 = System.Int32;

namespace Obroria.Imaging
{
    /// <summary>
    /// Represents a color lookup table.
    /// </summary>
    public class LookUpTable
    {
        public LookUpTable(Int32 bitsPerSample) {
            Initialize(bitsPerSample);
            this.CreateLinearTable();
        }
        protected LookUpTable() { }
        /// <summary>
        /// Initilializes internal state.
        /// </summary>
        /// <param name="bitsPerSample">The bits per sample that will be used for lookups.</param>
        protected void Initialize(Int32 bitsPerSample) {
            if (bitsPerSample < 1) throw new ArgumentException();
            // This cap limits the table to 2^24 entries.
            if (bitsPerSample > 24) throw new NotSupportedException();
            _bps = bitsPerSample;
            _min = 0;
            // By default the output range equals the index range, so the linear table is the
            // identity.
            _max = (uint)MaxIndex;
            Lut = new Int32[LongLength];
        }
        /// <summary>
        /// Performs an index lookup.
        /// </summary>
        /// <param name="value">The value to use as a lookup index.</param>
        public Int32 this[uint value] {
            get { return Lut[value]; }
        }
        protected uint Min { get { return _min; } }
        protected uint Max { get { return _max; } }
        protected Int32 BitsPerSample { get { return _bps; } }
        protected Int32 MaxIndex { get { return (Int32)(LongLength - 1); } }
        /// <summary>
        /// Parses as 2 &lt;&lt; (BitsPerSample - 1), which equals 2^BitsPerSample. For 8 bits that
        /// is 256 entries and a MaxIndex of 255.
        /// </summary>
        protected Int64 LongLength { get { return 2 << BitsPerSample - 1; } }
        /// <summary>
        /// Gets the lookup table as a raw array.
        /// </summary>
        /// <remarks>This method may be used for high performance applications, but should be used with care: changes to the returned array are not reflected back to the image.</remarks>
        public Int32[] GetTable() {
            // This is the live array, not a copy, so writes to it change lookups directly. Those
            // writes raise no change event until Update is called.
            return Lut;
        }
        /// <summary>
        /// Recalculates and updates the table.
        /// </summary>
        public virtual void Reset() {
            CreateTable();
            Update();
        }
        /// <summary>
        /// Updates the image without recalculating lookup table values.
        /// </summary>
        public virtual void Update() {
            OnLookupTableChanged();
        }
        public event EventHandler LookupTableChanged;
        /// <summary>
        /// Creates the lookup table. 
        /// </summary>
        /// <remarks>The default implementation creates a linear mapping between input values and index values.</remarks>
        protected virtual void CreateTable() {
            CreateLinearTable();
        }
        /// <summary>
        /// Generates a linear index mapping.
        /// </summary>
        protected void CreateLinearTable() {
            int n = Lut.Length;
            long range = _max - _min + 1;
            for (int i = 0; i < n; i++) {
                // Scales i across [min, max]: i * range / n + min. range is a long, so i * range is
                // computed in long and cannot overflow. With min 0 and max n - 1 the result is i.
                Lut[i] = (int)(i * range / n + _min);
            }
        }
        /// <summary>
        /// Raises an EventHandler with no EventArgs. 
        /// </summary>
        protected virtual void OnLookupTableChanged() {
            EventsHelper.Raise(LookupTableChanged, this, EventArgs.Empty);
        }

        private UInt32 _min, _max;
        private Int32 _bps;
        protected Int32[] Lut;
    }
    /// <summary>
    /// Describes how an image will be colored for display.
    /// </summary>
    public enum MonochromWedgeColor
    { 
        /// <summary>
        /// Low values appear dark, high values appear light.
        /// </summary>
        Grey, 
        /// <summary>
        /// Low values appear dark, high values appear bright red.
        /// </summary>
        Red, 
        /// <summary>
        /// Low values appear dark, high values appear bright green.
        /// </summary>
        Green 
    }
    /// <summary>
    /// When implemented in a derived class, creates a lookup table that controls how images iwth theses lookup tables are displayed. 
    /// </summary>
    public abstract class MonochromWedgeLut : LookUpTable
    {
        protected MonochromWedgeLut(MonochromWedgeColor wedgeColor) : base() {
            _wedgeColor = wedgeColor;
        }
        /// <summary>
        /// Gets or sets a value that controls how images using this lookup table are displayed.
        /// </summary>
        public MonochromWedgeColor MonochromWedgeColor {
            get { return this._wedgeColor; }
            set {
                if (this._wedgeColor != value) {
                    this._wedgeColor = value;
                    // A built table is recomputed with the new colour, keeping the other settings,
                    // and LookupTableChanged is raised once.
                    if (Lut != null) CreateTable();
                    OnLookupTableChanged();
                }
            }
        }
        protected override void CreateTable() {
            CreateTableCore();
            // Masking runs after the core table is built, so every derived table gets the colour.
            MaskWedgeColor();
        }
        protected abstract void CreateTableCore();
        private MonochromWedgeColor _wedgeColor;
        private void MaskWedgeColor() {
            Int32 mask;
            switch (this.MonochromWedgeColor) {
                case MonochromWedgeColor.Grey: { return; }
                // Keeps the alpha and red bytes of each ARGB entry and clears green and blue.
                case MonochromWedgeColor.Red: { mask = unchecked((Int32)0xFFFF0000); break; }
                // Keeps the alpha and green bytes of each ARGB entry.
                case MonochromWedgeColor.Green: { mask = unchecked((Int32)0xFF00FF00); break; }
                default: { throw new InvalidOperationException(); }
            }
            for (int i = 0; i < Lut.Length; i++) Lut[i] = Lut[i] & mask;
        }
    }
}
