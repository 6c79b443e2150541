/*
 * TriList keeps triangles in a TriArray created by a Display, where _count marks how many leading
 * slots are in use and the buffer may hold more. Add, AddRange and InsertRange grow the buffer to
 * 1.5 times the needed size once it is full. RemoveRange and Clear only shift entries or lower
 * _count and never shrink the buffer. Draw passes the buffer with an index and count to the
 * Display, so only the used range is drawn. After Dispose releases the buffer, the members that
 * touch it throw ObjectDisposedException.
 */
using System;
using Halfling.Collections;

namespace Halfling.Graphics {
    /// <summary>
    /// A list of Tri that implements the IRenderable interface for rendering.
    /// </summary>
    public class TriList : ListBase<Tri>, IDisposable, IRenderable {
        private const int INIT_BATCH_SIZE = 25;
        private const double BUFFER_RESIZE_RATIO = 1.5f;

        private readonly TriArray _buf;
        /// <summary>
        /// Number of valid triangles at the front of _buf; slots from _count up to _buf.Size hold
        /// stale or unset data.
        /// </summary>
        private int _count;
        private bool _disposed;

        public override Tri this[int index] {
            get {
                if(_disposed) throw new ObjectDisposedException(GetType().FullName);
                return _buf[index];
            }
            set {
                if(_disposed) throw new ObjectDisposedException(GetType().FullName);
                _buf[index] = value;
            }
        }

        public override int Count {
            get {
                if(_disposed) throw new ObjectDisposedException(GetType().FullName);
                return _count;
            }
        }

        public TriList(Display dis): this(dis, INIT_BATCH_SIZE) {}

        public TriList(Display dis, int initialCapacity) {
            if(dis == null) throw new ArgumentNullException("dis");
            _buf = dis.CreateTriBuffer(initialCapacity);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if(!_disposed) {
                if(disposing) {
                    _buf.Dispose();
                }
                _disposed = true;
            }
        }

        public override void Add(Tri tri) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);

            // Growth is based on the needed size, not the current size: adding the 26th triangle
            // to a full 25-slot buffer resizes it to (int)(26 * 1.5) = 39.
            if(_count + 1 > _buf.Size) {
                _buf.Resize((int)((_count + 1) * BUFFER_RESIZE_RATIO));
            }

            _buf[_count] = tri;
            _count++;
        }

        public void AddRange(params Tri[] tris) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            // Resize buffer to make space if needed
            if(_count + tris.Length > _buf.Size) {
                _buf.Resize((int)((_count + tris.Length) * BUFFER_RESIZE_RATIO));
            }
            // Add the tris
            for(int i = 0; i < tris.Length; ++i) {
                _buf[_count] = tris[i];
                _count++;
            }
        }

        public override void RemoveAt(int index) {
            RemoveRange(index, 1);
        }

        public void RemoveRange(int index, int count) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            if(index < 0) throw new ArgumentOutOfRangeException("index");
            if(count < 0) throw new ArgumentOutOfRangeException("count");
            if(index + count > _count) throw new ArgumentException("Index of last Tri must not be past end of batch.");

            // Shifts the tail left over the removed range. With _count 5, index 1 and count 2,
            // slots 3 and 4 move to 1 and 2, and _count becomes 3.
            for(int i = index; i < _count - count; ++i) {
                _buf[i] = _buf[i + count];
            }
            _count -= count;
        }

        public override void Insert(int index, Tri triangle) {
            InsertRange(index, triangle);
        }

        public void InsertRange(int index, params Tri[] triangles) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            if(index < 0 || index > _count) throw new ArgumentOutOfRangeException("index");

            // Make room for new Tri if needed
            if(_count + triangles.Length > _buf.Size) {
                _buf.Resize((int)((_count + triangles.Length) * BUFFER_RESIZE_RATIO));
            }
            // _count is raised before shifting so the loop below can start at the new last slot.
            // Going backward means no source slot is overwritten before it is moved. With _count 3
            // and two triangles inserted at index 1, _count becomes 5, slots 4 and 3 take slots 2
            // and 1, and the new triangles land in slots 1 and 2.
            _count += triangles.Length;

            // Move all Tri in _buf over to make room for the new ones
            for(int i = _count - 1; i >= index + triangles.Length; --i) {
                _buf[i] = _buf[i-triangles.Length];
            }

            // Add new Tri
            for(int i = 0; i < triangles.Length; ++i) {
                _buf[index + i] = triangles[i];
            }
        }

        public override void Clear() {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            // Only the count is reset; the buffer keeps its capacity and old contents, which later
            // adds overwrite.
            _count = 0;
        }

        public void CopyTo(TriArray buf) {
            CopyTo(0, buf, 0, Count);
        }

        public void CopyTo(TriArray buf, int bufIndex) {
            CopyTo(0, buf, bufIndex, Count);
        }

        public void CopyTo(int index, TriArray buf, int bufIndex, int count) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            if(buf == null) throw new ArgumentNullException("buf");
            // Reads go through the indexer, so the disposal check runs for every element copied.
            for(int i = 0; i < count; ++i) {
                buf[i + bufIndex] = this[i + index];
            }
        }

        public TriArray ToBuffer(Display dis) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            if(dis == null) throw new ArgumentNullException("dis");
            // The new buffer is sized to exactly Count and is not kept by this list, so disposing
            // this list does not dispose it.
            var buf = dis.CreateTriBuffer(Count);
            CopyTo(buf, 0);
            return buf;
        }

        public void Draw(Display dis) {
            Draw(dis, 0, _count);
        }

        public void Draw(Display dis, int index, int count) {
            if(_disposed) throw new ObjectDisposedException(GetType().FullName);
            if(dis == null) throw new ArgumentNullException("dis");
            if(index < 0) throw new ArgumentException("index");
            if(count < 0) throw new ArgumentException("count");
            if(index + count > _count) throw new ArgumentException("Index of last Tri must not be past end of batch.");
            dis.Draw(_buf, index, count);
        }
    }
}
