/*
 * Fits a pixel run with a chain of cubic Bezier segments. The constructor orients the run so it
 * starts at its smaller end by an X-then-Y key and wraps it as one Polyline element. GetBeziers
 * replaces that element with Bezier segments spanning up to 16 index steps, and LevelBeziers
 * smooths the joints. If the input was flipped, the constructor flips the list and each segment's
 * control points back so the result follows the input order. The elements list is the only state
 * the methods share, and both helpers edit it in place and return it.
 */
using System;
using System.Drawing;
using System.Collections;

namespace Segmentation
{
    /// <summary>
    /// Vector piece, built from vector elements.
    /// </summary>
    public class VecPiece
    {
        /// <summary>
        /// Elements: Lines and/or beziers.
        /// </summary>
        public ArrayList elements = new ArrayList();

        /// <summary>
        /// Constructor for vector piece.
        /// </summary>
        /// <param name="pixels"> Pixels in piece. </param>
        public VecPiece(Point[] pixels)
        {
            // Creating array of pixels as floats.
            PointF[] polyline = new PointF[pixels.Length];
            // The key compares X first and Y second; for ends (2, 5) and (1, 900) the keys are
            // 2000005 and 1000900, so the run is reversed to start at (1, 900). Fitting from a
            // fixed end gives the same curves whichever end the run is listed from. An empty array
            // throws at pixels[0].
            bool reverse = false;

            // Reversing the pixels if necessary..
            if (pixels[0].X * 1000000 + pixels[0].Y > 
                pixels[pixels.Length - 1].X * 1000000 +
                pixels[pixels.Length - 1].Y)
                reverse = true;

            // Working out line from the points..
            if (reverse)
            {
                for (int i = 0; i < pixels.Length; i++)
                    polyline[i] = new PointF(
                        (float)pixels[pixels.Length - i - 1].X,
                        (float)pixels[pixels.Length - i - 1].Y);
            }
            else
            {
                for (int i = 0; i < pixels.Length; i++)
                    polyline[i] = new PointF((float)pixels[i].X, (float)pixels[i].Y);
            }

            VecElement element = 
                new VecElement(VecElementType.Polyline, polyline);
            elements = new ArrayList();
            elements.Add(element);
            // Each segment spans at most 16 index steps, fewer for closed loops as GetBeziers
            // decides.
            elements = GetBeziers(elements, 16);
            elements = LevelBeziers(elements);

            // Reversing back again..
            if (reverse)
            {
                // Reversing only the list order would leave each segment running backwards, so
                // each control point array is flipped as well.
                elements.Reverse();

                for (int i = 0; i < elements.Count; i++)
                {
                    element = (VecElement)elements[i];
                    PointF[] line = new PointF[element.pixels.Length];

                    for (int j = 0; j < element.pixels.Length; j++)
                        line[j] = element.
                            pixels[element.pixels.Length - j - 1];

                    element.pixels = line;
                }
            }
        }

