/*
 * Wraps a standard Windows Forms check box so it can be placed as an item on a tool strip or
 * status strip, with Checked read and written straight on the hosted control.
 */
using System;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace CustomGUI
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class CustomCheckBox : ToolStripControlHost
    {
        public CustomCheckBox() : base(new CheckBox())
        {

        }

        public CheckBox CheckBoxControl
        {
            get
            {
                // Control is the CheckBox created in the constructor, so this cast returns that
                // same instance.
                return Control as CheckBox;
            }
        }

        public Boolean Checked
        {
            get
            {
                return CheckBoxControl.Checked;
            }
            set
            {
                CheckBoxControl.Checked = value;
            }
        }

    }
}
