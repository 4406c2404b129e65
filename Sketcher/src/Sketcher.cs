using System;
using System.Collections;

namespace Sketcher
{
    /// <summary>
    /// Gaussian.cs:
    /// Smooths image based using kernal created from gaussian
    /// <para>
    /// (seperable one dimensional conv)
    /// </para>
    /// </summary>
    public class Gaussian
    {
        public float[] smoothValue = null; // Gaussian-smoothed pixel values

        private int width;
        private int height;
        private float sigma;
        private float[] kernel;                 // Gaussian Kernel
        private int kernelCenter;               // Center position of kernel

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="grayPixelValue">pixel intensity values to be smoothed</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        /// <param name="sigma">Gaussian sigma</param>
        public Gaussian(ushort[] grayPixelValue, int width, int height,
            float sigma)
        {
            this.width = width;
            this.height = height;
            this.sigma = sigma;
            // Size width * height; the input is read as row-major, index x + y * width, and must
            // hold at least this many values.
            smoothValue = new float[width * height];

            GaussianKernel(sigma);
            Compute(grayPixelValue);
        }

        public void Dispose()
        {
            smoothValue = null;
            kernel = null;
        }

        /// <summary>
        /// compute values using kernal on grayscale image values
        /// </summary>
        /// <param name="grayPixelValue">pixel intensity values to be smoothed</param>
        private unsafe void Compute(ushort[] grayPixelValue)
        {
            float[] temp = new float[width * height];
            fixed (ushort* ptr = grayPixelValue)
            {
                fixed (float* kernelPtr = kernel, tempPtr = temp,
                    smoothPtr = smoothValue)
                {
                    ushort* iPtr = ptr;
                    float* kPtr = kernelPtr;
                    float* tPtr = tempPtr;
                    float* sPtr = smoothPtr;

                    // convolve vertically and horizontally (seperable)
                    for (int i = 0; i < height; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            float dotProduct = 0.0F;
                            float sum = 0.0F;
                            kPtr = kernelPtr;
                            iPtr = ptr + j + i * width - kernelCenter;
                            for (int n = -kernelCenter; n <= kernelCenter; n++)
                            {
                                if ((j + n >= 0 && j + n < width))
                                {
                                    // Pixels past the left or right edge of the row are skipped
                                    // and their weight left out of sum, so a border pixel is a
                                    // weighted mean of only the pixels that exist. iPtr can point
                                    // before the row start here; it is only read when j + n lies
                                    // inside the row.
                                    dotProduct += *iPtr * (*kPtr);
                                    sum += *kPtr;
                                }
                                kPtr++;
                                iPtr++;
                            }

                            // support convolution with incomplete number of pixels
                            if (sum == 0)
                                *tPtr = 0.0F;
                            else
                                *tPtr = dotProduct / sum;
                            tPtr++;
                        }
                    }

                    // The second pass reads the horizontally smoothed temp, not the input, so
                    // together the two 1D passes give the full 2D Gaussian.
                    tPtr = tempPtr;
                    for (int i = 0; i < height; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            float dotProduct = 0.0F;
                            float sum = 0.0F;
                            kPtr = kernelPtr;
                            for (int n = -kernelCenter; n <= kernelCenter; n++)
                            {
                                if ((i + n >= 0 && i + n < height))
                                {
                                    // tPtr walks the intermediate image in row order, so tPtr + n
                                    // * width is the pixel n rows above or below; the bounds check
                                    // keeps the read inside the array.
                                    dotProduct += (*(tPtr + n * width)) *
                                        (*kPtr);
                                    sum += *kPtr;
                                }
                                kPtr++;
                            }

                            // support convolution with incomplete number of pixels
                            if (sum == 0)
                                *sPtr = 0.0F;
                            else
                                *sPtr = dotProduct / sum;

                            tPtr++;
                            sPtr++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// set Gaussian kernal based on given sigma
        /// </summary>
        /// <param name="sigma">Gaussian sigma</param>
        private void GaussianKernel(float sigma)
        {
            // The kernel reaches ceil(3 * sigma) pixels to each side. Example: sigma 1.0 gives
            // width 7 and center 3; sigma 1.4 gives ceil(4.2) = 5, so width 11.
            int kernelW =
                1 + 2 * ((int)Math.Ceiling(3 * sigma));
            // Odd width, so kernelCenter is both the center index and the radius.
            kernelCenter = kernelW / 2;                 // center position
            float sum = 0.0F;

            kernel = new float[kernelW];
        
            for (int i = 0; i < kernelW; i++)
            {
                float dist = i - kernelCenter;
                float gauss =
                    ((float)(Math.Pow(2.71828f, -0.5f * dist * dist / (sigma * sigma)) /
                    (sigma * 2.50663)));
                kernel[i] = gauss;
                sum += gauss;
            }

            // Normalizing to a total of 1 makes the cut-off tails not darken the image.
            for (int i = 0; i < kernelW; ++i)
                kernel[i] /= sum;
        }
    }

    /// <summary>
    /// Gradient.cs:
    /// computes X, Y and XY matrixs from Gaussian smoothing
    /// </summary>
	public class Gradient
	{
        public float[] X = null;    // image gradient X
        public float[] Y = null;    // image gradient Y
        public float[] XY = null;   // image gradient stength
        
        private int width;
        private int height;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="graySmoothPixelValue">smoothed pixel intensity values</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        public Gradient(float[] graySmoothPixelValue, int width, int height)
        {
            this.width = width;
            this.height = height;
            
            Compute(graySmoothPixelValue);
        }
        
        public void Dispose()
        {
            X =  null;
            Y =  null;
            XY = null;
        }
    
        /// <summary>
        /// Compute gradients
        /// </summary>
        /// <param name="graySmoothPixelValue">smoothed pixel intensity values</param>
        private unsafe void Compute(float[] graySmoothPixelValue)
        {
            X = new float[width * height];
            Y = new float[width * height];
            XY = new float[width * height];

            fixed (float* xPtr = X, yPtr = Y, xyPtr = XY,
                gsPtr = graySmoothPixelValue)
            {
                float* xPtr2 = xPtr;
                float* yPtr2 = yPtr;
                float* xyPtr2 = xyPtr;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        int right = j + 1;
                        int left = j - 1;
                        int down = i + 1;
                        int up = i - 1;

                        // this forces the gradients at the image border to be 0
                        if (left < 0) left = 0;
                        if (up < 0) up = 0;
                        if (right > width - 1) right = width - 1;
                        if (down > height - 1) down = height - 1;
                        
                        *xPtr2 = gsPtr[right + i * width] -
                            gsPtr[left + i * width];
                        *yPtr2 = gsPtr[j + down * width] -
                            gsPtr[j + up * width];
                        *xyPtr2 = (float)Math.Sqrt(
                            (*xPtr2) * (*xPtr2) +
                            (*yPtr2) * (*yPtr2));
                        
                        xPtr2++;
                        yPtr2++;
                        xyPtr2++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hysteresis.cs:
    /// Compute potential edges using high and low threshold
    /// </summary>
	public class Hysteresis
	{
        public ArrayList lines = null; // detected lines
        /// <summary>
        /// map holds, for each pixel at x + y * width, the index in lines of the line that owns it,
        /// or -1 if none. Every change to lines has to keep it in step.
        /// </summary>
        public int[] map = null;    // edge map

        public int height;
        public int width;
        /// <summary>
        /// Total pixel count over all lines; it is only recomputed on the sorted path.
        /// </summary>
        public int edgeLength = 0;  // potential edges attached

        /// <summary>
        /// pixels0 is the NMS result; only pixels marked true may start or extend a line.
        /// </summary>
        private  bool[] pixels0;
        private  float[] XY;
        /// <summary>
        /// xp and yp give the 8 neighbor offsets, paired by index, going round from the left pixel.
        /// </summary>
        private short[] xp =
            {-1,-1,0,1,1,1,0,-1};
        private short[] yp =
            {0,-1,-1,-1,0,1,1,1};
        private float lowThreshold;
        private float highThreshold;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pixels0">true/false to say if actually cared about</param>
        /// <param name="XY">potential edge pixels</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        /// <param name="lowThreshold">low end to threshold</param>
        /// <param name="highThreshold">high end to threshold</param>
        /// <param name="sort">sort or not (from HypWindow)</param>
        public unsafe Hysteresis(bool[] pixels0, float[] XY, int width, int height,
            float lowThreshold, float highThreshold, bool sort)
        {
            this.width = width;
            this.height = height;
            this.XY = XY;
            this.pixels0 = pixels0;
            this.lowThreshold = lowThreshold;
            this.highThreshold = highThreshold;
            lines = new ArrayList();

            Compute();

            // Sorting changes line indices, so map is rebuilt from scratch after the sort rather
            // than patched.
            if (sort)
            {
                IComparer comparer =
                    new Line.LineComparer();
                // LineComparer puts longer lines first.
                lines.Sort(comparer);
                edgeLength = 0;
                for (int i = 0; i < lines.Count; ++i)
                    edgeLength += ((Line) lines[i]).pixels.Count;

                fixed (int* mapPtr = map)
                {
                    // loop through map array and set all values to -1
                    int* mPtr = mapPtr;
                    for (int k = 0; k < map.Length; ++k)
                    {
                        *mPtr = -1;
                        mPtr++;
                    }

                    // loop through lines and change corresponding
                    // values of map array (line id) to indicate
                    // where lines start in pixel arrayList for each line
                    for (int i = 0; i < lines.Count; ++i)
                    {
                        Line l = (Line) lines[i];
                        for (int j = 0; j < l.pixels.Count; ++j)
                        {
                            System.Drawing.Point p = 
                                (System.Drawing.Point) (l.pixels[j]);
                            // A pixel listed in several lines ends up owned by the last of them.
                            mapPtr[p.X + p.Y * width] = i;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// constructor based on data from the xml input file
        /// </summary>
        /// <param name="hysteresisSerializable">data from the xml input file</param>
        public Hysteresis(HysteresisSerializable hysteresisSerializable)
        {
            width = hysteresisSerializable.width;
            height = hysteresisSerializable.height;
            edgeLength = hysteresisSerializable.edgeLength;
            lines = new ArrayList();

            for (int i = 0; i < hysteresisSerializable.lines.Count; ++i)
            {
                Line l = new Line((LineSerializable)
                    hysteresisSerializable.lines[i], width, height);
                lines.Add(l);
            }

            // map is rebuilt from the loaded pixel lists because it is not part of the serialized
            // data.
            map = new int[width * height];
            for (int i = 0; i < width * height; ++i)
                map[i] = -1;
            for (int i = 0; i < lines.Count; ++i)
            {
                Line l = (Line) lines[i];
                for (int j = 0; j < l.pixels.Count; ++j)
                {
                    System.Drawing.Point p =
                        (System.Drawing.Point) (l.pixels[j]);
                    map[p.X + p.Y * width] = i;
                }
            }
        }

        /// <summary>
        /// frees up memory
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < lines.Count; ++i)
            {
                Line l = (Line) lines[i];
                l.Dispose();
            }
            lines.Clear();
            map = null;
            xp = null;
            yp = null;
        }

        /// <summary>
        /// adds a line to the lineList
        /// </summary>
        /// <param name="pixels0">unclean list of pixels in line</param>
        /// <returns>index of line location</returns>
        public int Add(ArrayList pixels0)
        {
            int index = 0;
            
            // clean line from off screen pixels
            for (int i = 0; i < pixels0.Count; ++i)
            {
                System.Drawing.Point p = (System.Drawing.Point) pixels0[i];
                // Off-image points are dropped in place; i-- keeps the point that moved into slot
                // i from being skipped.
                if (p.X < 0 || p.Y < 0 || p.X >= width || p.Y >= height)
                {
                    pixels0.RemoveAt(i);
                    i--;
                }
            }

            // clean line from useless duplicate pixels
            for (int i = 0; i < pixels0.Count - 1; ++i)
            {
                System.Drawing.Point p1 =
                    (System.Drawing.Point) pixels0[i];
                System.Drawing.Point p2 =
                    (System.Drawing.Point) pixels0[i + 1];
                // Repeated consecutive points are removed; the break stops the loop when the
                // duplicate was the last point.
                while (p1.X == p2.X && p1.Y == p2.Y)
                {
                    pixels0.RemoveAt(i + 1);
                    if (i >= pixels0.Count - 1) break;
                    p2 = (System.Drawing.Point) pixels0[i + 1];
                }

                // clean line from jumps (i.e. lines don't have
                // to go from one pixel to its direct neighbor)
                if (i < pixels0.Count - 1 &&
                    (Math.Abs(p1.X - p2.X) > 1 ||
                    Math.Abs(p1.Y - p2.Y) > 1))
                {
                    ArrayList betweenPixels =
                        Bresenhams(p1, p2);
                    pixels0.InsertRange(i+1,betweenPixels);
                    i += betweenPixels.Count;
                }
            }

            // broke big line into parts and assign all parts to be part
            // of the same line in the map.
            Line l = new Line(width, height);
            for (int i = 0; i < pixels0.Count; ++i)
            {
                System.Drawing.Point p =
                    (System.Drawing.Point) pixels0[i];
                l.Add(p);
                // A pixel already owned by another line closes the current piece, so input
                // crossing existing lines becomes several lines. The crossing pixel is added to
                // the closing piece, but map keeps the old owner.
                if (map[p.X + p.Y * width] >= 0) // hit another line
                {
                    if (l.pixels.Count > 0)
                    {
                        lines.Add(l);
                        index++;
                        l = new Line(width, height);
                    }
                }
                else                        // draw on same line
                {
                    // lines.Count is the index this piece will get when it is added.
                    map[p.X + p.Y * width] = lines.Count;
                }
            }

            if (l.pixels.Count > 0)
            {
                lines.Add(l);
                index++;
                l = new Line(width, height);
            }

            // The return value counts the pieces added, not an index into lines.
            return index;
        }

        /// <summary>
        /// removes a line from the lineList
        /// </summary>
        /// <param name="pixels0">unclean list of pixels in line</param>
        public void Remove(ArrayList pixels0)
        {
            Hashtable linesChanged = new Hashtable();

            // change map to indicate that a line doesn't exist
            // and remove all pixels from ArrayList of pixels for
            // the appropiate lines (specified by m
            for (int i = 0; i < pixels0.Count; ++i)
            {
                System.Drawing.Point p =
                    (System.Drawing.Point)
                    pixels0[i];
                if (p.X >= 0 && p.Y >= 0 && p.X < width && p.Y < height)
                {
                    // Pixels off the image or without an owner are ignored.
                    int m = map[p.X + p.Y * width];
                    if (m != -1)
                    {
                        Line l = (Line) lines[m];
                        if (l.pixels.Contains(p))
                        {
                            l.pixels.Remove(p);
                        }
                        // Removing pixels can split a line or empty it; the changed lines are
                        // collected for the pass below.
                        map[p.X + p.Y * width] = -1;
                        if (!linesChanged.ContainsKey(l))
                            linesChanged.Add(l, true);
                    }
                }
            }

            // go through all the lines that were changed by
            // searching for breaks (since these may create
            // separate lines), where at these break points
            // a line is composed and added (if it still has
            // pixels, else it is deleted).
            for (int i = 0; i < lines.Count; ++i)
            {
                Line l = (Line) lines[i];
                if (linesChanged.ContainsKey(l))  // only modified lines
                {
                    ArrayList x = new ArrayList();
                    Line line = new Line(width, height);
                    for (int j = 0; j < l.pixels.Count; ++j)
                    {
                        System.Drawing.Point p =
                            (System.Drawing.Point) l.pixels[j];
                        if (line.pixels.Count == 0)
                            line.Add(p);
                        else
                        {
                            System.Drawing.Point p2 =
                                (System.Drawing.Point) 
                                    line.pixels[line.pixels.Count -1];

                            // Check for breaks in line
                            if (Math.Abs(p.X - p2.X) > 1 ||
                                Math.Abs(p.Y - p2.Y) > 1)
                            {
                                if (line.pixels.Count > 0)
                                    x.Add(line);
                                line = new Line(width, height);
                                line.Add(p);
                            }
                            else // keep going
                                line.Add(p);
                            
                        }
                    }
                    if (line.pixels.Count > 0)
                        x.Add(line);

                    // No pixels left, so the line is removed.
                    if (x.Count == 0) 
                    {
                        // i-- and i += x.Count - 1 keep the loop on the next line after removing
                        // or splicing in the parts.
                        lines.RemoveAt(i);
                        i--;
                    }
                    // No break was found, so just store the
                    // changed line.
                    else if (x.Count == 1)
                        lines[i] = x[0];
                    // Breaks were found, so replace the line
                    // with the separate parts.
                    else
                    {
                        lines.RemoveAt(i);
                        lines.InsertRange(i, x);
                        i += x.Count - 1;
                    }
                }
            }

            linesChanged.Clear();

            // the line numbers have changed, so map needs to
            // be reinitialized to all -1 and then reset.
            for (int i = 0; i < width * height; ++i)
                map[i] = -1;
            for (int i = 0; i < lines.Count; ++i)
            {
                Line l = (Line) lines[i];
                for (int j = 0; j < l.pixels.Count; ++j)
                {
                    System.Drawing.Point p =
                        (System.Drawing.Point) l.pixels[j];
                    map[p.X + p.Y * width] = i;
                }
            }
        }

        /// <summary>
        /// compute the actual edges.
        /// </summary>
        public unsafe void Compute()
        {
            // Compute resets map but appends to lines, so lines is expected to be empty when it
            // runs.
            map = new int[width * height];

            fixed (int* mPtr = map)
            {
                int* m = mPtr;
                for (int k = 0; k < map.Length; ++k)
                {
                    *m = -1;
                    m++;
                }
            }

            fixed (float* xypr = XY)
            {
            fixed (int* mPtr = map)
            {
            fixed (bool* pPtr = pixels0)
            {
                float* xyPtr = xypr;
                int* mapPtr = mPtr;
                bool* p0Ptr = pPtr;
                for (int i = 0; i < height; ++i)
                {
                    for (int j = 0; j < width; ++j)
                    {
                        // hit high and good start spot
                        if (*p0Ptr && *xyPtr >= highThreshold &&
                            *mapPtr < 0)
                        {
                            System.Drawing.Point pixel = new
                                System.Drawing.Point(j, i);
                            // lines.Count is the index the new line will get, so Follow writes
                            // ownership into map before the line is added.
                            ArrayList line = Follow(pixel,
                                lines.Count);
                            lines.Add(new Line(line, XY, width, height));
                        }
                        xyPtr++;
                        mapPtr++;
                        p0Ptr++;
                    }
                }

            }
            }
            }
        }

        /// <summary>
        /// line follower
        /// </summary>
        /// <param name="pixel">pixel id</param>
        /// <param name="lineId">line id</param>
        private ArrayList Follow(System.Drawing.Point pixel, int lineId)
        {
            ArrayList result = new ArrayList();

            System.Drawing.Point next = pixel;
            while (next.X != -1)
            {
                map[next.X + next.Y * width] = lineId;
                result.Add(next);

                // Greedy step to the strongest unowned neighbor. Marking each pixel in map as it
                // is visited keeps the walk from turning back, so it always ends.
                float bestStrength = 0;
                int bestStep = -1;
                for (int s = 0; s < 8; s++)
                {
                    if ((next.X + xp[s] >=0) &&
                        (next.X + xp[s] < width) &&
                        (next.Y + yp[s] >= 0) &&
                        (next.Y + yp[s] < height) &&
                        pixels0[next.X + xp[s] +
                        width * (next.Y + yp[s])] &&
                        map[next.X + xp[s] + width *
                        (next.Y + yp[s])] < 0 &&
                        XY[next.X + xp[s] + width * (next.Y + yp[s])] >=
                        lowThreshold &&
                        XY[next.X + xp[s] + width * (next.Y + yp[s])] >
                        bestStrength)
                    {
                        bestStep = s;
                        bestStrength = XY[next.X + xp[s] + width * (next.Y + yp[s])];
                    }
                }

                // follow edge
                if (bestStep != -1)
                    next = new System.Drawing.Point(next.X + xp[bestStep],
                        next.Y + yp[bestStep]);
                else // failed to find good next pixel -> break
                    next = new System.Drawing.Point(-1, -1);
            }

            // Follow in opposite direction
            ArrayList pixels2 = new ArrayList();
            // The second walk starts again from the seed; since the first walk already claimed its
            // pixels, it can only go off in another direction.
            next = pixel;
            while (next.X != -1)
            {
                if (next != pixel) // since already added
                {
                    map[next.X + next.Y * width] = lineId;
                    pixels2.Add(next);
                }

                float bestStrength = 0;
                int bestStep = -1;
                for (int s = 0; s < 8; s++)
                {
                    if ((next.X + xp[s] >=0) &&
                        (next.X + xp[s] < width) &&
                        (next.Y + yp[s] >= 0) &&
                        (next.Y + yp[s] < height) &&
                        pixels0[next.X + xp[s] +
                        width * (next.Y + yp[s])] &&
                        map[next.X + xp[s] + width *
                        (next.Y + yp[s])] < 0 &&
                        XY[next.X + xp[s] + width * (next.Y + yp[s])] >=
                        lowThreshold &&
                        XY[next.X + xp[s] + width * (next.Y + yp[s])] >
                        bestStrength)
                    {
                        bestStep = s;
                        bestStrength = XY[next.X + xp[s] + width * (next.Y + yp[s])];
                    }
                }

                // follow edge
                if (bestStep != -1)
                    next = new System.Drawing.Point(next.X + xp[bestStep],
                        next.Y + yp[bestStep]);
                else // failed to find good next pixel -> break
                    next = new System.Drawing.Point(-1, -1);
            }
            // The second walk is reversed and put in front, so the result runs as one path from
            // one end through the seed to the other end.
            pixels2.Reverse();
            result.InsertRange(0, pixels2);

            return result;
        }

        /// <summary>
        /// Bresenham's line drawing algorithm
        /// </summary>
        /// <param name="pixel1">point 1</param>
        /// <param name="pixel2">point 2</param>
        /// <returns>list of pixels on line between points</returns>
        private ArrayList Bresenhams(System.Drawing.Point pixel1,
            System.Drawing.Point pixel2)
        {
            ArrayList x = new ArrayList();

            int x0 = pixel1.X;
            int y0 = pixel1.Y;
            int x1 = pixel2.X;  
            int y1 = pixel2.Y;

            // Steep lines swap x and y, so the loop always steps one pixel at a time along the
            // longer axis.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0); 
            bool reversed;
    
            if (steep)
            {
                int t = x0; // swap x0, y0
                x0 = y0;
                y0 = t;
                t = x1; // swap x1, y1
                x1 = y1;
                y1 = t;
            }

            reversed = x0 > x1;
            if (reversed)
            {
                // swap x0, x1
                int t = x0;
                x0 = x1;
                x1 = t;

                // swap y0, y1
                t = y0;
                y0 = y1;
                y1 = t;
            }

            int deltax = x1 - x0;
            int deltay = Math.Abs(y1 - y0);
            int error = deltax / 2;
            int step;
            int y = y0;
            if (y0 < y1) step = 1;
            else step = -1;

            // Only points strictly between the end points are produced, because the callers
            // already hold both ends. Example: (0,0) to (3,1) gives (1,0) and (2,1).
            for (int j = x0 + 1; j < x1; ++j)
            {
                error = error - deltay;
                if (error < 0)
                {
                    y = y + step;
                    error += deltax;
                }
                if (steep)  // coords go in opposite direction
                    x.Add(new System.Drawing.Point(y, j));
                else        // coords match x and y
                    x.Add(new System.Drawing.Point(j, y));
            }

            // Order is restored to run from pixel1 to pixel2 after end points were swapped.
            if (reversed) x.Reverse();

            return x;
        }
    }

    /// <summary>
    /// Line.cs:
    /// stores line data (i.e. pixel list)
    /// </summary>
    public class Line
    {
        /// <summary>
        /// Line sorting based on length of line.
        /// </summary>
        public class LineComparer : IComparer
        {
            int IComparer.Compare(Object a, Object b)
            {
                Line l1 = (Line) a;
                Line l2 = (Line) b;

                // Reversed order, so sorting gives descending length.
                if (l1.pixels.Count < l2.pixels.Count)
                    return 1;
                else if (l1.pixels.Count > l2.pixels.Count)
                    return -1;
                return 0;
            }
        }

        public int height;
        public ArrayList pixels;
        /// <summary>
        /// Only the constructor that takes XY fills this; the other constructors leave it 0.
        /// </summary>
        public float strength;  // line strength (sum of pixel strengths)
        public int width;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        public Line(int width, int height)
        {
            pixels = new ArrayList();
            this.width = width;
            this.height = height;
            strength = 0.0F;
        }

        /// <summary>
        /// constructor based on data from the xml input file
        /// </summary>
        /// <param name="lineSerializable">data from the xml input file</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        public Line(LineSerializable lineSerializable,
            int width, int height)
        {
            this.width = width;
            this.height = height;
            // Cloned so that later changes to the line do not change the serialized data.
            pixels = (ArrayList) lineSerializable.pixels.Clone();
            strength = 0.0F;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pixels">pixels along line (xy coords)</param>
        /// <param name="XY">gradient strength</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        public Line(ArrayList pixels, float[] XY, int width, int height)
        {
            // The list is kept rather than copied, so it is shared with the caller.
            this.pixels = pixels;
            this.width = width;
            this.height = height;

            for (int i = 0; i < pixels.Count; i++)
            {
                System.Drawing.Point p = (System.Drawing.Point) pixels[i];
                strength +=
                    XY[p.X + p.Y * width];
            }
        }

        /// <summary>
        /// adds a pixel to the pixel list of the line
        /// </summary>
        /// <param name="pixel">pixel to add to list</param>
        public void Add(System.Drawing.Point pixel)
        {
            pixels.Add(pixel);
        }

        /// <summary>
        /// frees up memory
        /// </summary>
        public void Dispose()
        {
            pixels.Clear();
        }
    }

    /// <summary>
    /// NMS.cs:
    /// Normal Minimum Suppression on XY values from Gradient
    /// Find potential edges, i.e. edges to keep
    /// </summary>
    public class NMS
    {
        public bool[] edges = null; // potential edge pixels (bool array)

        private int height;
        private int width;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="X">image gradient X</param>
        /// <param name="Y">image gradient Y</param>
        /// <param name="XY">image gradient strength</param>
        /// <param name="width">width of image</param>
        /// <param name="height">height of image</param>
        public NMS(float[] X, float[] Y, float[] XY, int width, int height)
        {
            this.width = width;
            this.height = height;
            edges = new bool[width * height];            
            Compute(X, Y, XY);
        }

        /// <summary>
        /// Compute potential edges
        /// </summary>
        /// <param name="X">image gradient X</param>
        /// <param name="Y">image gradient Y</param>
        /// <param name="XY">image gradient strength</param>
        public void Compute(float[] X, float[] Y, float[] XY)
        {
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    // The one-pixel border is never an edge, which lets the neighbor lookups below
                    // step one pixel in any direction without leaving the array.
                    if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
                        edges[x + y * width] = false;
                    else
                    {
                        // A zero magnitude is rejected first; it is also the case where X and Y
                        // are both 0 and Math.Sign would give no direction.
                        if (XY[x + width * y] == 0)
                            edges[x + y * width] = false;
                        else
                        {
                            // The larger component picks the main axis. The magnitude in the
                            // gradient direction is estimated between the axis neighbor z1 and the
                            // diagonal neighbor z2, weighted by the ratio of the two components.
                            if (Math.Abs(X[x + y * width]) >= 
                                Math.Abs(Y[x + y * width]))    // use X Gradient
                            {
                                float z1 = 
                                    XY[x + y * width
                                    - Math.Sign(X[x + y * width])];
                                float z2 = XY[x + y * width
                                    - Math.Sign(X[x + y * width])
                                    - Math.Sign(Y[x + y * width]) * width];

                                // Cross-multiplied form of comparing the center with the
                                // interpolated neighbor behind it, so no division by the larger
                                // component is needed.
                                if ((z1 - XY[x + y * width]) * 
                                    Math.Abs(X[x + y * width]) <= 
                                    (z1 - z2) * Math.Abs(Y[x + y * width]))
                                {
                                    z1 = XY[x + y * width +
                                        Math.Sign(X[x + y * width])];
                                    z2 = XY[x + y * width
                                        + Math.Sign(X[x + y * width])
                                        + Math.Sign(Y[x + y * width]) * width];

                                    // Strict < on the forward side against <= on the backward side
                                    // means that of two equal neighbors along the gradient, at
                                    // most one is kept.
                                    if ((z1 - XY[x + y * width]) *
                                        Math.Abs(X[x + y * width]) < 
                                        (z1 - z2) * Math.Abs(Y[x + y * width]))
                                        edges[x + y * width] = true;
                                    else
                                        edges[x + y * width] = false;
                                }
                                else
                                    edges[x + y * width] = false;
                            }
                            else    // use Y Gradient
                            {
                                // Same test with the roles of X and Y swapped: z1 is the vertical
                                // neighbor one row off.
                                float z1 = XY[x + y * width
                                    - Math.Sign(Y[x + y * width]) * width];
                                float z2 = XY[x + y * width
                                    - Math.Sign(X[x + y * width])
                                    - Math.Sign(Y[x + y * width]) * width];

                                if ((z1 - XY[x + y * width]) * 
                                    Math.Abs(Y[x + y * width]) <=
                                    (z1 - z2) * Math.Abs(X[x + y * width]))
                                {
                                    z1 = XY[x + y * width +
                                        Math.Sign(Y[x + y * width]) * width];
                                    z2 = XY[x + y * width +
                                        Math.Sign(X[x + y * width])
                                        + Math.Sign(Y[x + y * width]) * width];

                                    if ((z1 - XY[x + y * width]) *
                                        Math.Abs(Y[x + y * width]) <
                                        (z1 - z2) * Math.Abs(X[x + y * width]))
                                        edges[x + y * width] = true;
                                    else
                                        edges[x + y * width] = false;
                                }
                                else
                                    edges[x + y * width] = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// free resources
        /// </summary>
        public void Dispose()
        {
            edges = null;
        }
    }
}
