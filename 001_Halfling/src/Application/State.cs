namespace Halfling.Application
{
    /// <summary>
    /// Base class for states.
    /// </summary>
    public class State : IState
    {
        #region Methods

        /// <summary>
        /// Gets debug text.
        /// </summary>
        /// <returns>Debug text to display.</returns>
        string IState.GetDebugText(Controller con, DebugTextInvoker getParentDebugText)
        {
            // Each IState member is implemented explicitly and forwards to a protected virtual, so
            // subclasses override those and callers reach them only through IState. By default
            // this returns null, which the Controller treats as no text.
            return GetDebugText(con, getParentDebugText);
        }

        /// <summary>
        /// Gets called when this stream is added to the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        void IState.Pushed(Controller con)
        {
            // Runs as soon as the state is added. Activated follows only at the start of a later
            // frame, and only if the state is then on top.
            Pushed(con);
        }
        
        /// <summary>
        /// Gets called when this state is removed from the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        void IState.Popped(Controller con)
        {
            // Runs after removal. While the loop runs and another state remains, a popped top
            // state also gets Deactivated at the next frame's start, after Popped.
            Popped(con);
        }
        
        /// <summary>
        /// Gets called when this state is brought to the top of the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        void IState.Activated(Controller con)
        {
            // Called only for the top of a stack, and only when the top differs from the previous
            // frame's top.
            Activated(con);
        }

        /// <summary>
        /// Gets called when this state is no longer at the top of the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        void IState.Deactivated(Controller con)
        {
            // Also called for the top state when the loop ends.
            Deactivated(con);
        }
        
        /// <summary>
        /// Gets called when this state is running and the controller is handling input.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="inputParent">A callback for transparent states to invoke the next lowest Input method.</param>
        void IState.Input(Controller con, StateMethodInvoker inputParent)
        {
            // By default input is neither handled nor passed to inputParent, so every state
            // beneath is cut off from input.
            Input(con, inputParent);
        }

        /// <summary>
        /// Gets called when this state is running and the controller is handling draws.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="drawParent">A callback for transparent states to invoke the next lowest Draw method.</param>
        void IState.Draw(Controller con, StateMethodInvoker drawParent)
        {
            // By default drawing stops here; overriders that want lower states drawn should call
            // drawParent before their own drawing.
            Draw(con, drawParent);
        }

        /// <summary>
        /// Gets called when this state is running and the controller is handling updates.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="updateParent">A callback for transparent states to invoke the next lowest update method.</param>
        void IState.Update(Controller con, StateMethodInvoker updateParent)
        {
            // By default updates stop here as well, so lower states are frozen while this state is
            // above them.
            Update(con, updateParent);
        }

        /// <summary>
        /// Gets called when this stream is added to the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        protected virtual void Pushed(Controller con) { }
        
        /// <summary>
        /// Gets called when this state is removed from the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        protected virtual void Popped(Controller con) { }
        
        /// <summary>
        /// Gets called when this state is brought to the top of the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        protected virtual void Activated(Controller con) { }

        /// <summary>
        /// Gets called when this state is no longer at the top of the stack.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        protected virtual void Deactivated(Controller con) { }
        
        /// <summary>
        /// Gets called when this state is running and the controller is handling input.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="inputParent">A callback for transparent states to invoke the next lowest Input method.</param>
        protected virtual void Input(Controller con, StateMethodInvoker inputParent) { }

        /// <summary>
        /// Gets called when this state is running and the controller is handling draws.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="drawParent">A callback for transparent states to invoke the next lowest Draw method.</param>
        protected virtual void Draw(Controller con, StateMethodInvoker drawParent) { }

        /// <summary>
        /// Gets called when this state is running and the controller is handling updates.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="updateParent">A callback for transparent states to invoke the next lowest update method.</param>
        protected virtual void Update(Controller con, StateMethodInvoker updateParent) { }

        /// <summary>
        /// Gets debug text.
        /// </summary>
        /// <param name="con">The controller that runs the state.</param>
        /// <param name="getParentDebugText">The next lowest state's GetDebugText method.</param>
        /// <returns>Debug text to display.</returns>
        protected virtual string GetDebugText(Controller con, DebugTextInvoker getParentDebugText) { return null; }

        #endregion Methods
    }
}
