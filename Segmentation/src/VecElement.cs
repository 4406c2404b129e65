using System;
using System.Drawing;

namespace Segmentation
{
    /// <summary>
    /// GetBeziers replaces Polyline elements with Bezier ones. Line elements are read only for
    /// neighbour tangents.
    /// </summary>
    public enum VecElementType { Line, Bezier, Polyline, Edge };

    /// <summary>
    /// Vector element.
    /// </summary>
    public class VecElement
    {
        /// <summary>
        /// Pixels.
        /// </summary>
        public PointF[] pixels;

        /// <summary>
        /// Type of element.
        /// </summary>
        public VecElementType type;

        /// <summary>
        /// Constructor for vector element.
        /// </summary>
        /// <param name="type"> Type of vector element. </param>
        /// <param name="pixels"> Pixels in element. </param>
        public VecElement(VecElementType type, PointF[] pixels)
        {
            this.type = type;
            // The array is stored, not copied. LevelBeziers later moves control points in place
            // through this reference.
            this.pixels = pixels;
        }
    }
}
