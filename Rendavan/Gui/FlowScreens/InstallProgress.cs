/*
 * Shows download and install progress: a shared billboard, three step rows, two progress bars and
 * Cancel and Pause buttons. The ProgressThread setter links a worker to this screen, Start runs
 * that worker, and it reports back through the public setters and Set methods. Most of those first
 * pass through OnUIThread, which re-queues the call on the UI thread when needed. ArrangeItems
 * sets the layout at construction and on every resize, stacking the top items downward and the
 * bottom items upward from the buttons.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using PickListMode = Rendavan.Gui.FlowScreens.PickList.PickListMode;
using Rendavan.Gui.CustomComponents;
using Rendavan.Billboard;


namespace Rendavan.Gui.FlowScreens
{
	public class InstallProgress : Panel, FocusScreen,  ProgressScreen
	{
		private Panel panel1;
		private SULabel heading;
		private ProgressBalls progressballs1;
		private ProgressBalls progressballs2;
		private SUButton cancel;
		private SUButton pause;
		private SULabel details;
		private Step step3;
		private Step step2;
		private Step step1;
		private SULabel overall;
		private SULabel percentaje;
		private BillboardControl billboard;

		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Stays null until the ProgressThread setter runs, so Start fails if it is called first.
		/// </summary>
		private ProgressThread progressthread = null;
		/// <summary>
		/// Read by SetNLSTexts and ArrangeItems, so it must be set before either of them runs.
		/// </summary>
		private PickListMode mode;
	
		public InstallProgress(PickListMode m)
		{
			// The mode is stored before the layout code runs because that code reads it.
			mode = m;
			InitializeComponent();
			AdjustComponent();
			BillboardManager.Instance.Step = BillBoardStep.DOWNLOADING;
		}

		/// <summary>
		/// The billboard is not created here but taken from the shared BillboardManager instance,
		/// so this screen adds a control it does not own.
		/// </summary>
		private void InitializeComponent()
		{
            this.percentaje = new Rendavan.Gui.CustomComponents.SULabel();
            this.step1 = new Rendavan.Gui.CustomComponents.Step();
            this.step2 = new Rendavan.Gui.CustomComponents.Step();
            this.step3 = new Rendavan.Gui.CustomComponents.Step();
            this.details = new Rendavan.Gui.CustomComponents.SULabel();
            this.overall = new Rendavan.Gui.CustomComponents.SULabel();
            this.cancel = new Rendavan.Gui.CustomComponents.SUButton();
            this.pause = new Rendavan.Gui.CustomComponents.SUButton();
            this.progressballs2 = new Rendavan.Gui.CustomComponents.ProgressBalls();
            this.progressballs1 = new Rendavan.Gui.CustomComponents.ProgressBalls();
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
			this.billboard = BillboardManager.Instance.BillboardControl;
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
			// 
			// billboard
			//
			this.billboard.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.billboard.BackColor = System.Drawing.SystemColors.Window;
			this.billboard.Location = new System.Drawing.Point(116, 25);
			this.billboard.Name = "step1";
			this.billboard.Size = new System.Drawing.Size(650, 150);
			this.billboard.TabIndex = 1;
			this.billboard.Text = "BillBoard";
            // 
            // percentaje
            // 
            this.percentaje.AutoSize = true;
            this.percentaje.Location = new System.Drawing.Point(25, 321);
            this.percentaje.Name = "percentaje";
            this.percentaje.Size = new System.Drawing.Size(0, 19);
            this.percentaje.TabIndex = 9;
            // 
            // step1
            // 
            this.step1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.step1.Location = new System.Drawing.Point(40, 100);
            this.step1.Name = "step1";
            this.step1.Size = new System.Drawing.Size(435, 30);
            this.step1.TabIndex = 10;
            this.step1.Text = "Connecting to the Package Index Server";
            // 
            // step2
            // 
            this.step2.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.step2.Location = new System.Drawing.Point(40, 140);
            this.step2.Name = "step2";
            this.step2.Size = new System.Drawing.Size(435, 30);
            this.step2.TabIndex = 11;
            this.step2.Text = "Downloading Packages";
            // 
            // step3
            // 
            this.step3.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.step3.Location = new System.Drawing.Point(40, 180);
            this.step3.Name = "step3";
            this.step3.Size = new System.Drawing.Size(435, 30);
            this.step3.TabIndex = 12;
            this.step3.Text = "Installing Packages";
            // 
            // details
            // 
            this.details.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.details.Location = new System.Drawing.Point(25, 280);
            this.details.Name = "details";
            this.details.Size = new System.Drawing.Size(455, 17);
            this.details.TabIndex = 5;
            this.details.Text = "You have downloaded 0 bytes of 0 bytes, 0 bytes remaining";
            // 
            // overall
            // 
            this.overall.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.overall.Location = new System.Drawing.Point(25, 280);
            this.overall.Name = "overall";
            this.overall.Size = new System.Drawing.Size(455, 17);
            this.overall.AutoSize = true;
            this.overall.TabIndex = 5;
            this.overall.Text = "Overall";
            // 
            // cancel
            // 
            this.cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancel.Location = new System.Drawing.Point(408, 369);
            this.cancel.Name = "cancel";
            this.cancel.TabIndex = 9;
            this.cancel.Text = "Cancel";
            // 
            // pause
            // 
            this.pause.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.pause.Location = new System.Drawing.Point(390, 369);
            this.pause.Name = "pause";
            this.pause.TabIndex = 9;
            this.pause.Text = "Pause";
            // 
            // progressballs2
            // 
            this.progressballs2.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            this.progressballs2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressballs2.Location = new System.Drawing.Point(25, 344);
            this.progressballs2.Name = "progressballs2";
            this.progressballs2.Size = new System.Drawing.Size(455, 14);
            this.progressballs2.TabIndex = 8;
            // 
            // progressballs1
            // 
            this.progressballs1.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            this.progressballs1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressballs1.Location = new System.Drawing.Point(25, 303);
            this.progressballs1.Name = "progressballs1";
            this.progressballs1.Size = new System.Drawing.Size(455, 14);
            this.progressballs1.TabIndex = 6;
            // 
            // heading
            // 
            this.heading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.heading.Location = new System.Drawing.Point(21, 25);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(464, 33);
            this.heading.TabIndex = 1;
            this.heading.Text = "Please wait while System Update downloads and installs packages for your system.";
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.step1);
            this.panel1.Controls.Add(this.step2);
            this.panel1.Controls.Add(this.step3);
            this.panel1.Location = new System.Drawing.Point(10, 56);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(485, 232);
            this.panel1.TabIndex = 8;
            // 
            // InstallProgress
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.details);
            this.Controls.Add(this.progressballs1);
            this.Controls.Add(this.progressballs2);
            this.Controls.Add(this.percentaje);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.pause);
			this.Controls.Add(this.billboard);
            this.Controls.Add(this.heading);
            this.Controls.Add(this.overall);
            this.Controls.Add(this.panel1);
            this.Name = "InstallProgress";
            this.Size = new System.Drawing.Size(505, 404);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

		public ProgressThread ProgressThread
		{
			set
			{
				progressthread = value;
				// Registers this screen back with the thread, which is how the thread reaches the
				// setters below.
				progressthread.ProgressScreen = this;
			}
		}
	
		public int Percentaje
		{
			set
			{ 
                if (OnUIThread(delegate { Percentaje = value; })) return;
                // A value of zero or less shows a single space instead of a percentage text, but
                // it still goes to the bar.
                if(value > 0)
                {
                    details.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", (value).ToString());
                }
                else
                {
                    details.Text = " ";
                }
				progressballs1.ProgressValue = value;
			}
		}

        public string InstallingUpdate
        {
            set
            {
                if (OnUIThread(delegate { InstallingUpdate = value; })) return;
                details.Text = ResourceManager.GetString("INSTALLING_PACKAGE_TEXT",
                                                         value);
            }
        }
        
        public Image ProgressImage
		{
			// Left empty, so any image that is set is ignored.
			set
			{ 
			}
		}

		public int OverallProgress
		{
			set
			{
                if (OnUIThread(delegate { OverallProgress = value; })) return;
                overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT",
                                                         value.ToString());
                progressballs2.ProgressValue = value;
			}
		}
	
		private void AdjustComponent()
		{
			SetNLSTexts();
			// Every resize re-runs the same layout pass as construction.
			this.SizeChanged += new EventHandler(this.AdjustSize);
			ArrangeItems();
		}

		private void SetNLSTexts()
		{
			if (mode.Equals(PickListMode.NORMAL))
			{
                heading.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT");
			}
			else
			{
                heading.Text = ResourceManager.GetString("INSTALLING_HEADING_TEXT");
			}
			heading.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT");
            step1.Text = ResourceManager.GetString("CONNECTING_TO_SERVER_STEP_TEXT");
            step2.Text = ResourceManager.GetString("DOWNLOADING_STEP_TEXT");
            step3.Text = ResourceManager.GetString("INSTALLING_NONE_STEP_TEXT");
            details.Text = " ";
            overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "0");
            cancel.Text = ResourceManager.GetString("CANCEL_TEXT", "0");
            pause.Text = ResourceManager.GetString("PAUSE_TEXT", "0");

		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		private void ArrangeItems()
		{
			int y = 10;
			billboard.Location = new Point(25,y);
			y += billboard.Height + 10;
			
			heading.Width = this.Width - 41;
			y += Tools.ArrangeItem(heading, y, Tools.NORMAL);

			panel1.Location = new Point(10, y);
            int py = 0;
			// In any mode other than NORMAL, steps 1 and 2 are hidden and the panel is only as
			// tall as step 3.
			if (mode.Equals(PickListMode.NORMAL))
			{
				py += Tools.ArrangeItem(step1, py, Tools.NORMAL);
                py += Tools.ArrangeItem(step2, py, Tools.NORMAL);
			}
			else
			{
				step1.Visible = false;
				step2.Visible = false;
			}
            py += Tools.ArrangeItem(step3, py, Tools.NORMAL);
			panel1.Size = new Size(this.Width-20, py);
			y += py;
			cancel.Size = Tools.GetLineSize(cancel);
            // Bottom-up pass: with Height 404 and a 23-pixel button, end is 361. If the balls are
            // 14 pixels high, progressballs2 then goes at 361-10-14=337, and overall,
            // progressballs1 and details stack above it.
            int end = this.Height - 20 - cancel.Height;
			cancel.Location = new Point(this.Width - 20 - cancel.Width, end);
			pause.Size = cancel.Size;
			// Pause takes Cancel's size and sits one button width plus 10 pixels to Cancel's left.
			pause.Location = new Point(this.Width - 30 - 2*cancel.Width, end);
            end = end - 10 - progressballs2.Height;
			progressballs2.Location = new Point(progressballs2.Location.X, end);
			progressballs2.Width = this.Width - 50;
			end = end - overall.Height;
			overall.Location = new Point(overall.Location.X, end);
			end = end - 5 - progressballs1.Height;
			progressballs1.Location = new Point(progressballs1.Location.X, end);
			progressballs1.Width = this.Width - 50;
            end = end - details.Height;
			details.Location = new Point(details.Location.X, end);
		}

		public void SetBoldStep(int which, bool bold)
		{
			if (OnUIThread(delegate { SetBoldStep(which, bold); })) return;
			// Steps 1 and 2 show the Pause button and step 3 hides it. Any other number changes
			// nothing.
			switch(which)
			{
				case 1:
					step1.Bold = bold;
					SetPauseButtonVisible(true);
					break;
				case 2:
					step2.Bold = bold;
					SetPauseButtonVisible(true);
					break;
				case 3:
					step3.Bold = bold;
					SetPauseButtonVisible(false);
					break;
			}
		}
				
		public void SetStepImage(int which, Step.StepImage image)
		{
			if (OnUIThread(delegate { SetStepImage(which, image); })) return;
			switch(which)
			{
				case 1:
					step1.Image = image;
					SetPauseButtonVisible(true);
					break;
				case 2:
					step2.Image = image;
					SetPauseButtonVisible(true);
					break;
				case 3:
					step3.Image = image;
					SetPauseButtonVisible(false);
					break;
			}
		}

		public void SetInstallNumber(int current, int total, int progress)
		{
			if (OnUIThread(delegate { SetInstallNumber(current, total, progress); })) return;
			step3.Text = ResourceManager.GetString("INSTALLING_STEP_TEXT", 
                                                   current.ToString(),total.ToString());
			progressballs1.ProgressValue = progress;
		}

		public void SetPercentaje(int val, string downloaded, string total,
                                  string remaining)
		{
			if (OnUIThread(delegate { SetPercentaje(val, downloaded, total, remaining); })) return;
			details.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT",
                                                      downloaded, total,
                                                      remaining);
			// A value of zero or less updates the text but leaves the bar where it was.
			if (val>0)
				progressballs1.ProgressValue=val;
			// The layout is re-run after the text changes.
			ArrangeItems();
		}

		public void SetPauseButtonVisible(bool visible)
		{
			// Assigns only on a real change. This call is not marshalled, so callers here make it
			// once they are already on the UI thread.
			if (pause.Visible != visible)
				pause.Visible = visible;
		}

		/// <summary>
		/// The progress thread changes this screen from its own thread: hands the
		/// change to the UI thread, and tells whether it did. Once the screen has
		/// no window handle, the change is made directly, as it was before.
		/// </summary>
		private bool OnUIThread(MethodInvoker change)
		{
			// Without a handle, BeginInvoke cannot post to a window, so the change runs on the
			// caller's thread.
			if (!IsHandleCreated || !InvokeRequired)
				return false;
			BeginInvoke(change);
			return true;
		}

		public void InvokeMethod(MethodInvoker invoker)
		{
			// Unlike OnUIThread, this blocks until the UI thread has run the delegate.
			Invoke(invoker);
		}
	
		public void Start()
		{
			progressthread.Start();
		}

		public void Cancel()
		{
			// Only disables the button. Stopping the work is left to the Cancel click handler.
			cancel.Enabled = false;
		}
		public void SetFocusScreen()
		{
			cancel.Focus();
		}

		public void SetActions(EventHandler[] eh)
		{
			// Expects at least two handlers, with Cancel first and Pause second. Calling this
			// again adds the handlers a second time.
			cancel.Click += eh[0];
			pause.Click += eh[1];
		}
	}
}
