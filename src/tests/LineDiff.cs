/*
 * Computes a diff of two lists as Copy, Insert and Delete sections whose lengths, replayed in
 * order, consume both lists exactly. The public Diff wraps each list in a ListSegment covering all
 * of it. The private Diff then finds a run of equal elements, diffs the parts before it, emits the
 * run as Copy and diffs the parts after it, recursively. CountEqual measures such a run.
 * PrintLineDiff applies Diff to the hashes of the lines of two streams and restores both stream
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dyn;

namespace tests {
    public static class LineDiff {

        private static IEnumerable<String> Lines(TextReader source) {
            String line;
            while((line = source.ReadLine()) != null) yield return line;
        }

        public static void PrintLineDiff(Stream a, Stream b) {
            // leaveOpen keeps the streams usable after the readers are disposed. The starting
            // positions are saved so they can be restored at the end.
            using(var rx = new StreamReader(a, leaveOpen: true))
            using(var ry = new StreamReader(b, leaveOpen: true)) {
                var px = a.Position;
                var py = b.Position;

                // Lines are compared by their string hash codes, so two lines with equal hashes
                // count as equal.
                var x = Lines(rx).Select(e => e.GetHashCode()).ToArray();
                var y = Lines(ry).Select(e => e.GetHashCode()).ToArray();
                var d = Diff(x, y, EqualityComparer<int>.Default);
                rx.DiscardBufferedData();
                ry.DiscardBufferedData();

                a.Position = px;
                b.Position = py;
            }
        }
        
        public static IEnumerable<DiffSection> Diff<T>(IList<T> a, IList<T> b, IEqualityComparer<T> comparer) {
            Guard.EnsureNotNull("a", a);
            Guard.EnsureNotNull("b", b);
            Guard.EnsureNotNull("comparer", comparer);

            return Diff(new ListSegment<T>(a), new ListSegment<T>(b), comparer);
        }

        /// <summary>
        /// The first equal pair found anchors the split, scanning a in the outer loop and b in the
        /// inner one. Example with a=[2,3] and b=[1,2]: ay=0, by=1 gives a run of 1, so eq=2. The
        /// prefixes [] and [1] yield Insert 1, then Copy 1, then the suffixes [3] and [] yield
        /// Delete 1.
        /// </summary>
        private static IEnumerable<DiffSection> Diff<T>(ListSegment<T> a, ListSegment<T> b, IEqualityComparer<T> comparer) {
            for(var ay = a.Offset; ay < (a.Offset + a.Count); ay++)
            for(var by = b.Offset; by < (b.Offset + b.Count); by++) {
                // eq is the absolute index in b just past the run. So eq - by is the run length,
                // and eq == by means no match at this pair.
                var eq = by + CountEqual(
                    new ListSegment<T>(a.Array, ay, a.Count - (ay - a.Offset)),
                    new ListSegment<T>(b.Array, by, b.Count - (by - b.Offset)),
                    comparer);

                if(eq != by) {
                    if((ay - a.Offset) > 0 || (by - b.Offset) > 0) {
                        var diff = Diff(new ListSegment<T>(a.Array, a.Offset, ay - a.Offset), new ListSegment<T>(b.Array, b.Offset, by - b.Offset), comparer);
                        foreach(var section in diff)
                            yield return section;
                    }

                    yield return new DiffSection(DiffSectionType.Copy, eq - by);

                    // Both suffixes start right after the run: at ay plus the run length in a, and
                    // at eq in b.
                    var next = Diff(new ListSegment<T>(a.Array, ay + (eq - by), a.Count - (ay - a.Offset) - (eq - by)), new ListSegment<T>(b.Array, eq, b.Count - (eq - b.Offset)), comparer);
                    foreach(var section in next)
                        yield return section;

                    yield break;
                }
            }

            // When no equal pair exists, all of b is inserted and all of a is deleted, Insert
            // first. A section is omitted when its segment is empty, so two empty segments yield
            // nothing.
            if(b.Count > 0) yield return new DiffSection(DiffSectionType.Insert, b.Count);
            if(a.Count > 0) yield return new DiffSection(DiffSectionType.Delete, a.Count);
        }

        /// <summary>
        /// Counts the leading elements equal in both segments, stopping at the first mismatch or
        /// when either segment runs out.
        /// </summary>
        internal static int CountEqual<T>(ListSegment<T> a, ListSegment<T> b, IEqualityComparer<T> qualityComparer) {
            var i = 0;
            var ai = a.Offset; var ai2 = a.Count;
            var bi = b.Offset; var bi2 = b.Count;

            while(ai2 > 0 && bi2 > 0 && qualityComparer.Equals(a.Array[ai], b.Array[bi])) {
                ai2--; ai++;
                bi2--; bi++;
                i++;
            }

            return i;
        }

        public enum DiffSectionType {
            Copy,
            Insert,
            Delete
        }

        /// <summary>
        /// A view of count elements of a list starting at offset; the bounded constructor requires
        /// offset plus count to stay within the list. Two segments are equal only for the same list
        /// instance, offset and count, not for equal contents.
        /// </summary>
        [DebuggerStepThrough, DebuggerDisplay("{Offset}:{Count}")]
        public struct ListSegment<T> {
            private IList<T> _list;
            private int _offset;
            private int _count;

            public ListSegment(IList<T> _list) {
                if(_list == null) throw new ArgumentNullException("array");
                this._list = _list;
                this._offset = 0;
                this._count = _list.Count;
            }

            public ListSegment(IList<T> list, int offset, int count) {
                if(list == null) throw new ArgumentNullException("array");
                if(offset < 0) throw new ArgumentOutOfRangeException("offset");
                if(count < 0) throw new ArgumentOutOfRangeException("count");
                if((list.Count - offset) < count) throw new ArgumentException();
                this._list = list;
                this._offset = offset;
                this._count = count;
            }

            public IList<T> Array { get { return this._list; } }
            public Int32 Offset { get { return this._offset; } }
            public Int32 Count { get { return this._count; } }

            public override Int32 GetHashCode() {
                int left = 5;
                int right = 27;
                int hash = this._list.GetHashCode();
                hash = ((hash << left) | (hash >> right)) ^ this._offset;
                hash = ((hash << left) | (hash >> right)) ^ this._count;
                return (hash);
            }

            public override bool Equals(object obj) {
                return (((obj is ListSegment<T>)) && (this.Equals((ListSegment<T>)obj)));
            }

            public bool Equals(ListSegment<T> obj) {
                return (((Object)obj._list == (Object)this._list) && (obj._offset == this._offset) && (obj._count == this._count));
            }

            public static bool operator ==(ListSegment<T> a, ListSegment<T> b) {
                return (a.Equals(b));
            }

            public static bool operator !=(ListSegment<T> a, ListSegment<T> b) {
                return (!(a.Equals(b)));
            }
        }

        /// <summary>
        /// One diff step: Type tells which list or lists the Length elements are consumed from.
        /// </summary>
        [DebuggerStepThrough]
        public struct DiffSection {
            private readonly DiffSectionType _type;
            private readonly int _length;

            public DiffSection(DiffSectionType type, int length) {
                this._type = type;
                this._length = length;
            }

            public DiffSectionType Type { get { return this._type; } }
            public int Length { get { return this._length; } }

            public override String ToString() {
                return String.Format("{0} {1}", this.Type, this.Length);
            }
        }
    }
}
