using System;
using System.Linq;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base class for imaging operators.
    /// </summary>
    public abstract class ImagingImageOperatorBase 
    {
        protected virtual int GetThreadCount(RegionOfInterest roi) {
            // Up to four work items per processor, but never more than the ROI has rows.
            return Math.Min(roi.Height, Environment.ProcessorCount * 4);
        }
    }
}
