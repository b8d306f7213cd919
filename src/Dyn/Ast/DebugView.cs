/*
 * Provides an array-backed list whose contents cannot change after construction, plus a debugger
 * proxy that shows its elements. ImmutableList<T> keeps its elements in one private array, either
 * copied from the input or shared with another ImmutableList, and serves every read from that
 * array. Each mutating IList<T> or ICollection<T> member throws NotSupportedException instead.
 * Dyn_ListDebugView<T> is named through DebuggerTypeProxy, so the debugger shows a fresh array of
 * the items rather than the class internals.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Dyn.Ast
{
    /// <summary>
    /// Debugger proxy: the debugger constructs it with the list being inspected and shows its Items
    /// property in place of that list.
    /// </summary>
    internal sealed class Dyn_ListDebugView<T>
    {
        // Fields
        private ICollection<T> _collection;

        // Methods
        public Dyn_ListDebugView(ICollection<T> collection)
        {
            if (collection == null)
            {
                throw new System.ArgumentNullException("collection");
            }
            _collection = collection;
        }

        // Properties
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            // Copies into a new array on every read, so nothing done in the debugger view can
            // alter the collection; RootHidden shows the elements directly instead of under an
            // Items node.
            get { var temp = new T[_collection.Count]; _collection.CopyTo(temp, 0); return temp; }
        }
    }

    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members; DebuggerDisplay shows, for
    /// example, 'Count = 3' for a three-element list.
    /// </summary>
    [DebuggerStepThrough]
    [DebuggerTypeProxy(typeof(Dyn_ListDebugView<>))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class ImmutableList<T> : IList<T>
    {
        // Fields
        private static readonly ImmutableList<T> _EMPTY = new ImmutableList<T>(new T[0]);
        /// <summary>
        /// Never written after construction and never handed out directly, which keeps the contents
        /// fixed; lists built from one another may share this one array.
        /// </summary>
        private readonly T[] _data;

        // Methods
        public ImmutableList(T[] array)
        {
            Guard.EnsureNotNull("array", array);
            // Clones the array so later writes to the caller's array cannot reach this list.
            _data = (T[])array.Clone();
        }

        public ImmutableList(IEnumerable<T> source)
        {
            Guard.EnsureNotNull("source", source);
            var immutableList = source as ImmutableList<T>;
            if (immutableList != null)
            {
                // Sharing is possible because neither instance ever writes to the array.
                _data = immutableList._data;
            }
            else
            {
                var collection = source as ICollection<T>;
                if (collection != null)
                {
                    _data = new T[collection.Count];
                    collection.CopyTo(_data, 0);
                }
                else
                {
                    // A plain sequence is buffered through a List because its length is unknown
                    // until it has been fully enumerated.
                    _data = new List<T>(source).ToArray();
                }
            }
        }

        private static void ThrowNotSupportedException()
        {
            throw new System.NotSupportedException("Cannot change immutable array.");
        }

        // Properties
        public static ImmutableList<T> Empty
        {
            get
            {
                return _EMPTY;
            }
        }

        public T this[int index]
        {
            get
            {
                // An index outside 0..Count-1 throws the array's IndexOutOfRangeException.
                return _data[index];
            }
        }

        // Methods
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

        // Properties
        public int Count
        {
            get
            {
                return _data.Length;
            }
        }

        // Methods
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_data).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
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

        // Properties
        T IList<T>.this[int index]
        {
            get
            {
                return _data[index];
            }
            // The public indexer has only a getter, so any write made through an IList<T>
            // reference lands here and throws.
            set
            {

                ThrowNotSupportedException();
            }
        }

        void ICollection<T>.Add(T item)
        {
            ThrowNotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            ThrowNotSupportedException();
        }

        // Properties
        bool ICollection<T>.IsReadOnly
        {
            get { return true; }
        }

        // Methods
        bool ICollection<T>.Remove(T item)
        {
            ThrowNotSupportedException();
            // This line is never reached because the call above always throws; the return only
            // satisfies the bool signature.
            return false;
        }
    }
}
