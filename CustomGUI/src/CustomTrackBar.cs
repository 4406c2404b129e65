/*
 * Hosts a Windows Forms track bar as a tool strip or status strip item, exposing the hosted
 * control and passing Value straight through to it.
 */
using System;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace CustomGUI
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class CustomTrackBar : ToolStripControlHost
    {
        public CustomTrackBar()
            : base(new TrackBar())
        {
            // AutoSize is turned off first so the fixed 22-pixel height is kept instead of being
            // recalculated.
            TrackBarControl.AutoSize = false;
            TrackBarControl.Height = 22;
        }

        public TrackBar TrackBarControl
        {
            get
            {
                return Control as TrackBar;
            }
        }

        public Int32 Value
        {
            get
            {
                return TrackBarControl.Value;
            }
            set
            {
                // TrackBar throws ArgumentOutOfRangeException if the value lies outside Minimum to
                // Maximum.
                TrackBarControl.Value = value;
            }
        }
    }
}
