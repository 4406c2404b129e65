/*
 * Draws filled regions into an off-screen 24-bit bitmap and then builds a finished picture from it
 * in one of several styles. Callers first call Clear. They then pass GraphicsPath regions to Fill,
 * and to Select for highlighting, and both draw into image0 through the shared graphics object.
 * GetImage then copies image0 into image. On the way it can apply a brightness overlay or blend in
 * a tiled texture loaded from embedded JPEG resources. Fill takes its colors as L*a*b* values
 * packed into a Color and unpacks them with Lab2RGB, which reverses the packing that RGB2Lab
 * produces. ColorerSerializable holds only the settings, so a Colorer rebuilt from it starts with
 * new bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace Coloring
{
    public class Colorer
    {

        /// <summary>
        /// The Description attributes give display text for the three members whose names are run
        /// together.
        /// </summary>
        public enum FillType
        {
            Solid,
            Crayon,
            Canvas,
            [Description("Coloring Book")]
            ColoringBook,
            [Description("Outlines Only")]
            OutlinesOnly,
            [Description("No Outlines")]
            NoOutlines,
            Sponge,
            /// <summary>
            /// Fills each region with a color that encodes its id rather than its chosen color; see
            /// Fill.
            /// </summary>
            Map
        }

        /// <summary>
        /// All drawing goes into image0, and image is the output that GetImage builds from it. Both
        /// are width by height in 24bpp RGB.
        /// </summary>
        private Bitmap image, image0;
        private Graphics graphics;

        /// <summary>
        /// For Sponge, Crayon and Canvas, each GetImage call loads this again. Dispose releases it.
        /// </summary>
        private Bitmap texture;

        /// <summary>
        /// Used as the opacity in Overlay against white. 0 leaves pixels unchanged, positive values
        /// lighten them and negative values darken them.
        /// </summary>
        public float brightness;

        public FillType fillType;

        public int width;
        public int height;
        /// <summary>
        /// Fill and Select divide path coordinates by these before drawing.
        /// </summary>
        public float scalex, scaley;

        /// <summary>
        /// Only the settings are restored. The bitmaps are new, so earlier fills must be drawn
        /// again.
        /// </summary>
        public Colorer(ColorerSerializable colorerSerializable)
        {
            fillType = colorerSerializable.fillType;
            width = colorerSerializable.width;
            height = colorerSerializable.height;
            brightness = colorerSerializable.brightness;
            scalex = colorerSerializable.scalex;
            scaley = colorerSerializable.scaley;
            image0 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            graphics = Graphics.FromImage(image0);
        }

        /// <summary>
        /// Brightness starts at 0, which GetImage treats as no adjustment.
        /// </summary>
        public Colorer(FillType fillType, int width, int height, float scalex, float scaley)
        {
            this.fillType = fillType;
            this.width = width;
            this.height = height;
            image0 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            graphics = Graphics.FromImage(image0);
            this.scalex = scalex;
            this.scaley = scaley;
            brightness = 0;
        }

        /// <summary>
        /// The new value is used only on the next GetImage call.
        /// </summary>
        public void Adjust(float brightness)
        {
            this.brightness = brightness;
        }

        /// <summary>
        /// Builds a width by height swatch. For Sponge, Crayon and Canvas it is light gray blended
        /// with the tiled resource texture; for every other type it is plain white. The caller owns
        /// the returned bitmap.
        /// </summary>
        public static Bitmap BubbleTexture(int width, int height, FillType fillType)
        {

            Bitmap bmp0 = new Bitmap(width, height);
            Bitmap bmp = null;
            if (fillType == FillType.Sponge)
            {
                // Resolves this class by name to reach the assembly that holds the embedded
                // texture.
                bmp = (Bitmap)Bitmap.FromStream(Type.GetType("Coloring.Colorer").Assembly.GetManifestResourceStream("Coloring.sponge.jpg"));
                Graphics g = Graphics.FromImage(bmp0);
                g.Clear(Color.LightGray);
                g.Dispose();
            }
            else if (fillType == FillType.Crayon)
            {
                bmp = (Bitmap)Bitmap.FromStream(Type.GetType("Coloring.Colorer").Assembly.GetManifestResourceStream("Coloring.crayon.jpg"));
                Graphics g = Graphics.FromImage(bmp0);
                g.Clear(Color.LightGray);
                g.Dispose();
            }
            else if (fillType == FillType.Canvas)
            {
                bmp = (Bitmap)Bitmap.FromStream(Type.GetType("Coloring.Colorer").Assembly.GetManifestResourceStream("Coloring.canvas.jpg"));
                Graphics g = Graphics.FromImage(bmp0);
                g.Clear(Color.LightGray);
                g.Dispose();
            }
            else
            {
                Graphics g = Graphics.FromImage(bmp0);
                g.Clear(Color.White);
                g.Dispose();
            }

            // Only the three texture types load bmp; the plain white swatch is returned as it is.
            if (bmp != null)
            {
                // Asks for a 24bpp view, so each pixel is 3 bytes even though bmp0 was created
                // with the default pixel format.
                BitmapData bmpData = bmp0.LockBits(new Rectangle(0, 0,
                                    bmp0.Width, bmp0.Height),
                                    ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                BitmapData bmpData0 = bmp.LockBits(new Rectangle(0, 0,
                                    bmp.Width, bmp.Height),
                                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                //3 bytes in BGR. For PixelFormat.Format24bppRgb.
                short bytes = 3;

                unsafe
                {
                    byte* image = (byte*)bmpData.Scan0;
                    byte* image0 = (byte*)bmpData0.Scan0;

                    //Stride gives the width of a rectangle in 8-bit chunks.
                    //It is calculated from when the image is allocated.
                    int stride = bmpData.Stride;
                    int stride0 = bmpData0.Stride;

                    //Go through all the pixels of the image.
                    for (int i = 0; i < bmp0.Height; i++)
                    {
                        for (int j = 0; j < bmp0.Width; j++)
                        {
                            // Wraps around to tile the texture. For a texture 100 pixels wide, j =
                            // 250 reads column 50.
                            int j0 = j % bmp.Width;
                            int i0 = i % bmp.Height;
                            for (int k = 0; k < 3; k++)
                            {
                                // Light gray (211) is the bottom layer and the texture is the top
                                // layer at full opacity. A texture byte of 128 gives 255 -
                                // 255*44/255 = 211, so mid-gray texels leave the base as it was.
                                image[i * stride + j * bytes + k] = (byte)Overlay(image[i * stride + j * bytes + k], image0[i0 * stride0 + j0 * bytes + k], 1, false);
                            }
                        }
                    }
                }

                // Unlocking writes the buffer back into bmp0. It must come before bmp is disposed.
                bmp0.UnlockBits(bmpData);
                bmp.UnlockBits(bmpData0);
            }

            if (bmp != null) bmp.Dispose();

            return bmp0;
        }


        public void Clear()
        {
            // In Map mode black is what id 0 encodes to, so any pixel left unfilled reads back as
            // id 0.
            if (fillType == FillType.Map)
                graphics.Clear(Color.Black);
            else
                graphics.Clear(Color.White);
        }

        /// <summary>
        /// Releases both bitmaps and the graphics object, so the instance can't be drawn into or
        /// read from afterwards.
        /// </summary>
        public void Dispose()
        {
            graphics.Dispose();
            image.Dispose();
            image0.Dispose();
            if (texture != null)
            {
                texture.Dispose();
                texture = null;
            }
            GC.Collect();
        }

        /// <summary>
        /// Copies image0 into image one channel at a time, applying the brightness overlay.
        /// </summary>
        private void Draw()
        {
            BitmapData bmpData = image.LockBits(new Rectangle(0, 0,
                                image.Width, image.Height),
                                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Locked with image's size; both bitmaps are created at the same width and height.
            BitmapData bmpData0 = image0.LockBits(new Rectangle(0, 0,
                                image.Width, image.Height),
                                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            unsafe
            {
                //3 bytes in BGR. For PixelFormat.Format24bppRgb.
                short bytes = 3;

                byte* image = (byte*)bmpData.Scan0;
                byte* image0 = (byte*)bmpData0.Scan0;

                //Stride gives the width of a rectangle in 8-bit chunks.
                //It is calculated from when the image is allocated.
                int stride = bmpData.Stride;
                int stride0 = bmpData0.Stride;

                //Go through all the pixels of the image.
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            // Worked example with brightness 0.5: a channel of 100 becomes
                            // 100*(255+127.5)/255 = 150, and a channel of 200 becomes 255 -
                            // 128*55/255, about 227.
                            image[i * stride + j * bytes + k] = (byte)Overlay(image0[i * stride0 + j * bytes + k], 255, brightness, false);
                        }
                    }
                }
            }

            image.UnlockBits(bmpData);
            image0.UnlockBits(bmpData0);
        }

        /// <summary>
        /// Needs texture to be loaded, which GetImage does just before calling this.
        /// </summary>
        private void DrawWithTexture()
        {
            BitmapData bmpData = image.LockBits(new Rectangle(0, 0,
                                image.Width, image.Height),
                                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            BitmapData bmpData0 = image0.LockBits(new Rectangle(0, 0,
                                image.Width, image.Height),
                                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData bmpData1 = texture.LockBits(new Rectangle(0, 0,
                                texture.Width, texture.Height),
                                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            unsafe
            {
                //3 bytes in BGR. For PixelFormat.Format24bppRgb.
                short bytes = 3;

                byte* image = (byte*)bmpData.Scan0;
                byte* image0 = (byte*)bmpData0.Scan0;
                // This local pointer hides the field, so the texture size below is read through
                // this.texture.
                byte* texture = (byte*)bmpData1.Scan0;

                //Stride gives the width of a rectangle in 8-bit chunks.
                //It is calculated from when the image is allocated.
                int stride = bmpData.Stride;
                int stride0 = bmpData0.Stride;
                int stride1 = bmpData1.Stride;

                //Go through all the pixels of the image.
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        int j0 = j % this.texture.Width;
                        int i0 = i % this.texture.Height;
                        for (int k = 0; k < 3; k++)
                        {
                            // Brightness is applied first, then the texture is overlaid with
                            // unsaturate set. That caps bright bases at 200 so white areas still
                            // show texture: with a texel of 128, white comes out as 200.
                            image[i * stride + j * bytes + k] = (byte)Overlay(Overlay(image0[i * stride0 + j * bytes + k], 255, brightness, false),
                                                                                texture[i0 * stride1 + j0 * bytes + k], 1, true);
                        }
                    }
                }
            }

            // All three locks are released so the bitmaps can be used again.
            image.UnlockBits(bmpData);
            image0.UnlockBits(bmpData0);
            texture.UnlockBits(bmpData1);
        }


        /// <summary>
        /// Converts the packed Lab color to RGB and draws the region into image0 as the fill type
        /// requires. OutlinesOnly draws nothing. Path and externalPath are scaled in place, so the
        /// caller's objects change and passing the same path twice scales it twice.
        /// </summary>
        public void Fill(int id, GraphicsPath path, GraphicsPath externalPath, Color color)
        {
            color = Lab2RGB(color);
            Pen p = new Pen(color, 1);
            p.LineJoin = LineJoin.Round;
            Brush b = new SolidBrush(color);
            RectangleF rec0 = path.GetBounds();
            Rectangle rec = new Rectangle((int)Math.Round(rec0.X),
                                                        (int)Math.Round(rec0.Y),
                                                        (int)Math.Round(rec0.Width),
                                                        (int)Math.Round(rec0.Height));
            if (fillType != FillType.OutlinesOnly)
            {
                if (fillType == FillType.Map)
                {
                    Matrix m = new Matrix();
                    m.Reset();
                    m.Scale(1 / scalex, 1 / scaley);
                    // Encodes id in base 255. For id 70000: red = 1, green = 4975/255 = 19, blue =
                    // 130. Ids of 256*65025 or more give red above 255, which Color.FromArgb
                    // rejects.
                    int red = id / (255 * 255);
                    int green = (id - red * 255 * 255) / 255;
                    int blue = id % 255;
                    p.Color = Color.FromArgb(red, green, blue);
                    p.LineJoin = LineJoin.Round;
                    b.Dispose();
                    b = new SolidBrush(Color.FromArgb(red, green, blue));
                    externalPath.Transform(m);
                    path.Transform(m);
                    // The outline is drawn before the fill so the region's edge pixels also carry
                    // the id color.
                    graphics.DrawPath(p, path);
                    graphics.FillPath(b, path);
                    m.Dispose();
                }
                else if (fillType == FillType.ColoringBook)
                {
                    // Coloring-book mode draws only a gray outline and ignores the requested
                    // color.
                    p.Color = Color.Gray;
                    b.Dispose();
                    b = new SolidBrush(Color.White);

                    Matrix m = new Matrix();
                    m.Reset();
                    m.Scale(1 / scalex, 1 / scaley);
                    externalPath.Transform(m);
                    path.Transform(m);
                    graphics.DrawPath(p, path);
                    m.Dispose();
                }
                else
                {
                    // The remaining types fill the region with the converted color and draw no
                    // outline.
                    Matrix m = new Matrix();
                    m.Reset();
                    m.Scale(1 / scalex, 1 / scaley);
                    externalPath.Transform(m);
                    path.Transform(m);
                    graphics.FillPath(b, path);
                    m.Dispose();
                }
            }
            b.Dispose();
            p.Dispose();
        }

        /// <summary>
        /// The CIE L*a*b* forward function. The linear branch below 0.008856 keeps the curve finite
        /// in slope near zero.
        /// </summary>
        private static double Fxyz(double t)
        {
            return ((t <= 0.008856) ? (7.787 * t + 16.0 / 116.0) : Math.Pow(t, 1.0 / 3.0));
        }

        /// <summary>
        /// Returns the image field itself, which the instance keeps and which each call overwrites.
        /// </summary>
        public Bitmap GetImage()
        {
            if (fillType == FillType.Map)
            {
                graphics.Flush();
                Graphics g = Graphics.FromImage(image);
                // A straight unscaled copy keeps the exact id colors; brightness is not applied in
                // Map mode.
                g.DrawImageUnscaled(image0, 0, 0);
                g.Dispose();
            }
            else if (fillType == FillType.ColoringBook)
            {
                graphics.Flush();
                Graphics g = Graphics.FromImage(image);
                g.DrawImage(image0, new Rectangle(0, 0, image.Width, image.Height),
                            0, 0, image0.Width, image0.Height, GraphicsUnit.Pixel);
                g.Dispose();
            }
            else if (fillType == FillType.OutlinesOnly)
            {
                graphics.Flush();
                Graphics g = Graphics.FromImage(image);
                // Outlines-only output is always a blank white image, whatever image0 holds.
                g.Clear(Color.White);
                g.Dispose();
            }
            else
            {
                if (fillType == FillType.Sponge)
                {
                    if (texture != null)
                    {
                        texture.Dispose();
                        texture = null;
                    }
                    texture = (Bitmap)Bitmap.FromStream(GetType().Assembly.GetManifestResourceStream("Coloring.sponge.jpg"));
                    DrawWithTexture();
                }
                else if (fillType == FillType.Crayon)
                {
                    if (texture != null)
                    {
                        texture.Dispose();
                        texture = null;
                    }
                    texture = (Bitmap)Bitmap.FromStream(GetType().Assembly.GetManifestResourceStream("Coloring.crayon.jpg"));
                    DrawWithTexture();
                }
                else if (fillType == FillType.Canvas)
                {
                    if (texture != null)
                    {
                        texture.Dispose();
                        texture = null;
                    }
                    texture = (Bitmap)Bitmap.FromStream(GetType().Assembly.GetManifestResourceStream("Coloring.canvas.jpg"));
                    DrawWithTexture();
                }
                else
                {
                    // Overlay with opacity 0 returns its input unchanged, so a plain image copy
                    // gives the same result faster.
                    if (brightness == 0)
                    {
                        Graphics g = Graphics.FromImage(image);
                        g.DrawImage(image0, new Rectangle(0, 0, image.Width, image.Height),
                        0, 0, image0.Width, image0.Height, GraphicsUnit.Pixel);
                        g.Dispose();
                    }
                    else Draw();
                }
            }
            return image;
        }

        /// <summary>
        /// Gives direct access to the drawing surface, which the instance still owns and keeps
        /// drawing into.
        /// </summary>
        public Bitmap GetImage0()
        {
            return image0;
        }


        /// <summary>
        /// Reverses RGB2Lab's packing: R holds L+128, G holds a+128 and B holds b+128. Uses the D65
        /// white point (0.9505, 1.0, 1.089).
        /// </summary>
        public static Color Lab2RGB(Color color0)
        {
            // Equals 6/29, the point where the inverse f function switches between its cubic and
            // linear parts.
            double ka = 0.206896551724137931;//"Kappa": Just some const used.

            // Convert the XYZ related CIELAB: L, a, b into fxyz. 
            double fy = (color0.R + 16 - 128) / 116d;
            double fx = fy + (color0.G - 128) / 500d;
            double fz = fy - (color0.B - 128) / 200d;

            // Find out the X/Xn, Y/Yn, Z/Zn from fxyz.
            double x = (fx > ka) ? 0.9505 * (fx * fx * fx) : (fx - 16.0 / 116) * 3 * (ka * ka) * 0.9505;
            double y = (fy > ka) ? 1.0 * (fy * fy * fy) : (fy - 16.0 / 116) * 3 * (ka * ka) * 1.0;
            double z = (fz > ka) ? 1.089 * (fz * fz * fz) : (fz - 16.0 / 116) * 3 * (ka * ka) * 1.089;

            // Generate the raw R, G, B value (still not in [0,255]).
            double[] components = { x * 3.241 - y * 1.5374 - z * 0.4986, -x * 0.9692 + y * 1.876 + z * 0.0416,
                                x * 0.0556 - y * 0.204 + z * 1.057 };

            // Gamma correction, then Min-Max RGB handling
            for (int i = 0; i < 3; i++)
            {
                // sRGB gamma companding. Negative linear values take the linear branch and are
                // clamped to 0 below.
                components[i] = (components[i] <= 0.0031308) ? 12.92 * components[i] : 1.055 * Math.Pow(components[i], 1.0 / 2.4) - 0.055;
            }
            // Example: packed (228,128,128) is L=100, a=0, b=0. That gives X, Y and Z at the white
            // point, raw components close to 1, and so (255,255,255).
            ushort red = (ushort)Math.Round(Math.Max(0, Math.Min(255, (components[0] * 255))));
            ushort green = (ushort)Math.Round(Math.Max(0, Math.Min(255, (components[1] * 255))));
            ushort blue = (ushort)Math.Round(Math.Max(0, Math.Min(255, (components[2] * 255))));
            components = null;
            Color color = System.Drawing.Color.FromArgb(red, green, blue);
            return color;
        }


        public static int Overlay(int bottom, int top, float opacity, bool unsaturate)
        {
            // Overlay blend scaled by opacity. For bottom 100, top 200 and opacity 1, the result
            // is 100*400/255, about 157.
            int result = 0;

            if (bottom <= 128)
            {
                result = (int)Math.Round(bottom * (2d * top * opacity + 255d * (1d - opacity)) /
                                                        255d);
            }
            else
            {
                // With unsaturate set, bright bottoms are capped at 200 so the top layer still
                // shows on them.
                if (unsaturate && bottom > 200) bottom = 200;
                result = (int)Math.Round(255d - (255d - 2 * opacity * (top - 128)) * (255d - bottom) / 255d);
            }
            // Extreme opacities can push the result outside 0..255, so it is clamped here.
            if (result > 255) return 255;
            if (result < 0) result = 0;
            return result;
        }


        /// <summary>
        /// Packs L*a*b* into a Color by adding 128 to each value and clamping to 0..255. L (0..100)
        /// lands in 128..228, and a or b values outside -128..127 are cut off. White packs to
        /// (228,128,128).
        /// </summary>
        public static Color RGB2Lab(Color color0)
        {
            // The coefficients below assume the D65 White Point reference.

            // Convert RGB to XYZ.
            // We assume Reference White D65.
            double[] RGB = { color0.R / 255d, color0.G / 255d, color0.B / 255d };
            // Convert RGB to XYZ. 
            // We transform RGB range 0 to 1 to XYZ with multiplying cM by gamma function. 
            RGB[0] = ((RGB[0] > 0.04045) ? Math.Pow((RGB[0] + 0.055) / 1.055, 2.4) : RGB[0] / 12.92);
            RGB[1] = ((RGB[1] > 0.04045) ? Math.Pow((RGB[1] + 0.055) / 1.055, 2.4) : RGB[1] / 12.92);
            RGB[2] = ((RGB[2] > 0.04045) ? Math.Pow((RGB[2] + 0.055) / 1.055, 2.4) : RGB[2] / 12.92);

            // Matrix multiplication of cM . RGB
            double xX = RGB[0] * 0.4124 + RGB[1] * 0.3576 + RGB[2] * 0.1805;
            double yY = RGB[0] * 0.2126 + RGB[1] * 0.7152 + RGB[2] * 0.0722;
            double zZ = RGB[0] * 0.0193 + RGB[1] * 0.1192 + RGB[2] * 0.9505;

            // Convert XYZ to Lab. We can get L*a*b* from X/Xn, Y/Yn, Z/Zn.
            double tempX = xX / 0.9505, tempY = yY / 1.0, tempZ = zZ / 1.089;
            // Holds only fy; fx and fz are computed inline below.
            double[] fxFyFz = { Fxyz(tempY) };

            double L = 116.0 * fxFyFz[0] - 16.0;
            double a = 500.0 * (Fxyz(tempX) - Fxyz(tempY));
            double b = 200.0 * (Fxyz(tempY) - Fxyz(tempZ));

            //Min-Max L*a*b* handling
            ushort L0 = (ushort)Math.Round(Math.Max(0, Math.Min(255, (L + 128.0))));
            ushort a0 = (ushort)Math.Round(Math.Max(0, Math.Min(255, (a + 128.0))));
            ushort b0 = (ushort)Math.Round(Math.Max(0, Math.Min(255, (b + 128.0))));

            Color color = System.Drawing.Color.FromArgb(L0, a0, b0);
            return color;
        }


        /// <summary>
        /// Draws a 3-pixel blue outline into image0 to mark a region; nothing is drawn in Map mode.
        /// Like Fill, it scales both paths in place.
        /// </summary>
        public void Select(int id, GraphicsPath path, GraphicsPath externalPath)
        {
            if (fillType != FillType.Map)
            {
                Matrix m = new Matrix();
                m.Scale(1 / scalex, 1 / scaley);
                path.Transform(m);
                externalPath.Transform(m);
                Pen p = new Pen(Color.Blue, 3);
                p.LineJoin = LineJoin.Round;
                graphics.DrawPath(p, path);
                p.Dispose();
                m.Dispose();
            }
        }

    }

    /// <summary>
    /// Holds a Colorer's settings without its pixel data; passing it to the Colorer constructor
    /// restores them.
    /// </summary>
    [Serializable]
    public class ColorerSerializable
    {
        public Colorer.FillType fillType;

        public float brightness;

        public int width;
        public int height;

        public float scalex;
        public float scaley;



        public ColorerSerializable(Colorer colorer)
        {
            fillType = colorer.fillType;
            brightness = colorer.brightness;
            width = colorer.width;
            height = colorer.height;
            scalex = colorer.scalex;
            scaley = colorer.scaley;
        }


    }
}
