/*
 * Compares strings for equality, ignoring case under the invariant culture, wherever an
 * IEqualityComparer<string> is accepted.
 */
using System;
using System.Collections.Generic;

namespace SulsimConverterGUI.Helpers
{
    public class StringComparerHelper : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Hashes through the same comparer so strings that compare equal, like "ABC" and "abc",
        /// get equal hash codes, as hash-based collections require.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
