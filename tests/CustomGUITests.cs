/*
 * Tests for the custom tool-strip items and cursors. A form is shown so that the strip lays out
 * its items, then the check box and track bar are checked in both directions against the controls
 * they host. The cursor test only asks that a pencil and erasers of two sizes are made.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomGUI;
using Xunit;

namespace Tests
{
    public class CustomGUITests
    {
        [Fact]
        public void ToolStripControlsPassTheirValuesThroughAndFitTheStrip()
        {
            CustomToolStrip strip = new CustomToolStrip();
            CustomCheckBox checkBox = new CustomCheckBox();
            CustomTrackBar trackBar = new CustomTrackBar();
            strip.Items.Add(checkBox);
            strip.Items.Add(trackBar);
            Form form = new Form();
            form.Controls.Add(strip);
            // Showing the form lays out the strip, which the bounds check needs.
            form.Show();

            checkBox.Checked = true;
            Assert.True(checkBox.CheckBoxControl.Checked);
            // Setting the hosted control must show through the item, the other way round from the
            // line above.
            checkBox.CheckBoxControl.Checked = false;
            Assert.False(checkBox.Checked);

            trackBar.Value = 7;
            Assert.Equal(7, trackBar.TrackBarControl.Value);
            // A value above the hosted track bar's Maximum must throw an ArgumentException or a
            // subclass of it.
            Assert.ThrowsAny<ArgumentException>(() => trackBar.Value = trackBar.TrackBarControl.Maximum + 1);

            Assert.Equal(22, trackBar.TrackBarControl.Height);
            Assert.True(trackBar.Bounds.Top >= 0 && trackBar.Bounds.Bottom <= strip.Height, "track bar at " + trackBar.Bounds + " on a strip " + strip.Height + " high");
            form.Dispose();
        }

        [Fact]
        public void CursorsAreMadeForThePencilAndAnyEraserSize()
        {
            Assert.NotNull(CustomCursors.GetPencil());
            Assert.NotNull(CustomCursors.GetEraser(20, Color.White));
            // An eraser of size 0 must still give a cursor.
            Assert.NotNull(CustomCursors.GetEraser(0, Color.White));
        }
    }
}
