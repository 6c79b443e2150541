/*
 * Keeps a growable list of Quad values in a QuadArray buffer created by a Display, so the same
 * storage can be drawn directly. _count is the number of live items, while the buffer's Size is
 * its capacity. Adds and inserts grow the buffer to 1.5 times the needed size, and removes shift
 * later items down without shrinking it. Draw hands a range of the buffer straight to
 * Display.Draw, and Dispose releases the buffer.
 */
using System;
using Halfling.Collections;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace Halfling.Graphics {
	public class QuadList : ListBase<Quad>, IDisposable, IRenderable {
		private const int INIT_BATCH_SIZE = 25;
		private const double BUFFER_RESIZE_RATIO = 1.5;

		private readonly QuadArray _buf;
		/// <summary>
		/// Number of live quads; slots from _count up to the buffer Size hold stale data.
		/// </summary>
		private int _count;
		private bool _disposed;

		public override Quad this[int index] {
			get {
				return _buf[index];
			}
			set {
				_buf[index] = value;
			}
		}
		public override int Count { get { return _count; } }

		public QuadList(Display dis)
			: this(dis, INIT_BATCH_SIZE) {
		}

		public QuadList(Display dis, int initialCapacity) {
			if (dis == null) throw new ArgumentNullException("dis");

			_buf = dis.CreateQuadBuffer(initialCapacity);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					// Get rid of managed stuff
					_buf.Dispose();
				}

				_disposed = true;
			}
		}

		public override void Add(Quad quad) {
			if (_count + 1 > _buf.Size) {
				// Grows to 1.5 times the needed count, truncated: with 25 slots full, adding one
				// resizes to (int)(26 * 1.5) = 39.
				_buf.Resize((int)((_count + 1) * BUFFER_RESIZE_RATIO));
			}

			_buf[_count] = quad;
			++_count;
		}

		public void AddRange(params Quad[] quads) {
			if (_count + quads.Length > _buf.Size) {
				_buf.Resize((int)((_count + quads.Length) * BUFFER_RESIZE_RATIO));
			}

			for (int i = 0; i < quads.Length; ++i) {
				_buf[_count] = quads[i];
				++_count;
			}
		}

		public override void RemoveAt(int index) {
			RemoveRange(index, 1);
		}

		public void RemoveRange(int index, int count) {
			if (index < 0) throw new ArgumentOutOfRangeException("index");
			if (count < 1) throw new ArgumentOutOfRangeException("count");
			if (index + count > _count) throw new ArgumentException("Index of last Quad must not be past end of batch.");

			// Shifts each later quad left by count; with 5 quads, RemoveRange(1, 2) moves items 3
			// and 4 into slots 1 and 2, leaving a count of 3.
			for (int i = index; i < _count - count; ++i) {
				_buf[i] = _buf[i + count];
			}
			_count -= count;
		}

		public override void Insert(int index, Quad triangle) {
			InsertRange(index, new Quad[] { triangle });
		}

		public void InsertRange(int index, params Quad[] quads) {
			if (index < 0 || index > _count) throw new ArgumentOutOfRangeException("index");

			if (_count + quads.Length > _buf.Size) {
				_buf.Resize((int)((_count + quads.Length) * BUFFER_RESIZE_RATIO));
			}

			// Count is raised first so the loop below walks from the new last slot backward,
			// moving each quad quads.Length places right before its old slot is overwritten.
			_count += quads.Length;
			for (int i = _count - 1; i >= index + quads.Length; --i) {
				_buf[i] = _buf[i - quads.Length];
			}

			for (int i = 0; i < quads.Length; ++i) {
				_buf[index + i] = quads[i];
			}
		}

		public override void Clear() {
			// Only resets the count; the buffer keeps its capacity and old contents for reuse.
			_count = 0;
		}

		public void CopyTo(QuadArray buf) {
			CopyTo(0, buf, 0, Count);
		}

		public void CopyTo(QuadArray buf, int bufIndex) {
			CopyTo(0, buf, bufIndex, Count);
		}

		public void CopyTo(int index, QuadArray buf, int bufIndex, int count) {
			if (buf == null) throw new ArgumentNullException("buf");

			for (int i = 0; i < count; ++i) {
				buf[i + bufIndex] = this[i + index];
			}
		}

		public QuadArray ToBuffer(Display dis) {
			if (dis == null) throw new ArgumentNullException("dis");

			// The new buffer is sized exactly to Count, with no spare room.
			QuadArray buf = dis.CreateQuadBuffer(Count);
			CopyTo(buf, 0);
			return buf;
		}

		public void Draw(Display dis) {
			Draw(dis, 0, _count);
		}

		public void Draw(Display dis, int index, int count) {
			if (dis == null) throw new ArgumentNullException("dis");
			if (index < 0) throw new ArgumentException("index");
			if (count < 0) throw new ArgumentException("count");
			if (index + count > _count) throw new ArgumentException("Index of last Quad must not be past end of batch.");

			// The range was checked against _count, so only live quads are drawn, never stale
			// slots past it.
			dis.Draw(_buf, index, count);
		}
	}
}
