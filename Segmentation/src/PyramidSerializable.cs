/*
 * Copies a Pyramid's sizes, flat pixel and edge arrays, current groups, sketch and edge level
 * lengths into one [Serializable] object. The constructor reads the last entry of each level
 * offset table to learn how many pixel and edge entries exist across all levels. It then allocates
 * arrays of exactly that size and copies them entry by entry. Dispose releases most of those
 * arrays and the group list, then forces a garbage collection, so the object must not be used
 * after it.
 */
using System;
using System.Collections;

namespace Segmentation
{
    /// <summary>
    /// Serializable class for pyramid serialization.
    /// </summary>
    [Serializable]
    public class PyramidSerializable
    {
        // Public fields

        public int[] edgeChild;
        public int edgeLength;
        public int[] edgeLevelLength;
        public int[] edgeLevelOffset;
        public int[] edgeMap;
        public int[] edgePair;
        public int[] edgeReverse;
        public int[] edgeReverseMap;
        public int[] edgeSib;
        public ArrayList groups; // Groups
        public int height;
        public int level;
        public int levelCount;
        public int[] pixelArea;
        public int[] pixelChild;
        public int pixelLength;
        public int[] pixelLevelOffset;
        public int[] pixelParent;
        public int[] pixelSib;
        public ushort[] pixelValue;
        public Sketcher.SketchSerializable sketchSerializable;
        public int width;

        /// <summary>
        /// Constructor for serializable class.
        /// </summary>
        /// <param name="pyr"> Pyramid class. </param>
        public PyramidSerializable(Pyramid pyr)
        {
            width = pyr.width;
            height = pyr.height;
            levelCount = pyr.levelCount;
            level = pyr.level;

            // Creating pixel serialized array.
            pixelLength = pyr.pixelLevelOffset[levelCount + 1];
            // The offset table holds levelCount + 2 entries, so entry levelCount + 1 marks the end
            // of the last level and is used as the total; for example offsets {0, 64, 80, 84} with
            // levelCount 2 give 84 pixel entries.
            pixelArea = new int[pixelLength];
            // Pixel values take three ushorts per entry, stored at 3i, 3i + 1 and 3i + 2.
            pixelValue = new ushort[pixelLength * 3];
            pixelParent = new int[pixelLength];
            pixelSib = new int[pixelLength];
            pixelChild = new int[pixelLength];
            pixelLevelOffset = new int[levelCount + 2];
            // These two maps are indexed by pixel entry rather than by edge, so they share
            // pixelLength.
            edgeMap = new int[pixelLength];
            edgeReverseMap = new int[pixelLength];

            // Creating pixel serialized array.
            for (int i = 0; i < pixelLevelOffset.Length; i++)
                pixelLevelOffset[i] = pyr.pixelLevelOffset[i];
            // Each source array must hold at least pixelLength entries, and pyr.pixelValue at
            // least three times that, or the copy throws IndexOutOfRangeException.
            for (int i = 0; i < pixelLength; i++)
            {
                pixelArea[i] = pyr.pixelArea[i];
                pixelValue[3 * i] = pyr.pixelValue[3 * i];
                pixelValue[3 * i + 1] = pyr.pixelValue[3 * i + 1];
                pixelValue[3 * i + 2] = pyr.pixelValue[3 * i + 2];
                pixelParent[i] = pyr.pixelParent[i];
                pixelSib[i] = pyr.pixelSib[i];
                pixelChild[i] = pyr.pixelChild[i];

                edgeMap[i] = pyr.edgeMap[i];
                edgeReverseMap[i] = pyr.edgeReverseMap[i];
            }

            // Updating groups.
            groups = new ArrayList();

            for (int i = 0; i < pyr.groups.Count; i++)
            {
                Group group = (Group)pyr.groups[i];

                // Groups whose current flag is false are left out, and the running count of kept
                // groups is passed as the id.
                if (group.current)
                    groups.Add(new GroupSerializable(group, groups.Count));
            }

            // Creating edge serialized array.
            edgeLength = pyr.edgeLevelOffset[levelCount + 1];
            // edgeLength comes from entry levelCount + 1 of the edge offsets, the same way
            // pixelLength does.
            edgeLevelOffset = new int[levelCount + 2];

            for (int i = 0; i < edgeLevelOffset.Length; i++)
                edgeLevelOffset[i] = pyr.edgeLevelOffset[i];

            // Each edge keeps two ints in edgePair, at 2i and 2i + 1.
            edgePair = new int[2 * edgeLength];
            edgeReverse = new int[edgeLength];
            edgeSib = new int[edgeLength];
            edgeChild = new int[edgeLength];

            for (int i = 0; i < edgeLength; i++)
            {
                edgePair[2 * i] = pyr.edgePair[2 * i];
                edgePair[2 * i + 1] = pyr.edgePair[2 * i + 1];
                edgeReverse[i] = pyr.edgeReverse[i];
                edgeChild[i] = pyr.edgeChild[i];
                edgeSib[i] = pyr.edgeSib[i];
            }

            // Creating serializable sketch class.
            sketchSerializable = new Sketcher.SketchSerializable(pyr.sketch);

            // Copying level length arrays.
            edgeLevelLength = new int[levelCount];
            // Only the first levelCount entries are copied, so pyr.edgeLevelLength must hold at
            // least that many.
            Array.Copy(pyr.edgeLevelLength, edgeLevelLength, edgeLevelLength.Length);
        }

        public void Dispose()
        {
            pixelValue = null;
            pixelArea = null;
            pixelParent = null;
            pixelChild = null;
            pixelSib = null;
            pixelLevelOffset = null;
            edgeMap = null;
            edgeReverseMap = null;
            edgePair = null;
            edgeChild = null;
            edgeSib = null;
            edgeReverse = null;
            edgeLevelOffset = null;
            // After the first call groups is null, so a second call throws NullReferenceException
            // here.
            groups.Clear();
            groups = null;
            GC.Collect();
        }
    }
}
