namespace Halfling.Input {
    /// <summary>
    /// A keyboard key. Num0 to Num9 are the digit keys above the letters; the keypad keys start
    /// with NumberPad. Left, Right, Up and Down are other names of the arrow keys.
    /// </summary>
    public enum Key {
        None = 0,

        A, B, C, D, E, F, G, H, I, J, K, L, M,
        N, O, P, Q, R, S, T, U, V, W, X, Y, Z,

        Num0, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,

        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,

        Escape, Tab, Return, Space, Backspace,
        Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        Left = LeftArrow, Right = RightArrow, Up = UpArrow, Down = DownArrow,

        Minus, Equals, LeftBracket, RightBracket, Backslash,
        Semicolon, Apostrophe, Grave, Comma, Period, Slash,

        LShift, RShift, LControl, RControl, LAlt, RAlt, LMeta, RMeta,
        CapsLock, NumLock, ScrollLock, PrintScreen, Pause,

        NumberPad0, NumberPad1, NumberPad2, NumberPad3, NumberPad4,
        NumberPad5, NumberPad6, NumberPad7, NumberPad8, NumberPad9,
        NumberPadPeriod, NumberPadDivide, NumberPadMultiply,
        NumberPadMinus, NumberPadPlus, NumberPadEnter,
    }
}
