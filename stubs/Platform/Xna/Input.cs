// Stand-in for XNA's keyboard input (Microsoft.Xna.Framework.Input): the Keys enum with XNA's own
// numeric values (the app stores them), and a keyboard whose state the phone host feeds through
// Keyboard.SetKey; GetState gives a snapshot of it.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0,
        Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40,
        Select = 41, Print = 42, Execute = 43, PrintScreen = 44, Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1 = 49, D2 = 50, D3 = 51, D4 = 52, D5 = 53, D6 = 54, D7 = 55, D8 = 56, D9 = 57,
        A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76,
        M = 77, N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88,
        Y = 89, Z = 90,
        LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad4 = 100, NumPad5 = 101,
        NumPad6 = 102, NumPad7 = 103, NumPad8 = 104, NumPad9 = 105,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2 = 113, F3 = 114, F4 = 115, F5 = 116, F6 = 117, F7 = 118, F8 = 119, F9 = 120,
        F10 = 121, F11 = 122, F12 = 123,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190,
        OemQuestion = 191, OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221,
        OemQuotes = 222, OemBackslash = 226
    }

    /// <summary>A snapshot of the keys held when Keyboard.GetState was called.</summary>
    public struct KeyboardState
    {
        private readonly Keys[] _pressed;

        public KeyboardState(params Keys[] keys)
        {
            var list = new List<Keys>(keys ?? new Keys[0]);
            list.Sort();
            _pressed = list.ToArray();
        }

        public bool IsKeyDown(Keys key) { return _pressed != null && Array.IndexOf(_pressed, key) >= 0; }

        /// <summary>The held keys in ascending key-code order.</summary>
        public Keys[] GetPressedKeys() { return _pressed == null ? new Keys[0] : (Keys[])_pressed.Clone(); }
    }

    public static class Keyboard
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<Keys> _down = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            lock (_lock)
            {
                var keys = new Keys[_down.Count];
                _down.CopyTo(keys);
                return new KeyboardState(keys);
            }
        }

        /// <summary>Host side: holds (down = true) or lets go of a key. Safe from any thread.</summary>
        public static void SetKey(Keys key, bool down)
        {
            lock (_lock)
            {
                if (down) _down.Add(key);
                else _down.Remove(key);
            }
        }

        /// <summary>Host side: lets go of every key (a fresh start).</summary>
        public static void ReleaseAll()
        {
            lock (_lock) { _down.Clear(); }
        }
    }
}
