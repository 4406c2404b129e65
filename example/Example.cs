using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Bubbler;
using Coloring;
using Segmentation;
using Svg;

namespace Example
{
    /// <summary>
    /// Does the caller's part for the parts: makes a cartoon of a photo, paints it, writes it as
    /// PNG and SVG, then saves it and reads it back.
    /// </summary>
    public static class Program
    {
        // Longest side the photo is processed at; the pyramid is half that size.
        private const int maxSize = 400;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example <photo> <output folder>");
                return 1;
            }
            Directory.CreateDirectory(args[1]);

            // 1. The segmentator, at the photo's own size capped to maxSize.
            Bitmap photo = new Bitmap(args[0]);
            float scale = Math.Min(1f, (float)maxSize / Math.Max(photo.Width, photo.Height));
            int width = (int)Math.Round(photo.Width * scale);
            int height = (int)Math.Round(photo.Height * scale);
            Segmentator segmentator = new Segmentator(photo, width, height, width / 2, height / 2);

            // 2. One speech bubble.
            Bubble bubble = new Bubble();
            bubble.SetShape(Shape.Letter.c);
            bubble.font = new Font(FontFamily.GenericSansSerif, 10f);
            bubble.text = "Hello!";
            segmentator.bubbles.Add(bubble);

            // 3. The cartoon: one Fill call per region, then the outlines and the bubble.
            Colorer colorer = segmentator.colorer;
            colorer.Clear();
            Fills fills = new Fills(segmentator.pyramid);
            foreach (Fill fill in fills.list)
            {
                // Colorer.Fill scales the paths it is given, so it gets copies.
                GraphicsPath path = (GraphicsPath)fill.path.Clone();
                foreach (GraphicsPath hole in fill.holes)
                    path.AddPath(hole, false);
                Color lab = Color.FromArgb((int)Math.Round(fill.group.groupValue0),
                    (int)Math.Round(fill.group.groupValue1), (int)Math.Round(fill.group.groupValue2));
                colorer.Fill(fill.group.id, path, (GraphicsPath)fill.path.Clone(), lab);
            }
            Outlines outlines = new Outlines(segmentator.sketch.Scale(segmentator.pyrWidth, segmentator.pyrHeight));

            Bitmap image = colorer.GetImage();
            Graphics graphics = Graphics.FromImage(image);
            graphics.ScaleTransform(1f / colorer.scalex, 1f / colorer.scaley);
            Pen pen = new Pen(Color.Black, 1f);
            foreach (Svg.Outline outline in outlines.list)
                graphics.DrawPath(pen, outline.path);
            pen.Dispose();
            graphics.ResetTransform();
            bubble.Draw(graphics, 1f, bubble.x * width, bubble.y * height, width, height);
            graphics.Dispose();
            string png = Path.Combine(args[1], "cartoon.png");
            image.Save(png, ImageFormat.Png);

            // 4. The SVG.
            StillSvg svg = new StillSvg(width, height, colorer.brightness);
            svg.AddData(outlines, fills, segmentator.bubbles, segmentator.pyrWidth, segmentator.pyrHeight);
            string svgFile = Path.Combine(args[1], "cartoon.svg");
            svg.ToFile(svgFile);

            // 5. Save, read back and rebuild.
            string saveFile = Path.Combine(args[1], "cartoon.sav");
            SegmentatorSerializer.Save(new SegmentatorSerializable(segmentator), saveFile);
            Segmentator restored = new Segmentator(SegmentatorSerializer.Read(saveFile));
            Console.WriteLine("Restored: level " + restored.pyramid.level + ", "
                + restored.pyramid.groups.Count + " regions, bubble \"" + ((Bubble)restored.bubbles[0]).text + "\"");

            // 6. What was written.
            Console.WriteLine("Wrote " + png + " (" + fills.list.Count + " regions, " + outlines.list.Count + " outlines)");
            Console.WriteLine("Wrote " + svgFile);
            Console.WriteLine("Wrote " + saveFile);
            return 0;
        }
    }
}
