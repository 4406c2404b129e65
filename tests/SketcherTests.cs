using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Sketcher;
using Xunit;

namespace Tests
{
    public class SketcherTests
    {
        /// <summary>
        /// The middle of the border that edges[index] marks, in cells of the outline's grid
        /// (the layout Builder.Initiate makes: a right then a lower edge per pixel, the last row
        /// right edges only).
        /// </summary>
        private static PointF Border(Outline outline, int index)
        {
            int row = index / (2 * outline.width - 1), k = index % (2 * outline.width - 1);
            if (row == outline.height - 1) return new PointF(k + 1, row + 0.5f);
            if (k == 2 * (outline.width - 1)) return new PointF(outline.width - 0.5f, row + 1);
            if (k % 2 == 0) return new PointF(k / 2 + 1, row + 0.5f);
            return new PointF(k / 2 + 0.5f, row + 1);
        }

        [Fact]
        public void SketchFindsTheEdgesOfARectangleOnTheBottom()
        {
            Bitmap photo = Photos.Plain(100, 80, Color.White);
            using (Graphics g = Graphics.FromImage(photo))
                g.FillRectangle(Brushes.Red, 20, 40, 30, 40);
            Sketch sketch = new Sketch(photo);
            sketch.Make(sketch.GetInitialThreshold(10));

            Assert.NotEmpty(sketch.hysteresis.lines);
            foreach (Line line in sketch.hysteresis.lines)
                foreach (Point p in line.pixels)
                    Assert.True((Math.Abs(p.X - 20) <= 2 || Math.Abs(p.X - 50) <= 2 || Math.Abs(p.Y - 40) <= 2)
                        && p.X >= 17 && p.X <= 53 && p.Y >= 37, "pixel " + p + " is off the rectangle's edges");

            // At a tenth of the size the rectangle's sides are the borders x = 2 and x = 5 and its
            // top is y = 4; the bottom row of cells has its own edge layout.
            Outline outline = sketch.Scale(10, 8);
            outline.ComputeEdges();
            List<PointF> marked = new List<PointF>();
            for (int i = 0; i < outline.edges.Length; i++)
            {
                if (!outline.edges[i]) continue;
                PointF border = Border(outline, i);
                marked.Add(border);
                Assert.True(((border.X == 2 || border.X == 5) && border.Y > 4) || (border.Y == 4 && border.X > 2 && border.X < 5),
                    "border " + border + " is off the rectangle");
            }
            Assert.Contains(new PointF(2, 7.5f), marked);
            Assert.Contains(new PointF(5, 7.5f), marked);

            // Computing them again gives the same edges.
            bool[] edges = outline.edges;
            outline.ComputeEdges();
            Assert.Equal(edges, outline.edges);
        }

        [Fact]
        public void AStrokeDrawnByHandIsAddedAndErased()
        {
            Sketch sketch = new Sketch(Photos.Plain(40, 30, Color.White));
            sketch.Make(sketch.GetInitialThreshold(10));
            Outline outline = sketch.Scale(40, 30);
            Assert.Empty(outline.lines);

            // The gap from (10,10) to (13,11) is filled as a line is drawn.
            ArrayList stroke = new ArrayList { new Point(10, 10), new Point(13, 11), new Point(14, 11), new Point(15, 11) };
            outline.Add(stroke);
            Line line = (Line)Assert.Single(sketch.hysteresis.lines);
            Assert.Equal(new object[] { new Point(10, 10), new Point(11, 10), new Point(12, 11), new Point(13, 11), new Point(14, 11), new Point(15, 11) },
                line.pixels.ToArray());
            Assert.Single(outline.lines);

            outline.Remove(stroke);
            Assert.Empty(sketch.hysteresis.lines);
            Assert.Empty(outline.lines);
        }
    }
}
