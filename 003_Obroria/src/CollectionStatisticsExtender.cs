/*
 * Turns any supported numeric array or collection into a CollectionStatistics with a single
 * extension call. Each overload only forwards to the matching constructor, so all eager statistics
 * are computed at that point.
 */
using System.Collections.Generic;

namespace Obroria
{
    public static class CollectionStatisticsExtender
    {
        public static CollectionStatistics GetStatistics(this byte[] array)
        {
            return new CollectionStatistics(array);
        }

        public static CollectionStatistics GetStatistics(this short[] array)
        {
            return new CollectionStatistics(array);
        }

        /// <summary>
        /// No ushort[] constructor exists, so this call binds to the ICollection&lt;ushort&gt; one,
        /// which copies the values by enumeration.
        /// </summary>
        public static CollectionStatistics GetStatistics(this ushort[] array)
        {
            return new CollectionStatistics(array);
        }

        public static CollectionStatistics GetStatistics(this int[] array)
        {
            return new CollectionStatistics(array);
        }

        public static CollectionStatistics GetStatistics(this long[] array)
        {
            return new CollectionStatistics(array);
        }

        public static CollectionStatistics GetStatistics(this float[] array)
        {
            return new CollectionStatistics(array);
        }

        /// <summary>
        /// The double array is passed through and kept by reference, unlike the other array
        /// overloads, which convert it into a new array.
        /// </summary>
        public static CollectionStatistics GetStatistics(this double[] array)
        {
            return new CollectionStatistics(array);
        }

        /// <summary>
        /// Arrays bind to the more specific array overloads above, so these overloads receive other
        /// collection types such as List&lt;T&gt;.
        /// </summary>
        public static CollectionStatistics GetStatistics(this ICollection<byte> collection)
        {
            return new CollectionStatistics(collection);
        }

        public static CollectionStatistics GetStatistics(this ICollection<short> collection)
        {
            return new CollectionStatistics(collection);
        }

        public static CollectionStatistics GetStatistics(this ICollection<int> collection)
        {
            return new CollectionStatistics(collection);
        }

        public static CollectionStatistics GetStatistics(this ICollection<long> collection)
        {
            return new CollectionStatistics(collection);
        }

        public static CollectionStatistics GetStatistics(this ICollection<float> collection)
        {
            return new CollectionStatistics(collection);
        }

        public static CollectionStatistics GetStatistics(this ICollection<double> collection)
        {
            return new CollectionStatistics(collection);
        }
    }
}
