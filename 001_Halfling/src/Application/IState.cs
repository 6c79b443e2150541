namespace Halfling.Application
{
    /// <summary>
    /// A state that a Controller runs on its state stack.
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Called as soon as the state is added to a stack.
        /// </summary>
        void Pushed(Controller con);

        /// <summary>
        /// Called after the state has been removed from a stack.
        /// </summary>
        void Popped(Controller con);

        /// <summary>
        /// Called at the start of a frame when the state has become the top of its stack.
        /// </summary>
        void Activated(Controller con);

        /// <summary>
        /// Called when the state stops being the top of its stack.
        /// </summary>
        void Deactivated(Controller con);

        /// <summary>
        /// Handles input; calling inputParent passes input on to the next lower state.
        /// </summary>
        void Input(Controller con, StateMethodInvoker inputParent);

        /// <summary>
        /// Draws; calling drawParent draws the next lower state.
        /// </summary>
        void Draw(Controller con, StateMethodInvoker drawParent);

        /// <summary>
        /// Updates; calling updateParent updates the next lower state.
        /// </summary>
        void Update(Controller con, StateMethodInvoker updateParent);

        /// <summary>
        /// Returns debug text, or null for none; getParentDebugText gives the next lower state's
        /// text.
        /// </summary>
        string GetDebugText(Controller con, DebugTextInvoker getParentDebugText);
    }
}
