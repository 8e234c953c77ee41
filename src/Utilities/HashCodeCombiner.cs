/*
 * Folds several hash codes into one int, where the order of the inputs changes the result.
 */
using System.Collections.Generic;

namespace ELREVIA.OpcUaClientEditor.Utilities
{
    public static class HashCodeCombiner
    {
        public static int Combine(params int[] hashCodes)
        {
            // Overflow wraps around instead of throwing, even in a build that checks arithmetic.
            unchecked
            {
                int hash = 17;
                foreach (var hashCode in hashCodes)
                {
                    // Combine(1, 2) gives 17*31+1 = 528, then 528*31+2 = 16370. With no arguments
                    // the result is 17.
                    hash = hash * 31 + hashCode;
                }

                return hash;
            }
        }

        /// <summary>
        /// Combines the hash codes of all items in order; a null item counts as 0.
        /// </summary>
        public static int GetHashMany<T>(IEnumerable<T> items)
        {
            var hashCodes = new List<int>();
            foreach (var item in items)
            {
                hashCodes.Add(item?.GetHashCode() ?? 0);
            }

            return Combine(hashCodes.ToArray());
        }
    }
}
