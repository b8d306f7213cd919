namespace tests.Ast
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Some extensions.
    /// </summary>
    public static class AstFuzzerExtensions
    {
        /// <summary>
        /// Creates a list of T.
        /// </summary>
        /// <param name="count">The number of items.</param>
        /// <param name="rnd">The random.</param>
        /// <param name="depth">The depth</param>
        /// <param name="factory">The factory function.</param>
        /// <returns>The new list.</returns>
        public static IList<T> List<T>(
            this int count,
            Random rnd,
            int depth,
            Func<Random, int, T> factory)
        {
            // A count of zero or less yields an empty list without calling the factory.
            var result = new List<T>();
            for (var i = 0; i < count; i++)
            {
                // Each item is built one level deeper than the list's own depth, so long lists of
                // nested nodes still count toward the fuzzer's recursion limit.
                result.Add(factory(rnd, depth + 1));
            }
            return result;
        }

        /// <summary>
        /// A dictionary which is used for inheritances.
        /// </summary>
        public sealed class InheritanceBuilder<TSuper> : PropabilityLookup<Func<Random, int, TSuper>>
        {
            /// <summary>
            /// Resolved only when a value is generated, so the builder can be created while the
            /// fuzzer that will own it is still being set up.
            /// </summary>
            private readonly Func<AstFuzzer> _lazyFuzzer;

            /// <summary>
            /// Constructs a builder by telling for which key the given
            /// constructor should be used.
            /// </summary>
            /// <param name="lazyFuzzer">The lazy fuzzer instance.</param>
            public InheritanceBuilder(Func<AstFuzzer> lazyFuzzer)
            {
                Dyn.Guard.EnsureNotNull(nameof(lazyFuzzer), lazyFuzzer);
                _lazyFuzzer = lazyFuzzer;
            }

            /// <summary>
            /// Adds a new key => value association.
            /// </summary>
            /// <typeparam name="TKey">The type for the key.</typeparam>
            /// <param name="ignored">Ignored parameter.</param>
            /// <param name="propability">The propability.</param>
            public void Add<TKey>(TKey ignored, int propability)
                where TKey : TSuper
            {
                // Each entry defers to the fuzzer's registration for TKey, so TKey must be
                // registered there before the returned function is first called.
                base.Add(
                    (r, d) => (TSuper)_lazyFuzzer().Fuzzy<TKey>(r, d),
                    propability);
            }

            /// <summary>
            /// Creates a function which can be used.
            /// </summary>
            /// <returns>The new function object.</returns>
            public Func<Random, int, TSuper> ToFunc()
            {
                // Freezes before handing out the function, so later Add calls cannot change the
                // weights the function sees.
                this.Freeze();
                // The same Random picks the subtype and then builds it, so one seed fixes both
                // choices.
                return (r, d) => this.Get(r)(r, d);
            }
        }

        /// <summary>
        /// A dictionary with propability.
        /// </summary>
        public sealed class PropabilityBuilder<TSuper> : PropabilityLookup<TSuper>
        {
            /// <summary>
            /// Default ctor.
            /// </summary>
            public PropabilityBuilder()
            {
            }

            /// <summary>
            /// Adds a new key => value association.
            /// </summary>
            /// <param name="key">The key to add.</param>
            /// <param name="propability">The propability.</param>
            public void Add(TSuper key, int propability)
            {
                base.Add(key, propability);
            }

            /// <summary>
            /// Creates a function which can be used.
            /// </summary>
            /// <returns>The new function object.</returns>
            public Func<Random, int, TSuper> ToFunc()
            {
                // The depth is ignored because plain values do not recurse.
                return (r, d) => this.Get(r);
            }
        }
    }
}
