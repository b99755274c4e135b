/*
 * Builds a grey ramp lookup table from a brightness value and a contrast value, each meant to lie
 * in 0..1. Entries below a computed start index are opaque black, entries past an end index are
 * opaque white, and those between rise linearly. Every change goes through Update, which
 * recomputes the ramp's slope and ends, refills the table via CreateTable and calls base.Update.
 * The setters and SetBrightnessContrast then raise OnLookupTableChanged. The static GetLowHigh and
 * GetBrightnessContrast convert between these values and normalized low/high ramp ends.
 */
using System;

namespace Obroria.Imaging
{
    /// <summary>
    /// Represents a brightness/contrast lookup table.
    /// </summary>
    public sealed class BrightnessContrastLut : MonochromWedgeLut
    {
        private const float DefaultBrightness = 0.5f;
        private const float DefaultContrast = 0.5f;

        private float _brightness;
        private float _contrast;

        /// <summary>
        /// Input values where the ramp starts and ends; they may lie outside the table and are
        /// clamped in CreateTableCore.
        /// </summary>
        private float _x1;
        private float _x2;

        /// <summary>
        /// Output grey levels gained per input step, capped at 128 in Update.
        /// </summary>
        private float _gradient;

        public BrightnessContrastLut(int bitsPerSample, MonochromWedgeColor wedgeColor = MonochromWedgeColor.Grey)
            : this(bitsPerSample, wedgeColor, DefaultBrightness, DefaultContrast)
        {
        }

        public BrightnessContrastLut(int bitsPerSample, float brightness, float contrast)
            : this(bitsPerSample, MonochromWedgeColor.Grey, brightness, contrast)
        {
        }

        public BrightnessContrastLut(int bitsPerSample, MonochromWedgeColor wedgeColor, float brightness, float contrast)
            : base(wedgeColor)
        {
            // Update reads Min, Max and the table, so the base Initialize call comes first; this
            // constructor does not range-check brightness or contrast.
            Initialize(bitsPerSample);
            _brightness = brightness;
            _contrast = contrast;
            Update();
        }

        public float Brightness
        {
            get { return _brightness; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentException();
                if (_brightness != value)
                {
                    _brightness = value;
                    Update();
                    OnLookupTableChanged();
                }
            }
        }

        public float Contrast
        {
            get {
                return _contrast;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentException();
                if (_contrast != value)
                {
                    _contrast = value;
                    Update();
                    OnLookupTableChanged();
                }
            }
        }

        #region Methods
        /// <summary>
        /// The normalized half-width of the ramp is 1/(2·tan(contrast·π/2)), centred on 1 −
        /// brightness, which matches the ramp Update builds before its gradient cap. Example:
        /// brightness 0.5 and contrast 0.5 give width 0.5, so low 0 and high 1; contrast 0 makes
        /// the width infinite, clamping to 0 and 1.
        /// </summary>
        public static void GetLowHigh(float brightness, float contrast, out float low, out float high)
        {
            float width = (float)(1 / (2 * Math.Tan(contrast * Math.PI / 2)));
            low = Math.Max(0, Math.Min(1 - brightness - width, 1));
            high = Math.Max(0, Math.Min(1 - brightness + width, 1));
        }

        /// <summary>
        /// Inverse of GetLowHigh: low 0 and high 1 give atan(1)·2/π = 0.5 contrast and brightness
        /// 0.5. Contrast is not clamped; high equal to low divides by zero and yields contrast 1,
        /// high below low yields a negative contrast.
        /// </summary>
        public static void GetBrightnessContrast(float low, float high, out float brightness, out float contrast)
        {
            contrast = (float)(Math.Atan(1 / (high - low)) * 2 / Math.PI);
            brightness = Math.Max(0, Math.Min(1 - (low + high) / 2, 1));
        }

        public void SetBrightnessContrast(float brightness, float contrast)
        {
            if (_brightness == brightness && _contrast == contrast)
                return;
            _brightness = brightness;
            _contrast = contrast;
            Update();
            OnLookupTableChanged();
        }

        public override void Update()
        {
            int range = (int)(Max - Min) + 1;
            // Example: Min 0 and Max 255 give range 256; contrast 0.5 gives tan(π/4) = 1, so
            // gradient 1, and brightness 0.5 puts center at 128, so _x1 = 0 and _x2 = 256.
            // Contrast near 1 makes the tangent huge, and the cap then squeezes the ramp to two
            // input values.
            _gradient = (float)(Math.Tan(Math.PI / 2 * _contrast) * 256 / range);
            if (_gradient > 128)
                _gradient = 128;

            float center = (float)Min + (1f - _brightness) * range;
            const int width = 128;

            // With gradient 0 (contrast 0) these divisions give negative and positive infinity, so
            // the whole table becomes the ramp, which CreateTableCore fills with mid grey 128.
            _x1 = -width / _gradient + center;
            _x2 = (256 - width) / _gradient + center;

            CreateTable();
            base.Update();
        }

        /// <summary>
        /// Restores the defaults and rebuilds the table but, unlike the setters, does not call
        /// OnLookupTableChanged.
        /// </summary>
        public override void Reset()
        {
            _brightness = DefaultBrightness;
            _contrast = DefaultContrast;
            Update();
        }
        #endregion


        protected override void CreateTableCore()
        {
            // Both ends are clamped to 0..MaxIndex, so a ramp reaching past the input range keeps
            // only its visible part.
            int startIndex = (int)Math.Min(Math.Max(_x1, 0), MaxIndex);
            int endIndex = (int)Math.Min(Math.Max(_x2, 0), MaxIndex);
            int count = Lut.Length;
            int i = 0;

            // Black.
            for (; i < startIndex; i++)
                Lut[i] = unchecked((int)0xFF000000);
            // Grey values are measured from the truncated ramp start, so they begin near 0 at _x1
            // and climb toward 255 just before _x2.
            int offset = (int) _x1;
            // Gradient.
            for (; i < endIndex; i++)
            {
                byte v;
             
                if (_gradient == 0)
                    v = 128;
                else
                    v = (byte)((i - offset) * _gradient);

                uint c = v;
                // Each entry is an opaque ARGB value with the same byte in red, green and blue.
                Lut[i] = unchecked((int)(0xFF000000 | (c << 16) | (c << 8) | c));
            }

            // White.
            for (; i < count; i++)
                Lut[i] = unchecked((int)0xFFFFFFFF);
        }
    }
}
