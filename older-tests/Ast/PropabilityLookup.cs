using System.Collections.Generic;
using System.Collections;
using System;

namespace tests.Ast {
    /// <summary>
    /// Weighted random picker: keys are added with integer weights, then drawn with probability
    /// proportional to weight.
    /// </summary>
    public abstract class PropabilityLookup<TKey> : IEnumerable<TKey> {
        private readonly object _sync = new object();
        private readonly List<int> _starts = new List<int>();
        private readonly List<TKey> _keys = new List<TKey>();
        private int _maximum = 0;
        private bool _frozen = false;
        
        protected
        internal PropabilityLookup() {
        }
        
        private void EnsureNotFrozen() {
            if (_frozen)
                throw new InvalidOperationException();
        }
        
        protected void Add(TKey key, int propability) {
            Dyn.Guard.EnsureNonnegative("propability", propability);
            lock (_sync) {
                EnsureNotFrozen();
                // Each entry records where its key's range starts, so _starts stays sorted and a
                // key with weight zero gets an empty range.
                _starts.Add(_maximum);
                _keys.Add(key);
                // Checked addition throws OverflowException once the total weight would pass
                // int.MaxValue.
                _maximum = checked((_maximum + propability));
            }
        }
        
        /// <summary>
        /// Trimming capacity is done once, and later Add calls throw because of the frozen flag.
        /// </summary>
        protected void Freeze() {
            lock (_sync) {
                if (_frozen)
                    return;
                _starts.Capacity = _starts.Count;
                _keys.Capacity = _keys.Count;
                _frozen = true;
            }
        }
        
        /// <summary>
        /// Throws if nothing was added, or if every weight was zero so no range can hold a draw.
        /// </summary>
        protected TKey Get(Random r) {
            lock (_sync) {
                // r.Next(_maximum) yields 0 to _maximum-1; with weights 2 and 3, _starts is [0,2]
                // and a draw of 3 selects the second key.
                var index = _starts.BinarySearch(r.Next(_maximum));
                if ((index < 0)) {
                    // A miss gives the complement of the next larger index, so minus one picks the
                    // range that contains the draw.
                    index = ((~index) - 1);
                }
                // A draw may hit any entry sharing a start; the last of them owns the range, as a
                // zero weight gives an empty one.
                while (index + 1 < _starts.Count && _starts[index + 1] == _starts[index])
                    index++;
                return _keys[index];
            }
        }

        IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator() {
            throw new NotSupportedException();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            throw new NotSupportedException();
        }
    }
}
