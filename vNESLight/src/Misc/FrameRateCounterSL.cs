using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace vNESLight.Misc
{
    /// <summary>
    /// The frames-per-second display of the game page. The page creates it with its content
    /// manager and, when the FPS setting is on, loads its font and sprite batch; it calls nothing
    /// else on it, so nothing is counted or drawn yet.
    /// </summary>
    public class FrameRateCounterSL
    {
        public const string FontAsset = "Fonts/DebugFont";

        private readonly ContentManager _content;
        private SpriteBatch _spriteBatch;
        private SpriteFont _font;

        public FrameRateCounterSL(ContentManager content)
        {
            _content = content;
        }

        /// <summary>Loads the debug font and keeps the sprite batch to draw with.</summary>
        public void LoadContent(SpriteBatch spriteBatch)
        {
            _spriteBatch = spriteBatch;
            _font = _content.Load<SpriteFont>(FontAsset);
        }
    }
}
