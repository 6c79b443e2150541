using System;
using System.Drawing;
using Halfling.Geometry.Dim3;
using Halfling.Graphics;
using DrawingPoint = System.Drawing.Point;

namespace Halfling.Cursors
{
    /// <summary>
    /// Managages the rendering of the cursor.
    /// </summary>
    public class CursorManager : IRenderable
    {
        ICursor p_cursor;
        DrawingPoint p_loc;
        bool p_visible;

        /// <summary>
        /// Occurs after the cursor changes.
        /// </summary>
        public event EventHandler<EventArgs> CursorChanged;

        /// <summary>
        /// Occurs after visibility of the cursor changes.
        /// </summary>
        public event EventHandler<EventArgs> VisibleChanged;

        /// <summary>
        /// Occurs after the location of the cursor changes.
        /// </summary>
        public event EventHandler<EventArgs> LocationChanged;

        /// <summary>
        /// Gets or sets the cursor which manager controls.
        /// </summary>
        public ICursor Cursor
        {
            get { return p_cursor; }
            set
            {
                // Events fire only when the value actually changes; assigning the same cursor,
                // location or visibility again raises nothing.
                if (value != p_cursor)
                {
                    p_cursor = value;
                    InvokeCursorChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the location of the cursor.
        /// </summary>
        public DrawingPoint Location
        {
            get { return p_loc; }
            set
            {
                if (value != p_loc)
                {
                    p_loc = value;
                    InvokeLocationChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the cursor is visible.
        /// </summary>
        public bool Visible
        {
            get { return p_visible; }
            set
            {
                if (value != p_visible)
                {
                    p_visible = value;
                    InvokeVisibleChanged();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the CursorManager class.
        /// </summary>
        /// <param name="cursor">
        /// The <see cref="Halfling.Cursors.ICursor"/> which should be managed by this instance.
        /// </param>
        /// <param name="loc">A default <see cref="System.Drawing.Point"/> to set the cursor to.</param>
        /// <param name="visible">True to show the cursor, false to hide the cursor.</param>
        public CursorManager(ICursor cursor = null, DrawingPoint loc = new DrawingPoint(), bool visible = true)
        {
            // Setting through the properties runs the change checks, but during construction no
            // handlers can be attached yet, so these assignments raise no events. The location
            // only changes if loc differs from the default point, and visibility only if visible
            // is true.
            Cursor = cursor;
            Location = loc;
            Visible = visible;
        }

        /// <summary>
        /// Draws the current <see cref="Cursor"/> to the specified 
        /// <see cref="Halfling.Graphics.Display"/>.
        /// </summary>
        /// <param name="dis">
        /// The <see cref="Halfling.Graphics.Display"/> upon which to draw the cursor.
        /// </param>
        public void Draw(Display dis)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");

            // A null cursor or a hidden manager draws nothing, and the display state is then left
            // untouched.
            if (Cursor != null && Visible)
            {
                using (dis.PushState())
                {
                    // Identity world and view transforms with the default orthogonal projection
                    // draw the cursor in screen pixels, unaffected by any camera or scene
                    // transform. Pushing the state restores the caller's transforms when the block
                    // ends.
                    dis.State.WorldTransform = Matrix.Identity;
                    dis.State.ViewTransform = Matrix.Identity;
                    dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;

                    Cursor.Draw(Location, dis);
                }
            }
        }

        /// <summary>
        /// Execute CursorChanged.
        /// </summary>
        void InvokeCursorChanged()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call does not cause a null dereference.
            EventHandler<EventArgs> handler = CursorChanged;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Execute VisibleChanged.
        /// </summary>
        void InvokeVisibleChanged()
        {
            EventHandler<EventArgs> handler = VisibleChanged;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Execute LocationChanged.
        /// </summary>
        void InvokeLocationChanged()
        {
            EventHandler<EventArgs> handler = LocationChanged;
            if (handler != null)
                handler.Invoke(this, EventArgs.Empty);
        }
    }
}
