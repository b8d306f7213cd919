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

        private readonly List<int> _first = new List<int>();
        private readonly List<TKey> _second = new List<TKey>();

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

                // Each key stores where its range starts, so _first stays sorted ascending for
                // BinarySearch in Get.
                _first.Add(_maximum);
                _second.Add(key);
                // Checked so that a total weight past Int32.MaxValue throws instead of wrapping
                // and breaking the sorted order of _first.
                _maximum = checked(_maximum + propability);
            }
        }

        protected void Freeze() {
            lock(_sync) {
                if(_frozen) return;
                // Trims spare capacity once no more entries can arrive; a second Freeze returns
                // early.
                _first.Capacity = _first.Count;
                _second.Capacity = _second.Count;
                _frozen = true;
            }
        }

        protected TKey Get(Random r) {
            lock(_sync) {
                // Each entry owns the range from its start up to the next start. If r.Next draws 7
                // with starts [0,3,3,10], the search misses and ~index is 3, so index 2 is picked;
                // a hit may land on any entry sharing that start, so the last of them is taken, as
                // a zero weight gives an empty range.
                var index = _first.BinarySearch(r.Next(_maximum));
                if(index < 0) index = ~index - 1;
                while(index + 1 < _first.Count && _first[index + 1] == _first[index]) index++;
                return _second[index];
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
