/*
 * Counts how often each run of rank consecutive elements occurs in a sequence, scanning it once
 * with a sliding window. Analyse fills the window from the enumerator and records it. It then
 * shifts the window left one slot and appends the next element, repeating until the source ends.
 * The nested ArrayComparer lets arrays serve as dictionary keys by comparing their elements
 * instead of their references.
 */
using System;
using System.Collections.Generic;
using Dyn;

namespace tests.Lexer {
    internal static class SyntaxTokenAnalyser {
        /// <summary>
        /// For source a,b,c,a,b and rank 2 the windows are ab, bc, ca, ab, giving ab=2, bc=1, ca=1.
        /// A source shorter than rank yields an empty dictionary, and a null comparer falls back to
        /// the default one.
        /// </summary>
        public static IDictionary<T[], int> Analyse<T>(IEnumerable<T> source,
            int rank, IEqualityComparer<T> comparer = null) {
            Guard.EnsureNotNull(nameof(source), source);
            var rslt = new Dictionary<T[], int>(
                new ArrayComparer<T>(comparer ?? EqualityComparer<T>.Default));
            if (rank < 1) {
                throw new ArgumentOutOfRangeException(nameof(rank));
            }
            var current = new T[rank];
            int i = 0;
            using var iter = source.GetEnumerator();
            for (;i < rank && iter.MoveNext(); i++) {
                current[i] = iter.Current;
            }
            if (i < rank) {
                return rslt;
            }
            while (true) {
                int value;
                if (rslt.TryGetValue(current, out value)) {
                    value++;
                }
                else {
                    value = 1;
                }
                // The key is a copy because current is shifted in place below; storing current
                // itself would alter a key already in the dictionary.
                rslt[current.Clone() as T[]] = value;
                if (!iter.MoveNext()) {
                    break;
                }
                Array.Copy(current, 1, current, 0, rank - 1);
                current[rank - 1] = iter.Current;
            }
            return rslt;
        }

        private class ArrayComparer<T> : IEqualityComparer<T[]> {
            private readonly IEqualityComparer<T> _comparer;

            public ArrayComparer(IEqualityComparer<T> comparer) {
                Guard.EnsureNotNull(nameof(comparer), comparer);
                _comparer = comparer;
            }

            public bool Equals(T[] x, T[] y) {
                if (x.Length != y.Length) {
                    return false;
                }
                for (int i = 0; i < x.Length; i++) {
                    if (!_comparer.Equals(x[i], y[i])) {
                        return false;
                    }
                }
                return true;
            }

            public int GetHashCode(T[] obj) {
                int rslt = 1;
                for (int i = 0; i < obj.Length; i++) {
                    // Multiplication binds tighter than ^, so each step is (rslt * 31) ^ element
                    // hash, which makes the order of elements change the result.
                    rslt = rslt * 31 ^ _comparer.GetHashCode(obj[i]);
                }
                return rslt;
            }
        }
    }
}