        /// <summary>
        /// Builds one cubic Bezier from pixels[start] to pixels[stop]. Both inner control points
        /// start at the chord midpoint. a, b and c describe the chord line, so a*x + b*y + c is
        /// zero at both ends and its sign tells which side a point lies on. The first inner point
        /// is pulled towards the pixel farthest from the chord in the first half, and the second
        /// towards the farthest in the second half, each by curvature. With curvature 0.5, end (0,
        /// 0) and farthest pixel (4, 2), the control point becomes (2, 1).
        /// </summary>
        public VecElement Bezier(PointF[] pixels, int start, int stop, float curvature,
            bool startDefined, bool stopDefined, double startAng, double stopAng)
        {
            // Generating initial control points.
            PointF[] points = new PointF[4];

            points[0] = new PointF(pixels[start].X, pixels[start].Y);
            points[1] = new PointF((0.5f * pixels[start].X + 0.5f * pixels[stop].X),
                (0.5f * pixels[start].Y + 0.5f * pixels[stop].Y));
            points[2] = new PointF((0.5f * pixels[start].X + 0.5f * pixels[stop].X),
                (0.5f * pixels[start].Y + 0.5f * pixels[stop].Y));
            points[3] = new PointF(pixels[stop].X, pixels[stop].Y);

            double a = points[0].Y - points[3].Y; // dy.
            double b = points[3].X - points[0].X; // -dx.
            double c = points[3].Y * points[0].X - points[0].Y * points[3].X;
            double distance = -1;
            double maxDistance = -1;
            int i = start + 1;

            // Project upper.
            for (; i < start + 0.5 * (stop - start); i++)
            {
                // If both ends are the same point, a, b and c are all zero, distance is NaN, no
                // comparison succeeds and the inner points stay at that point.
                distance = Math.Abs(a * pixels[i].X + b * pixels[i].Y + c) /
                    Math.Sqrt(a * a + b * b);

                if (distance > maxDistance)
                {
                    points[1] = new PointF((1f - curvature) * points[0].X + curvature *
                        pixels[i].X, (1f - curvature) * points[0].Y + curvature *
                        pixels[i].Y);
                    maxDistance = distance;
                }
            }

            // A known start tangent replaces the first inner point with one at the same distance
            // along startAng, but only if it lies on the same side of the chord, tested by the
            // product of the two line values being positive.
            if (startDefined)
            {
                float x = points[0].X + (float)(maxDistance * Math.Cos(startAng));
                float y = points[0].Y + (float)(maxDistance * Math.Sin(startAng));

                bool same = (a * points[1].X + b * points[1].Y + c) *
                    (a * x + b * y + c) > 0;

                if (same) points[1] = new PointF(x, y);
            }

            // Project lower.
            distance = -1;
            // i is not reset, so the second half resumes where the first stopped and the halves do
            // not overlap; only the maximum restarts.
            maxDistance = -1;

            for (; i < stop; i++)
            {
                distance = Math.Abs(a * pixels[i].X + b * pixels[i].Y + c) /
                    Math.Sqrt(a * a + b * b);

                if (distance > maxDistance)
                {
                    points[2] = new PointF((1f - curvature) * points[3].X + 
                        curvature * pixels[i].X, (1f - curvature) * points[3].Y + 
                        curvature * pixels[i].Y);
                    maxDistance = distance;
                }
            }

            // Same side test for the end tangent, measured from the stop point.
            if (stopDefined)
            {
                float x = points[3].X + (float)(maxDistance * Math.Cos(stopAng));
                float y = points[3].Y + (float)(maxDistance * Math.Sin(stopAng));

                bool same = (a * points[2].X + b * points[2].Y + c) *
                    (a * x + b * y + c) > 0;

                if (same) points[2] = new PointF(x, y);
            }

            VecElement element = new VecElement(VecElementType.Bezier, points);

            return element;
        }

        /// <summary>
        /// Replaces each Polyline element with Bezier segments at the same list position. A cut is
        /// made when i - start reaches size or at the last point, and consecutive segments share
        /// their boundary pixel; for 40 points and size 16 the segments are [0, 16], [16, 32] and
        /// [32, 39]. Later loop passes skip the inserted Beziers because only Polyline elements are
        /// processed.
        /// </summary>
        public ArrayList GetBeziers(ArrayList elements, int size)
        {
            for (int e = 0; e < elements.Count; e++)
            {
                VecElement element = (VecElement)elements[e];

                if (element.type != VecElementType.Polyline) continue;

                float curvature = 0.5f;
                // A closed loop, whose first and last points are equal, caps size at a quarter of
                // its length rounded up, e.g. 40 points give min(16, 10) = 10; size stays lowered
                // for any later polylines in the list.
                if (element.pixels[0] ==
                    element.pixels[element.pixels.Length - 1])
                    size = Math.Min(size,
                        (int)Math.Min(size,
                        Math.Ceiling((float)element.pixels.Length / 4)));
                // The position is taken before removal so the segments are inserted where the
                // polyline was.
                int pos = elements.IndexOf(element);
                elements.Remove(element);
                int step = Math.Max(1, element.pixels.Length / size);
                double count = (double)element.pixels.Length / (double)step;
                int start = 0;

                for (int i = 1; i < element.pixels.Length; i++)
                {
                    if (i - start >= size ||
                        i == element.pixels.Length - 1)
                    {
                        int stop = i;
                        double priorAng = 0;
                        double nextAng = 0;
                        bool priorSet = false;
                        bool nextSet = false;

                        // pos moves past each inserted segment, so elements[pos - 1] is the
                        // element before the polyline only for the first segment; later segments
                        // see the previous Bezier and get no start tangent.
                        if (pos > 0)
                        {
                            VecElement prior =
                                (VecElement)elements[pos - 1];

                            if (prior.type == VecElementType.Line)
                            {
                                PointF one = prior.pixels[prior.pixels.Length - 2];
                                PointF two = prior.pixels[prior.pixels.Length - 1];
                                priorAng = 0;

                                // Coincident points leave the angle at 0 but still mark it as set.
                                if (two.Y != one.Y || two.X != one.X)
                                    priorAng = Math.Atan2(two.Y - one.Y,
                                        two.X - one.X);
                                priorSet = true;
                            }
                        }

                        // Only the last segment looks at elements[pos], which is the element that
                        // followed the polyline; its angle points from that line's second point
                        // back to its first, the direction the end control point should leave the
                        // stop point.
                        if (stop == element.pixels.Length - 1 &&
                            pos < elements.Count)
                        {
                            VecElement next =
                                (VecElement)elements[pos];

                            if (next.type == VecElementType.Line)
                            {
                                PointF one = next.pixels[0];
                                PointF two = next.pixels[1];
                                nextAng = 0;

                                if (one.Y != two.Y || one.X != two.X)
                                    nextAng = Math.Atan2(one.Y - two.Y,
                                        one.X - two.X);
                                nextSet = true;
                            }
                        }

                        VecElement new1 = Bezier(element.pixels, start,
                            stop, curvature, priorSet, nextSet, priorAng, nextAng);

                        elements.Insert(pos, new1);
                        pos++;
                        start = stop;
                    }
                }
            }

            return elements;
        }

