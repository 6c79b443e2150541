using System;

namespace Halfling.Graphics
{
    /// <summary>
    /// A resizable array of triangles held by a <see cref="Display"/>, made by
    /// <see cref="Display.CreateTriBuffer"/>.
    /// </summary>
    public abstract class TriArray : IDisposable
    {
        /// <summary>
        /// Gets or sets the triangle at index i.
        /// </summary>
        public abstract Tri this[int i] { get; set; }

        /// <summary>
        /// Gets the number of triangles the array holds.
        /// </summary>
        public abstract int Size { get; }

        /// <summary>
        /// Resizes the array, keeping the triangles that still fit.
        /// </summary>
        public abstract void Resize(int size);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
