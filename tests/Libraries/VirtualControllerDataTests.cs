/*
 * Pins the six on-screen controller layouts built by VirtualControllerData's factory methods:
 * screen size, orientation, game area, blend state, button and pad key codes, and selected
 * coordinates. The theory's first argument indexes the Layouts array, so the array's order must
 * match the InlineData rows. Each factory is expected to build a fresh instance, which is checked
 * both by reference and by changing one copy.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using vNESLight.Input.VirtualControls;
using Xunit;

namespace Tests.Libraries
{
    public class VirtualControllerDataTests
    {
        /// <summary>
        /// The order runs from paid landscape at index 0 to old portrait at index 5 and must stay
        /// aligned with the InlineData rows below.
        /// </summary>
        private static readonly Func<VirtualControllerData>[] Layouts =
        {
            VirtualControllerData.CreatePaidLandscapeData,
            VirtualControllerData.CreatePaidPortraitData,
            VirtualControllerData.CreateFreeLandscapeData,
            VirtualControllerData.CreateFreePortraitData,
            VirtualControllerData.CreateDummyLandscapeDataOld,
            VirtualControllerData.CreateDummyPortraitDataOld,
        };

        /// <summary>
        /// Rows 1 and 3 share the Name PortraitControls, and the two Old rows share both Name and
        /// FileName, so only orientation, sizes or game area tell those rows apart.
        /// </summary>
        [Theory]
        [InlineData(0, "PaidLandscapeControls", "PaidLandscapeControls.xml", "Landscape", 800, 480, 126, 0, 548, 480)]
        [InlineData(1, "PortraitControls", "PaidPortraitControls.xml", "Portrait", 480, 800, 0, 0, 480, 420)]
        [InlineData(2, "LandscapeControls", "FreeLandscapeControls.xml", "Landscape", 800, 480, 172, 81, 456, 399)]
        [InlineData(3, "PortraitControls", "FreePortraitControls.xml", "Portrait", 480, 800, 0, 80, 480, 456)]
        [InlineData(4, "Old", "Old.xml", "Landscape", 800, 480, 144, 0, 512, 480)]
        [InlineData(5, "Old", "Old.xml", "Portrait", 480, 800, 0, 0, 480, 456)]
        public void EachLayoutDescribesItsScreen(int layout, string name, string fileName, string orientation,
            int width, int height, int gameX, int gameY, int gameWidth, int gameHeight)
        {
            VirtualControllerData data = Layouts[layout]();

            Assert.Equal(name, data.Name);
            Assert.Equal(fileName, data.FileName);
            Assert.Equal(orientation, data.Orientation);
            Assert.Equal(width, data.Width);
            Assert.Equal(height, data.Height);
            Assert.Equal(new Rectangle(gameX, gameY, gameWidth, gameHeight), data.Gamescreen.Bounds);
            // Landscape layouts are expected to use additive blending and portrait layouts no
            // blend state.
            Assert.Equal(orientation == "Landscape" ? BlendState.Additive : null, data.BlendState);
            Assert.Equal(4, data.VirtualButtons.Count);
            // Every button must sit vertically on screen, between 0 and Height - 1.
            Assert.All(data.VirtualButtons, b => Assert.InRange(b.Position.Y, 0, data.Height - 1));
            Assert.Equal(8, data.VirtualDirectionalPad.HitBoxes.Count);
            Assert.Equal(new[] { 88, 90, 72, 162 }, data.VirtualButtons.Select(b => b.HitBox.KeyCode));
            Assert.Equal(new[] { 38, 40, 37, 39, 38, 38, 40, 40 }, data.VirtualDirectionalPad.HitBoxes.Select(h => h.KeyCode));
            // The first four pad hit boxes hold -1 in KeyCode2. The last four pair a KeyCode with
            // a KeyCode2, each drawn from the codes of the first four.
            Assert.Equal(new[] { -1, -1, -1, -1, 37, 39, 37, 39 }, data.VirtualDirectionalPad.HitBoxes.Select(h => h.KeyCode2));
            // A newly built pad shows its default image.
            Assert.Equal(data.VirtualDirectionalPad.DefaultSource, data.VirtualDirectionalPad.CurrentSource);
            Assert.NotSame(data, Layouts[layout]());
        }

        [Fact]
        public void PaidLandscapePositionsFollowTheComments()
        {
            VirtualControllerData data = VirtualControllerData.CreatePaidLandscapeData();

            VirtualButtonData first = data.VirtualButtons[0];
            Assert.Equal(new Vector2(722, 390), first.Position);
            Assert.Equal(new Rectangle(710, 375, 99, 97), first.HitBox.Bounds);
            // Button tiles are 75 px wide, so the normal image is the second tile at x 75 and the
            // pressed image the third tile at x 150.
            Assert.Equal(new Rectangle(75, 0, 75, 86), first.SourceRect);
            Assert.Equal(new Rectangle(150, 0, 75, 86), first.SourceRectPressed);

            // The menu button shows the top 60x29 part of tile 7 and its pressed image 30 px lower.
            VirtualButtonData menu = data.VirtualButtons[2];
            // Tile 7 starts at 7 × 75 = 525. The pressed copy at y 30 leaves one empty row below
            // the 29 px normal image.
            Assert.Equal(new Rectangle(525, 0, 60, 29), menu.SourceRect);
            Assert.Equal(new Rectangle(525, 30, 60, 29), menu.SourceRectPressed);
            Assert.Equal(new Rectangle(743, 5, 60, 29), menu.HitBox.Bounds);

            // Pad directions keep the tile they show: up is tile 1, the up-left diagonal tile 5.
            VirtualDirectionalPad pad = data.VirtualDirectionalPad;
            // Pad tiles are 160 px wide, so tile 1 starts at x 160 and tile 5 at 5 × 160 = 800.
            // The diagonal hit box at x -4 reaches slightly past the left edge of the screen.
            Assert.Equal(new Rectangle(0, 0, 160, 171), pad.DefaultSource);
            Assert.Equal(new Rectangle(64, 271, 54, 89), pad.HitBoxes[0].Bounds);
            Assert.Equal(new Rectangle(160, 0, 160, 171), pad.HitBoxes[0].SourceRect);
            Assert.Equal(new Rectangle(-4, 291, 67, 67), pad.HitBoxes[4].Bounds);
            Assert.Equal(new Rectangle(800, 0, 160, 171), pad.HitBoxes[4].SourceRect);

            // Changing one instance leaves the next one as built.
            first.SourceRect.Width = 1;
            // SourceRect is a Rectangle field, so setting Width changes only that button. A newly
            // built layout still has 75.
            Assert.Equal(75, VirtualControllerData.CreatePaidLandscapeData().VirtualButtons[0].SourceRect.Width);
        }

        [Fact]
        public void OldLayoutsSetMenuHitboxesInScreenCoordinates()
        {
            VirtualControllerData data = VirtualControllerData.CreateDummyLandscapeDataOld();

            // On the 800-wide landscape screen the menu box at x 740 sits near the right edge, and
            // the second box starts 5 px above the top.
            Assert.Equal(new Rectangle(740, 5, 46, 15), data.VirtualButtons[2].HitBox.Bounds);
            Assert.Equal(new Rectangle(7, -5, 66, 35), data.VirtualButtons[3].HitBox.Bounds);
            Assert.Equal(new Rectangle(0, 80, 70, 80), data.VirtualButtons[0].SourceRectPressed);
            // This button is expected to have a single image state.
            Assert.False(data.VirtualButtons[2].TwoStates);
        }
    }
}
