using System.Collections;
using System.Drawing;
using Bubbler;
using Coloring;
using Sketcher;

namespace Segmentation
{
    /// <summary>
    /// Holds a photo's whole cartoon: the photo, its sketch, the pyramid of colour regions, the
    /// colourers and the speech bubbles.
    /// </summary>
    public class Segmentator
    {
        // Shortest line, in pixels, whose strength counts toward the initial sketch threshold.
        private const float minLineLength = 10f;

        public ArrayList bubbles = new ArrayList();
        public Colorer colorer;
        public int height; // Preprocessing height
        public Colorer map;
        public Bitmap photo;
        public Pyramid pyramid;
        public int pyrHeight;
        public int pyrWidth;
        public bool showColor = true;
        public bool showSketch = true;
        public Sketch sketch;
        public int width; // Preprocessing width

        // Line sketch bubble parameters.
        public Color lineColor = System.Drawing.Color.Black;
        public int lineLength = 1;
        public float lineSpacing = 1f;
        public float lineWidth = 1f;

        /// <summary>
        /// Makes the cartoon of a photo: its sketch at width x height, the pyramid at pyrWidth x
        /// pyrHeight set to a middle level, and colourers that map pyramid coordinates onto
        /// width x height bitmaps.
        /// </summary>
        public Segmentator(Bitmap photo, int width, int height, int pyrWidth, int pyrHeight)
        {
            this.photo = photo;
            this.width = width;
            this.height = height;
            this.pyrWidth = pyrWidth;
            this.pyrHeight = pyrHeight;

            sketch = new Sketch(new Bitmap(photo, width, height));
            sketch.Make(sketch.GetInitialThreshold(minLineLength));

            pyramid = new Pyramid(photo, sketch, pyrWidth, pyrHeight);
            pyramid.SetLevel(pyramid.levelCount / 2);

            float scalex = (float)pyrWidth / width;
            float scaley = (float)pyrHeight / height;
            colorer = new Colorer(Colorer.FillType.Solid, width, height, scalex, scaley);
            map = new Colorer(Colorer.FillType.Map, width, height, scalex, scaley);
        }

        /// <summary>
        /// Restores a saved cartoon.
        /// </summary>
        /// <param name="segmentatorSerializable"> Saved segmentator. </param>
        public Segmentator(SegmentatorSerializable segmentatorSerializable)
        {
            photo = segmentatorSerializable.photo;
            width = segmentatorSerializable.width;
            height = segmentatorSerializable.height;
            pyrWidth = segmentatorSerializable.pyrWidth;
            pyrHeight = segmentatorSerializable.pyrHeight;
            pyramid = new Pyramid(segmentatorSerializable.pyramid);
            colorer = new Colorer(segmentatorSerializable.colorer);
            map = new Colorer(segmentatorSerializable.map);
            sketch = new Sketch(segmentatorSerializable.sketch);
            showColor = segmentatorSerializable.showColor;
            showSketch = segmentatorSerializable.showSketch;

            for (int i = 0; i < segmentatorSerializable.bubbles.Count; i++)
                bubbles.Add(new Bubble((BubbleSerializable)segmentatorSerializable.bubbles[i]));

            lineWidth = segmentatorSerializable.lineWidth;
            lineSpacing = segmentatorSerializable.lineSpacing;
            lineColor = segmentatorSerializable.lineColor;
            lineLength = segmentatorSerializable.lineLength;
        }
    }
}
