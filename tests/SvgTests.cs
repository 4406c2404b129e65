/*
 * Builds a segmentator from the shapes photo and adds a speech bubble, then writes its outlines,
 * fills and bubbles as an SVG temp file and reloads the file as XML. The Path helper turns a
 * path's "d" back into a GraphicsPath at page scale. Fill paths are sampled on a 10-pixel grid,
 * outline points are checked against the known box, dot and disc, and the bubble text and path are
 * looked up by element and class.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Bubbler;
using Segmentation;
using Svg;
using Xunit;

namespace Tests
{
    public class SvgTests
    {
        /// <summary>
        /// The figures of an SVG path's "d" (M, L and z only), scaled to the page.
        /// </summary>
        private static GraphicsPath Path(XmlNode node, float scale)
        {
            GraphicsPath path = new GraphicsPath();
            // Splitting on 'M' gives one piece per figure, and RemoveEmptyEntries drops the empty
            // piece before the first M. The L and z letters stay in each piece but are skipped,
            // because only number pairs are matched below.
            foreach (string figure in node.Attributes["d"].Value.Split(new[] { 'M' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ArrayList points = new ArrayList();
                // Each match is an "x,y" pair. Scaling by 2 takes the 150 by 100 working
                // coordinates up to the 300 by 200 page that the checks use.
                foreach (Match m in Regex.Matches(figure, @"(-?[\d.]+),(-?[\d.]+)"))
                    points.Add(new PointF(scale * float.Parse(m.Groups[1].Value), scale * float.Parse(m.Groups[2].Value)));
                // StartFigure keeps each move-to as a separate figure, so IsVisible tests the
                // subpaths as distinct closed shapes rather than one joined polyline.
                path.StartFigure();
                path.AddLines((PointF[])points.ToArray(typeof(PointF)));
            }
            return path;
        }

        [Fact]
        public void TheCartoonIsWrittenAsSvg()
        {
            Segmentator segmentator = new Segmentator(Photos.Shapes(), 300, 200, 150, 100);
            segmentator.bubbles.Add(BubblerTests.Make(Shape.Letter.c));

            StillSvg still = new StillSvg(300, 200, 0f);
            still.AddData(new Outlines(segmentator.sketch.Scale(150, 100)), new Fills(segmentator.pyramid),
                segmentator.bubbles, 150, 100);
            string file = System.IO.Path.GetTempFileName();
            still.ToFile(file);
            XmlDocument svg = new XmlDocument();
            svg.Load(file);
            File.Delete(file);

            // The regions cover the page and, away from their edges, the box shows red and the disc
            // blue, over any other region.
            ArrayList fills = new ArrayList(), paths = new ArrayList();
            foreach (XmlNode node in svg.GetElementsByTagName("path"))
            {
                if (node.Attributes["class"].Value != "colorPath") continue;
                fills.Add(node.Attributes["fill"].Value);
                paths.Add(Path(node, 2));
            }
            for (int y = 5; y < 200; y += 10)
            {
                for (int x = 5; x < 300; x += 10)
                {
                    string shown = null;
                    // The last path containing the point wins, as in SVG, where a later element is
                    // painted on top of earlier ones.
                    for (int i = 0; i < paths.Count; i++)
                        if (((GraphicsPath)paths[i]).IsVisible(x, y))
                            shown = (string)fills[i];
                    Assert.True(shown != null, x + "," + y + " is not painted");
                    // Rectangle is a struct, so inflating these copies leaves Photos.Box
                    // unchanged. The two copies bound a 6-pixel band around the box border where
                    // no colour is checked.
                    Rectangle outer = Photos.Box, inner = Photos.Box;
                    outer.Inflate(6, 6);
                    inner.Inflate(-6, -6);
                    // r is the distance from (220, 100), the centre of a disc of radius 40. For
                    // example (220, 100) gives r = 0, so it must show the disc colour.
                    double r = Math.Sqrt(Math.Pow(x - 220, 2) + Math.Pow(y - 100, 2));
                    if (inner.Contains(x, y))
                        Assert.True(shown == "#FE0000", "red at " + x + "," + y + " shows " + shown);
                    else if (!outer.Contains(x, y) && Math.Abs(r - 40) > 6)
                        Assert.True((shown == "#0000FE") == (r < 40) && shown != "#FE0000", x + "," + y + " shows " + shown);
                }
            }

            int outlines = 0;
            foreach (XmlNode node in svg.GetElementsByTagName("path"))
            {
                if (node.Attributes["class"].Value != "outlinePath") continue;
                outlines++;
                foreach (PointF p in Path(node, 2).PathPoints)
                {
                    double r = Math.Sqrt(Math.Pow(p.X - 220, 2) + Math.Pow(p.Y - 100, 2));
                    // Here the outline band is 5 wide around the box and the dot, so any outline
                    // point must hug one of the three shapes.
                    RectangleF outer = Photos.Box, inner = Photos.Box, dot = Photos.Dot;
                    outer.Inflate(5, 5);
                    inner.Inflate(-5, -5);
                    dot.Inflate(5, 5);
                    Assert.True(Math.Abs(r - 40) <= 5 || (outer.Contains(p) && !inner.Contains(p)) || dot.Contains(p),
                        "outline point " + p + " is off the shapes");
                }
            }
            Assert.True(outlines >= 2);

            XmlNode text = Assert.Single(svg.GetElementsByTagName("text").Cast<XmlNode>());
            Assert.Equal("Hi", text.InnerText);
            Assert.Contains(svg.GetElementsByTagName("path").Cast<XmlNode>(), n => n.Attributes["class"].Value == "bubblePath");

            // ToFile is called with an empty name, and the test fails if that call throws.
            still.ToFile("");
        }
    }
}
