using System;
using System.Windows.Forms;

namespace CustomGUI
{
    /// <summary>
    /// CustomToolStrip class
    /// </summary>
    public class CustomToolStrip : ToolStrip
    {
        private Boolean clickThrough = true;

        /// <summary>
        /// The base handler runs first so its WM_MOUSEACTIVATE result can be inspected and
        /// replaced.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (this.clickThrough && m.Msg == NativeConstants.WM_MOUSEACTIVATE && m.Result == (IntPtr)NativeConstants.MA_ACTIVATEANDEAT)
            {
                // Replacing activate-and-eat with activate lets the click that activates the
                // window also reach the toolbar.
                m.Result = (IntPtr)NativeConstants.MA_ACTIVATE;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether clicking through the control will activate it.
        /// </summary>
        public Boolean ClickThrough
        {
            get
            {
                return this.clickThrough;
            }
            set
            {
                this.clickThrough = value;
            }
        }
    }
}
