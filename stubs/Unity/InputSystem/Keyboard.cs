// Stand-in for UnityEngine.InputSystem.Keyboard (Unity Input System package); written from Unity's documentation and this project's callers, not Unity's code.
// One keyboard is always present; the host presses and releases its keys through InputStandIn.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        static readonly Keyboard s_Current = new Keyboard();

        readonly KeyControl m_F2 = new KeyControl("f2");
        readonly KeyControl m_F3 = new KeyControl("f3");
        readonly KeyControl m_F4 = new KeyControl("f4");
        // The navigation keys focus navigation reads through the legacy Input, which reads this keyboard.
        readonly KeyControl m_Tab = new KeyControl("tab");
        readonly KeyControl m_LeftShift = new KeyControl("leftShift");
        readonly KeyControl m_Home = new KeyControl("home");
        readonly KeyControl m_End = new KeyControl("end");
        readonly KeyControl m_PageUp = new KeyControl("pageUp");
        readonly KeyControl m_PageDown = new KeyControl("pageDown");

        // The keys a text field reads through the legacy Input: editing, arrows, modifiers and letters.
        readonly KeyControl[] m_TextKeys = TextKeys();

        Keyboard()
        {
        }

        static KeyControl[] TextKeys()
        {
            var names = new System.Collections.Generic.List<string> { "backspace", "delete", "enter", "numpadEnter", "escape",
                "leftArrow", "rightArrow", "upArrow", "downArrow", "insert", "backslash", "f10", "contextMenu",
                "leftCtrl", "rightCtrl", "rightShift", "leftMeta", "rightMeta" };
            for (char c = 'a'; c <= 'z'; c++) names.Add(c.ToString());
            return names.ConvertAll(n => new KeyControl(n)).ToArray();
        }

        /// <summary>Each character typed, as the platform's text input delivers it (the host types through InputStandIn.TypeText).</summary>
        public event System.Action<char> onTextInput;

        internal void SendText(char character) => onTextInput?.Invoke(character);

        /// <summary>A key by control name, null when the stand-in has none.</summary>
        internal KeyControl FindKey(string name) => System.Array.Find(allKeys, k => k.m_Name == name);

        /// <summary>The keyboard last used or added; never null in the stand-in.</summary>
        public static Keyboard current => s_Current;

        public KeyControl f2Key => m_F2;
        public KeyControl f3Key => m_F3;
        public KeyControl f4Key => m_F4;
        public KeyControl tabKey => m_Tab;
        public KeyControl leftShiftKey => m_LeftShift;
        public KeyControl homeKey => m_Home;
        public KeyControl endKey => m_End;
        public KeyControl pageUpKey => m_PageUp;
        public KeyControl pageDownKey => m_PageDown;

        /// <summary>The stand-in's keys, by control name ("f2").</summary>
        internal KeyControl[] allKeys => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(new[] { m_F2, m_F3, m_F4, m_Tab, m_LeftShift, m_Home, m_End, m_PageUp, m_PageDown }, m_TextKeys));
    }
}
