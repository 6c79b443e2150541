using System;
using Halfling.Application;
using Halfling.Input;

namespace Halfling.Developer
{
    /// <summary>
    /// A transparent developer state: Left Ctrl+Left Shift+D steps the controller's debug mode
    /// through None, FpsInCorner, FpsFollowsCursor and Full, while the states below keep running.
    /// </summary>
    public class DeveloperTools : TransparentState
    {
        private readonly Controller _controller;

        public DeveloperTools(Controller controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            _controller = controller;
        }

        protected override void Input(Controller con, StateMethodInvoker inputParent)
        {
            Keyboard kb = _controller.Keyboard;
            if (kb != null && kb.KeysWerePressed(Key.LControl, Key.LShift, Key.D))
                _controller.DebugMode = NextDebugMode(_controller.DebugMode);
            inputParent();
        }

        private static DebugMode NextDebugMode(DebugMode mode)
        {
            switch (mode)
            {
                case DebugMode.None: return DebugMode.FpsInCorner;
                case DebugMode.FpsInCorner: return DebugMode.FpsFollowsCursor;
                case DebugMode.FpsFollowsCursor: return DebugMode.Full;
                default: return DebugMode.None;
            }
        }
    }
}
