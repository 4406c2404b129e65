/*
 * Tests for Colorer: how each fill style paints one filled rectangle, how Map scales pyramid
 * coordinates to pixels, the blue outline drawn by Select, and a round trip through
 * ColorerSerializable. Filled gives each style the same 40 x 30 canvas at scale 1, so pyramid
 * coordinates are pixels there.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Coloring;
using Xunit;

namespace Tests
{
    public class ColoringTests
    {
        /// <summary>
        /// Filled passes it through Colorer.RGB2Lab, and Solid has to paint it back to within 2 per
        /// channel.
        /// </summary>
        private static readonly Color Brick = Color.FromArgb(200, 60, 40);

        /// <summary>
        /// A colorer of the given style with a 20 x 10 brick-red rectangle filled at (10, 10).
        /// </summary>
        private static Colorer Filled(Colorer.FillType fillType)
        {
            Colorer colorer = new Colorer(fillType, 40, 30, 1f, 1f);
            colorer.Clear();
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new Rectangle(10, 10, 20, 10));
            // Fill gets two separate path objects for the same rectangle, which covers pixels 10
            // to 29 across and 10 to 19 down.
            colorer.Fill(70000, path, (GraphicsPath)path.Clone(), Colorer.RGB2Lab(Brick));
            return colorer;
        }

        [Fact]
        public void EachStyleColoursAFilledRegionItsOwnWay()
        {
            Colorer solid = Filled(Colorer.FillType.Solid);
            // (20, 15) lies inside the rectangle and (5, 5) outside it, where Clear leaves white.
            SegmentationTests.Near(Brick, solid.GetImage().GetPixel(20, 15), 2);
            Assert.Equal(Color.White.ToArgb(), solid.GetImage().GetPixel(5, 5).ToArgb());

            // After Adjust(0.5), green and blue must rise above the brick colour and red must not
            // fall.
            solid.Adjust(0.5f);
            Color brighter = solid.GetImage().GetPixel(20, 15);
            Assert.True(brighter.R >= Brick.R && brighter.G > Brick.G && brighter.B > Brick.B, "not brighter: " + brighter);

            Bitmap book = Filled(Colorer.FillType.ColoringBook).GetImage();
            // (10, 15) is on the rectangle's left edge, which ColoringBook draws grey while
            // leaving the inside white.
            Assert.Equal(Color.Gray.ToArgb(), book.GetPixel(10, 15).ToArgb());
            Assert.Equal(Color.White.ToArgb(), book.GetPixel(20, 15).ToArgb());

            Bitmap outlinesOnly = Filled(Colorer.FillType.OutlinesOnly).GetImage();
            Assert.Equal(Color.White.ToArgb(), outlinesOnly.GetPixel(20, 15).ToArgb());

            // Map writes the region id as base-255 digits: 70000 = 1*255*255 + 19*255 + 130.
            Bitmap map = Filled(Colorer.FillType.Map).GetImage();
            Assert.Equal(Color.FromArgb(1, 19, 130).ToArgb(), map.GetPixel(20, 15).ToArgb());
            // Outside the region Map leaves black.
            Assert.Equal(Color.Black.ToArgb(), map.GetPixel(5, 5).ToArgb());

            // The textured styles overlay their texture and cap white at 200.
            foreach (Colorer.FillType textured in new[] { Colorer.FillType.Sponge, Colorer.FillType.Crayon, Colorer.FillType.Canvas })
            {
                Bitmap image = Filled(textured).GetImage();
                SegmentationTests.Near(Brick, image.GetPixel(20, 15), 4);
                // Each textured style keeps the fill colour within 4, and the background reads
                // about 200 grey.
                SegmentationTests.Near(Color.FromArgb(200, 200, 200), image.GetPixel(5, 5), 4);
            }
        }

        [Fact]
        public void MapScalesPyramidCoordinatesAndSelectOutlinesInBlue()
        {
            // Scale 2 halves pyramid coordinates. The rectangle at 40..60 x 20..40 lands on pixels
            // 20..30 x 10..20, so (25, 15) is inside it and (15, 15) is not.
            Colorer map = new Colorer(Colorer.FillType.Map, 40, 30, 2f, 2f);
            map.Clear();
            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new Rectangle(40, 20, 20, 20));
            // Id 7 needs only the last base-255 digit, so the pixel reads (0, 0, 7).
            map.Fill(7, path, (GraphicsPath)path.Clone(), Color.White);
            Assert.Equal(Color.FromArgb(0, 0, 7).ToArgb(), map.GetImage().GetPixel(25, 15).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), map.GetImage().GetPixel(15, 15).ToArgb());

            Colorer solid = Filled(Colorer.FillType.Solid);
            GraphicsPath selected = new GraphicsPath();
            selected.AddRectangle(new Rectangle(10, 10, 20, 10));
            // The selected rectangle's left edge at x = 10 must read blue in the image from
            // GetImage0.
            solid.Select(1, selected, (GraphicsPath)selected.Clone());
            Assert.Equal(Color.Blue.ToArgb(), solid.GetImage0().GetPixel(10, 15).ToArgb());

            // The restored colorer must keep the style, the size and both scales of the saved one.
            Colorer restored = new Colorer(new ColorerSerializable(map));
            Assert.Equal(new object[] { Colorer.FillType.Map, 40, 30, 2f, 2f },
                new object[] { restored.fillType, restored.width, restored.height, restored.scalex, restored.scaley });
        }
    }
}
