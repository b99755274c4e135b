/*
 * Describes an image's size, sample layout and resolution as a set of mutable properties. Each
 * setter compares the new value with the stored one and calls OnImageInfoChanged only when they
 * differ, so assigning the same value again notifies no one. OnImageInfoChanged raises
 * ImageInfoChanged, and a derived class can override it to change how changes are reported.
 */
using System;

namespace Obroria.Imaging.IO
{
    public class ImageInfo
    {
        private int _width;
        private int _height;
        private int _bps;
        private int _samplesPerPixel;
        private float _horizontalResolution;
        private float _verticalResolution;

        public event EventHandler ImageInfoChanged;

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnImageInfoChanged();
                }
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnImageInfoChanged();
                }
            }
        }

        public int BitsPerSample
        {
            get
            {
                return _bps;
            }
            set
            {
                if (_bps != value)
                {
                    _bps = value;
                    OnImageInfoChanged();
                }
            }
        }

        public int SamplesPerPixel
        {
            get
            {
                return _samplesPerPixel;
            }
            set
            {
                if (_samplesPerPixel != value)
                {
                    _samplesPerPixel = value;
                    OnImageInfoChanged();
                }
            }
        }

        /// <summary>
        /// The float setters compare with !=, so assigning NaN raises the event every time, because
        /// NaN never equals itself.
        /// </summary>
        public float HorizontalResolution
        {
            get
            {
                return _horizontalResolution;
            }
            set
            {
                if (_horizontalResolution != value)
                {
                    _horizontalResolution = value;
                    OnImageInfoChanged();
                }
            }
        }

        public float VerticalResolution
        {
            get
            {
                return _verticalResolution;
            }
            set
            {
                if (_verticalResolution != value)
                {
                    _verticalResolution = value;
                    OnImageInfoChanged();
                }
            }
        }

        /// <summary>
        /// The base class returns the stored horizontal resolution unchanged, treating it as
        /// already per inch; a derived class can override this to convert from another unit.
        /// </summary>
        public virtual float HorizontalResolutionPerInch
        {
            get
            {
                return HorizontalResolution;
            }
        }
        /// <summary>
        /// Same as HorizontalResolutionPerInch, but for the vertical value.
        /// </summary>
        public virtual float VerticalResolutionPerInch
        {
            get
            {
                return VerticalResolution;
            }
        }

        /// <summary>
        /// Each setter calls this only after updating its field, so handlers see the new value.
        /// </summary>
        protected virtual void OnImageInfoChanged()
        {
            EventsHelper.Raise(ImageInfoChanged, this, EventArgs.Empty);
        }
    }
}
