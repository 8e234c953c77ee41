using System;
using System.Collections.Generic;

namespace ELREVIA.OpcUaClientEditor.Utilities
{
    public static class Helpers
    {
        /// <summary>
        /// Caches each result, null included, so the function runs once per argument.
        /// </summary>
        public static Func<TArg, TResult> Memoize<TArg, TResult>(Func<TArg, TResult> function)
        {
            var cache = new Dictionary<TArg, TResult>();
            return arg =>
            {
                if (!cache.TryGetValue(arg, out var result))
                {
                    result = cache[arg] = function(arg);
                }

                return result;
            };
        }

        /// <summary>
        /// Casts to int, values outside its range give int.MinValue or int.MaxValue.
        /// </summary>
        public static int ClampedCast(double value)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
        }

        /// <summary>
        /// Element by element with Equals; two null arrays are equal.
        /// </summary>
        public static bool EqualArray<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (!Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static IEnumerable<T> Singleton<T>(T item)
        {
            return new[] { item };
        }
    }
}
