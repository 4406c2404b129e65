/*
 * Draws a custom pointer as a user control whose outline is chosen by State: an arrow built from
 * points, or a large or small circle. SetState changes the state and calls SetShape only when the
 * new state differs. SetShape rebuilds the GraphicsPath, clips the control's Region to it and
 * repaints. OnPaint fills the path white and outlines it in black. The constructor creates the pen
 * and brush and builds the first shape, and Dispose releases them together with the path.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Media;

namespace Tutorial
{
    public class Cursor : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Regular selects the arrow outline, LargeEraser a circle 20 pixels across and SmallEraser
        /// one 10 pixels across.
        /// </summary>
        public enum State { Regular, LargeEraser, SmallEraser };
        

        public Cursor()
        {
            InitializeComponent();
            pen = new Pen(System.Drawing.Color.Black, 1);
            brush = new SolidBrush(System.Drawing.Color.White);
            state = State.Regular;
            // The path must exist before the first paint, because OnPaint uses cursorPath without
            // a null check.
            SetShape();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The pen, brush and path are created in code and never added to components, so they
            // are disposed here one by one.
            if (disposing)
            {
                pen.Dispose();
                brush.Dispose();
                cursorPath.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Cursor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "Cursor";
            this.ResumeLayout(false);
        }
        #endregion
        private Brush brush;
        GraphicsPath cursorPath;
        private Pen pen;
        /// <summary>
        /// Writing this field directly does not rebuild the shape; the change shows only after
        /// SetState or a following SetShape call.
        /// </summary>
        public State state;

        protected override void OnPaint(PaintEventArgs pe)
        {
            
            Graphics g = pe.Graphics;
            g.FillPath(brush, cursorPath);
            g.DrawPath(pen, cursorPath);
        }
        public void SetShape()
        {
            // Each call replaces the path, so the old one is disposed first; on the first call it
            // is still null.
            if (cursorPath != null)
                cursorPath.Dispose();
            switch (state)
            {
                case State.Regular:
                    cursorPath = new GraphicsPath();
                    // The points run down the diagonal to (11,11), left to (7,11), down a stem to
                    // (10,19) and (8,20), back up to (4,12), out to (0,16) and up the left edge to
                    // the start.
                    Point[] cursor = new System.Drawing.Point[] { 
                        new System.Drawing.Point(0,0),
                        new Point(1,1),
                        new Point(2,2),
                        new Point(3,3),
                        new Point(4,4),
                        new Point(5,5),
                        new Point(6,6),
                        new Point(7,7),
                        new Point(8,8),
                        new Point(9,9),
                        new Point(10,10),
                        new Point(11,11),
                        new Point(10,11),
                        new Point(9,11),
                        new Point(8,11),
                        new Point(7,11),
                        new Point(7,12),
                        new Point(7,13),
                        new Point(8,14),
                        new Point(8,15),
                        new Point(9,16),
                        new Point(9,17),
                        new Point(10,18),
                        new Point(10,19),
                        new Point(9,20),
                        new Point(8,20),
                        new Point(7,19),
                        new Point(7,18),
                        new Point(6,17),
                        new Point(6,16),
                        new Point(5,15),
                        new Point(5,14),
                        new Point(4,13),
                        new Point(4,12),
                        new Point(3,13),
                        new Point(2,14),
                        new Point(1,15),
                        new Point(0,16),
                        new Point(0,15),
                        new Point(0,14),
                        new Point(0,13),
                        new Point(0,12),
                        new Point(0,11),
                        new Point(0,10),
                        new Point(0,9),
                        new Point(0,8),
                        new Point(0,7),
                        new Point(0,6),
                        new Point(0,5),
                        new Point(0,4),
                        new Point(0,3),
                        new Point(0,2),
                        new Point(0,1),
                        new Point(0,0),
                        };
                    // AddClosedCurve fits a cardinal spline through the points rather than
                    // straight segments, so the corners come out slightly rounded.
                    cursorPath.AddClosedCurve(cursor);
                    break;
                case State.LargeEraser:
                    cursorPath = new GraphicsPath();
                    cursorPath.AddEllipse(0,0,20,20);
                    break;
                case State.SmallEraser:
                    cursorPath = new GraphicsPath();
                    cursorPath.AddEllipse(0, 0, 10, 10);
                    break;
            }
            // The Region follows the new path, so the control is neither drawn nor hit outside
            // the outline; the repaint then draws the new path inside it.
            this.Region = new System.Drawing.Region(cursorPath);
            Refresh();
        }
        public void SetState(State state)
        {
            // Setting the same state again is skipped, which avoids rebuilding the path and
            // repainting.
            if (state != this.state)
            {
                this.state = state;
                SetShape();
            }

        }
    }
}
