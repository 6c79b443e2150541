using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Network;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application
{
    /// <summary>
    /// Runs the frame loop over two state stacks. Normal states and dev states are kept apart, but
    /// each frame's input, draw and update walk one merged snapshot in which every dev state sits
    /// above every normal state.
    /// </summary>
    public class Controller : ITickProvider
    {
        private readonly Stack<IState> _stateStack = new Stack<IState>();
        /// <summary>
        /// Dev states always run above every normal state, but they alone do not keep the loop
        /// running.
        /// </summary>
        private readonly Stack<IState> _devStateStack = new Stack<IState>();
        /// <summary>
        /// This merged snapshot is rebuilt only at the start of a frame after a push or pop, so
        /// stack changes made during a frame do not affect the rest of that frame's calls.
        /// </summary>
        private Stack<IState> _curStateStack = new Stack<IState>();
        /// <summary>
        /// _doGC is set by ClearStates and ClearDevStates and is only acted on at the start of a
        /// frame, so the collection never runs inside a state callback.
        /// </summary>
        private bool _stateChanged, _doGC;
        /// <summary>
        /// This is the clock time between the two most recent frames. It is zero until the first
        /// timed frame, and it keeps its value on frames where the clock went backwards or no Clock
        /// is set.
        /// </summary>
        private Time _frameTime;

        /// <summary>
        /// This is raised only while building DebugMode.Full text. All subscribers append to one
        /// shared args object, and the result is placed after the states' own debug text.
        /// </summary>
        public event EventHandler<DebugTextEventArgs> RetrievingDebugText;

        /// <summary>
        /// Occurs before updates.
        /// </summary>
        public event EventHandler<EventArgs> UpdateStarting;

        /// <summary>
        /// Occurs after updates.
        /// </summary>
        public event EventHandler<EventArgs> UpdateEnded;

        /// <summary>
        /// Occurs before input handling.
        /// </summary>
        public event EventHandler<EventArgs> InputStarting;

        /// <summary>
        /// Occurs after input handling.
        /// </summary>
        public event EventHandler<EventArgs> InputEnded;

        /// <summary>
        /// Occurs before drawing.
        /// </summary>
        public event EventHandler<EventArgs> DrawStarting;

        /// <summary>
        /// Occurs after drawing.
        /// </summary>
        public event EventHandler<EventArgs> DrawEnded;

        /// <summary>
        /// Occurs when something is requesting to exit the program.  Can be used to confirm whether or not the user wants to exit.
        /// </summary>
        public event EventHandler<CancelEventArgs> ExitRequested;

        /// <summary>
        /// The number of states in the state stack.
        /// </summary>
        public int StateCount
        {
            get { return _stateStack.Count; }
        }

        /// <summary>
        /// The number of developer states in the state stack.
        /// </summary>
        public int DevStateCount
        {
            get { return _devStateStack.Count; }
        }

        #region Objects
        /// <summary>
        /// The default cursor for the current state.  This cursor is just used to indicate a change that the state wants made; it doesn't actually change.  The controller simply copies it to the CursorManager.Cursor property when it is set and a CursorManager is present.
        /// </summary>
        public Cursor DefaultCursor { get; set; }
        #endregion

        #region Options
        /// <summary>
        /// The debug mode.
        /// </summary>
        public DebugMode DebugMode { get; set; }
        #endregion

        #region Timing
        /// <summary>
        /// True to update at a specified, fixed rate; false to page within draws.
        /// </summary>
        public bool FixedRateUpdate { get; set; }

        /// <summary>
        /// The time interval for updates.
        /// </summary>
        public Time UpdateInterval { get; set; }

        /// <summary>
        /// True to require draws to coincide with updates.
        /// </summary>
        public bool SyncDrawToUpdate { get; set; }

        /// <summary>
        /// True to pause when the window loses focus; false to ignore the focus state.
        /// </summary>
        public bool AutoPause { get; set; }

        /// <summary>
        /// How long to sleep each frame.
        /// </summary>
        public Time FrameSleep { get; set; }

        /// <summary>
        /// Ticks count frames, not updates; the int FrameCount is widened to long.
        /// </summary>
        long ITickProvider.TickCount
        {
            get { return FrameCount; }
        }

        /// <summary>
        /// The number of frames that have passed since the controller started.
        /// </summary>
        public int FrameCount { get; private set; }

        /// <summary>
        /// The number of updates that have passed since the controller started.
        /// </summary>
        public int UpdateCount { get; private set; }

        /// <summary>
        /// The current FPS.
        /// </summary>
        public double Fps { get; private set; }

        /// <summary>
        /// The current delta time (units of updates), based on the UpdateInterval property.  This is the same as GetDeltaTime(UpdateInterval).
        /// </summary>
        public double DeltaTime
        {
            get { return GetDeltaTime(UpdateInterval); }
        }

        /// <summary>
        /// The current update's time.
        /// </summary>
        public Time UpdateTime { get; private set; }

        /// <summary>
        /// The next update's time.  Equal to UpdateTime + UpdateInterval.
        /// </summary>
        public Time NextUpdateTime
        {
            get { return UpdateTime + UpdateInterval; }
        }

        /// <summary>
        /// How long it must take to update before it resets update timing.
        /// </summary>
        public Time UpdateResetThreshold { get; set; }
        #endregion

        /// <summary>
        /// True if the controller is exitting; otherwise, false.
        /// </summary>
        public bool IsExitting { get; private set; }

        /// <summary>
        /// True if the controller is paused; otherwise, false.
        /// </summary>
        public bool Paused { get; private set; }

        #region Objects
        private Window p_window;

        /// <summary>
        /// Gets or sets the window that the controller uses.
        /// </summary>
        public Window Window
        {
            get { return p_window; }
            // The new window is subscribed before the old one is unsubscribed. Removing a delegate
            // removes only one matching entry, so assigning the same window again leaves exactly
            // one subscription per event. Minimizing and deactivation both count as losing focus;
            // restoring and activation both count as gaining it.
            set
            {
                if (value != null)
                {
                    value.Minimized += new EventHandler<EventArgs>(OnWindowLostFocus);
                    value.Restored += new EventHandler<EventArgs>(OnWindowGainedFocus);
                    value.Closing += new EventHandler<CancelEventArgs>(OnRequestExit);
                    value.Closed += new EventHandler<EventArgs>(OnExit);
                    value.Activated += new EventHandler<EventArgs>(OnWindowGainedFocus);
                    value.Deactivated += new EventHandler<EventArgs>(OnWindowLostFocus);
                }
                if (p_window != null)
                {
                    p_window.Minimized -= new EventHandler<EventArgs>(OnWindowLostFocus);
                    p_window.Restored -= new EventHandler<EventArgs>(OnWindowGainedFocus);
                    p_window.Closing -= new EventHandler<CancelEventArgs>(OnRequestExit);
                    p_window.Closed -= new EventHandler<EventArgs>(OnExit);
                    p_window.Activated -= new EventHandler<EventArgs>(OnWindowGainedFocus);
                    p_window.Deactivated -= new EventHandler<EventArgs>(OnWindowLostFocus);
                }
                p_window = value;
            }
        }

        /// <summary>
        /// Gets or sets the display that the controller uses.
        /// </summary>
        public Display Display { get; set; }

        /// <summary>
        /// Gets or sets the sound manager that the controller uses.
        /// </summary>
        public Squawker Squawker { get; set; }

        /// <summary>
        /// Gets or sets the mouse that the controller uses.
        /// </summary>
        public Mouse Mouse { get; set; }

        /// <summary>
        /// Gets or sets the keyboard that the controller uses.
        /// </summary>
        public Keyboard Keyboard { get; set; }

        /// <summary>
        /// Gets or sets the touch surface that the controller uses.
        /// </summary>
        public TouchSurface TouchSurface { get; set; }

        /// <summary>
        /// Gets or sets the clock that the controller uses.
        /// </summary>
        public Clock Clock { get; set; }

        /// <summary>
        /// Gets or sets the messenger that the controller uses.
        /// </summary>
        public Messenger Messenger { get; set; }

        /// <summary>
        /// Gets or sets the cursor that the controller uses.
        /// </summary>
        public CursorManager CursorManager { get; set; }

        /// <summary>
        /// Gets or sets the debug font that the controller uses.
        /// </summary>
        public FontRenderer DebugFont { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the Controller class without any true objects.
        /// </summary>
        /// <param name="window">A window for the controller to use.</param>
        /// <param name="display">A display for the controller to use.</param>
        /// <param name="squawker">A sound manager for the controller to use.</param>
        /// <param name="mouse">A mouse for the controller to use.</param>
        /// <param name="keyboard">A keyboard for the controller to use.</param>
        /// <param name="touchSurface">A touch surface for the controller to use.</param>
        /// <param name="clock">A clock for the controller to use.</param>
        /// <param name="messenger">A messenger for the controller to use.</param>
        /// <param name="cursorManager">A cursor manager for the controller to use.</param>
        /// <param name="defaultCursor">The default cursor for the controller to start with.</param>
        /// <param name="debugMode">How to display debug information.</param>
        /// <param name="debugFont">A font to use for debug.</param>
        /// <param name="fixedRateUpdate">True to do fixed rate updates; false to use variable time steps.</param>
        /// <param name="updateInterval">The update interval when using fixed rate updates.</param>
        /// <param name="syncDrawToUpdate">True to require draws to coincide with updates.</param>
        /// <param name="updateResetThreshold">How long to allow real time to diverge from game time before resetting game time to real time.</param>
        /// <param name="autoPause">True to pause when the window loses focus; false to ignore the window's focus state.</param>
        public Controller(Window window = null, Display display = null, Squawker squawker = null, Mouse mouse = null, Keyboard keyboard = null, TouchSurface touchSurface = null, Clock clock = null, Messenger messenger = null, CursorManager cursorManager = null, Cursor defaultCursor = null, DebugMode debugMode = DebugMode.None, FontRenderer debugFont = null, bool fixedRateUpdate = true, Time? updateInterval = null, bool syncDrawToUpdate = true, Time? updateResetThreshold = null, bool autoPause = false)
        {
            Window = window;
            Display = display;
            Squawker = squawker;
            Mouse = mouse;
            Keyboard = keyboard;
            TouchSurface = touchSurface;
            Clock = clock;
            Messenger = messenger;
            CursorManager = cursorManager;
            DebugFont = debugFont;

            DefaultCursor = defaultCursor;
            DebugMode = debugMode;
            FixedRateUpdate = fixedRateUpdate;
            UpdateInterval = updateInterval ?? new Time(1.0 / 60);
            SyncDrawToUpdate = syncDrawToUpdate;
            // With both defaults, game time may fall 60 update intervals behind the clock before
            // catch-up stops and jumps ahead.
            UpdateResetThreshold = updateResetThreshold ?? new Time(1.0);
            AutoPause = autoPause;
        }
        #endregion

        /// <summary>
        /// Gets an iterator that performs the controller's main loop, starting where the current update is.
        /// </summary>
        /// <returns>An iterator that performs the controller's main loop.</returns>
        public IEnumerable<ApplicationMainIterationResult> GetRunIterator()
        {
            // make sure there's a state
            if (_stateStack.Count == 0)
                throw new InvalidOperationException("No state was specified.");

            // prepare
            _stateChanged = true;
            // Because this is an iterator method, the empty-stack check above and this setup run
            // on the first MoveNext, not when GetRunIterator is called. Forcing _stateChanged
            // makes the first frame activate the top states and build the merged stack.
            Paused = false;
            IState curState = null;
            IState curDevState = null;
            FrameCount = 0;
            Time fpsCount = Time.Zero;
            int numFrames = 0;
            Time lastFpsUpdate = Time.Zero;
            Time nextFpsUpdate = Time.Zero;
            // UpdateTime starts at zero even if the clock is far along. Example: with the clock at
            // 5.0 and a threshold of 1.0, the first frame does one update, then UpdateTime (about
            // 0.017) is at or below 4.0, so it jumps to 5.0.
            UpdateTime = Time.Zero;
            _frameTime = Time.Zero;

            // The loop ends when Exit is called or the last normal state is popped.
            while (!IsExitting && _stateStack.Count > 0)
            {
                // This is reduced by any time slept while waiting for a synced update below, so
                // the caller sleeps only the remainder.
                Time sleepTime = FrameSleep;

                #region State Changed
                if (_stateChanged)
                {
                    // switch up states if there's a difference
                    IState newState = _stateStack.Peek();
                    // Only the top of each stack is activated or deactivated, and only when it
                    // differs from last frame's top. A state pushed and popped between two frames
                    // gets Pushed and Popped but never Activated.
                    if (newState != curState)
                    {
                        if (curState != null)
                            curState.Deactivated(this);
                        newState.Activated(this);
                        curState = newState;
                    }

                    // The dev stack may be empty; then the previous dev top is deactivated and
                    // none is activated.
                    IState newDevState = (_devStateStack.Count > 0 ? _devStateStack.Peek() : null);
                    if (newDevState != curDevState)
                    {
                        if (curDevState != null)
                            curDevState.Deactivated(this);
                        if (newDevState != null)
                            newDevState.Activated(this);
                        curDevState = newDevState;
                    }

                    // build a new version of the state stack when the state changes
                    var stateStack = new Stack<IState>(_stateStack.Count + _devStateStack.Count);
                    // Stack enumerates top first, so each push loop reverses order and copying
                    // into a new Stack reverses it again. Example: with normal S1 (bottom) and S2
                    // and dev D1 and D2 (top), the temporary stack reads S1, S2, D1, D2 from the
                    // top, and _curStateStack reads D2, D1, S2, S1.
                    foreach (IState state in _devStateStack)
                        stateStack.Push(state);
                    foreach (IState state in _stateStack)
                        stateStack.Push(state);
                    _curStateStack = new Stack<IState>(stateStack);

                    // it's now unchanged
                    _stateChanged = false;
                }
                #endregion

                #region GC
                // This runs after the snapshot above has been rebuilt, so the snapshot no longer
                // holds the cleared states.
                if (_doGC)
                {
                    GC.Collect();
                    _doGC = false;
                }
                #endregion

                #region Polling
                // The Clock is polled first so that Clock.Time below reflects this frame.
                if (Clock != null) Clock.Poll();
                if (Mouse != null) Mouse.Poll();
                if (Keyboard != null) Keyboard.Poll();
                if (TouchSurface != null) TouchSurface.Poll();
                #endregion

                #region FPS & Frame Time
                // compute FPS
                Time curFrameTime;
                if (Clock != null)
                {
                    curFrameTime = Clock.Time;

                    // A clock reading earlier than the previous one is taken as a reset: the FPS
                    // counters restart, and _frameTime keeps its last value for this frame.
                    if (lastFpsUpdate > curFrameTime)
                    {   // if the last update is more than the current frame's time, it indicates that the time progression has been reset
                        lastFpsUpdate = Time.Zero;
                        numFrames = 0;
                        fpsCount = Time.Zero;
                        nextFpsUpdate = Time.Zero;
                    }
                    else
                    {
                        // On the first timed frame lastFpsUpdate is zero, so _frameTime is the
                        // whole clock reading.
                        _frameTime = curFrameTime - lastFpsUpdate;
                        lastFpsUpdate = curFrameTime;
                        fpsCount += _frameTime;   // add up time
                        ++numFrames;
                        // Fps is recomputed once the clock passes one second beyond the last
                        // recompute, averaging over the frames since then. Example: 90 frames
                        // summing to 1.5 seconds give 60.
                        if (curFrameTime > nextFpsUpdate + Time.FromSeconds(1))
                        {
                            Fps = numFrames / fpsCount.Seconds;
                            fpsCount = Time.Zero;
                            numFrames = 0;
                            nextFpsUpdate = curFrameTime;
                        }
                    }
                }
                #endregion

                #region Begin Frame And Misc.
                if (Display != null)
                    Display.BeginFrame();

                if (Squawker != null)
                    Squawker.HandleEvents();

                if (Messenger != null)
                    Messenger.ReceiveMessages();

                if (CursorManager != null)
                {
                    // A CursorManager requires a Mouse, since the mouse location is read here
                    // without a check. DefaultCursor is reapplied every frame, so a cursor set
                    // directly on the CursorManager lasts only one frame unless DefaultCursor is
                    // null.
                    CursorManager.Location = Mouse.Location;
                    if (DefaultCursor != null)
                        CursorManager.Cursor = DefaultCursor;
                }
                #endregion

                #region Input System
                // Input runs before any update or synced draw in the frame.
                InvokeInputStarting();
                CallInput();
                InvokeInputEnded();
                #endregion

                #region Non-Updated Drawing
                // The loop needs a Display, because CanRender is read here without a null check.
                // Without SyncDrawToUpdate the frame draws once, before this frame's updates, so
                // it shows the result of earlier updates.
                if (Display.CanRender && !SyncDrawToUpdate)
                {
                    InvokeDrawStarting();
                    CallDraw();
                    InvokeDrawEnded();
                    DrawDebugText();
                    if (CursorManager != null)
                        CursorManager.Draw(Display);
                }
                #endregion

                #region Update & Updated Drawing
                // A negative UpdateInterval turns updates off entirely; only the synced draw at
                // the end of this section still runs.
                if (UpdateInterval >= Time.Zero)
                {
                    // The fixed-rate path needs a Clock. Without one, or with FixedRateUpdate
                    // false, the variable path below runs exactly one update per frame.
                    if (Clock != null && FixedRateUpdate)
                    {   // update on a fixed interval
                        // make amount of pauses equal to the number of updates needed
                        Time curTime = Clock.Time;   // get another time, since various updates and handling of events and stuff hopefully has taken some time
                        // With synced drawing the frame sleeps until the next update is due, so
                        // every frame updates and draws. Example: with UpdateTime 1.000, interval
                        // 0.016 and clock 1.010, it sleeps 0.006, then re-polls the Clock and
                        // loops if the time has still not been reached.
                        if (SyncDrawToUpdate)
                        {
                            while (UpdateTime + UpdateInterval > curTime)
                            {
                                Time sleepFor = UpdateTime + UpdateInterval - curTime;
                                System.Threading.Thread.Sleep((TimeSpan)sleepFor);
                                sleepTime -= sleepFor;
                                Clock.Poll();
                                curTime = Clock.Time;
                            }
                        }

                        // perform the amount of required updates
                        if (UpdateTime + UpdateInterval <= curTime)
                        {
                            // UpdateTime advances by whole intervals rather than jumping to the
                            // clock, so the long-run update rate matches UpdateInterval.
                            UpdateTime += UpdateInterval;
                            InvokeUpdateStarting();
                            CallUpdate();
                            InvokeUpdateEnded();
                            ++UpdateCount;

                            // Only the first update of the frame is drawn; the catch-up updates
                            // below are not.
                            if (Display.CanRender && SyncDrawToUpdate)
                            {
                                InvokeDrawStarting();
                                CallDraw();
                                InvokeDrawEnded();
                                DrawDebugText();
                                if (CursorManager != null)
                                    CursorManager.Draw(Display);
                            }

                            // Catch-up runs further updates for intervals that have already
                            // passed, polling input devices but not the Clock, so curTime is fixed
                            // for the whole loop. It stops at a state push or pop, so that a new
                            // top is activated and the merged stack rebuilt before that state
                            // updates.
                            while (!IsExitting && _stateStack.Count > 0 && !_stateChanged && UpdateTime + UpdateInterval <= curTime)
                            {   // if there's more time to update to over the current game time, we have to do these update immediately
                                // If game time lags curTime by UpdateResetThreshold or more, the
                                // remaining updates are dropped. Example: with threshold 1.0,
                                // curTime 10.0 and UpdateTime 8.9, it jumps to 10.0 and the next
                                // update waits a full interval.
                                if (UpdateTime <= curTime - UpdateResetThreshold)
                                {   // if game time's diverged from real time by too much, reset it
                                    UpdateTime = curTime;
                                    break;
                                }

                                // poll input
                                if (Keyboard != null) Keyboard.Poll();
                                if (Mouse != null) Mouse.Poll();
                                if (TouchSurface != null) TouchSurface.Poll();

                                // input system
                                InvokeInputStarting();
                                CallInput();
                                InvokeInputEnded();

                                // update       
                                UpdateTime += UpdateInterval;
                                InvokeUpdateStarting();
                                CallUpdate();
                                InvokeUpdateEnded();
                                ++UpdateCount;
                            }
                        }
                    }
                    else   // updates occur potentially on the same frame
                    {   // call update directly
                        // UpdateTime follows the clock directly here; without a Clock it keeps its
                        // last value.
                        if (Clock != null)
                            UpdateTime = Clock.Time;
                        InvokeUpdateStarting();
                        CallUpdate();
                        InvokeUpdateEnded();
                        ++UpdateCount;

                        // if we're using pages as opposed to a fixed rate, draw right on the same frame after updating
                        if (Display.CanRender && SyncDrawToUpdate)
                        {
                            InvokeDrawStarting();
                            CallDraw();
                            InvokeDrawEnded();
                            DrawDebugText();
                            if (CursorManager != null)
                                CursorManager.Draw(Display);
                        }
                    }
                }
                else if (Display.CanRender && SyncDrawToUpdate)   // don't ever update
                {   // but draw anyway
                    InvokeDrawStarting();
                    CallDraw();
                    InvokeDrawEnded();
                    DrawDebugText();
                    if (CursorManager != null)
                        CursorManager.Draw(Display);
                }
                #endregion

                #region End Frame And Misc.
                // Outgoing messages are sent after all of the frame's updates and before EndFrame.
                if (Messenger != null)
                    Messenger.SendMessages();

                if (Display != null)
                    Display.EndFrame();

                // increased frame counter
                ++FrameCount;

                // The loop does not sleep for FrameSleep itself; it hands the remaining time to
                // the caller with each result.
                yield return new ApplicationMainIterationResult(sleepTime);
                #endregion

                // While paused, nothing is polled, updated or drawn; each step only asks for a 0.1
                // wait. The wait ends when focus returns with AutoPause on, when Exit is called,
                // or when the last state is popped.
                while (Paused && !IsExitting && _stateStack.Count > 0)
                    yield return new ApplicationMainIterationResult(new Time(0.1));
            }

            // deactivate states
            if (_stateStack.Count > 0)
            {
                // Only the top of each stack gets Deactivated; the clears then call Popped on
                // every state, top first.
                _stateStack.Peek().Deactivated(this);
                ClearStates();
            }
            if (_devStateStack.Count > 0)
            {
                _devStateStack.Peek().Deactivated(this);
                ClearDevStates();
            }
        }

        /// <summary>
        /// Gets an iterator that performs the controller's main loop with a given state added to the stack.
        /// </summary>
        /// <param name="state">The state to use for the iterator.</param>
        /// <returns>An iterator that performs the controller's main loop.</returns>
        public IEnumerable<ApplicationMainIterationResult> GetRunIterator(IState state)
        {
            // SetState runs at once, when this method is called, while the loop starts only on
            // enumeration.
            SetState(state);
            return GetRunIterator();
        }

        /// <summary>
        /// Sets the current state, clearing all previous states.
        /// </summary>
        /// <param name="state">The state to use.</param>
        public void SetState(IState state)
        {
            // Old states receive Popped before the new one receives Pushed.
            ClearStates();
            PushState(state);
        }

        /// <summary>
        /// Pops the current state if there is one.  Then pushes the given state.
        /// </summary>
        /// <param name="state">The state to use.</param>
        public void SwitchState(IState state)
        {
            // On an empty stack the pop is skipped and the state is simply pushed.
            if (StateCount > 0)
                PopState();
            PushState(state);
        }

        /// <summary>
        /// Pushes a state onto the controller's state stack.
        /// </summary>
        /// <param name="state">The state to push.</param>
        public void PushState(IState state)
        {
            // The state is already on the stack when Pushed runs, so PeekState and ContainsState
            // see it. Activation waits for the start of the next frame.
            _stateStack.Push(state);
            state.Pushed(this);
            _stateChanged = true;
        }

        /// <summary>
        /// Pops a state from the controller's state stack.
        /// </summary>
        /// <returns>The state that was popped off the stack.</returns>
        public IState PopState()
        {
            // Throws InvalidOperationException on an empty stack. The state is already off the
            // stack when Popped runs.
            IState state = _stateStack.Pop();
            _stateChanged = true;
            state.Popped(this);
            return state;
        }

        /// <summary>
        /// Returns the state from the top of the controller's state stack.
        /// </summary>
        /// <returns>The topmost state.</returns>
        public IState PeekState()
        {
            // Throws InvalidOperationException on an empty stack.
            return _stateStack.Peek();
        }

        /// <summary>
        /// Pops all states.
        /// </summary>
        public void ClearStates()
        {
            while (StateCount > 0)
                PopState();
            // Requests a collection at the next frame's start, even when the stack was already
            // empty.
            _doGC = true;
        }

        /// <summary>
        /// Determines if the given state is in the state stack.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>True if the state exists in the stack; otherwise, false.</returns>
        public bool ContainsState(IState state)
        {
            // Uses the default equality comparer, which is reference equality unless the state
            // type overrides Equals.
            return _stateStack.Contains(state);
        }

        /// <summary>
        /// Sets the current dev state, clearing all previous dev states.
        /// </summary>
        /// <param name="state">The dev state to use.</param>
        public void SetDevState(IState state)
        {
            ClearDevStates();
            PushDevState(state);
        }

        /// <summary>
        /// Pops the current dev state if there is one.  Then pushes the given dev state.
        /// </summary>
        /// <param name="state">The state to use.</param>
        public void SwitchDevState(IState state)
        {
            if (DevStateCount > 0)
                PopDevState();
            PushDevState(state);
        }

        /// <summary>
        /// Pushes a dev state onto the controller's dev state stack.
        /// </summary>
        /// <param name="state">The dev state to push.</param>
        public void PushDevState(IState state)
        {
            // The same rules as PushState apply, with activation deferred to the next frame.
            _devStateStack.Push(state);
            state.Pushed(this);
            _stateChanged = true;
        }

        /// <summary>
        /// Pops a dev state from the controller's dev state stack.
        /// </summary>
        /// <returns>The dev state that was popped off the stack.</returns>
        public IState PopDevState()
        {
            // Throws InvalidOperationException on an empty dev stack; Popped runs after removal.
            IState state = _devStateStack.Pop();
            _stateChanged = true;
            state.Popped(this);
            return state;
        }

        /// <summary>
        /// Returns the dev state from the top of the controller's state stack.
        /// </summary>
        /// <returns>The topmost state.</returns>
        public IState PeekDevState()
        {
            // Throws InvalidOperationException on an empty dev stack.
            return _devStateStack.Peek();
        }

        /// <summary>
        /// Pops all dev states.
        /// </summary>
        public void ClearDevStates()
        {
            while (DevStateCount > 0)
                PopDevState();
            _doGC = true;
        }

        /// <summary>
        /// Determines if the given dev state is in the state stack.
        /// </summary>
        /// <param name="state">The dev state.</param>
        /// <returns>True if the state exists in the stack; otherwise, false.</returns>
        public bool ContainsDevState(IState state)
        {
            return _devStateStack.Contains(state);
        }

        /// <summary>
        /// Notifies the controller to exit after completing the current frame.
        /// </summary>
        public void Exit()
        {
            // Clearing Paused ends the paused wait. The rest of the current frame still runs, and
            // states are deactivated and cleared after the loop.
            IsExitting = true;
            Paused = false;
        }

        /// <summary>
        /// Calculates the amount of frame time per update interval.
        /// </summary>
        /// <param name="interval">The update interval to use.</param>
        /// <returns>The amount of frame time per update interval.</returns>
        public double GetDeltaTime(Time interval)   // returns how many updates elapse during this frame
        {   // amount of updates that elapse during this frame
            // This is frame time measured in updates. Example: a frame of 1/30 with an interval of
            // 1/60 gives 2.0. It is zero until the first timed frame.
            return _frameTime / interval;
        }

        /// <summary>
        /// Requires a Clock. Moving game time to now makes the fixed-rate path skip updates for
        /// time already passed, so the next update comes one UpdateInterval later.
        /// </summary>
        public void ResetUpdateTiming()
        {
            Clock.Poll();
            UpdateTime = Clock.Time;
        }

        /// <summary>
        /// Walks the merged stack from the top. Each state receives a callback that runs the next
        /// lower state, so a state that never calls it hides every state below; below the bottom
        /// state the callback does nothing. Popping before the call and pushing after restores the
        /// snapshot for the next walk.
        /// </summary>
        private void CallInput()
        {
            if (_curStateStack.Count > 0)
            {
                IState state = _curStateStack.Pop();
                state.Input(this, CallInput);
                _curStateStack.Push(state);
            }
        }
        private void CallDraw()
        {
            if (_curStateStack.Count > 0)
            {
                IState state = _curStateStack.Pop();
                state.Draw(this, CallDraw);
                _curStateStack.Push(state);
            }
        }
        private void CallUpdate()
        {
            if (_curStateStack.Count > 0)
            {
                IState state = _curStateStack.Pop();
                state.Update(this, CallUpdate);
                _curStateStack.Push(state);
            }
        }
        /// <summary>
        /// Returns null below the bottom state; DebugMode.Full substitutes an empty string.
        /// </summary>
        private string CallGetDebugText()
        {
            if (_curStateStack.Count > 0)
            {
                IState state = _curStateStack.Pop();
                string result = state.GetDebugText(this, CallGetDebugText);
                _curStateStack.Push(state);
                return result;
            }
            return null;
        }

        private void DrawDebugText()
        {
            // Any debug mode other than None needs a DebugFont; this is checked on every draw of
            // debug text.
            if (DebugMode != DebugMode.None && DebugFont == null)
                throw new InvalidOperationException("Unable to draw debug text since no debug font was specified when the controller was created.");
            switch (DebugMode)
            {
                case DebugMode.FpsInCorner:
                    // The parenthesized value is milliseconds per frame. Example: Fps 60 gives
                    // 16.67.
                    DebugFont.DrawText(Display, "FPS: " + Fps.ToString("N") + " (" + (1000.0 / Fps).ToString("N") + " ms)",
                        (Vector)new Point(0, 0), 1.0, 1.0, 0, new IntColor(255, 255, 255), new IntColor(96, 0, 0, 0), false, false, true);
                    break;
                case DebugMode.FpsFollowsCursor:
                    if (Mouse == null)
                        throw new InvalidOperationException("Unable to let debug text follow the cursor since no Mouse object was specified when the controller was created.");
                    // The text is offset by the cursor's size, or by 32 on each axis without a
                    // cursor, so it is not drawn under the pointer.
                    Point textLoc = Mouse.Location;
                    if (CursorManager != null && CursorManager.Cursor != null)
                    {
                        textLoc.X += (int)CursorManager.Cursor.Size.X;
                        textLoc.Y += (int)CursorManager.Cursor.Size.Y;
                    }
                    else
                    {
                        textLoc.X += 32;
                        textLoc.Y += 32;
                    }
                    DebugFont.DrawText(Display, Fps.ToString("N"),
                        (Vector)textLoc, 1.0, 1.0, 0, new IntColor(255, 255, 255), new IntColor(96, 0, 0, 0), false, false, true);
                    break;
                case DebugMode.Full:
                    var debugText = new StringBuilder("");
                    debugText.Append("Controller\n");
                    // The Fps line appears only with a Clock, since Fps is measured only with one.
                    if (Clock != null)
                        debugText.Append("  fps: " + Fps.ToString("N") + " (" + (1000.0 / Fps).ToString("N") + " ms)\n");
                    debugText.Append("  frame count: " + FrameCount + "\n");
                    debugText.Append("  update count: " + UpdateCount + "\n");
                    // These are the collection counts for generations 0, 1 and 2.
                    debugText.Append("  GC count: " + GC.CollectionCount(0) + "/" + GC.CollectionCount(1) + "/" + GC.CollectionCount(2) + "\n");
                    if (Window != null)
                        debugText.Append(Window.GetDebugText());
                    if (Display != null)
                        debugText.Append(Display.GetDebugText());
                    if (Squawker != null)
                        debugText.Append(Squawker.GetDebugText());
                    if (Messenger != null)
                        debugText.Append(Messenger.GetDebugText());
                    if (Mouse != null)
                        debugText.Append(Mouse.GetDebugText());
                    if (Keyboard != null)
                        debugText.Append(Keyboard.GetDebugText());
                    if (TouchSurface != null)
                        debugText.Append(TouchSurface.GetDebugText());
                    if (Clock != null)
                        debugText.Append(Clock.GetDebugText());
                    // The states' text comes before text from RetrievingDebugText subscribers.
                    debugText.Append(CallGetDebugText() ?? "");
                    debugText.Append(InvokeRetrievingDebugText());
                    DebugFont.DrawText(Display, debugText.ToString(),
                        (Vector)new Point(0, 0), 1.0, 1.0, 0, new IntColor(255, 255, 255), new IntColor(96, 0, 0, 0), false, false, true);
                    break;
            }
        }

        #region Event Handlers
        private void OnRequestExit(object sender, CancelEventArgs e)
        {
            // Once exiting, or with no state left, the close goes ahead without asking.
            if (IsExitting)
            {
                e.Cancel = false;
                return;
            }
            if (_stateStack.Count == 0)
            {
                e.Cancel = false;
                return;
            }

            // ask all states what they think about exitting

            bool cancel = false;
            // Only ExitRequested subscribers decide, and their answer replaces any Cancel value
            // set by earlier Closing handlers.
            InvokeExitRequested(ref cancel);
            e.Cancel = cancel;
        }
        private void OnExit(object sender, EventArgs e)
        {
            // The window has closed, so the loop ends after its current frame.
            Exit();
        }

        private void OnWindowLostFocus(object sender, EventArgs e)
        {
            // Focus changes pause or resume only with AutoPause on; with it off, Paused is left as
            // it is.
            if (AutoPause)
                Paused = true;
        }
        private void OnWindowGainedFocus(object sender, EventArgs e)
        {
            if (AutoPause)
                Paused = false;
        }
        #endregion

        #region Invokables
        private string InvokeRetrievingDebugText()
        {
            if (RetrievingDebugText != null)
            {
                // One args object collects text from every subscriber in subscription order. With
                // no subscriber the result is empty.
                var e = new DebugTextEventArgs();
                RetrievingDebugText(this, e);
                return e.GetDebugText();
            }
            return "";
        }
        private void InvokeUpdateStarting()
        {
            if (UpdateStarting != null)
                UpdateStarting(this, EventArgs.Empty);
        }
        private void InvokeUpdateEnded()
        {
            if (UpdateEnded != null)
                UpdateEnded(this, EventArgs.Empty);
        }
        private void InvokeInputStarting()
        {
            if (InputStarting != null)
                InputStarting(this, EventArgs.Empty);
        }
        private void InvokeInputEnded()
        {
            if (InputEnded != null)
                InputEnded(this, EventArgs.Empty);
        }
        private void InvokeDrawStarting()
        {
            if (DrawStarting != null)
                DrawStarting(this, EventArgs.Empty);
        }
        private void InvokeDrawEnded()
        {
            if (DrawEnded != null)
                DrawEnded(this, EventArgs.Empty);
        }
        private void InvokeExitRequested(ref bool cancel)
        {
            // All subscribers share one args object, so a later handler can overturn an earlier
            // one's Cancel. With no subscriber, Cancel stays false.
            var e = new CancelEventArgs();
            if (ExitRequested != null)
                ExitRequested(this, e);
            cancel = e.Cancel;
        }
        #endregion
    }
}
