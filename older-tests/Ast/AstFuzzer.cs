/*
 * Builds random syntax trees for tests by mapping each requested node type to a generator delegate
 * that takes a random source and a recursion depth. Fuzzy<TKey> looks up the delegate for TKey and
 * calls it with depth + 1, so generators that call back into Fuzzy for child nodes raise the depth
 * on every level until the limit throws. The nested builders produce such delegates:
 * InheritanceBuilder picks a subtype generator from the base lookup and resolves it through the
 * fuzzer lazily, and PropabilityBuilder returns a fixed value chosen from the lookup. Implementing
 * IEnumerable lets collection-initializer syntax call Add, while enumerating throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Dyn.Ast;

namespace tests.Ast
{
    public sealed class AstFuzzer : IEnumerable<Object>
    {
        /// <summary>
        /// Values are stored as Object because each one is a Func&lt;Random, int, T&gt; for a
        /// different T. Fuzzy casts an entry back using its key, which matches because Add keys
        /// every delegate by its own T. Registering the same type twice makes Dictionary.Add throw.
        /// </summary>
        private readonly IDictionary<Type, Object> _constructors =
            new Dictionary<Type, Object>();

        public AstFuzzer() { }

        internal void Add<T>(Func<Random, int, T> constructor)
        {
            Dyn.Guard.EnsureNotNull("constructor", constructor);
            _constructors.Add(typeof(T), constructor);
        }

        public TKey Fuzzy<TKey>() =>
            Fuzzy<TKey>(new Random(), 0);

        public TKey Fuzzy<TKey>(Random rnd) =>
            Fuzzy<TKey>(rnd, 0);

        public TKey Fuzzy<TKey>(Random rnd, int depth)
        {
            Dyn.Guard.EnsureNotNull("rnd", rnd);
            Dyn.Guard.EnsureNonnegative("depth", depth);

            // Any depth above 200 cancels generation, for example a call at depth 201.
            if (depth > 200) throw new OperationCanceledException();

            Object entry;
            var key = typeof(TKey);
            if (_constructors.TryGetValue(key, out entry))
            {
                return ((Func<Random, int, TKey>)entry).Invoke(rnd, depth + 1);
            }
            // A type with no registered generator fails here, naming the type in the message.
            throw new ArgumentException("Type " + Utils.ToGenericTypeString(key) + " not found.");
        }

        IEnumerator<Object> IEnumerable<Object>.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }

    public static class AstFuzzerExtensions
    {
        /// <summary>
        /// Each item is built at depth + 1. A count of zero or less gives an empty list.
        /// </summary>
        public static IList<T> List<T>(int count, Random rnd, int depth, Func<Random, int, T> factory)
        {
            var list = new List<T>();
            for (var i = 0; i < count; i++)
            {
                list.Add(factory(rnd, depth + 1));
            }
            return list;
        }

        public sealed class InheritanceBuilder<TSuper> : PropabilityLookup<Func<Random, int, TSuper>>
        {
            /// <summary>
            /// The fuzzer is fetched each time a generator runs, not at construction, so the
            /// builder can exist before the fuzzer it points to.
            /// </summary>
            private readonly Func<AstFuzzer> _lazyFuzzer;

            public InheritanceBuilder(Func<AstFuzzer> lazyFuzzer)
            {
                Dyn.Guard.EnsureNotNull("lazyFuzzer", lazyFuzzer);
                _lazyFuzzer = lazyFuzzer;
            }

            /// <summary>
            /// The first argument only fixes TKey and is never read. The stored delegate goes
            /// through Fuzzy&lt;TKey&gt;, which adds one more depth level.
            /// </summary>
            public void Add<TKey>(TKey ignored, int propability) where TKey : TSuper =>
                base.Add((r, d) => _lazyFuzzer().Fuzzy<TKey>(r, d), propability);

            public Func<Random, int, TSuper> ToFunc()
            {
                // Freeze runs before the delegate is handed out. The delegate picks an entry with
                // Get(r) and then invokes it with the same random source and depth.
                Freeze();
                return
                    (r, d) =>
                        Get(r)(r, d);
            }
        }

        public sealed class PropabilityBuilder<TSuper> : PropabilityLookup<TSuper>
        {
            public void Add(TSuper key, int propability) => base.Add(key, propability);

            /// <summary>
            /// Depth is ignored because the chosen value is returned as it stands, with no child
            /// nodes to generate.
            /// </summary>
            public Func<Random, int, TSuper> ToFunc() => (r, d) => Get(r);
        }
    }
}
