using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Graphics
{
    /// <summary>
    /// A resizable collection of quads.
    /// </summary>
    public abstract class QuadArray : IDisposable, IEnumerable<Quad>
    {
        /// <summary>
        /// Gets or sets the Quad at index i.
        /// </summary>
        /// <param name="i">The index of the quad.</param>
        /// <returns>The quad at index i.</returns>
        public abstract Quad this[int i]
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the size of the quad buffer.
        /// </summary>
        /// <value>The size of the quad buffer.</value>
        public abstract int Size
        {
            get;
        }

        /// <summary>
        /// Resizes the quad array to the requested size.
        /// </summary>
        /// <param name="size">The new size of the quad array.</param>
        public abstract void Resize(int size);

        #region IDisposable Members

        /// <summary>
        /// Releases all unmanaged resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize runs only after Dispose(true) returns, so a derived finalizer is
            // not skipped if cleanup throws.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release managed and unmanaged resources;
        /// false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
        
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public virtual IEnumerator<Quad> GetEnumerator()
        {
            // Size is read again on every step, so a Resize during enumeration changes how many
            // quads are yielded.
            for (int i = 0; i < Size; i++)
                yield return this[i];
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one, so overriding the generic
            // one changes both.
            return GetEnumerator();
        }

        /// <summary>
        /// Copies the entire quad array to the start of a compatible quad array.
        /// </summary>
        /// <param name="buf">The destination of the copy.</param>
        public void CopyTo(QuadArray buf)
        {
            // This copies all Size quads, so the destination must accept indices 0 to Size - 1.
            CopyTo(0, buf, 0, Size);
        }

        /// <summary>
        /// Copies the entire quad array to a compatible quad array, 
        /// using the specified index as the destination index.
        /// </summary>
        /// <param name="buf">The destination of the copy.</param>
        /// <param name="bufIndex">The index in the destination array where copying begins.</param>
        public void CopyTo(QuadArray buf, int bufIndex)
        {
            CopyTo(0, buf, bufIndex, Size);
        }

        /// <summary>
        /// Copies a number of quads from the quad array 
        /// to a compatible quad array using index ranges.
        /// </summary>
        /// <param name="index">The index of the start of the source of the copy.</param>
        /// <param name="buf">The destination of the copy.</param>
        /// <param name="bufIndex">The index in the destination array where copying begins.</param>
        /// <param name="count">The number of elements to be copied to destination.</param>
        public void CopyTo(int index, QuadArray buf, int bufIndex, int count)
        {
            // Only a null destination is rejected here; out-of-range indices are left to the
            // source and destination indexers.
            if (buf == null)
                throw new ArgumentNullException("buf");

            // Quads are copied in ascending order, so a count of zero or less copies nothing. When
            // buf is this instance, an overlapping range moves intact only if bufIndex is not
            // greater than index.
            for (int i = 0; i < count; i++)
                buf[i + bufIndex] = this[i + index];
        }

        /// <summary>
        /// Copies the entire quad array to the start of a compatible array.
        /// </summary>
        /// <param name="array">The destination of the copy.</param>
        public void CopyTo(Quad[] array)
        {
            CopyTo(0, array, 0, Size);
        }

        /// <summary>
        /// Copies the entire quad array to a compatible array,
        /// using the specified index as the destination index.
        /// </summary>
        /// <param name="array">The destination of the copy.</param>
        /// <param name="arrayIndex">The index in the destination array where copying begins.</param>
        public void CopyTo(Quad[] array, int arrayIndex)
        {
            CopyTo(0, array, arrayIndex, Size);
        }

        /// <summary>
        /// Copies a number of quads from the quad array 
        /// to a compatible array using index ranges.
        /// </summary>
        /// <param name="index">The index of the start of the source of the copy.</param>
        /// <param name="array">The destination of the copy.</param>
        /// <param name="arrayIndex">The index in the destination array where copying begins.</param>
        /// <param name="count">The number of elements to be copied to destination.</param>
        public void CopyTo(int index, Quad[] array, int arrayIndex, int count)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            // A destination slot past the end of the array throws IndexOutOfRangeException, and
            // the quads before it have already been copied.
            for (int i = 0; i < count; i++)
                array[i + arrayIndex] = this[i + index];
        }

        /// <summary>
        /// Exports the quad array into a regularly allocated array.
        /// </summary>
        /// <returns>A by-value copy of this quad buffer.</returns>
        public Quad[] ToArray()
        {
            // The array is sized from Size once, so an empty store gives an empty array.
            Quad[] buf = new Quad[Size];
            CopyTo(buf);
            return buf;
        }
    }
}
