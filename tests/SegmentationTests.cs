/*
 * Tests for Pyramid: region colours, areas and the background contour, editing with undo and redo,
 * and saving through PyramidSerializer and SegmentatorSerializer. Build makes the pyramid at the
 * photo's full size and middle level, as Segmentator does, so the points in Photos index it
 * directly. Stranger and StrangerFile give a save file that holds a type SaveFileBinder rejects.
 * PyramidSerializer.Read throws on it, while SegmentatorSerializer.Read returns null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Bubbler;
using Segmentation;
using Sketcher;
using Xunit;

namespace Tests
{
    public class SegmentationTests
    {
        private static Pyramid Build()
        {
            Bitmap photo = Photos.Shapes();
            Sketch sketch = new Sketch(photo);
            sketch.Make(sketch.GetInitialThreshold(10));
            Pyramid pyramid = new Pyramid(photo, sketch, photo.Width, photo.Height);
            pyramid.SetLevel(pyramid.levelCount / 2);
            return pyramid;
        }

        /// <summary>
        /// Passes when each of R, G and B is within the tolerance; ColoringTests uses it too.
        /// </summary>
        internal static void Near(Color expected, Color actual, int tolerance = 3)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, "expected about " + expected + ", got " + actual);
        }

        private static Color At(Pyramid pyramid, Point p)
        {
            return pyramid.GetColor(p.X, p.Y);
        }

        /// <summary>
        /// A serializable type that is no part of a save file; it notes when it is made.
        /// </summary>
        [Serializable]
        private class Stranger
        {
            /// <summary>
            /// Set only by the OnDeserialized callback, so it turns true only if a Stranger was
            /// actually made from a file.
            /// </summary>
            public static bool made;

            [OnDeserialized]
            private void Made(StreamingContext context)
            {
                made = true;
            }
        }

        /// <summary>
        /// A save file holding a Stranger instead of a pyramid or a cartoon.
        /// </summary>
        private static string StrangerFile()
        {
            // The callers delete this temporary file when they are done with it.
            string file = Path.GetTempFileName();
            using (Stream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, new Stranger());
            // Serializing does not run the callback, but a value left from an earlier test is
            // cleared here.
            Stranger.made = false;
            return file;
        }

        [Fact]
        public void APyramidGivesEachShapeItsOwnColour()
        {
            Pyramid pyramid = Build();

            // Every level covers the whole photo, even where a region outgrows a short.
            for (int level = 0; level < pyramid.levelCount; level++)
            {
                int area = 0;
                // The entries from pixelLevelOffset[level] up to pixelLevelOffset[level + 1]
                // belong to one level, and their areas must add up to 300 x 200 = 60000.
                for (int i = pyramid.pixelLevelOffset[level]; i < pyramid.pixelLevelOffset[level + 1]; i++)
                    area += pyramid.pixelArea[i];
                Assert.Equal(300 * 200, area);
            }

            Near(Color.Red, At(pyramid, Photos.InBox));
            Near(Color.Blue, At(pyramid, Photos.InDisc));
            Near(Color.White, At(pyramid, Photos.Outside));

            int regions = pyramid.groups.Count;
            pyramid.SetLevel(pyramid.levelCount - 1);
            // The top level must have fewer regions than the middle level.
            Assert.True(pyramid.groups.Count < regions);

            // The background there holds the shapes as holes, so its outer contour is the photo's
            // frame, closed on its first corner.
            Border background = (Border)pyramid.borders.borders[pyramid.pixelGroup[0]];
            // pixelGroup is indexed x + y * width, so index 0 is the top-left pixel, which is on
            // the white background. That background must have exactly one external assembly.
            Assembly frame = (Assembly)Assert.Single(background.assemblies.ToArray(), a => ((Assembly)a).external);
            Point[] corners = ((Piece)frame.pieces[0]).pixels;
            Assert.Equal(new[] { new Point(0, 0), new Point(300, 0), new Point(300, 200), new Point(0, 200), new Point(0, 0) }, corners);
        }

        [Fact]
        public void RegionsAreMergedSplitDespeckledAndRecolouredWithUndoAndRedo()
        {
            Pyramid pyramid = Build();
            // The dot's centre is (113, 53), and at the middle level it must be a region apart
            // from the box.
            Point box = Photos.InBox, disc = Photos.InDisc, dot = new Point(Photos.Dot.X + 3, Photos.Dot.Y + 3);
            Color red = At(pyramid, box), blue = At(pyramid, disc);
            Assert.NotEqual(red, At(pyramid, dot));

            Assert.True(pyramid.Merge(box.X, box.Y, disc.X, disc.Y));
            Color merged = At(pyramid, box);
            Assert.Equal(merged, At(pyramid, disc));
            Assert.NotEqual(red, merged);
            // A second merge of the same two points returns false, because they are already one
            // region.
            Assert.False(pyramid.Merge(box.X, box.Y, disc.X, disc.Y));

            pyramid.SetColor(Color.Green, box.X, box.Y);
            Near(Color.Green, At(pyramid, disc));
            // The first Undo takes back SetColor and the second takes back the Merge.
            pyramid.Undo();
            Assert.Equal(merged, At(pyramid, box));
            pyramid.Undo();
            Assert.Equal(red, At(pyramid, box));
            Assert.Equal(blue, At(pyramid, disc));
            // The box's outline, rebuilt at every step, is as long as its contours.
            Border outline = (Border)pyramid.borders.borders[pyramid.pixelGroup[box.X + box.Y * pyramid.width]];
            // A border's length must equal the sum of its assemblies' lengths.
            Assert.Equal(outline.assemblies.Cast<Assembly>().Sum(a => a.length), outline.length);
            pyramid.Redo();
            Assert.Equal(merged, At(pyramid, disc));

            // Splitting the merged region takes the clicked shape out again.
            Assert.True(pyramid.Split(box.X, box.Y));
            Near(Color.Red, At(pyramid, box));
            Near(Color.Blue, At(pyramid, disc));

            // Despeckling the box takes in the dot that lies inside it at the top level.
            pyramid.SetLevel(pyramid.levelCount - 1);
            Assert.NotEqual(At(pyramid, box), At(pyramid, dot));
            Assert.True(pyramid.Despeckle(box.X, box.Y, 100));
            Assert.Equal(At(pyramid, box), At(pyramid, dot));
        }

        [Fact]
        public void ASavedPyramidComesBackWithItsColoursAndStillEdits()
        {
            Pyramid pyramid = Build();
            string file = Path.GetTempFileName();
            PyramidSerializer.Save(new PyramidSerializable(pyramid), file);
            Pyramid restored = new Pyramid(PyramidSerializer.Read(file));
            File.Delete(file);

            Assert.Equal(pyramid.level, restored.level);
            // Compares every 7th pixel across and down.
            for (int y = 0; y < 200; y += 7)
                for (int x = 0; x < 300; x += 7)
                    Assert.Equal(pyramid.GetColor(x, y), restored.GetColor(x, y));

            // The restored pyramid must still take edits.
            Assert.True(restored.Merge(Photos.InBox.X, Photos.InBox.Y, Photos.InDisc.X, Photos.InDisc.Y));
            Assert.Equal(At(restored, Photos.InBox), At(restored, Photos.InDisc));

            // A file naming another type is refused before that type is made.
            file = StrangerFile();
            Assert.Throws<SerializationException>(() => PyramidSerializer.Read(file));
            // Stranger.made staying false shows the type was refused before any instance was
            // built.
            Assert.False(Stranger.made);
            File.Delete(file);
        }

        [Fact]
        public void ASavedCartoonIsRebuiltWithItsRegionsAndBubbles()
        {
            // The photo is processed at 300 x 200 and the pyramid is 150 x 100, so the colour loop
            // below runs over pyramid coordinates.
            Segmentator segmentator = new Segmentator(Photos.Shapes(), 300, 200, 150, 100);
            segmentator.bubbles.Add(BubblerTests.Make(Shape.Letter.e));

            string file = Path.GetTempFileName();
            SegmentatorSerializer.Save(new SegmentatorSerializable(segmentator), file);
            Segmentator restored = new Segmentator(SegmentatorSerializer.Read(file));

            Assert.Equal(segmentator.pyramid.level, restored.pyramid.level);
            Assert.Equal(new[] { 300, 200, 150, 100 }, new[] { restored.width, restored.height, restored.pyrWidth, restored.pyrHeight });
            for (int y = 0; y < 100; y += 3)
                for (int x = 0; x < 150; x += 3)
                    Assert.Equal(segmentator.pyramid.GetColor(x, y), restored.pyramid.GetColor(x, y));
            // "Hi" is the text set by BubblerTests.Make.
            Assert.Equal("Hi", ((Bubble)Assert.Single(restored.bubbles)).text);

            File.WriteAllText(file, "not a save");
            // A file that is not a save makes SegmentatorSerializer.Read return null rather than
            // throw.
            Assert.Null(SegmentatorSerializer.Read(file));
            File.Delete(file);

            file = StrangerFile();
            // SegmentatorSerializer also returns null for a rejected type, and still no Stranger
            // is made.
            Assert.Null(SegmentatorSerializer.Read(file));
            Assert.False(Stranger.made);
            File.Delete(file);
        }
    }
}
