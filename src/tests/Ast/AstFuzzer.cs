namespace tests.Ast
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Inspired by AutoFixture and similar testing libraries, but as light weight version.
    /// </summary>
    public sealed class AstFuzzer : IEnumerable<object>
    {
        /// <summary>
        /// Each value is a Func&lt;Random, int, T&gt; stored untyped, keyed by typeof(T);
        /// Fuzzy&lt;T&gt; casts it back, so the key and the delegate type must always match.
        /// </summary>
        private readonly IDictionary<Type, object> _constructors = new Dictionary<Type, object>();

        /// <summary>
        /// Default ctor.
        /// </summary>
        public AstFuzzer()
        {
        }

        /// <summary>
        /// Registeres a constructor at the resolver.
        /// </summary>
        /// <typeparam name="T">The type to construct.</typeparam>
        /// <param name="constructor">The constructor to use.</param>
        internal void Add<T>(Func<Random, int, T> constructor)
        {
            Dyn.Guard.EnsureNotNull(nameof(constructor), constructor);
            // Dictionary.Add throws on a duplicate key, so each type can be registered only once.
            _constructors.Add(typeof(T), constructor);
        }

        /// <summary>
        /// Creates a random object of the given type.
        /// </summary>
        public TKey Fuzzy<TKey>()
        {
            // A fresh unseeded Random makes this overload non-reproducible; tests that need
            // repeatable trees pass their own Random.
            return this.Fuzzy<TKey>(new Random(), 0);
        }

        /// <summary>
        /// Creates a random object of the given type.
        /// </summary>
        public TKey Fuzzy<TKey>(Random rnd)
        {
            return this.Fuzzy<TKey>(rnd, 0);
        }
        
        /// <summary>
        /// Creates a random object of the given type.
        /// </summary>
        /// <exception cref="System.OperationCanceledException">Is thrown 
        /// in cases where the maximum recursion is reached.</exception>
        public TKey Fuzzy<TKey>(Random rnd, int depth)
        {
            Dyn.Guard.EnsureNotNull(nameof(rnd), rnd);
            Dyn.Guard.EnsureNonnegative(nameof(depth), depth);

            // Guards against constructors that recurse without end: the check happens before the
            // call, so depth 201 is the first value that throws.
            if (depth > 200)
            {
                throw new OperationCanceledException();
            }

            object ctor;
            var t = typeof(TKey);
            if (_constructors.TryGetValue(t, out ctor))
            {
                // Depth is incremented here, so every nested Fuzzy call made by a constructor
                // moves one level closer to the limit.
                return ((Func<Random, int, TKey>)ctor)(rnd, depth + 1);
            }
            else
            {
                // Only exact types are looked up; a subtype or base type of a registered type is
                // not found.
                throw new ArgumentException("Type " + Utils.ToGenericTypeString(t) + " not found.");
            }
        }

        /// <summary>
        /// Enumeration is not supported.
        /// </summary>
        IEnumerator<object> IEnumerable<object>.GetEnumerator()
        {
            // The interface is implemented only so collection initializer syntax can call Add;
            // enumerating the fuzzer always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumeration is not supported.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }
}
