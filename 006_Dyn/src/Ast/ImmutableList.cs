using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dyn.Ast
{
    /// <summary>
    /// Debugger proxy for ImmutableList; the debugger shows the elements as a flat array instead of
    /// the object's private fields.
    /// </summary>
    internal sealed class Dyn_ListDebugView<T>
    {
        public Dyn_ListDebugView(ICollection<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            _collection = collection;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            get
            {
                // A fresh copy on every read, so expanding the view in the debugger can never
                // write back into the list.
                var result = new T[_collection.Count];
                _collection.CopyTo(result, 0);
                return result;
            }
        }

        // Fields //

        private ICollection<T> _collection;
    }

    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(Dyn_ListDebugView<>))]
    [DebuggerStepThrough]
    public sealed class ImmutableList<T> : IList<T>
    {
        public ImmutableList(T[] array)
        {
            Guard.EnsureNotNull("array", array);

            // Cloned so that later writes to the caller's array cannot change this list.
            _data = (T[])array.Clone();
        }

        public ImmutableList(IEnumerable<T> source)
        {
            Guard.EnsureNotNull("source", source);

            var list = source as ImmutableList<T>;

            if (list != null)
            {
                // Another ImmutableList is never mutated, so its array is shared rather than
                // copied; this keeps wrapping an existing list cheap.
                _data = list._data;
            }
            else
            {
                var collection = source as ICollection<T>;

                if (collection != null)
                {
                    // Sized from Count before CopyTo; a collection whose Count disagrees with its
                    // contents makes CopyTo throw.
                    _data = new T[collection.Count];
                    collection.CopyTo(_data, 0);
                }
                else
                {
                    // A plain sequence has no known length, so it is buffered through a List
                    // first; the source is enumerated exactly once.
                    _data = new List<T>(source).ToArray();
                }
            }
        }

        private static void ThrowNotSupportedException()
        {
            throw new NotSupportedException("Cannot change immutable array.");
        }

        public static ImmutableList<T> Empty
        {
            get { return _EMPTY; }
        }

        public T this[int index]
        {
            get { return _data[index]; }
        }

        public int IndexOf(T item)
        {
            return ((IList<T>)_data).IndexOf(item);
        }

        public bool Contains(T item)
        {
            return ((ICollection<T>)_data).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _data.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _data.Length; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        void IList<T>.Insert(int index, T item)
        {
            ThrowNotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            ThrowNotSupportedException();
        }

        /// <summary>
        /// The IList indexer's setter must exist to satisfy the interface, so it is implemented
        /// explicitly and always throws, while the public indexer is get-only.
        /// </summary>
        T IList<T>.this[int index]
        {
            get { return _data[index]; }

            set { ThrowNotSupportedException(); }
        }

        void ICollection<T>.Add(T item)
        {
            ThrowNotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            ThrowNotSupportedException();
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<T>.Remove(T item)
        {
            // Always throws, so the return below is never reached; it is there only because the
            // method must return a value.
            ThrowNotSupportedException();

            return false;
        }

        // Fields //

        private static readonly ImmutableList<T> _EMPTY = new ImmutableList<T>(new T[0]);

        private readonly T[] _data;
    }
}
