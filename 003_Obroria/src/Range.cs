namespace Obroria
{
    using System;

    /// <summary>
    /// Represents a range with min and max values.
    /// </summary>
    /// <typeparam name="T">The comparable type.</typeparam>
    public struct Range<T> where T : struct, IComparable<T>
    {
        #region Init

        /// <summary>
        /// Min is not checked against Max. When min is greater than max, Contains is false for
        /// every value.
        /// </summary>
        public Range(T min, T max)
        {
            _min = min;
            _max = max;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the min value.
        /// </summary>
        /// <value>The min value.</value>
        public T Min { get { return _min; } }

        /// <summary>
        /// Gets the max value.
        /// </summary>
        /// <value>The max value.</value>
        public T Max { get { return _max; } }
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance contains the specified value.
        /// </summary>
        public bool Contains(T value)
        {
            // Both ends are inclusive. For example, the range from 1 to 5 contains both 1 and 5.
            return value.CompareTo(_min) >= 0 && value.CompareTo(_max) <= 0;
        }

        #region Private Members

        /// <summary>
        /// The default Range has min and max equal to default(T), so it contains only that value.
        /// </summary>
        T _min;
        T _max;
        #endregion
    }
}
