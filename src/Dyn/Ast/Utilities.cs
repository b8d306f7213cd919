namespace Dyn.Ast
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Provides utility functions used in this assembly.
    /// </summary>
    public static class Utilities
    {
        /// <summary>Prime multiplier used when combining hash codes.</summary>
        internal const int HASH_PRIME = 127;

        /// <summary>Seed value for hash code computations.</summary>
        internal const int HASH_SEED = 1835582417;

        /// <summary>
        /// Ensures the given enumerable is non-null and of type <see cref="ImmutableList{T}"/>.
        /// Efficient.
        /// </summary>
        /// <typeparam name="T">The element type of the enumerable.</typeparam>
        /// <param name="source">The enumerable to use.</param>
        /// <returns>
        /// A <c>non-null</c> immutable list which is equivalent to the given <paramref name="source"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// One of the elements of <paramref name="source"/> is <c>null</c>.
        /// </exception>
        public static ImmutableList<T> AsImmutableList<T>(this IEnumerable<T> source)
            where T : class
        {
            // A null source is read as an empty list instead of throwing.
            if (source == null)
            {
                return ImmutableList<T>.Empty;
            }

            // An existing immutable list is returned as-is, without a copy or a null check on its
            // items.
            var immutableList = source as ImmutableList<T>;
            if (immutableList != null)
            {
                return immutableList;
            }

            // Arrays are checked separately so the null check can walk them by index; either way
            // every element is checked before the list is built.
            var array = source as T[];
            if (array != null)
            {
                // The enumerable are arrays; inspect all the items.
                // ReSharper disable once AssignNullToNotNullAttribute
                Guard.EnsureElementNotNull("source", array);
                return new ImmutableList<T>(array);
            }
            else
            {
                // The enumerable are anything else.
                // ReSharper disable once PossibleMultipleEnumeration
                // ReSharper disable once AssignNullToNotNullAttribute
                Guard.EnsureElementNotNull("source", source);
                // ReSharper disable once PossibleMultipleEnumeration
                return new ImmutableList<T>(source);
            }
        }

        /// <summary>
        /// Joins the elements of the given <paramref name="source"/> enumerable.
        /// </summary>
        /// <param name="builder">String builder to which the values will be appened to.</param>
        /// <param name="delimeter">Delimiter to push in between elements of the source.</param>
        /// <param name="source">The enumerable to join.</param>
        /// <returns>The string builder given in <paramref name="builder"/>.</returns>
        public static StringBuilder Join(this StringBuilder builder, string delimeter, IEnumerable<string> source)
        {
            // Set after the first value, so the delimiter goes only between values: ["a","b","c"]
            // with ", " appends "a, b, c", and an empty source appends nothing.
            bool start = false;

            foreach (string value in source)
            {
                if (start)
                {
                    builder.Append(delimeter);
                }

                start = true;
                builder.Append(value);
            }

            return builder;
        }

        /// <summary>
        /// Returns the accumulated hashcode for the given <paramref name="source"/> enumerable when
        /// using the given <paramref name="func"/>.
        /// </summary>
        /// <typeparam name="T">Element type of the enumerable.</typeparam>
        /// <param name="source">The enumerable to aggregate.</param>
        /// <param name="func">The hashcode function to apply to each element of the enumerable.</param>
        /// <returns>The composite hashcode.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source"/> or <paramref name="func"/> is <c>null</c>.
        /// </exception>
        public static int EnumerableDeepGetHashCode<T>(this IEnumerable<T> source, Func<T, int> func)
        {
            Guard.EnsureNotNull("source", source);
            Guard.EnsureNotNull("func", func);

            // Starts at 0, not HASH_SEED, so an empty source hashes to 0.
            int key = 0;

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (T element in source)
            {
                // Order-sensitive and allowed to overflow: with func giving 1 then 2 the result is
                // (0*127+1)*127+2 = 129, while 2 then 1 gives 255.
                key = (key * HASH_PRIME) + func(element);
            }

            return key;
        }

        /// <summary>
        /// Returns a value indicating whether the two enumerables are deeply equal using the given
        /// <paramref name="func"/>.
        /// </summary>
        /// <typeparam name="T">Element type of the enumerable.</typeparam>
        /// <param name="first">The first enumerable to compare.</param>
        /// <param name="second">The second enumerable to compare.</param>
        /// <param name="func">The equality function to apply to each element of the enumerable.</param>
        /// <returns><c>true</c> when they are deeply equal; <c>false</c> otherwise.</returns>
        internal static bool EnumerableDeepEquals<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> func)
        {
            Guard.EnsureNotNull("func", func);

            // Also makes two null enumerables equal.
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
            {
                return false;
            }

            bool firstHasMore, secondHasMore;

            // ReSharper disable once LoopCanBeConvertedToQuery
            using (IEnumerator<T> left = first.GetEnumerator())
            using (IEnumerator<T> right = second.GetEnumerator())
            {
                // ReSharper disable once InvertIf
                while ((firstHasMore = left.MoveNext()) & (secondHasMore = right.MoveNext()))
                {
                    if (!func(left.Current, right.Current))
                    {
                        return false;
                    }
                }
            }

            // Equal only if both ran out together; a longer side means unequal even when the
            // shared prefix matched.
            return !firstHasMore && !secondHasMore;
        }

        /// <summary>
        /// Returns a transformed (copied) version of the given <paramref name="source"/> enumerable
        /// in which the <paramref name="transform"/> function can be applied to all projected
        /// elements.
        /// </summary>
        /// <typeparam name="T">Element type of the enumerable.</typeparam>
        /// <param name="source">The enumerable to transform.</param>
        /// <param name="transform">The function to apply to all elements of the enumerable.</param>
        /// <returns>The transformed enumerable.</returns>
        internal static IList<T> Transform<T>(this IList<T> source, Func<T, T> transform)
        {
            // Always builds a new list, even when transform returns each element unchanged; a null
            // source throws from Select.
            return source.Select(transform).ToList();
        }
    }
}
