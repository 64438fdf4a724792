using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using vNESLight.Input.VirtualControls;

namespace vNESLight.Input
{
    /// <summary>
    /// Runs one on-screen controller layout: Update hit-tests the touches against the layout's
    /// hitboxes and presses or releases their key codes on the pad, Draw draws the buttons and the
    /// directional pad showing what is held.
    /// </summary>
    public class VirtualController
    {
        private readonly ContentManager _content;
        private readonly KbInputHandler _kb;
        private readonly SpriteBatch _spriteBatch;
        private Texture2D _buttonTexture;
        private Texture2D _padTexture;
        // one entry per layout button, true while a touch holds it
        private readonly bool[] _buttonPressed;

        public VirtualController(VirtualControllerData data, ContentManager content, KbInputHandler kb, SpriteBatch spriteBatch)
        {
            Data = data;
            _content = content;
            _kb = kb;
            _spriteBatch = spriteBatch;
            _buttonPressed = new bool[data.VirtualButtons == null ? 0 : data.VirtualButtons.Count];
        }

        /// <summary>The layout this controller runs.</summary>
        public VirtualControllerData Data { get; private set; }

        /// <summary>
        /// Loads the layout's button tileset and the pad's tileset.
        /// </summary>
        public void LoadContent()
        {
            if (!string.IsNullOrEmpty(Data.TileSet))
                _buttonTexture = _content.Load<Texture2D>(Data.TileSet);
            if (Data.VirtualDirectionalPad != null && !string.IsNullOrEmpty(Data.VirtualDirectionalPad.Tileset))
                _padTexture = _content.Load<Texture2D>(Data.VirtualDirectionalPad.Tileset);
        }

        /// <summary>
        /// Presses the key codes of every hitbox a touch falls in (both codes of a pad diagonal) and
        /// releases every other key code of the layout. A code pressed by any hitbox stays pressed,
        /// so overlapping areas that send the same code never release each other.
        /// </summary>
        public void Update()
        {
            TouchCollection touches = TouchPanel.GetState();
            var points = new List<Vector2>();
            foreach (TouchLocation touch in touches)
            {
                if (touch.State == TouchLocationState.Pressed || touch.State == TouchLocationState.Moved)
                    points.Add(touch.Position);
            }

            var pressed = new HashSet<int>();
            var layoutKeys = new HashSet<int>();

            if (Data.VirtualButtons != null)
            {
                for (int i = 0; i < Data.VirtualButtons.Count; i++)
                {
                    VirtualButtonDataHitBox hitBox = Data.VirtualButtons[i].HitBox;
                    _buttonPressed[i] = hitBox != null && IsTouched(hitBox, points);
                    if (hitBox == null) continue;
                    AddKeys(layoutKeys, hitBox);
                    if (_buttonPressed[i]) AddKeys(pressed, hitBox);
                }
            }

            VirtualDirectionalPad pad = Data.VirtualDirectionalPad;
            if (pad != null)
            {
                // The first touched direction, in list order, gives the tile shown.
                VirtualButtonDataHitBox shown = null;
                if (pad.HitBoxes != null)
                {
                    foreach (VirtualButtonDataHitBox hitBox in pad.HitBoxes)
                    {
                        AddKeys(layoutKeys, hitBox);
                        if (!IsTouched(hitBox, points)) continue;
                        AddKeys(pressed, hitBox);
                        if (shown == null) shown = hitBox;
                    }
                }
                pad.CurrentSource = shown != null ? shown.SourceRect : pad.DefaultSource;
            }

            foreach (int keyCode in layoutKeys)
            {
                if (pressed.Contains(keyCode)) _kb.KeyDown(keyCode);
                else _kb.KeyUp(keyCode);
            }
        }

        /// <summary>
        /// Draws the buttons (the pressed tile of a two-state button while held) and the pad (its
        /// current tile) with the layout's blend state, alpha blending when it has none.
        /// </summary>
        public void Draw()
        {
            _spriteBatch.Begin(SpriteSortMode.Deferred, Data.BlendState ?? BlendState.AlphaBlend);

            if (Data.VirtualButtons != null && _buttonTexture != null)
            {
                for (int i = 0; i < Data.VirtualButtons.Count; i++)
                {
                    VirtualButtonData button = Data.VirtualButtons[i];
                    Rectangle source = _buttonPressed[i] && button.TwoStates ? button.SourceRectPressed : button.SourceRect;
                    _spriteBatch.Draw(_buttonTexture, button.Position, source, Color.White);
                }
            }

            VirtualDirectionalPad pad = Data.VirtualDirectionalPad;
            if (pad != null && _padTexture != null)
            {
                _spriteBatch.Draw(_padTexture, pad.Position, pad.CurrentSource, Color.White);
            }

            _spriteBatch.End();
        }

        private static bool IsTouched(VirtualButtonDataHitBox hitBox, List<Vector2> points)
        {
            foreach (Vector2 point in points)
            {
                if (hitBox.Contains((int)point.X, (int)point.Y)) return true;
            }
            return false;
        }

        private static void AddKeys(HashSet<int> keys, VirtualButtonDataHitBox hitBox)
        {
            keys.Add(hitBox.KeyCode);
            if (hitBox.KeyCode2 != VirtualButtonDataHitBox.NoKey) keys.Add(hitBox.KeyCode2);
        }
    }
}
