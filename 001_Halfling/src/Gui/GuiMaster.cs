/*
 * Hosts one root gui and a list of drop targets as a State, passing them input and draw calls with
 * a scale vector and acting as their IParent. Input and GetChildren visit the drop targets from
 * last to first and then the root. Draw paints the root first and then the drop targets from first
 * to last, so the target visited first by input is the one painted last. The layout size and the
 * scale vector both come from ScaleMode, Scale and the screen size, and their product gives back
 * the screen size on each axis. Pushing the state lays out the root and subscribes to display mode
 * changes so the root is laid out again; popping unsubscribes. Each setter raises its change event
 * only when the stored value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;
using Halfling.Input;
using Halfling.Application;
using Halfling.Audio;

namespace Halfling.Gui
{
    public class GuiMaster : State, IParent
    {
        //Root
        public event EventHandler<PropertyChangedEventArgs> RootChanged = null;
        /// <summary>
        /// Written only through SetRoot, which keeps the root's SettableParent pointing at this
        /// master.
        /// </summary>
        private IGui p_root = null;
        public IGui Root { get { return p_root; } set { SetRoot(value, PropertyChangedSource.API); } }


        //Drop Targets
        private readonly List<IGui> p_dropTargets = new List<IGui>();
        /// <summary>
        /// Returns the live list, so callers can add to or remove from it directly.
        /// </summary>
        public List<IGui> DropTargets { get { return p_dropTargets; } }


        //Scale Mode
        public event EventHandler<PropertyChangedEventArgs> ScaleModeChanged = null;
        /// <summary>
        /// Downscale shrinks the gui on screens smaller than Scale and leaves it at 1:1 on larger
        /// ones.
        /// </summary>
        private ScaleMode p_scaleMode = ScaleMode.Downscale;
        [Serialization.Serial, Serialization.Optional]
        public ScaleMode ScaleMode { get { return p_scaleMode; } set { SetScaleMode(value, PropertyChangedSource.API); } }


        //Scale
        public event EventHandler<PropertyChangedEventArgs> ScaleChanged = null;
        /// <summary>
        /// The layout size used by the Scale and Downscale modes.
        /// </summary>
        private Size p_scale = new Size(800, 600);
        [Serialization.Serial, Serialization.Optional]
        public Size Scale { get { return p_scale; } set { SetScale(value, PropertyChangedSource.API); } }


        //Auto Clear
        public event EventHandler<PropertyChangedEventArgs> AutoClearChanged = null;
        /// <summary>
        /// When true, Draw clears the whole display before painting anything.
        /// </summary>
        private bool p_autoClear = true;
        public bool AutoClear { get { return p_autoClear; } set { SetAutoClear(value, PropertyChangedSource.API); } }


        //Volume Controller
        public event EventHandler<PropertyChangedEventArgs> VolumeControllerChanged = null;
        private IVolumeController p_volumeController = null;
        public IVolumeController VolumeController {get {return p_volumeController;} set{SetVolumeController(value, PropertyChangedSource.API);}}


        //Input
        private InputState _clientInputState = InputState.Over;



        public GuiMaster()
        {

        }

        public GuiMaster(IGui root)
        {
            // Goes through the Root setter, so the gui's parent is set to this master here.
            Root = root;
        }

        public GuiMaster(IGui root, IEnumerable<IGui> dropTargets)
        {
            Root = root;

            DropTargets.AddRange(dropTargets);
        }


        //Input

        protected override void Input(Controller con, StateMethodInvoker inputParent)
        {
            // Unpacks the controller into the explicit overload, which does the real work.
            this.Input(con.Display, con.Mouse, con.Keyboard, con.Clock, con.CursorManager, con.Squawker);
        }

        public virtual void Input(Display dis, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker)
        {
            // Only the mouse is checked; the other arguments are passed on to the children as they
            // are.
            if (mouse == null)
            {
                throw new ArgumentNullException("mouse");
            }

            // Records the left-button state that GetClientInputState later hands to every child.
            _clientInputState = mouse.ButtonIsDown(MouseButton.Left) ? InputState.Down : InputState.Over;

            // With no volume controller, children get full volume 1.
            double volume = VolumeController != null ? VolumeController.Volume : 1;

            // The scale vector is computed once and shared by all children. Drop targets get input
            // from the last added to the first, all before the root.
            Vector scaleVector = GetScaleVector(dis);

            //Drop targets, backwards
            for (int i = DropTargets.Count - 1; i >= 0; i--)
            {
                DropTargets[i].Input(mouse, kb, clock, cm, squawker, scaleVector, volume);
            }

            // The root is handled after all drop targets, giving it the lowest priority.
            if (Root != null)
            {
                Root.Input(mouse, kb, clock, cm, squawker, scaleVector, volume);
            }
        }


        //Draw

        protected override void Draw(Controller con, StateMethodInvoker drawParent)
        {
            Draw(con.Display, con.Clock);
        }

        public virtual void Draw(Display dis, Clock clock)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            // The clear happens before either pass, so the root and the drop targets are drawn
            // onto an empty display.
            if (AutoClear)
            {
                dis.Clear();
            }

            Vector scaleVector = GetScaleVector(dis);

            if (Root != null)
            {
                // Inside a pushed state, the projection is set to the display's default orthogonal
                // one and the view and world matrices to identity. The gui is therefore drawn in
                // screen coordinates, whatever transforms were set before.
                using (dis.PushState())
                {
                    dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;

                    dis.State.ViewTransform = Halfling.Geometry.Dim3.Matrix.Identity;
                    dis.State.WorldTransform = Halfling.Geometry.Dim3.Matrix.Identity;

                    Root.Draw(dis, clock, scaleVector);
                }
            }

            // Drawn after the root and in list order, so later drop targets are painted over
            // earlier ones and over the root.
            if (DropTargets.Count > 0)
            {
                using (dis.PushState())
                {
                    dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;

                    dis.State.ViewTransform = Halfling.Geometry.Dim3.Matrix.Identity;
                    dis.State.WorldTransform = Halfling.Geometry.Dim3.Matrix.Identity;

                    for (int i = 0; i < DropTargets.Count; i++)
                    {
                        DropTargets[i].Draw(dis, clock, scaleVector);
                    }
                }
            }
        }


        //UI

        public void DoPosition(Display dis)
        {
            // Public way to lay out the root again, for example after Scale or ScaleMode has
            // changed.
            PositionRoot(dis);
        }

        public void AddDropTarget(IGui gui)
        {
            // The parent is set before the gui is added, so it can reach this master as soon as it
            // receives input.
            gui.SettableParent = this;

            DropTargets.Add(gui);
        }




        //IParent

        /// <summary>
        /// Get the client input state for the given child.
        /// The client input state represents the input state for the master gui itself.
        /// </summary>
        /// <param name="child">child IGui</param>
        InputState IParent.GetClientInputState(IGui child)
        {
            // Every child gets the same state: Down while the left button was down at the last
            // Input, otherwise Over.
            return _clientInputState;
        }

        /// <summary>
        /// Get the relative offset for the given child.
        /// </summary>
        /// <param name="child">child IGui</param>
        Point IParent.GetRelativeChildOffset(IGui child)
        {
            // Every child sits at the display origin, with no offset from the master.
            return new Point(0, 0);
        }

        /// <summary>
        /// Get the absolute offset for the given child.
        /// </summary>
        /// <param name="child">child IGui</param>
        Point IParent.GetAbsoluteChildOffset(IGui child)
        {
            // The master's own origin is (0, 0), so the absolute offset equals the relative one
            // and is also (0, 0).
            Point abs = new Point(0, 0);
            Point rel = ((IParent) this).GetRelativeChildOffset(child);

            return new Point(abs.X + rel.X, abs.Y + rel.Y);
        }

        /// <summary>
        /// Get an IEnumerable for the children of this gui.
        /// The children are returned in order from highest priority to least.  The children report to their parent.
        /// </summary>
        IEnumerable<IGui> IParent.GetChildren()
        {
            // Uses the same order as Input, highest priority first: drop targets from last to
            // first, then the root.
            return EnumerateRootAndDropTargets();
        }

        bool IParent.CheckChildReacted(IGui stop)
        {
            return CheckChildReacted(stop);
        }


        //State Pushing, Popping


        protected override void Pushed(Controller con)
        {
            base.Pushed(con);

            // Lays the root out for the current screen size as soon as the state becomes active.
            PositionRoot(con.Display);

            // Every later display mode change lays the root out again through OnResized.
            con.Display.DisplayModeChanged += new EventHandler<EventArgs>(OnResized);
        }

        protected override void Popped(Controller con)
        {
            base.Popped(con);

            // Delegates compare by target and method, so this new delegate removes the handler
            // added in Pushed.
            con.Display.DisplayModeChanged -= new EventHandler<EventArgs>(OnResized);
        }

        private void OnResized(object sender, EventArgs e)
        {
            // The sender is cast to Display, which holds because the handler is only attached to a
            // display's event.
            Display dis = (Display)sender;

            PositionRoot(dis);
        }

        //helper

        /// <summary>
        /// Place the root on the display
        /// </summary>
        /// <param name="dis"></param>
        protected virtual void PositionRoot(Display dis)
        {
            // Only roots that implement IArrangeable are laid out; any other root keeps its
            // current position.
            if (Root is IArrangeable)
            {
                Size unscaledSize;

                // The layout size times the scale vector gives the screen size. For example,
                // Downscale with a 1024x480 screen and Scale 800x600 gives a layout of 1024x600
                // and a vector of (1, 0.8), which is 1024x480 on screen.
                switch (ScaleMode)
                {
                    case ScaleMode.None:
                        unscaledSize = dis.ScreenSize;
                        break;
                    case ScaleMode.Scale:
                        unscaledSize = Scale;
                        break;
                    case ScaleMode.Downscale:
                        int w = dis.ScreenSize.Width < Scale.Width ? Scale.Width : dis.ScreenSize.Width;
                        int h = dis.ScreenSize.Height < Scale.Height ? Scale.Height : dis.ScreenSize.Height;
                        unscaledSize = new Size(w, h);
                        break;

                    default:
                        // Any mode other than the three handled here throws, both here and in
                        // GetScaleVector.
                        throw new NotSupportedException("TranslateAndScale mode '" + ScaleMode + "' it not supported.");
                }

                ((IArrangeable)Root).DoPosition(new IntRect(new Point(0, 0), unscaledSize));
            }
        }

        protected virtual bool CheckChildReacted(IGui stop)
        {
            // Walks children in priority order and returns true if one visited before stop has
            // reacted. With drop targets [A, B] and root R, the order is B, A, R, so a call with R
            // as stop checks only B and A.
            foreach (IGui gui in EnumerateRootAndDropTargets())
            {
                if (gui == stop)
                {
                    // Reaching stop ends the search without looking at stop itself or at anything
                    // of lower priority.
                    return false;
                }

                if (gui.Reacted)
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual IEnumerable<IGui> EnumerateRootAndDropTargets()
        {
            // The enumeration is lazy, so it reads DropTargets and Root at the time it is
            // iterated, not when it is called.
            for (int i = DropTargets.Count - 1; i >= 0; i--)
            {
                yield return DropTargets[i];
            }

            if (Root != null)
            {
                yield return Root;
            }
        }



        //The scale scale vector
        protected Vector GetScaleVector(Display dis)
        {
            switch (ScaleMode)
            {
                case ScaleMode.None:
                    return new Vector(1, 1);
                case ScaleMode.Scale:
                    // Stretches each axis on its own to fit the screen; a 1600x1200 screen with
                    // Scale 800x600 gives (2, 2).
                    return new Vector((double)dis.ScreenSize.Width / (double)Scale.Width, (double)dis.ScreenSize.Height / (double)Scale.Height);
                case ScaleMode.Downscale:
                    // Each factor is at most 1, so this mode only ever shrinks, and only along the
                    // axes where the screen is smaller than Scale.
                    double w = dis.ScreenSize.Width < Scale.Width ? (double)dis.ScreenSize.Width / (double)Scale.Width : 1;
                    double h = dis.ScreenSize.Height < Scale.Height ? (double)dis.ScreenSize.Height / (double)Scale.Height : 1;
                    return new Vector(w, h);

                default:
                    throw new NotSupportedException("TranslateAndScale mode '" + ScaleMode + "' not supported.");
            }
        }





        private void InvokeRootChanged(PropertyChangedSource source)
        {
            if (RootChanged != null)
            {
                RootChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeScaleModeChanged(PropertyChangedSource source)
        {
            if (ScaleModeChanged != null)
            {
                ScaleModeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeScaleChanged(PropertyChangedSource source)
        {
            if (ScaleChanged != null)
            {
                ScaleChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeAutoClearChanged(PropertyChangedSource source)
        {
            if (AutoClearChanged != null)
            {
                AutoClearChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeVolumeControllChanged(PropertyChangedSource source)
        {
            if (VolumeControllerChanged != null)
            {
                VolumeControllerChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        
        protected void SetRoot(IGui value, PropertyChangedSource source)
        {
            // The old root is always detached first, even when the same gui is set again; in that
            // case it is linked again below and no event fires.
            if (p_root != null)
            {
                p_root.SettableParent = null;
            }

            //KEEP THESE TWO DIFFERENT
            IGui old = p_root;

            p_root = value;

            //KEEP THESE TWO DIFFERENT
            if (p_root != null)
            {
                p_root.SettableParent = this;
            }

            // Compares references, so RootChanged fires only when a different gui, or null,
            // replaces the old one.
            if (old != p_root)
            {
                InvokeRootChanged(source);
            }
        }

        protected void SetScaleMode(ScaleMode value, PropertyChangedSource source)
        {
            ScaleMode old = p_scaleMode;
            p_scaleMode = value;

            if (old != p_scaleMode)
            {
                InvokeScaleModeChanged(source);
            }
        }

        protected void SetScale(Size value, PropertyChangedSource source)
        {
            Size old = p_scale;
            p_scale = value;

            // Size compares by width and height, so setting an equal size raises no event.
            if (old != p_scale)
            {
                InvokeScaleChanged(source);
            }
        }

        protected void SetAutoClear(bool value, PropertyChangedSource source)
        {
            bool old = p_autoClear;
            p_autoClear = value;

            if (old != p_autoClear)
            {
                InvokeAutoClearChanged(source);
            }
        }

        protected void SetVolumeController(IVolumeController value, PropertyChangedSource source)
        {
            IVolumeController old = p_volumeController;
            p_volumeController = value;

            if (old != p_volumeController)
            {
                InvokeVolumeControllChanged(source);
            }
        }
    }
}
