namespace BelraLix
{
    /// <summary>
    /// The keys an editing surface handles, numbered as the native layers deliver them: 0 to 44,
    /// where 30 (<see cref="None"/>) is never delivered.
    /// </summary>
    public enum NativeKeyCode
    {
        A = 0, B = 1, C = 2, D = 3, E = 4, F = 5, G = 6, H = 7, J = 8, K = 9, L = 10, M = 11, N = 12, O = 13, P = 14,
        LeftArrow = 15, RightArrow = 16, UpArrow = 17, DownArrow = 18, Home = 19, End = 20, PageUp = 21, PageDown = 22,
        Backspace = 23, Delete = 24, Return = 25, KeypadEnter = 26, Tab = 27, Escape = 28, Insert = 29,
        None = 30,
        I = 31, U = 32, Backslash = 33,
        Q = 34, R = 35, S = 36, T = 37, V = 38, W = 39, X = 40, Y = 41, Z = 42,
        F10 = 43, ContextMenu = 44,
    }
}
