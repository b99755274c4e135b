/*
 * Compares two lists first by count, then item by item at equal positions with object.Equals, so
 * order matters and two nulls compare equal.
 */
using System;
using System.Collections;
using System.Linq;

namespace Obroria.Collections
{
    public static class CollectionHelper
    {
        public static bool ContentEquals(this IList collection1, IList collection2)
        {
            if (collection1.Count != collection2.Count)
                return false;

            return !collection1.Cast<object>().Where((t, i) => !Equals(t, collection2[i])).Any();
        }
    }
}
