using System;
using System.Collections.Generic;

using Dyn;

namespace tests.Ast {
    /// <summary>
    /// Weighted random picker: keys are added with weights, then drawn in proportion to them. All
    /// access goes through _sync.
    /// </summary>
    public abstract class PropabilityLookup<TKey> : IEnumerable<TKey> {
        private readonly Object _sync = new Object();

        private readonly List<int> _starts = new List<int>();
        private readonly List<TKey> _keys = new List<TKey>();

        private int _maximum = 0;
        private bool _frozen = false;

        protected internal PropabilityLookup() {
        }

        private void EnsureNotFrozen() {
            if(_frozen) throw new InvalidOperationException();
        }

        protected void Add(TKey key, int propability) {
            Guard.EnsureNonnegative("propability", propability);

            lock(_sync) {
                EnsureNotFrozen();

                // Each key stores where its range starts, so _starts stays sorted ascending for
                // BinarySearch in Get.
                _starts.Add(_maximum);
                _keys.Add(key);
                // Checked so that a total weight past Int32.MaxValue throws instead of wrapping
                // and breaking the sorted order of _starts.
                _maximum = checked(_maximum + propability);
            }
        }

        protected void Freeze() {
            lock(_sync) {
                if(_frozen) return;
                // Trims spare capacity once no more entries can arrive; a second Freeze returns
                // early.
                _starts.Capacity = _starts.Count;
                _keys.Capacity = _keys.Count;
                _frozen = true;
            }
        }

        protected TKey Get(Random r) {
            lock(_sync) {
                // Each entry owns the range from its start up to the next start. If r.Next draws 7
                // with starts [0,3,3,10], the search misses and ~index is 3, so index 2 is picked;
                // a hit may land on any entry sharing that start, so the last of them is taken, as
                // a zero weight gives an empty range.
                var index = _starts.BinarySearch(r.Next(_maximum));
                if(index < 0) index = ~index - 1;
                while(index + 1 < _starts.Count && _starts[index + 1] == _starts[index]) index++;
                return _keys[index];
            }
        }

        #region IEnumerable<TKey> Members

        /// <summary>
        /// Enumeration is not supported.
        /// </summary>
        IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator() {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            throw new NotSupportedException();
        }

        #endregion
    }
}
