namespace Halfling.Application
{
    /// <summary>
    /// State that allows update, draw, and input information through to lower states.
    /// </summary>
    public class TransparentState : State
    {
        /// <summary>
        /// Gets called when this state is running and the controller is handling input.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="inputParent">A callback for transparent states to invoke the next lowest Input method.</param>
        protected override void Input(Controller con, StateMethodInvoker inputParent)
        {
            // Hands input to the next lower state. An override keeps lower states receiving input
            // only if it still calls inputParent.
            inputParent();
        }

        /// <summary>
        /// Gets called when this state is running and the controller is handling draws.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="drawParent">A callback for transparent states to invoke the next lowest Draw method.</param>
        protected override void Draw(Controller con, StateMethodInvoker drawParent)
        {
            // Draws only what the lower states draw.
            drawParent();
        }
        
        /// <summary>
        /// Gets called when this state is running and the controller is handling updates.
        /// </summary>
        /// <param name="con">The controller running the state.</param>
        /// <param name="updateParent">A callback for transparent states to invoke the next lowest update method.</param>
        protected override void Update(Controller con, StateMethodInvoker updateParent)
        {
            // Lets lower states keep updating while this state is above them.
            updateParent();
        }

        /// <summary>
        /// Gets debug text by default from the next lowest state on the stack.
        /// </summary>
        /// <param name="con">The controller that runs the state.</param>
        /// <param name="getParentDebugText">The next lowest state's GetDebugText method.</param>
        /// <returns>The debug text for the next lowest state.</returns>
        protected override string GetDebugText(Controller con, DebugTextInvoker getParentDebugText)
        {
            // Passes through the next lower state's text, which is null below the bottom state.
            return getParentDebugText();
        }
    }
}
