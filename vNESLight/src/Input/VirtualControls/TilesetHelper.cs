using Microsoft.Xna.Framework;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// Cuts a tileset texture into equal tiles: GetRectangle(column, row) gives the source
    /// rectangle of one tile. Scale multiplies the tile grid (every layout uses 1).
    /// </summary>
    public class TilesetHelper
    {
        private readonly int _tileWidth;
        private readonly int _tileHeight;
        private readonly int _scale;

        public TilesetHelper(int tileWidth, int tileHeight, int scale)
        {
            _tileWidth = tileWidth;
            _tileHeight = tileHeight;
            _scale = scale;
        }

        public Rectangle GetRectangle(int column, int row)
        {
            int width = _tileWidth * _scale;
            int height = _tileHeight * _scale;
            return new Rectangle(column * width, row * height, width, height);
        }
    }
}
