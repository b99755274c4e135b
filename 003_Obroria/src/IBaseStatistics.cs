using System;

namespace Obroria
{
    /// <summary>
    /// Base class for statistical object.
    /// </summary>
    public interface IBaseStatistics
    {
        /// <summary>
        /// Indicates number of valid items in data.
        /// </summary>
        int Count { get; }


        /// <summary>
        /// Indicates minimum value in data.
        /// </summary>
        double Min { get; }

        /// <summary>
        /// Indicates maximum value in data.
        /// </summary>
        double Max { get; }

        /// <summary>
        /// Indicates value range in data.
        /// </summary>
        double Range { get; }

        /// <summary>
        /// Indicates the sum of valid data values.
        /// </summary>
        double Sum { get; }

        /// <summary>
        /// Indicates the Mean value of valid data values.
        /// </summary>
        double Mean { get; }

        /// <summary>
        /// Indicates the median value of valid data values.
        /// </summary>
        double Median { get; }

        /// <summary>
        /// Indicates the variance of data values.
        /// </summary>
        double Variance { get; }

        /// <summary>
        /// Indicates the standard deviation of data values.
        /// </summary>
        double StandardDeviation { get; }
    }
}