        /// <summary>
        /// Smooths joints between consecutive Bezier elements by rotating the two control points
        /// next to each joint so they line up, keeping their distances from the joint. Segments
        /// from GetBeziers share their boundary pixel, so p2 and p3 are the same joint, and p1, the
        /// joint and p4 form a triangle.
        /// </summary>
        public ArrayList LevelBeziers(ArrayList elements)
        {
            for (int i = 0; i < elements.Count - 1; i++)
            {
                VecElement prior = (VecElement)elements[i];
                VecElement next = (VecElement)elements[i + 1];

                if (prior.type == VecElementType.Bezier &&
                    next.type == VecElementType.Bezier)
                {
                    PointF p1 = prior.pixels[prior.pixels.Length - 2];
                    PointF p2 = prior.pixels[prior.pixels.Length - 1];
                    double ang1 = 0;

                    if (p2.Y != p1.Y || p2.X != p1.X)
                        ang1 = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);

                    PointF p3 = next.pixels[0];
                    PointF p4 = next.pixels[1];
                    double ang2 = 0;

                    if (p3.Y != p4.Y || p3.X != p4.X)
                        ang2 = Math.Atan2(p3.Y - p4.Y, p3.X - p4.X);

                    double b = Math.Sqrt((p3.X - p4.X) * (p3.X - p4.X) +
                        (p3.Y - p4.Y) * (p3.Y - p4.Y));
                    double c = Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) +
                        (p1.Y - p2.Y) * (p1.Y - p2.Y));
                    double a = Math.Sqrt((p4.X - p1.X) * (p4.X - p1.X) +
                        (p4.Y - p1.Y) * (p4.Y - p1.Y));
                    // The law of cosines gives the angle at the joint between the two handles, and
                    // (π minus it) / 2 is half the turn away from a straight line; a 120 degree
                    // joint gives 30 degrees per handle.
                    double ang = Math.Acos((b * b + c * c - a * a) / (2 * b * c));

                    ang = (Math.PI - ang) / 2;

                    // Straight joints give 0 and are skipped, as are sharp joints of 90 degrees or
                    // less, which give ang of π/4 or more.
                    if (b > 0.0 && c > 0.0 && ang != 0.0 && Math.Abs(ang) < Math.PI/4)
                    {
                        // Adjusting size of angles.
                        ang2 -= ang;
                        // Each handle turns by ang toward the other; if their directions then do
                        // not differ by π within 0.001, the turn went the wrong way and each is
                        // turned back by 2 * ang.
                        ang1 += ang;

                        // Correcting when going the wrong way.
                        if (Math.Abs(ang2 - ang1) > Math.PI + 0.001 ||
                            Math.Abs(ang2 - ang1) < Math.PI - 0.001)
                        {
                            // Going the wrong way..
                            ang2 += 2 * ang;
                            ang1 -= 2 * ang;
                        }

                        // Adjusting both beziers again.
                        prior.pixels[prior.pixels.Length - 2].X =
                            p2.X - (float)(c * Math.Cos(ang1));
                        prior.pixels[prior.pixels.Length - 2].Y =
                            p2.Y - (float)(c * Math.Sin(ang1));
                        // The next segment's handle is rebuilt at its old length b along ang2, as
                        // the prior one was with c; PointF is a struct, so these writes change the
                        // element arrays in place.
                        next.pixels[1].X = p3.X - (float)(b * Math.Cos(ang2));
                        next.pixels[1].Y = p3.Y - (float)(b * Math.Sin(ang2));
                    }
                }
            }

            return elements;
        }
    }
}
