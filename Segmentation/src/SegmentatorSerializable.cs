/*
 * Snapshots a Segmentator into one [Serializable] object. Sizes, display flags and line settings
 * are copied as values, while the pyramid, colorer, map, sketch and each bubble are wrapped by
 * their own serializable constructors. The photo is held as the same Bitmap reference. Dispose
 * frees the pyramid and sketch snapshots, drops the other references and forces a garbage
 * collection.
 */
using System;
using System.Drawing;
using Coloring;
using Bubbler;
using Sketcher;
using System.Collections;

namespace Segmentation
{
    [Serializable]
    public class SegmentatorSerializable
    {
        public ArrayList bubbles;
        public ColorerSerializable colorer; // Colorer
        public int height;
        public ColorerSerializable map; // Map show thing..
        public Bitmap photo;
        public PyramidSerializable pyramid; // Pyramid
        public int pyrHeight;
        public int pyrWidth;
        public bool showColor;
        public bool showSketch;
        public SketchSerializable sketch; // Sketch
        public int width; // Preprocessing width

        // Line sketch bubble parameters.
        public Color lineColor = System.Drawing.Color.Black;
        public int lineLength = 1;
        public float lineSpacing = 1f;
        public float lineWidth = 1f;

        /// <summary>
        /// Constructor for SegmentatorSerializable.
        /// </summary>
        /// <param name="segmentator"> Segmentator class. </param>
        public SegmentatorSerializable(Segmentator segmentator)
        {
            photo = segmentator.photo;
            width = segmentator.width;
            height = segmentator.height;
            pyrWidth = segmentator.pyrWidth;
            pyrHeight = segmentator.pyrHeight;
            pyramid = new PyramidSerializable(segmentator.pyramid);
            colorer = new ColorerSerializable(segmentator.colorer);
            map = new ColorerSerializable(segmentator.map);
            sketch = new SketchSerializable(segmentator.sketch);
            showColor = segmentator.showColor;
            showSketch = segmentator.showSketch;

            // Creating bubbles.
            bubbles = new ArrayList();

            // Every bubble entry is cast to Bubble, so any other object in the list throws
            // InvalidCastException.
            for (int i = 0; i < segmentator.bubbles.Count; i++)
            {
                BubbleSerializable serializable =
                    new BubbleSerializable((Bubble)segmentator.bubbles[i]);
                bubbles.Add(serializable);
            }

            // Storing shizz..
            lineWidth = segmentator.lineWidth;
            lineSpacing = segmentator.lineSpacing;
            lineColor = segmentator.lineColor;
            lineLength = segmentator.lineLength;
        }

        /// <summary>
        /// Special disposing function.
        /// </summary>
        public void Dispose()
        {
            // PyramidSerializable.Dispose runs GC.Collect itself, so garbage collection is forced
            // at least twice when pyramid is set.
            if (pyramid != null) pyramid.Dispose();

            if (sketch != null) sketch.Dispose();

            // Leave serialized classes to be collected.
            if (colorer != null) colorer = null;

            // Setting these to null only drops this object's references; the Bitmap itself is not
            // disposed here.
            if (map != null) map = null;

            if (photo != null) photo = null;

            GC.Collect();
        }
    }
}
