/*
 * Shows a small label reading " click" on a pale yellow background, and hides it again by itself
 * after a fixed number of timer ticks. Each time the control becomes visible, the count is reset
 * and the timer started. timer_Tick counts up, then stops the timer and hides the control. Moving
 * the control forces a repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Media;

namespace Tutorial
{
    public class Click : System.Windows.Forms.UserControl
    {
        public Click()
        {
            InitializeComponent();
        }

        private void Click_LocationChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Click_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the control is hidden, so the timer is restarted only
            // on showing.
            if (Visible)
            {
                // Without this reset, a second showing would start at 5 and hide on its first
                // tick.
                ticks = 0;
                timer.Start();
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblClick = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblClick
            // 
            this.lblClick.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(233)))), ((int)(((byte)(156)))));
            this.lblClick.Location = new System.Drawing.Point(0, 0);
            this.lblClick.Name = "lblClick";
            this.lblClick.Size = new System.Drawing.Size(32, 16);
            this.lblClick.TabIndex = 0;
            this.lblClick.Text = " click";
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // Click
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(233)))), ((int)(((byte)(156)))));
            this.Controls.Add(this.lblClick);
            this.Name = "Click";
            this.Size = new System.Drawing.Size(32, 16);
            this.LocationChanged += new System.EventHandler(this.Click_LocationChanged);
            this.VisibleChanged += new System.EventHandler(this.Click_VisibleChanged);
            this.ResumeLayout(false);
        }
        private System.Windows.Forms.Label lblClick;
        private int ticks;
        private System.Windows.Forms.Timer timer;

        protected override void OnPaint(PaintEventArgs pe)
        {

        }
        #endregion

        private void timer_Tick(object sender, EventArgs e)
        {
            // Five ticks raise the count from 0 to 5, and the sixth tick hides the marker.
            if (ticks < 5)
            {
                ticks++;
            }
            else
            {
                timer.Stop();
                this.Visible = false;
            }
        }
    }
}
