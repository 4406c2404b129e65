/*
 * Shared made-up photos for the tests, with rectangles and points the tests use to pick regions.
 * The assembly attribute turns off parallel test runs, so static state such as Bubble.fillType and
 * Stranger.made is not touched by two tests at once.
 */
using System.Drawing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Made-up photos: a red box with a small yellow dot in it and a blue disc on white, or one
    /// colour.
    /// </summary>
    public static class Photos
    {
        /// <summary>
        /// In the 300 x 200 photo the dot (110..116, 50..56) lies inside the box (40..140,
        /// 40..110).
        /// </summary>
        public static readonly Rectangle Box = new Rectangle(40, 40, 100, 70);
        public static readonly Rectangle Dot = new Rectangle(110, 50, 6, 6);
        public static readonly Rectangle Disc = new Rectangle(180, 60, 80, 80);
        /// <summary>
        /// InBox is in the box away from the dot, InDisc is the disc's centre (180 + 40, 60 + 40),
        /// and Outside is on white.
        /// </summary>
        public static readonly Point InBox = new Point(70, 80), InDisc = new Point(220, 100), Outside = new Point(10, 10);

        public static Bitmap Shapes()
        {
            Bitmap photo = Plain(300, 200, Color.White);
            using (Graphics g = Graphics.FromImage(photo))
            {
                // The dot is drawn after the box, so it sits on red.
                g.FillRectangle(Brushes.Red, Box);
                g.FillRectangle(Brushes.Yellow, Dot);
                g.FillEllipse(Brushes.Blue, Disc);
            }
            return photo;
        }

        public static Bitmap Plain(int width, int height, Color color)
        {
            Bitmap photo = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(photo))
                g.Clear(color);
            return photo;
        }
    }
}
