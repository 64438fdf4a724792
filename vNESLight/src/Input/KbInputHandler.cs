using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace vNESLight.Input
{
    /// <summary>
    /// The eight buttons of a NES pad, in the order the pad reports them.
    /// </summary>
    public enum PadButton
    {
        A = 0,
        B = 1,
        Select = 2,
        Start = 3,
        Up = 4,
        Down = 5,
        Left = 6,
        Right = 7
    }

    /// <summary>
    /// The first pad of the emulator: maps key codes to the eight pad buttons. Two sources press
    /// buttons: the hardware keyboard, read by Update, and the on-screen controller, which sends
    /// KeyDown/KeyUp with the key codes of its hitboxes. A button is pressed while either source
    /// presses it. The core reads the pad through IsPressed or PadState.
    /// </summary>
    public class KbInputHandler
    {
        /// <summary>
        /// The keys the on-screen layouts send, in the order SetKeys takes: the arrows for Up, Down,
        /// Left, Right; X (right action button) A; Z (left action button) B; left Control (left menu
        /// button) Select; H (right menu button) Start.
        /// </summary>
        private static readonly Keys[] DefaultKeys =
        {
            Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.X, Keys.Z, Keys.LeftControl, Keys.H
        };

        /// <summary>The pad button each position of the SetKeys order stands for.</summary>
        private static readonly PadButton[] KeyOrder =
        {
            PadButton.Up, PadButton.Down, PadButton.Left, PadButton.Right,
            PadButton.A, PadButton.B, PadButton.Select, PadButton.Start
        };

        // key code of each pad button, indexed by PadButton
        private readonly int[] _map = new int[8];
        private readonly bool[] _keyboardPressed = new bool[8];
        private readonly HashSet<int> _virtualKeys = new HashSet<int>();

        public KbInputHandler()
        {
            SetKeys(DefaultKeys);
        }

        /// <summary>
        /// Takes the keys in the order Up, Down, Left, Right, A, B, Select, Start.
        /// </summary>
        public void SetKeys(Keys[] keys)
        {
            int[] codes = new int[KeyOrder.Length];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = (int)keys[i];
            }
            SetKeyCodes(codes);
        }

        private void SetKeyCodes(int[] codes)
        {
            for (int i = 0; i < KeyOrder.Length; i++)
            {
                _map[(int)KeyOrder[i]] = codes[i];
            }
            Array.Clear(_keyboardPressed, 0, _keyboardPressed.Length);
        }

        /// <summary>
        /// Reads the hardware keyboard and presses the buttons whose keys are held.
        /// </summary>
        public void Update()
        {
            KeyboardState state = Keyboard.GetState();
            for (int i = 0; i < _map.Length; i++)
            {
                _keyboardPressed[i] = state.IsKeyDown((Keys)_map[i]);
            }
        }

        /// <summary>The on-screen controller holds the key with this code.</summary>
        public void KeyDown(int keyCode)
        {
            _virtualKeys.Add(keyCode);
        }

        /// <summary>The on-screen controller lets go of the key with this code.</summary>
        public void KeyUp(int keyCode)
        {
            _virtualKeys.Remove(keyCode);
        }

        public bool IsPressed(PadButton button)
        {
            int index = (int)button;
            return _keyboardPressed[index] || _virtualKeys.Contains(_map[index]);
        }

        /// <summary>
        /// All eight buttons at once: bit n is set while the button numbered n (PadButton) is pressed.
        /// </summary>
        public byte PadState
        {
            get
            {
                int state = 0;
                for (int i = 0; i < _map.Length; i++)
                {
                    if (IsPressed((PadButton)i)) state |= 1 << i;
                }
                return (byte)state;
            }
        }
    }
}
