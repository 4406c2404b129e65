/*
 * Tests for Bubble: that mirrored letters give mirrored outlines holding their text, that a bubble
 * is placed, sized and drawn on a page, and that it survives a round trip through
 * BubbleSerializable and BinaryFormatter. Make builds the bubble every test starts from, and
 * SegmentationTests uses it too. The drawing test changes the static Bubble.fillType and sets it
 * back to Solid at its end.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Bubbler;
using Coloring;
using Xunit;

namespace Tests
{
    public class BubblerTests
    {
        /// <summary>
        /// Gives a bubble with the given letter, an 8-point sans-serif font and the text "Hi".
        /// Width, height and place keep Bubble's defaults.
        /// </summary>
        internal static Bubble Make(Shape.Letter letter)
        {
            Bubble bubble = new Bubble();
            bubble.SetShape(letter);
            bubble.font = new Font(FontFamily.GenericSansSerif, 8f);
            bubble.text = "Hi";
            return bubble;
        }

        [Fact]
        public void MirroredLettersGiveMirroredOutlinesAroundTheirText()
        {
            // Both letters get the same 400 x 400 box, so their outlines can be compared point by
            // point.
            GraphicsPath c = Make(Shape.Letter.c).GetPath(0, 0, 400, 400);
            GraphicsPath mirrored = Make(Shape.Letter.C).GetPath(0, 0, 400, 400);
            RectangleF bounds = c.GetBounds();
            Assert.Equal(bounds, mirrored.GetBounds());
            // Points are matched by index. Each point of C must lie as far from the left edge as
            // the matching point of c lies from the right edge, at the same height, to 2 decimal
            // places: a mirror about the vertical centre line.
            for (int i = 0; i < c.PointCount; i++)
            {
                Assert.Equal(bounds.Right - c.PathPoints[i].X, mirrored.PathPoints[i].X - bounds.Left, 2);
                Assert.Equal(c.PathPoints[i].Y, mirrored.PathPoints[i].Y, 2);
            }

            // For all four letters, the centre of the text rectangle must fall inside the outline.
            foreach (Shape.Letter letter in new[] { Shape.Letter.c, Shape.Letter.C, Shape.Letter.x, Shape.Letter.X })
            {
                Bubble bubble = Make(letter);
                RectangleF text = bubble.GetTextRectangle(0, 0, 400, 400);
                Assert.True(bubble.GetPath(0, 0, 400, 400).IsVisible(text.X + text.Width / 2, text.Y + text.Height / 2), letter + "'s text is outside it");
            }
        }

        [Fact]
        public void ABubbleIsPlacedSizedAndDrawnOnThePage()
        {
            Bubble bubble = Make(Shape.Letter.e);
            // With default size the bubble takes a quarter of each side: 0.25 x 800 = 200 wide and
            // 0.25 x 600 = 150 high, at the given corner.
            RectangleF placed = bubble.GetPath(240, 180, 800, 600).GetBounds();
            Assert.Equal(new RectangleF(240, 180, 200, 150), placed);

            foreach (Colorer.FillType fillType in new[] { Colorer.FillType.Solid, Colorer.FillType.NoOutlines })
            {
                Bubble.fillType = fillType;
                // Draw, GetTextRectangle and GetPath get the same corner (60, 45) and page size,
                // so they describe one bubble.
                Bitmap page = Photos.Plain(200, 150, Color.Gray);
                using (Graphics g = Graphics.FromImage(page))
                    bubble.Draw(g, 1f, 60, 45, 200, 150);
                RectangleF text = bubble.GetTextRectangle(60, 45, 200, 150);
                int black = 0;
                // Scans the middle row of the text rectangle; any pixel with red below 80 counts
                // as drawn text.
                for (int x = (int)text.Left; x < text.Right; x++)
                    if (page.GetPixel(x, (int)(text.Y + text.Height / 2)).R < 80) black++;
                Assert.True(black > 0, "no text drawn");
                // 15 pixels left of the text centre the page must be exactly white, in both
                // styles, so the bubble's inside is painted over the grey.
                Assert.Equal(Color.White.ToArgb(), page.GetPixel((int)(text.X + text.Width / 2) - 15, (int)(text.Y + text.Height / 2)).ToArgb());

                // Along the top edge of the outline, the bubble's border is black unless outlines are off.
                GraphicsPath path = bubble.GetPath(60, 45, 200, 150);
                // Finds the outline's highest point. The pixel there must be dark (red below 100)
                // in Solid and must not be in NoOutlines.
                PointF top = path.PathPoints[0];
                foreach (PointF p in path.PathPoints)
                    if (p.Y < top.Y) top = p;
                Color edge = page.GetPixel((int)top.X, (int)top.Y);
                Assert.Equal(fillType == Colorer.FillType.Solid, edge.R < 100);
            }
            // Puts the static style back so later drawing uses Solid.
            Bubble.fillType = Colorer.FillType.Solid;
        }

        [Fact]
        public void ASavedBubbleKeepsItsLetterPlaceTextAndFont()
        {
            Bubble bubble = Make(Shape.Letter.W);
            // Place is set away from the defaults so the round trip has to carry it.
            bubble.x = 0.1f;
            bubble.y = 0.6f;
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            // The BubbleSerializable is what gets written, and the Bubble constructor rebuilds
            // from it.
            formatter.Serialize(stream, new BubbleSerializable(bubble));
            stream.Position = 0;
            Bubble restored = new Bubble((BubbleSerializable)formatter.Deserialize(stream));

            // Width and height of 0.25 were never set here, so they must come back as the
            // defaults.
            Assert.Equal(new object[] { Shape.Letter.W, 0.1f, 0.6f, 0.25f, 0.25f, "Hi", bubble.font },
                new object[] { restored.letter, restored.x, restored.y, restored.width, restored.height, restored.text, restored.font });
            // Equal path points at 100 x 100 show that the shape is rebuilt from the saved letter.
            Assert.Equal(bubble.GetPath(0, 0, 100, 100).PathPoints, restored.GetPath(0, 0, 100, 100).PathPoints);
        }
    }
}
