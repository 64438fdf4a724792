/*
 * Builds the built-in on-screen controller layouts. Each static factory fills a new
 * VirtualControllerData with a canvas size, an orientation string and texture names. It also adds
 * four VirtualButtonData entries, one VirtualDirectionalPad with eight hitboxes and a
 * VirtualGamescreen rectangle. Where a hitbox is computed from a button's or the pad's Position,
 * that Position is assigned first and read back, cast to int, for the FromRelativePos call. Each
 * hitbox stores Keys values cast to int: one for most boxes, and two for the pad diagonals. The
 * factories share no state: every call allocates new objects, and only the BlendState.Additive
 * instance and the string constants are common to their results.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace vNESLight.Input.VirtualControls
{
    /// <summary>
    /// Plain mutable holder with public fields and no constructor logic. A default instance has
    /// null strings and lists, zero sizes and Version 0 until a factory or caller fills it in.
    /// </summary>
    public class VirtualControllerData
    {
        /// <summary>
        /// Bare folder-style name. The factories set FileName without any path, so any joining of
        /// the two happens outside this class.
        /// </summary>
        public const string ControllerDataPath = "ControllerData";
        /// <summary>
        /// One of the two values the factories store in Orientation. Landscape always goes with an
        /// 800x480 canvas here, and Portrait with 480x800.
        /// </summary>
        public const string Landscape = "Landscape";
        /// <summary>
        /// Orientation is a plain string, so compare against these constants rather than retyping
        /// the text; a misspelling would not be caught by the compiler.
        /// </summary>
        public const string Portrait = "Portrait";

        /// <summary>
        /// Bare .xml name. The two Old factories both use Old.xml, so that name is shared across
        /// both orientations.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Not unique: both the paid and the free portrait factories use PortraitControls, so
        /// FileName is the field that tells them apart.
        /// </summary>
        public string Name;
        /// <summary>
        /// Content path for the button texture, without extension. The pad keeps its own path in
        /// VirtualDirectionalPad.Tileset.
        /// </summary>
        public string TileSet;
        /// <summary>
        /// Every factory in this class sets 1.
        /// </summary>
        public int Version;
        /// <summary>
        /// Holds Landscape or Portrait in every layout built here.
        /// </summary>
        public string Orientation;
        /// <summary>
        /// Width and Height give the coordinate space that all positions, hitboxes and
        /// Gamescreen.Bounds below are laid out in.
        /// </summary>
        public int Width;
        public int Height;
        /// <summary>
        /// Additive in the three landscape factories and null in the three portrait ones. The
        /// landscape layouts also use the noshadow textures and portrait the shadow ones, so a
        /// texture change usually goes with a blend change.
        /// </summary>
        public BlendState BlendState;
        /// <summary>
        /// No factory here assigns this list, so it stays null in every layout they return; readers
        /// must handle null.
        /// </summary>
        public List<VirtualBackDrop> VirtualBackDrops;
        /// <summary>
        /// Always four entries in a fixed order: the two large buttons first, then the two small
        /// ones.
        /// </summary>
        public List<VirtualButtonData> VirtualButtons;
        /// <summary>
        /// A single pad per layout, with its hitboxes held inside it rather than in VirtualButtons.
        /// </summary>
        public VirtualDirectionalPad VirtualDirectionalPad;
        /// <summary>
        /// Area of the canvas where the game image goes, plus the colour used to clear around it.
        /// </summary>
        public VirtualGamescreen Gamescreen;

        /// <summary>
        /// Paid landscape layout on 800x480. Two large buttons sit at the lower right and two small
        /// ones in the top corners. The pad is at the lower left, and the game area is centred
        /// between them.
        /// </summary>
        public static VirtualControllerData CreatePaidLandscapeData()
        {
            // BlendState.Additive is a shared static instance, so it is the one object this layout
            // has in common with the other landscape layouts.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name="PaidLandscapeControls",
                TileSet="Textures/final_buttons_noshadow",
                Version=1,
                FileName="PaidLandscapeControls.xml",
                Orientation=Landscape,
                Height=480,
                Width=800,
                BlendState=BlendState.Additive
            };

            // One helper serves all four buttons. Only the first GetRectangle index varies (1, 2
            // or 7); the second is always 0.
            TilesetHelper tileSetHelper = new TilesetHelper(75, 86, 1);

            // The released image comes from index 1 and the pressed image from index 2. Both large
            // buttons use the same pair, so they look alike and differ only in position and key.
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(722, 390),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Action button hitboxes are larger than the 75x86 tile and start 12 px left of and 15
            // px above Position, so a slightly off-target touch still counts. The last argument is
            // the key code sent.
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -12, -15, 99, 97, (int)Keys.X);

            // Sits 77 px left of the first action button, so its hitbox (99 wide, starting 12 px
            // left) overlaps the first one's by about 22 px.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(645, 390),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Same offsets and size as buttonData1; only the Position and the key (Z instead of X)
            // change.
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -12, -15, 99, 97, (int)Keys.Z);

            // Both states start from index 7 and are trimmed below. Rectangle is a struct, so
            // those writes change only this button's copies, not the helper or buttonData4.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(740, 5),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // Member writes like this compile only because SourceRect and SourceRectPressed are
            // fields. If they became properties, C# would reject modifying the returned Rectangle
            // copy.
            buttonData3.SourceRect.Width = 60;
            buttonData3.SourceRect.Height = 29;
            // The pressed image is read 30 px below the released one. The two 29-row images then
            // cover rows 0 to 28 and 30 to 58 from the returned Y, one blank row apart.
            buttonData3.SourceRectPressed.Y += 30;
            buttonData3.SourceRectPressed.Width = 60;
            buttonData3.SourceRectPressed.Height = 29;
            // The hitbox matches the 60x29 image, shifted 3 px right.
            buttonData3.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                buttonData3.SourceRect, (int)buttonData3.Position.X, (int)buttonData3.Position.Y,
                3, 0, 60, 29, (int)Keys.H);

            // Left-hand menu button, the mirror image of buttonData3.
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(0, 5),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // Same trimming as buttonData3. The hitbox calls also hard-code 60 and 29, so a change
            // to the image size must be made in all four places in this method.
            buttonData4.SourceRect.Width = 60;
            buttonData4.SourceRect.Height = 29;
            buttonData4.SourceRectPressed.Y += 30;
            buttonData4.SourceRectPressed.Width = 60;
            buttonData4.SourceRectPressed.Height = 29;

            // Same offsets and size as buttonData3 but from Position (0,5) and sending
            // LeftControl. With offset 3 and width 60, the box covers x 3 to 62.
            buttonData4.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                buttonData4.SourceRect, (int)buttonData4.Position.X, (int)buttonData4.Position.Y,
                3, 0, 60, 29, (int)Keys.LeftControl);

            // Separate grid helper for the pad texture. Index 0 is the idle image, and indices 1
            // to 8 go to up, down, left, right and the four diagonals, in that order.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(160, 171, 1);

            // Rectangle is a value type, so CurrentSource and DefaultSource each get their own
            // copy. Changing CurrentSource later leaves DefaultSource intact.
            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // The pad sits at (10,310). Every pad hitbox below reads this Position, so it must be
            // set before those calls.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 310),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/final_dpad_noshadow"
            };

            // Each direction passes its own tile, the pad Position, an offset, a size and a key
            // code. Up, down, left and right use the arrow keys. Several
            // offsets are negative or extend past the 160x171 tile, so the touch areas reach
            // beyond the drawn pad.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                54, -39, 54, 89, (int)Keys.Up);

            // Read as offsets from the pad Position, down covers x 53 to 108 and y 102 to 191. It
            // mirrors up, which covers x 54 to 108 and y -39 to 50, so down starts one pixel
            // further left and is one pixel wider.
            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                53, 102, 55, 89, (int)Keys.Down);

            // Left covers x -34 to 55 and y 48 to 103 relative to the pad, so it starts 34 px left
            // of the pad image.
            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -34, 48, 89, 55, (int)Keys.Left);

            // Right covers x 107 to 196 and y 48 to 104, one row taller than left.
            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                107, 48, 89, 56, (int)Keys.Right);

            // Diagonals take two key codes, so one touch presses both arrows: up+left here.
            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -14, -19, 67, 67, (int)Keys.Up, (int)Keys.Left);

            // TopRight starts at x 109, one pixel past up's right edge at 108. TopLeft ends at x
            // 53, just before up starts at 54. So the upper diagonals sit beside the vertical arm
            // without sharing columns with it.
            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, -19, 67, 67, (int)Keys.Up, (int)Keys.Right);

            // BottomLeft is 68 wide where the other diagonals are 67, so it covers x -15 to 53 and
            // meets down at x 53.
            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -15, 104, 68, 67, (int)Keys.Down, (int)Keys.Left);

            // BottomRight covers x 109 to 176 and y 104 to 171, the lower counterpart of topRight.
            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, 104, 67, 67, (int)Keys.Down, (int)Keys.Right);

            // A new list per call holds the boxes in the same order as the tile indices 1 to 8.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight

            };

            // The pad is attached only after its hitbox list is complete, so the returned layout
            // never holds a pad without boxes.
            controllerData.VirtualDirectionalPad = dpadData;

            // Bounds start at x 126 and are 548 wide, leaving 126 px on each side of the 800
            // canvas. They span the full 480 height, a width-to-height ratio of about 1.14.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = Color.Black,
                Bounds = new Rectangle(126, 0, 548, 480)
            };

            // Black clear colour goes with the additive landscape setup; the portrait layouts use
            // a light colour instead.
            controllerData.Gamescreen = gameScreen;

            // Keep this order in step with the other factories: the large buttons first, then the
            // two small ones.
            controllerData.VirtualButtons = new List<VirtualButtonData> 
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };

            // The caller owns the result; nothing in this class keeps a reference to it.
            return controllerData;
        }

        /// <summary>
        /// Paid portrait layout on 480x800. The game area is at the top and all controls are below
        /// it, using the shadow textures and a null BlendState.
        /// </summary>
        public static VirtualControllerData CreatePaidPortraitData()
        {
            // The Name matches CreateFreePortraitData's, so FileName is what distinguishes the
            // two.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name = "PortraitControls",
                TileSet = "Textures/final_buttons_shadow",
                Version = 1,
                FileName = "PaidPortraitControls.xml",
                Orientation = Portrait,
                Height = 800,
                Width = 480,
                BlendState = null
            };
            // Same button grid as landscape, so the GetRectangle indices below select the same
            // images.
            TilesetHelper tileSetHelper = new TilesetHelper(75, 86, 1);

            // Keeps the landscape hitbox offsets and size; only Position moves, to (400,575). The
            // second button is 80 px to the left, where landscape spaces them 77 px apart.
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(400, 575),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Reads Position, so this call must stay after the initializer above.
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -12, -15, 99, 97, (int)Keys.X);

            // The Z button at (320,575) shares its row with the X button.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(320, 575),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Same offsets and size as the X button.
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -12, -15, 99, 97, (int)Keys.Z);

            // The first small button is at (245,725), below the large buttons and beside the other
            // small one instead of in a corner.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(245, 725),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // Same 60x29 trim and 30 px pressed shift as in the landscape layouts.
            buttonData3.SourceRect.Width = 60;
            buttonData3.SourceRect.Height = 29;
            buttonData3.SourceRectPressed.Y += 30;
            buttonData3.SourceRectPressed.Width = 60;
            buttonData3.SourceRectPressed.Height = 29;
            // Unlike the landscape factories, this call uses the overload without a source
            // rectangle, passing only the position, offsets, size and key.
            buttonData3.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData3.Position.X, (int)buttonData3.Position.Y,
                3, 0, 60, 29, (int)Keys.H);

            // 70 px to the left of buttonData3, on the same row at y 725.
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(175, 725),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // The trim is repeated here for buttonData4's own copies of the rectangles.
            buttonData4.SourceRect.Width = 60;
            buttonData4.SourceRect.Height = 29;
            buttonData4.SourceRectPressed.Y += 30;
            buttonData4.SourceRectPressed.Width = 60;
            buttonData4.SourceRectPressed.Height = 29;

            // The same rectangle-free overload as buttonData3, with the same 3, 0, 60, 29 values.
            buttonData4.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData4.Position.X, (int)buttonData4.Position.Y,
                3, 0, 60, 29, (int)Keys.LeftControl);

            // A new helper for the shadow pad texture; it has the same grid values as landscape,
            // so the tile indices mean the same images.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(160, 171, 1);

            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // The pad is placed at (10,510). The hitbox offsets below are identical to landscape,
            // so the touch areas move with the pad.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 510),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/final_dpad_shadow"
            };

            // These eight offset, size and key sets repeat CreatePaidLandscapeData verbatim. A
            // change to the pad's touch areas has to be copied to all four current layouts.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                54, -39, 54, 89, (int)Keys.Up);

            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                53, 102, 55, 89, (int)Keys.Down);

            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -34, 48, 89, 55, (int)Keys.Left);

            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                107, 48, 89, 56, (int)Keys.Right);

            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -14, -19, 67, 67, (int)Keys.Up, (int)Keys.Left);

            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, -19, 67, 67, (int)Keys.Up, (int)Keys.Right);

            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -15, 104, 68, 67, (int)Keys.Down, (int)Keys.Left);

            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, 104, 67, 67, (int)Keys.Down, (int)Keys.Right);

            // Same eight-entry order as the landscape pad.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight

            };

            // Attached after its hitboxes, as in the other factories.
            controllerData.VirtualDirectionalPad = dpadData;

            // Bounds are 480x420 at the top, a ratio of about 1.14 like the landscape area. The
            // area ends at y 420, 90 px above the pad at 510.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = new Color(237, 236, 231),
                Bounds = new Rectangle(0, 0, 480, 420)
            };

            controllerData.Gamescreen = gameScreen;

            // Same four-button order as the landscape factories.
            controllerData.VirtualButtons = new List<VirtualButtonData>
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };

            // Returns a new, fully built layout on each call.
            return controllerData;
        }

        /// <summary>
        /// Free landscape layout. Controls, textures and coordinates match CreatePaidLandscapeData;
        /// only Name, FileName and the game-area bounds differ.
        /// </summary>
        public static VirtualControllerData CreateFreeLandscapeData()
        {
            // The Name lacks the Paid prefix, while FileName adds a Free prefix.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name = "LandscapeControls",
                TileSet = "Textures/final_buttons_noshadow",
                Version = 1,
                FileName = "FreeLandscapeControls.xml",
                Orientation = Landscape,
                Height = 480,
                Width = 800,
                BlendState = BlendState.Additive
            };

            // Same button grid and indices as the paid landscape layout.
            TilesetHelper tileSetHelper = new TilesetHelper(75, 86, 1);

            // The same X button position and hitbox as the paid landscape layout.
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(722, 390),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -12, -15, 99, 97, (int)Keys.X);

            // The same Z button position and hitbox as the paid landscape layout.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(645, 390),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -12, -15, 99, 97, (int)Keys.Z);

            // The same top-right small button as the paid layout, trimmed the same way below.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(740, 5),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // The trim and pressed shift must match the 60x29 hitbox size passed below.
            buttonData3.SourceRect.Width = 60;
            buttonData3.SourceRect.Height = 29;
            buttonData3.SourceRectPressed.Y += 30;
            buttonData3.SourceRectPressed.Width = 60;
            buttonData3.SourceRectPressed.Height = 29;
            // Uses the overload with the source rectangle first, like the paid landscape layout.
            buttonData3.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                buttonData3.SourceRect, (int)buttonData3.Position.X, (int)buttonData3.Position.Y,
                3, 0, 60, 29, (int)Keys.H);

            // The same top-left small button at (0,5).
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(0, 5),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            buttonData4.SourceRect.Width = 60;
            buttonData4.SourceRect.Height = 29;
            buttonData4.SourceRectPressed.Y += 30;
            buttonData4.SourceRectPressed.Width = 60;
            buttonData4.SourceRectPressed.Height = 29;

            // Sends LeftControl from the same relative box as buttonData3.
            buttonData4.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                buttonData4.SourceRect, (int)buttonData4.Position.X, (int)buttonData4.Position.Y,
                3, 0, 60, 29, (int)Keys.LeftControl);

            // The same pad grid as the paid landscape layout.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(160, 171, 1);

            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // Same pad Position and texture as the paid landscape layout, so the hitboxes below
            // land in the same places.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 310),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/final_dpad_noshadow"
            };

            // The pad boxes repeat the paid landscape values exactly.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                54, -39, 54, 89, (int)Keys.Up);

            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                53, 102, 55, 89, (int)Keys.Down);

            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -34, 48, 89, 55, (int)Keys.Left);

            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                107, 48, 89, 56, (int)Keys.Right);

            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -14, -19, 67, 67, (int)Keys.Up, (int)Keys.Left);

            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, -19, 67, 67, (int)Keys.Up, (int)Keys.Right);

            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -15, 104, 68, 67, (int)Keys.Down, (int)Keys.Left);

            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, 104, 67, 67, (int)Keys.Down, (int)Keys.Right);

            // Same order as tile indices 1 to 8.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight

            };

            // Attached once complete.
            controllerData.VirtualDirectionalPad = dpadData;

            // x 172 plus 456 plus 172 gives 800, so the area is centred. y 81 plus 399 gives 480,
            // so it touches the bottom and leaves rows 0 to 80 outside the game. The ratio 456/399
            // is about 1.14.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = Color.Black,
                Bounds = new Rectangle(172, 81, 456, 399)
            };

            controllerData.Gamescreen = gameScreen;

            // Same four-button order as the other layouts.
            controllerData.VirtualButtons = new List<VirtualButtonData> 
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };

            // Returns a new layout on each call.
            return controllerData;
        }

        /// <summary>
        /// Free portrait layout on 480x800. The pad and buttons sit 50 px lower than in the paid
        /// portrait layout, below the game area that starts under the 80 px ad band.
        /// </summary>
        public static VirtualControllerData CreateFreePortraitData()
        {
            // FileName FreePortraitControls.xml is the only header value that differs from the
            // paid portrait layout.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name = "PortraitControls",
                TileSet = "Textures/final_buttons_shadow",
                Version = 1,
                FileName = "FreePortraitControls.xml",
                Orientation = Portrait,
                Height = 800,
                Width = 480,
                BlendState = null
            };
            // Same grid and indices as the other current layouts.
            TilesetHelper tileSetHelper = new TilesetHelper(75, 86, 1);

            // y 625 is 50 below the paid portrait's 575; x stays at 400.
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(400, 625),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Same hitbox numbers as every current layout's X button.
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -12, -15, 99, 97, (int)Keys.X);

            // Also moved 50 px lower, from 575 to 625.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(320, 625),
                SourceRect = tileSetHelper.GetRectangle(1, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(2, 0),
                TwoStates = true
            };
            // Same hitbox numbers as the other Z buttons.
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -12, -15, 99, 97, (int)Keys.Z);

            // y 755 is only 30 below the paid portrait's 725, so the small buttons shift less than
            // the large ones and the pad.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(245, 755),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // Same trim and pressed shift as the other current layouts.
            buttonData3.SourceRect.Width = 60;
            buttonData3.SourceRect.Height = 29;
            buttonData3.SourceRectPressed.Y += 30;
            buttonData3.SourceRectPressed.Width = 60;
            buttonData3.SourceRectPressed.Height = 29;
            // Uses the overload without a source rectangle, like the paid portrait layout.
            buttonData3.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData3.Position.X, (int)buttonData3.Position.Y,
                3, 0, 60, 29, (int)Keys.H);

            // Still 70 px left of buttonData3, on the same y 755 row.
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(175, 755),
                SourceRect = tileSetHelper.GetRectangle(7, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(7, 0),
                TwoStates = true
            };
            // Repeats the trim for buttonData4's own copies.
            buttonData4.SourceRect.Width = 60;
            buttonData4.SourceRect.Height = 29;
            buttonData4.SourceRectPressed.Y += 30;
            buttonData4.SourceRectPressed.Width = 60;
            buttonData4.SourceRectPressed.Height = 29;

            // Same values as buttonData3's hitbox, with LeftControl as the key.
            buttonData4.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData4.Position.X, (int)buttonData4.Position.Y,
                3, 0, 60, 29, (int)Keys.LeftControl);

            // Same pad grid as the other current layouts.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(160, 171, 1);

            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // y 560 is 50 below the paid portrait pad at 510.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 560),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/final_dpad_shadow"
            };

            // The eight boxes repeat the other current layouts; only the pad Position differs.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                54, -39, 54, 89, (int)Keys.Up);

            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                53, 102, 55, 89, (int)Keys.Down);

            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -34, 48, 89, 55, (int)Keys.Left);

            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                107, 48, 89, 56, (int)Keys.Right);

            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -14, -19, 67, 67, (int)Keys.Up, (int)Keys.Left);

            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, -19, 67, 67, (int)Keys.Up, (int)Keys.Right);

            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -15, 104, 68, 67, (int)Keys.Down, (int)Keys.Left);

            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                109, 104, 67, 67, (int)Keys.Down, (int)Keys.Right);

            // Same order as tile indices 1 to 8.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight

            };

            // Attached once complete.
            controllerData.VirtualDirectionalPad = dpadData;

            // The area spans y 80 to 536, 24 px above the pad at 560. 480/456 is about 1.05,
            // squarer than the roughly 1.14 of the other current layouts.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = new Color(237, 236, 231),
                Bounds = new Rectangle(0, 80, 480, 456)
            };

            controllerData.Gamescreen = gameScreen;

            // Same four-button order.
            controllerData.VirtualButtons = new List<VirtualButtonData>
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };

            // Returns a new layout on each call.
            return controllerData;
        }


        /// <summary>
        /// Landscape layout on a different tile set: tilesetbuttons and tilesetdpad, with grid
        /// values 70, 80 and 140, 150. Two small buttons have hitboxes written out directly instead
        /// of computed.
        /// </summary>
        public static VirtualControllerData CreateDummyLandscapeDataOld()
        {
            // Name and FileName are the same as CreateDummyPortraitDataOld's, so only Orientation
            // tells the two results apart.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name="Old",
                TileSet="Textures/tilesetbuttons",
                Version=1,
                FileName="Old.xml",
                Orientation=Landscape,
                Height=480,
                Width=800,
                BlendState=BlendState.Additive
            };

            // Grid helper for tilesetbuttons; the pressed images below change the second index
            // instead of the first.
            TilesetHelper tileSetHelper = new TilesetHelper(70, 80, 1);
                
            // The released image is index (0,0) and the pressed image (0,1). The X button is at
            // (722,410), 20 px lower than in the current landscape layouts.
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(722, 410),
                SourceRect = tileSetHelper.GetRectangle(0, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(0, 1),
                TwoStates = true
            };
            // A smaller box than the current layouts, 80x80 with offsets -15 and -10.
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -15, -10, 80, 80, (int)Keys.X);

            // Uses indices 3,0 and 3,1, so this button draws a different image from buttonData1,
            // unlike the current layouts.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(645, 410),
                SourceRect = tileSetHelper.GetRectangle(3, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(3, 1),
                TwoStates = true
            };
            // The same hitbox numbers as buttonData1, sending Z.
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -15, -10, 80, 80, (int)Keys.Z);

            // TwoStates and SourceRectPressed are not set, so they keep their defaults. The hitbox
            // X and Y repeat Position, so moving the button means editing both.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(740, 5),
                SourceRect = tileSetHelper.GetRectangle(4, 0),
                HitBox= new VirtualButtonDataHitBox
                            {
                                Height = 15,
                                Width = 46,
                                X = 740,
                                Y = 5,
                                KeyCode = (int)Keys.H
                            }
            };
            
            // The 46x15 trim equals the hitbox size set above.
            buttonData3.SourceRect.Width = 46;
            buttonData3.SourceRect.Height = 15;

            // The hitbox is the 46x15 image at (17,5) grown by 10 px on each side. That gives X
            // 17-10=7, Y 5-10=-5, width 46+20=66 and height 15+20=35, so its top lies above the
            // canvas edge.
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(17, 5),
                SourceRect = tileSetHelper.GetRectangle(4, 0),
                HitBox = new VirtualButtonDataHitBox
                {
                    Height = 35,
                    Width = 66,
                    X = 7,
                    Y = -5,
                    KeyCode = (int)Keys.LeftControl
                }
            };

            // Trims this button's own copy of the tile rectangle.
            buttonData4.SourceRect.Width = 46;
            buttonData4.SourceRect.Height = 15;

            // Grid helper for tilesetdpad, with index 0 as the idle image and 1 to 8 for the
            // directions, as in the current layouts.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(140, 150, 1);

            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // The pad is placed at (10,340); the boxes below read this Position.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 340),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/tilesetdpad"
            };

            // The pad boxes here are smaller than the current ones; up is 59x51 at offsets 40 and
            // -10.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                40, -10, 59, 51, (int)Keys.Up);

            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X,(int)dpadData.Position.Y,
                40, 89, 60, 51, (int)Keys.Down);

            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -10, 35, 58, 65, (int)Keys.Left);

            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                92, 36, 65, 53, (int)Keys.Right);

            // The diagonals are 35 to 42 px squares near the pad image corners. Their sizes differ
            // slightly from each other: topLeft is 35x36 and bottomRight is 42x42.
            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                5, 2, 35, 36, (int)Keys.Up, (int)Keys.Left);

            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                99, 0, 41, 36, (int)Keys.Up, (int)Keys.Right);

            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                0, 94, 39, 41, (int)Keys.Down, (int)Keys.Left);

            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                98, 94, 42, 42, (int)Keys.Down, (int)Keys.Right);

            // Same direction order as the other layouts.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight
                    
            };

            // Attached once complete.
            controllerData.VirtualDirectionalPad= dpadData;

            // 144 plus 512 plus 144 gives 800, so the area is centred, with the full 480 height.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = Color.Black,
                Bounds = new Rectangle(144, 0, 512, 480)
            };

            controllerData.Gamescreen = gameScreen;

            // Same four-button order.
            controllerData.VirtualButtons= new List<VirtualButtonData> 
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };
                
            // Returns a new layout on each call.
            return controllerData;
        }

        /// <summary>
        /// Portrait counterpart of CreateDummyLandscapeDataOld, using the same tile sets on a
        /// 480x800 canvas.
        /// </summary>
        public static VirtualControllerData CreateDummyPortraitDataOld()
        {
            // Shares Name and FileName with the landscape Old layout.
            VirtualControllerData controllerData = new VirtualControllerData()
            {
                Name = "Old",
                TileSet = "Textures/tilesetbuttons",
                Version = 1,
                FileName = "Old.xml",
                Orientation = Portrait,
                Height = 800,
                Width = 480,
                BlendState = null
            };

            // Same grid helper values as the landscape Old layout.
            TilesetHelper tileSetHelper = new TilesetHelper(70, 80, 1);

            // Same indices and hitbox numbers as the landscape Old X button, placed at (400,690).
            VirtualButtonData buttonData1 = new VirtualButtonData()
            {
                Position = new Vector2(400, 690),
                SourceRect = tileSetHelper.GetRectangle(0, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(0, 1),
                TwoStates = true
            };
            buttonData1.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData1.Position.X,
                (int)buttonData1.Position.Y,
                -15, -10, 80, 80, (int)Keys.X);

            // At (320,690), 80 px left of buttonData1.
            VirtualButtonData buttonData2 = new VirtualButtonData()
            {
                Position = new Vector2(320, 690),
                SourceRect = tileSetHelper.GetRectangle(3, 0),
                SourceRectPressed = tileSetHelper.GetRectangle(3, 1),
                TwoStates = true
            };
            buttonData2.HitBox = VirtualButtonDataHitBox.FromRelativePos(
                (int)buttonData2.Position.X,
                (int)buttonData2.Position.Y,
                -15, -10, 80, 80, (int)Keys.Z);

            // The hitbox equals the 46x15 image at Position (240,715), with no padding and no
            // pressed image.
            VirtualButtonData buttonData3 = new VirtualButtonData()
            {
                Position = new Vector2(240, 715),
                SourceRect = tileSetHelper.GetRectangle(4, 0),
                HitBox = new VirtualButtonDataHitBox
                {
                    Height = 15,
                    Width = 46,
                    X = 240,
                    Y = 715,
                    KeyCode = (int)Keys.H
                }
            };

            // The trim matches the hitbox size.
            buttonData3.SourceRect.Width = 46;
            buttonData3.SourceRect.Height = 15;

            // At (170,715), 70 px left of buttonData3. Its hitbox also matches the image exactly,
            // unlike the padded box in the landscape Old layout.
            VirtualButtonData buttonData4 = new VirtualButtonData()
            {
                Position = new Vector2(170, 715),
                SourceRect = tileSetHelper.GetRectangle(4, 0),
                HitBox = new VirtualButtonDataHitBox
                {
                    Height = 15,
                    Width = 46,
                    X = 170,
                    Y = 715,
                    KeyCode = (int)Keys.LeftControl
                }
            };

            // Trims this button's own rectangle copy.
            buttonData4.SourceRect.Width = 46;
            buttonData4.SourceRect.Height = 15;

            // Same pad grid as the landscape Old layout.
            TilesetHelper dpadTileSetHelper = new TilesetHelper(140, 150, 1);

            Rectangle dpadSourceRect = dpadTileSetHelper.GetRectangle(0, 0);

            // The pad is at (10,620); its boxes below reuse the landscape Old offsets.
            VirtualDirectionalPad dpadData = new VirtualDirectionalPad()
            {
                Position = new Vector2(10, 620),
                CurrentSource = dpadSourceRect,
                DefaultSource = dpadSourceRect,
                Tileset = "Textures/tilesetdpad"
            };

            // The eight boxes repeat CreateDummyLandscapeDataOld's values exactly.
            VirtualButtonDataHitBox up = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(1, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                40, -10, 59, 51, (int)Keys.Up);

            VirtualButtonDataHitBox down = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(2, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                40, 89, 60, 51, (int)Keys.Down);

            VirtualButtonDataHitBox left = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(3, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                -10, 35, 58, 65, (int)Keys.Left);

            VirtualButtonDataHitBox right = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(4, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                92, 36, 65, 53, (int)Keys.Right);

            VirtualButtonDataHitBox topLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(5, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                5, 2, 35, 36, (int)Keys.Up, (int)Keys.Left);

            VirtualButtonDataHitBox topRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(6, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                99, 0, 41, 36, (int)Keys.Up, (int)Keys.Right);

            VirtualButtonDataHitBox bottomLeft = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(7, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                0, 94, 39, 41, (int)Keys.Down, (int)Keys.Left);

            VirtualButtonDataHitBox bottomRight = VirtualButtonDataHitBox.FromRelativePos(
                dpadTileSetHelper.GetRectangle(8, 0), (int)dpadData.Position.X, (int)dpadData.Position.Y,
                98, 94, 42, 42, (int)Keys.Down, (int)Keys.Right);

            // Same direction order as every layout here.
            dpadData.HitBoxes = new List<VirtualButtonDataHitBox>
            {
                up, 
                down, 
                left, 
                right, 
                topLeft, 
                topRight, 
                bottomLeft, 
                bottomRight
                    
            };

            // Attached once complete.
            controllerData.VirtualDirectionalPad = dpadData;

            // A 480x456 area at the top, ending 164 px above the pad at 620.
            VirtualGamescreen gameScreen = new VirtualGamescreen()
            {
                ClearColor = Color.Black,
                Bounds = new Rectangle(0, 0, 480, 456)
            };

            controllerData.Gamescreen = gameScreen;

            // Same four-button order.
            controllerData.VirtualButtons = new List<VirtualButtonData>
                {
                    buttonData1, 
                    buttonData2, 
                    buttonData3, 
                    buttonData4
                };

            // Returns a new layout on each call.
            return controllerData;
        }
    }
}
