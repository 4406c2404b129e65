using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace CustomGUI
{
    public static class CustomCursors
    {
        /// <summary>
        /// Returns a Cursor object showing a pencil
        /// </summary>
        public static Cursor GetPencil()
        {
            Bitmap b = new Bitmap(48, 48);
            Graphics g = Graphics.FromImage(b);
            Pen p = new Pen(Color.Black);
            GraphicsPath graphicsPath = new GraphicsPath();
            // Closed outline of the pencil whose tip, at (23, 24), sits near the bitmap centre.
            graphicsPath.AddLine(23, 24, 35, 18);
            graphicsPath.AddLine(35, 18, 47, 6);
            graphicsPath.AddLine(47, 6, 41, 0);
            graphicsPath.AddLine(41, 0, 29, 12);
            graphicsPath.AddLine(29, 12, 23, 24);

            g.DrawPath(p, graphicsPath);

            // The cursor owns the icon handle and frees it when it is disposed.
            Cursor c = new Cursor(b.GetHicon());

            graphicsPath.Dispose();
            p.Dispose();
            g.Dispose();
            b.Dispose();

            return c;
        }

        /// <summary>
        /// Returns a Cursor object showing an empty circle with a specific size and with a color inside
        /// </summary>
        public static Cursor GetEraser(Int32 size, Color color)
        {
            // Sizes below 1 are clamped so the bitmap and ellipse never get a zero or negative
            // size.
            if (size < 1)
            {
                size = 1;
            }

            // Rounds up to a multiple of 16 with 10 pixels of margin, e.g. size 20 gives
            // ceil(30/16)*16 = 32.
            Int32 bitmapSize = Convert.ToInt32(Math.Ceiling((size + 10) / 16f)) * 16;
            

            Bitmap b = new Bitmap(bitmapSize, bitmapSize);
            Graphics g = Graphics.FromImage(b);
            SolidBrush sb = new SolidBrush(color);
            Pen p = new Pen(Color.Black);

            // Centres the circle in the bitmap; integer halving shifts odd sizes one pixel left
            // and up.
            g.FillEllipse(sb, bitmapSize / 2 - (size / 2), bitmapSize / 2 - (size / 2), size, size);
            g.DrawEllipse(p, bitmapSize / 2 - (size / 2), bitmapSize / 2 - (size / 2), size, size);
                
            Cursor c = new Cursor(b.GetHicon());

            sb.Dispose();
            p.Dispose();
            g.Dispose();
            b.Dispose();

            return c;
        }
    }
}
