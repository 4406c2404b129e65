/*
 * Exercises the tutorial's Windows Forms pieces. A Prompt balloon chooses its text, button label,
 * position and narration from its step number, and SetSound controls that narration. A Cursor's
 * region follows its state, and a Click marker hides itself once shown. DataSerializable parses
 * recorded lines, and DataSerializer saves them and reads them back. Painter and Within are
 * helpers: one paints a control into a given Graphics, the other compares rectangles loosely.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Tutorial;
using WMPLib;
using Xunit;

namespace Tests
{
    public class TutorialTests
    {
        [Fact]
        public void APromptShowsItsStepAndNarratesIt()
        {
            Form form = new Form();
            Prompt prompt = new Prompt();
            // The step is set before the prompt is added to a shown form. The checks then read
            // what the prompt chose for step 14.
            prompt.type = 14;
            form.Controls.Add(prompt);
            form.Show();

            RichTextBox text = prompt.Controls.OfType<RichTextBox>().Single();
            ToolStripItem next = prompt.Controls.OfType<ToolStrip>().Single().Items[0];
            Assert.StartsWith("Let's split a few areas", text.Text);
            Assert.Equal("Next", next.Text);
            Assert.Equal(new Point(30, 320), prompt.Location);
            WindowsMediaPlayer player = prompt.wplayer;
            Assert.Equal("http://www.lorsarix.com/14.mp3", player.URL);
            Assert.True(player.controls.playing);

            // Clicking Next both hides the balloon and stops its narration.
            next.PerformClick();
            Assert.False(prompt.Visible);
            Assert.False(player.controls.playing);

            // Changing the step and showing the balloon again reuses the same player. Step 0 gets
            // a "Start" button, a different position and its own narration.
            prompt.type = 0;
            prompt.Visible = true;
            Assert.Equal("Start", next.Text);
            Assert.Equal(new Point(270, 10), prompt.Location);
            Assert.Equal("http://www.lorsarix.com/0.mp3", player.URL);

            // Turning sound off stops playback but still applies the volume. Turning it back on
            // resumes playback at the new volume.
            prompt.SetSound(false, 30);
            Assert.False(player.controls.playing);
            Assert.Equal(30, player.settings.volume);
            // A new balloon starts with the last settings.
            Assert.Equal(30, new Prompt().wplayer.settings.volume);
            prompt.SetSound(true, 80);
            Assert.True(player.controls.playing);
            Assert.Equal(80, player.settings.volume);
            form.Dispose();
        }

        [Fact]
        public void ThePointerTakesEachStateShapeAndTheClickMarkerHidesItself()
        {
            Tutorial.Cursor cursor = new Tutorial.Cursor();
            Graphics g = cursor.CreateGraphics();
            // The regions come from shapes, so their bounds are compared with a tolerance of 1 on
            // each coordinate and size. The default pointer is about 12 by 21.
            Assert.Equal(new RectangleF(0, 0, 12, 21), cursor.Region.GetBounds(g), new Within(1));
            cursor.SetState(Tutorial.Cursor.State.LargeEraser);
            Assert.Equal(new RectangleF(0, 0, 20, 20), cursor.Region.GetBounds(g), new Within(1));
            cursor.SetState(Tutorial.Cursor.State.SmallEraser);
            Assert.Equal(new RectangleF(0, 0, 10, 10), cursor.Region.GetBounds(g), new Within(1));

            // Painted into a parent's Graphics, the pointer leaves it to the parent.
            Bitmap bitmap = new Bitmap(20, 20);
            using (Graphics paint = Graphics.FromImage(bitmap))
            {
                Painter.Paint(cursor, paint);
                // The red square covers x 15 to 19 and y 0 to 4 and is drawn after the cursor.
                // (17, 2) then checks the Graphics still draws normally, while (5, 5) is checked
                // against what the cursor's paint left.
                paint.FillRectangle(Brushes.Red, 15, 0, 5, 5);
            }
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(17, 2).ToArgb());

            Form form = new Form();
            Click click = new Click();
            form.Controls.Add(click);
            form.Show();
            // DoEvents pumps the message queue so the marker's own events can run and hide it. The
            // five-second deadline stops the loop if it never does.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (click.Visible && DateTime.Now < end)
                Application.DoEvents();
            Assert.False(click.Visible);
            form.Dispose();
        }

        [Fact]
        public void RecordingsAreReadFromTextAndSavedAndRestored()
        {
            // Each line gives a time, x, y, a click code and a prompt, optionally followed by a
            // rectangle. For example, "130 41 61 2 4 5 6 7 8" becomes time 130, point (41, 61), a
            // right click, prompt 4 and rectangle (5, 6, 7, 8). Slots no line fills keep their
            // default values.
            DataSerializable data = new DataSerializable(new StreamReader(new MemoryStream(
                System.Text.Encoding.ASCII.GetBytes("120 40 60 1 3\r\n130 41 61 2 4 5 6 7 8\r\n\n"))));
            Assert.Equal(new[] { 120, 130, 0, 0 }, data.times);
            Assert.Equal(new[] { new Point(40, 60), new Point(41, 61), Point.Empty, Point.Empty }, data.coords);
            Assert.Equal(new[] { true, false, false, false }, data.lclicks);
            Assert.Equal(new[] { false, true, false, false }, data.rclicks);
            Assert.Equal(new short[] { 3, 4, 0, 0 }, data.prompts);
            Assert.Equal(new[] { Rectangle.Empty, new Rectangle(5, 6, 7, 8), Rectangle.Empty, Rectangle.Empty }, data.rectangles);

            string file = Path.GetTempFileName();
            DataSerializer.Save(data, file);
            // The path overload and the stream overload of Read must both return the saved times,
            // points and rectangles.
            foreach (DataSerializable read in new[] { DataSerializer.Read(file), DataSerializer.Read(File.OpenRead(file)) })
            {
                Assert.Equal(data.times, read.times);
                Assert.Equal(data.coords, read.coords);
                Assert.Equal(data.rectangles, read.rectangles);
            }

            // A file holding some other serialized object, here an ArrayList, makes Read throw
            // SerializationException instead of returning a recording.
            using (Stream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, new System.Collections.ArrayList { 1 });
            Assert.Throws<SerializationException>(() => DataSerializer.Read(file));
            File.Delete(file);
        }

        /// <summary>
        /// Paints a control into a given Graphics, as its parent may.
        /// </summary>
        private class Painter : Control
        {
            public static void Paint(Control control, Graphics graphics)
            {
                // InvokePaint is protected on Control, so a subclass instance is needed to call
                // it. It runs the target control's painting with the given Graphics, clipped to
                // that control's client rectangle.
                new Painter().InvokePaint(control, new PaintEventArgs(graphics, control.ClientRectangle));
            }
        }

        private class Within : System.Collections.Generic.IEqualityComparer<RectangleF>
        {
            private readonly float tolerance;
            public Within(float tolerance) { this.tolerance = tolerance; }
            public bool Equals(RectangleF a, RectangleF b)
            {
                return Math.Abs(a.X - b.X) <= tolerance && Math.Abs(a.Y - b.Y) <= tolerance
                    && Math.Abs(a.Width - b.Width) <= tolerance && Math.Abs(a.Height - b.Height) <= tolerance;
            }
            /// <summary>
            /// The hash is constant because equality within a tolerance is not transitive. Any
            /// finer hash could split rectangles that compare equal.
            /// </summary>
            public int GetHashCode(RectangleF r) { return 0; }
        }
    }
}
