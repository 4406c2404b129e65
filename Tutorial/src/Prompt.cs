/*
 * A balloon-style user control that shows one step of a guided tutorial. The host sets `type` to a
 * step index and makes the control visible. The VisibleChanged handler then fills in that step's
 * text, button caption and position, and plays a narration clip named from `urlAudio`, the step
 * number and ".mp3". Clicking the button hides the control, and the same handler stops the
 * narration. Sound on/off and volume are static, so they are shared by every instance, and the
 * rich text box grows to fit its text while AutoSize lets the control follow.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;
using CustomGUI;

namespace Tutorial
{
	/// <summary>
	/// Each show re-reads `type`. Changing it while the control is already visible has no effect
	/// until the control is hidden and shown again.
	/// </summary>
	public class Prompt:UserControl
	{
	private ToolStripButton btnNext;
	private Container components;
	private RichTextBox richTextBox;
	private CustomToolStrip tspNext;
	/// <summary>
	/// Step index, meaningful for 0 through 37. Any other value matches no case, so the previous
	/// text and caption stay, but the position falls back to the defaults 300,70.
	/// </summary>
	public int type;
	/// <summary>
	/// Stays null if the media player could not be created. Every later use checks for null first,
	/// so the tutorial then runs without narration.
	/// </summary>
	public WindowsMediaPlayer wplayer;
	/// <summary>
	/// Opened when any link in the text is clicked, whichever link it was.
	/// </summary>
	string url="http://www.lorsarix.com/";
	/// <summary>
	/// Prefix for narration clips: step 5, for example, plays urlAudio + "5.mp3".
	/// </summary>
	string urlAudio="http://www.lorsarix.com/";
	/// <summary>
	/// Shared by all instances; checked on every show before playing narration.
	/// </summary>
	private static bool sound=true;
	/// <summary>
	/// Shared by all instances and applied to each newly created player, so a volume set through
	/// SetSound carries over to later prompts.
	/// </summary>
	private static int volume=100;

	public Prompt()
		{
		InitializeComponent();
		try
			{
			// Creating the media player COM object can throw when the component is unavailable.
			// The empty catch leaves wplayer null instead of failing construction.
			wplayer=new WindowsMediaPlayerClass();
			wplayer.windowlessVideo=true;
			wplayer.settings.volume=volume;
			}
		catch
			{}
		// Starts at the introduction step, which shows the Start caption.
		type=0;
		}
	private void btnNext_Click(object sender, EventArgs e)
		{
		// Hiding raises VisibleChanged, which stops any narration still playing.
		Visible=false;
		}

	protected override void Dispose(bool disposing)
		{
		if(disposing && components!=null)
			components.Dispose();
		// Narration stops with the balloon.
		if(disposing && wplayer!=null)
			wplayer.controls.stop();
		base.Dispose(disposing);
		}

	/// <summary>
	/// The text box and the control share one background color so they read as a single balloon.
	/// The button strip sits to the right of the 241-pixel-wide text box.
	/// </summary>
	private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Prompt));
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.tspNext = new CustomGUI.CustomToolStrip();
			this.btnNext = new System.Windows.Forms.ToolStripButton();
			this.tspNext.SuspendLayout();
			this.SuspendLayout();
			// 
			// richTextBox
			// 
			this.richTextBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(233)))), ((int)(((byte)(156)))));
			this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.richTextBox.Font = new System.Drawing.Font("Comic Sans MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox.Location = new System.Drawing.Point(0, 0);
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.ReadOnly = true;
			this.richTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.richTextBox.Size = new System.Drawing.Size(241, 28);
			this.richTextBox.TabIndex = 3;
			this.richTextBox.Text = "";
			this.richTextBox.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.richTextBox_ContentsResized);
			this.richTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox_LinkClicked);
			// 
			// tspNext
			// 
			this.tspNext.ClickThrough = true;
			this.tspNext.Dock = System.Windows.Forms.DockStyle.None;
			this.tspNext.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tspNext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNext});
			this.tspNext.Location = new System.Drawing.Point(249, 5);
			this.tspNext.Name = "tspNext";
			this.tspNext.Size = new System.Drawing.Size(84, 25);
			this.tspNext.TabIndex = 4;
			this.tspNext.Text = "customToolStrip1";
			// 
			// btnNext
			// 
			this.btnNext.Image = ((System.Drawing.Image)(resources.GetObject("btnNext.Image")));
			this.btnNext.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(50, 22);
			this.btnNext.Text = "Next";
			this.btnNext.ToolTipText = "Please Click Next to Continue";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// Prompt
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(233)))), ((int)(((byte)(156)))));
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.tspNext);
			this.Controls.Add(this.richTextBox);
			this.Name = "Prompt";
			this.Size = new System.Drawing.Size(334, 31);
			this.VisibleChanged += new System.EventHandler(this.Prompt_VisibleChanged);
			this.tspNext.ResumeLayout(false);
			this.tspNext.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	/// <summary>
	/// Handles both hide and show. Only the show path changes text, position and audio.
	/// </summary>
	private void Prompt_VisibleChanged(object sender, EventArgs e)
		{
		// Hide path: stop narration, ignore player errors and return before touching text or
		// position.
		if(!Visible)
			{
			if(wplayer!=null)
				{
				try
					{
					wplayer.controls.stop();
					}
				catch{}
				}
			return;
			}
		// Defaults used by cases that override only y. Case 1 ends at (300,180), while case 14
		// overrides both and ends at (30,320).
		int x=300;
		int y=70;
		// Each case sets the text, the button caption and at least y. There is no default case.
		switch(type)
			{
			// Introduction: the only step whose caption is Start, and it sits higher (y=10) and
			// further left (x=270) than the defaults.
			case 0:
				richTextBox.Text="This software helps you to convert your photos into cartoons. Most of the tools of this application are intuitive and easy to use. Just load a photo, select the level of detail required and add speech bubbles or select Animation from the application menu to animate your cartoon. You can also use various advanced tools provided by this application to edit and perfect your cartoons and this tutorial explains how to do that. Please click Start to start this tutorial.";
				btnNext.Text="Start";
				x=270;
				y=10;
				break;
			// Cases 1 through 36 use the Next caption.
			case 1:
				richTextBox.Text="This application works best with high resolution high quality photos (photos with good contrast and focus). For best results, the photo should be taken in good lighting conditions, but not in very bright sun. Please click Next to continue.";
				btnNext.Text="Next";
				y=180;
				break;
			case 2:
				richTextBox.Text="This image is a result of an automatic Caricature Software conversion. This automatic conversion can be supplemented by further adjustments, which include Steps 1, 2, 3, and 4."
					+" Please click Next to continue. ";
				btnNext.Text="Next";
				y=330;
				break;
			case 3:
				richTextBox.Text="The cartoon image consists of outlines and solid color areas, like a mosaic. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 4:
				richTextBox.Text="To have a better look at the outlines, let's turn the colors off for a moment. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 5:
				richTextBox.Text="Step 1 includes moving the slider to change the density of the outlines. For this image, let's increase the number of outlines just a little. The colored areas will automatically change to fit the new outlines. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 6:
				richTextBox.Text="Step 2 includes moving the slider to select the overall level of color detail (that is, the number of solid color areas). For this image, the level of detail is good now, so we can skip to Step 3. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 7:
				richTextBox.Text="Step 3 includes editing the image. Color areas and outlines are edited separately. For this image, we will only edit the colors. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 8:
				richTextBox.Text="Editing colors consists of splitting and merging solid-color areas. All edits at Step 3 are applied to one or more solid areas at the same time, all other areas being left unchanged. This is similar to changing the level of color details locally rather than for the whole image. In this example we will merge a few areas of the boy's face to make it more cartoon-like. Please click Next to continue.";
				btnNext.Text="Next";
				y=280;
				break;
			case 9:
				richTextBox.Text="To start merging, select Merge in the toolbar on the left. Click (or right-click) on the first area, its borders will be highlighted by a blue color. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 10:
				richTextBox.Text="Click on the second area and it will be merged with the first one. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 11:
				richTextBox.Text="This cartoon is ready to be saved into a file. You can save it as a JPEG, GIF, PNG file or in a vector format (SVG). You can also share your cartoon online without saving it to your computer. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 12:
				richTextBox.Text="This short tutorial shows the conversion of four photographs. We recommend that you watch all four of them because, together, they cover most of the editing techniques. Let's load the second photo. Please click Next to continue.";
				btnNext.Text="Next";
				y=180;
				break;
			case 13:
				richTextBox.Text="This image doesn't require much editing. The overall level of detail is about right both for the outlines and color areas, so we can skip Steps 1 and 2 and only make a few small edits on Step 3. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 14:
				richTextBox.Text="Let's split a few areas in this image. Splitting is the opposite to merging. It increases the level of color detail locally, changing only the area that is being split. To split an area, select Split in the toolbar on the left and click on the area. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=320;
				break;
			case 15:
				richTextBox.Text="This cartoon didn't need much editing and is ready to be saved into a file. Let's load a photo that requires more editing. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 16:
				richTextBox.Text="The results obtained through the automatic conversion for this photograph are not as good as they were in the preceding two photos. This is because, while being a good quality, high contrast photo, it has low resolution (800x600). A small amount of editing, however, will result in a quality cartoon image. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 17:
				richTextBox.Text="First, let's increase the density of the outlines so that the facial features become visible. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 18:
				richTextBox.Text="Now, the facial features are visible, but there are some undesired lines there. We can use the Edit Outlines option later on in Step 3 to erase these undesired outlines. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 19:
				richTextBox.Text="Step 2 is not really needed here as the overall level of color detail is about right. Still let's experiment with the Color slider before proceeding to Step 3 since, after making changes on Step 3, we can't return back to Step 2 without losing the Step 3 edits. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 20:
				richTextBox.Text="Now, after experimenting with the Step 2 settings, we're ready to erase undesired outlines from the man's face. Click on Edit Outlines and then on Erase. The eraser will erase the outlines only, it won't change the color areas. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 21:
				richTextBox.Text="Next, let's edit some color areas. Some areas need to be split and others need to be merged. It is usually more convenient to split first and to merge second and so we will start with splitting. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 22:
				richTextBox.Text="Let's merge some areas of the face to make it look more cartoon-like and also merge the background areas to make the background more solid. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 23:
				richTextBox.Text="To select a different first merging area, right-click on it. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 24:
				richTextBox.Text="Very small areas are hard to click on. They can be merged with the surrounding large area by selecting the Despeckle mode and then clicking on the large area. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 25:
				richTextBox.Text="Finally, let's proceed to Step 4 and brighten the colors of this cartoon. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 26:
				richTextBox.Text="The next photo doesn't require many edits to improve the image. However, we can edit it to change the image into a different one. For example, we can change the color of the background and the color of the girl's dress. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 27:
				richTextBox.Text="First, we need to increase the level of color detail so that the girl's arm and belly are separated from the background. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 28:
				richTextBox.Text="Step 1 and Step 2 controls didn't seem to help with separating the girl's body from the background because, when we increased the level of detail, the background split into many pieces, which is undesirable. So, we will increase the level of detail locally, by using the Step 3 Split technique. Please click Next to continue.";
				btnNext.Text="Next";
				y=330;
				break;
			case 29:
				richTextBox.Text="Now, let's merge the areas of the background into one area so that we can change its color. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 30:
				richTextBox.Text="The Despeckle tool helps to remove the small, almost invisible, areas inside a larger one. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 31:
				richTextBox.Text="The color of any area can be replaced by a color of your choice. Select Replace Color in the toolbar and click on the area. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 32:
				richTextBox.Text="Now let's merge the areas of the body to provide a simpler, cartoonized look. Unconnected areas can be merged too. Their colors become the same as a result of the merger. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 33:
				richTextBox.Text="Next, let's merge the areas of the girl's dress and change its color. To merge an area with an already selected area, left-click on it. To select a different first merging area, right-click on it. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 34:
				richTextBox.Text="Just a few more edits... Please click Next to continue";
				btnNext.Text="Next";
				x=30;
				y=330;
				break;
			case 35:
				richTextBox.Text="Step 4 allows changing of the drawing style into a different one, for example, a Coloring Book style..... Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=350;
				break;
			case 36:
				richTextBox.Text=".... or into a colored Coloring Book (Crayon) style. Please click Next to continue.";
				btnNext.Text="Next";
				x=30;
				y=350;
				break;
			// Last step: the caption becomes Finish, and clicking it only hides the control, as on
			// every other step.
			case 37:
				richTextBox.Text="This concludes this video tutorial. To learn about other features of this application, including animation, or to download the photos used in this tutorial, please select Help from the menu or visit www.Lorsarix.com";
				btnNext.Text="Finish";
				x=30;
				y=350;
				break;
			}
		// Location is relative to the parent control, so the x and y values above place the
		// balloon inside the host window.
		Location=new Point(x, y);
		richTextBox.Focus();

		// Narration plays only when the player exists and the shared sound flag is on. The URL is
		// assigned first so that play starts the new step's clip from the beginning. Errors such
		// as an unreachable clip are swallowed, so the text still shows without audio.
		if(wplayer!=null && sound)
			{
			try
				{
				wplayer.URL=urlAudio+type.ToString()+".mp3";
				wplayer.controls.play();
				}
			catch{}
			}
		}
	/// <summary>
	/// Sets the text box height to the content height plus 5 pixels; content 84 pixels tall gives a
	/// box 89 pixels tall. Width is unchanged, so longer text wraps and the balloon grows downward
	/// through AutoSize.
	/// </summary>
	private void richTextBox_ContentsResized(object sender,ContentsResizedEventArgs e)
		{
		RichTextBox r=(RichTextBox)sender;
		r.Height=e.NewRectangle.Height+5;
		}

	/// <summary>
	/// Opens the `url` field rather than the clicked link text. It first tries the shell's default
	/// handler for the address, then IExplore.exe with the address as its argument, and shows a
	/// message box only if both attempts throw.
	/// </summary>
	private void richTextBox_LinkClicked(object sender,LinkClickedEventArgs e)
		{
		try
			{
			Process.Start(url);
			}
		catch
			{
			try
				{
				ProcessStartInfo sInfo=new ProcessStartInfo("IExplore.exe");
				sInfo.Arguments=url;
				Process.Start(sInfo);
				}
			catch
				{
				MessageBox.Show("Can not open a web browser");
				}
			}
		}
	/// <summary>
	/// Updates the shared sound settings and applies them to this instance's player. `playing` is
	/// true only when the on/off flag actually changes. Turning sound off stops the clip, and
	/// turning it on while visible restarts the current step's clip. A call that keeps the same
	/// flag, for example true to true with volume 50, only adjusts the volume and does not restart
	/// playback.
	/// </summary>
	public void SetSound(bool sound, int volume)
		{
		bool playing=false;
		if(sound!=Prompt.sound)
			{
			playing=true;
			}
		// The statics are stored even when wplayer is null, so prompts created later take the new
		// volume in their constructor and the new flag on their next show.
		Prompt.sound=sound;
		Prompt.volume=volume;
		if(wplayer!=null)
			{
			try
				{
				// Volume is applied before stopping or restarting, so a restarted clip plays at
				// the new level.
				wplayer.settings.volume=volume;
				if(!sound)
					{
					wplayer.controls.stop();
					}
				else if(Visible && playing)
					{
					wplayer.URL=urlAudio+type.ToString()+".mp3";
					wplayer.controls.play();
					}
				}
			catch{}
			}
		}
	}
}
