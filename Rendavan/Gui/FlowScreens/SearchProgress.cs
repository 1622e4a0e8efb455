/*
 * Shows the progress of an update search and lets a ProgressThread drive it. Setting
 * ProgressThread links the thread back to this screen, Start launches it once MainFrame has shown
 * the screen, and the thread then reports through the public setters and methods. Those members
 * may be called from a worker thread, so each one that touches a control re-posts itself to the UI
 * thread with BeginInvoke and returns. InvokeMethod instead runs a caller's delegate
 * synchronously. The layout stacks billboard, heading and steps from the top and cancel, progress
 * balls and labels from the bottom, and is redone on each resize.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Rendavan.Gui.CustomComponents;
using Rendavan.Billboard;


namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows the progress of the search for updates: the steps, the repository
	/// folder being searched and the overall progress.
	/// </summary>
	public class SearchProgress : Panel, FocusScreen, ProgressScreen
	{
		private Panel panel1;
		private SULabel heading;
		private ProgressBalls progressballs1;
		private SUButton cancel;
		private SULabel details;
		private SULabel overall;
		private Label progressimage;
		private Step step4;
		private Step step3;
		private Step step2;
		private Step step1;
		/// <summary>
		/// Taken from BillboardManager rather than created here, so the same control instance is
		/// shared with other screens.
		/// </summary>
		private BillboardControl billboard;

		private RendavanLogger logger = RendavanLogger.Instance;
		private ProgressThread progressthread = null;

		/// <summary>
		/// Delegate types used to re-post the matching methods to the UI thread together with their
		/// arguments.
		/// </summary>
		private delegate void StepHandler(int which, bool bold);
		private delegate void StepImageHandler(int which, Step.StepImage image);
		private delegate void TextHandler(string text);
		private delegate void ProgressHandler(int value);

		public SearchProgress()
		{
			logger.Fine("Creating SearchProgress screen...");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.step1 = new Rendavan.Gui.CustomComponents.Step();
			this.step2 = new Rendavan.Gui.CustomComponents.Step();
			this.step3 = new Rendavan.Gui.CustomComponents.Step();
			this.step4 = new Rendavan.Gui.CustomComponents.Step();
			this.details = new Rendavan.Gui.CustomComponents.SULabel();
			this.overall = new Rendavan.Gui.CustomComponents.SULabel();
			this.cancel = new Rendavan.Gui.CustomComponents.SUButton();
			this.progressballs1 = new Rendavan.Gui.CustomComponents.ProgressBalls();
			this.heading = new Rendavan.Gui.CustomComponents.SULabel();
			this.progressimage = new System.Windows.Forms.Label();
			this.billboard = BillboardManager.Instance.BillboardControl;
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// billboard
			//
			this.billboard.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.billboard.BackColor = System.Drawing.SystemColors.Window;
			this.billboard.Location = new System.Drawing.Point(25, 10);
			this.billboard.Size = new System.Drawing.Size(650, 150);
			this.billboard.TabIndex = 1;
			this.billboard.Text = "BillBoard";
			// 
			// step1
			// 
			this.step1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.step1.Location = new System.Drawing.Point(40, 0);
			this.step1.Name = "step1";
			this.step1.Size = new System.Drawing.Size(435, 30);
			this.step1.TabIndex = 10;
			this.step1.Text = "Connecting to the Package Index Server";
			// 
			// step2
			// 
			this.step2.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.step2.Location = new System.Drawing.Point(40, 40);
			this.step2.Name = "step2";
			this.step2.Size = new System.Drawing.Size(435, 30);
			this.step2.TabIndex = 11;
			this.step2.Text = "Computing updates";
			// 
			// step3
			// 
			this.step3.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.step3.Location = new System.Drawing.Point(40, 80);
			this.step3.Name = "step3";
			this.step3.Size = new System.Drawing.Size(435, 30);
			this.step3.TabIndex = 12;
			this.step3.Text = "Downloading package information";
			// 
			// step4
			// 
			this.step4.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.step4.Location = new System.Drawing.Point(40, 120);
			this.step4.Name = "step4";
			this.step4.Size = new System.Drawing.Size(435, 30);
			this.step4.TabIndex = 13;
			this.step4.Text = "Identifying applicable updates";
			// 
			// progressimage
			// 
			this.progressimage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.progressimage.Location = new System.Drawing.Point(400, 0);
			this.progressimage.Name = "progressimage";
			this.progressimage.Size = new System.Drawing.Size(64, 64);
			this.progressimage.TabIndex = 14;
			// 
			// details
			// 
			this.details.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.details.AutoEllipsis = true;
			this.details.Location = new System.Drawing.Point(25, 280);
			this.details.Name = "details";
			this.details.Size = new System.Drawing.Size(455, 17);
			this.details.TabIndex = 5;
			this.details.Text = " ";
			// 
			// overall
			// 
			this.overall.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.overall.Location = new System.Drawing.Point(25, 300);
			this.overall.Name = "overall";
			this.overall.Size = new System.Drawing.Size(455, 17);
			this.overall.AutoSize = true;
			this.overall.TabIndex = 6;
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
			// progressballs1
			// 
			this.progressballs1.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
			this.progressballs1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.progressballs1.Location = new System.Drawing.Point(25, 344);
			this.progressballs1.Name = "progressballs1";
			this.progressballs1.Size = new System.Drawing.Size(455, 14);
			this.progressballs1.TabIndex = 8;
			// 
			// heading
			// 
			this.heading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.heading.Location = new System.Drawing.Point(21, 25);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(464, 33);
			this.heading.TabIndex = 1;
			this.heading.Text = "Please wait while System Update searches for updates for your system.";
			// 
			// panel1
			// 
			this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.panel1.BackColor = System.Drawing.SystemColors.Window;
			this.panel1.Controls.Add(this.step1);
			this.panel1.Controls.Add(this.step2);
			this.panel1.Controls.Add(this.step3);
			this.panel1.Controls.Add(this.step4);
			this.panel1.Controls.Add(this.progressimage);
			this.panel1.Location = new System.Drawing.Point(10, 56);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(485, 160);
			this.panel1.TabIndex = 8;
			// 
			// SearchProgress
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.details);
			this.Controls.Add(this.progressballs1);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.billboard);
			this.Controls.Add(this.heading);
			this.Controls.Add(this.overall);
			this.Controls.Add(this.panel1);
			this.Name = "SearchProgress";
			this.Size = new System.Drawing.Size(505, 404);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public ProgressThread ProgressThread
		{
			set
			{
				progressthread = value;
				// Gives the thread its back reference so it can report to this screen; Start needs
				// this setter to have run first.
				progressthread.ProgressScreen = this;
			}
		}

		public int Percentaje
		{
			set { OverallProgress = value; }
		}

		public string InstallingUpdate
		{
			set { SetDetails(value); }
		}

		public Image ProgressImage
		{
			set
			{
				if (InvokeRequired)
				{
					// Re-enters this same setter on the UI thread through an anonymous delegate
					// that captures value.
					BeginInvoke(new MethodInvoker(delegate { ProgressImage = value; }));
					return;
				}
				progressimage.Image = value;
			}
		}

		public int OverallProgress
		{
			set
			{
				if (InvokeRequired)
				{
					// BeginInvoke returns at once, so the reporting thread does not wait for the
					// label and progress balls to repaint.
					BeginInvoke(new ProgressHandler(SetOverallProgress), new object[] { value });
					return;
				}
				SetOverallProgress(value);
			}
		}

		private void SetOverallProgress(int value)
		{
			// The percentage is passed as the argument of the localized format string.
			overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", value.ToString());
			progressballs1.ProgressValue = value;
		}

		private void SetDetails(string text)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new TextHandler(SetDetails), new object[] { text });
				return;
			}
			details.Text = text;
		}

		private void AdjustComponent()
		{
			SetNLSTexts();
			this.SizeChanged += new EventHandler(this.AdjustSize);
			ArrangeItems();
		}

		private void SetNLSTexts()
		{
			heading.Text = ResourceManager.GetString("SEARCHING_HEADING_TEXT");
			step1.Text = ResourceManager.GetString("CONNECTING_TO_SERVER_STEP_TEXT");
			step2.Text = ResourceManager.GetString("COMPUTING_UPDATES_STEP_TEXT");
			step3.Text = ResourceManager.GetString("DOWNLOADING_PACKAGE_INFORMATION_STEP_TEXT");
			step4.Text = ResourceManager.GetString("IDENTIFYING_UPDATES_STEP_TEXT");
			details.Text = " ";
			overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "0");
			cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		private void ArrangeItems()
		{
			int y = 10;
			billboard.Location = new Point(25, y);
			y += billboard.Height + 10;

			heading.Width = this.Width - 41;
			// ArrangeItem's result moves y past the heading, so panel1 starts wherever the heading
			// ends.
			y += Tools.ArrangeItem(heading, y, Tools.NORMAL);

			panel1.Location = new Point(10, y);
			int py = 0;
			py += Tools.ArrangeItem(step1, py, Tools.NORMAL);
			// the progress thread skips the second step: it is only shown done
			step2.Visible = false;
			py += Tools.ArrangeItem(step3, py, Tools.NORMAL);
			py += Tools.ArrangeItem(step4, py, Tools.NORMAL);
			progressimage.Location = new Point(this.Width - 40 - progressimage.Width, 0);
			// The panel is made tall enough for both the visible steps and the progress image.
			panel1.Size = new Size(this.Width - 20, Math.Max(py, progressimage.Height));
			y += panel1.Height;

			cancel.Size = Tools.GetLineSize(cancel);
			// The bottom group is placed upwards from the bottom edge. With Height 404 and a
			// 23-pixel cancel button, cancel sits at 361 and the progress balls end 10 pixels
			// above it. Overall goes right above the balls, and details goes 5 pixels above
			// overall.
			int end = this.Height - 20 - cancel.Height;
			cancel.Location = new Point(this.Width - 20 - cancel.Width, end);
			end = end - 10 - progressballs1.Height;
			progressballs1.Location = new Point(progressballs1.Location.X, end);
			progressballs1.Width = this.Width - 50;
			end = end - overall.Height;
			overall.Location = new Point(overall.Location.X, end);
			end = end - 5 - details.Height;
			details.Location = new Point(details.Location.X, end);
			details.Width = this.Width - 50;
		}

		/// <summary>
		/// Shows the repository folder being searched.
		/// </summary>
		/// <param name="currentFolder">The text the search reports for the folder.</param>
		/// <param name="folderName">The folder's name.</param>
		public void OnSearchingRepFolder(string currentFolder, string folderName)
		{
			// A non-empty folderName wins over currentFolder. When the chosen text is null, as
			// with an empty folderName and a null currentFolder, the details line is left
			// unchanged.
			string text = (folderName != null && folderName.Length > 0) ? folderName : currentFolder;
			if (text != null)
				SetDetails(ResourceManager.GetString("SEARCHING_FOLDER_TEXT", text));
		}

		public void SetBoldStep(int which, bool bold)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new StepHandler(SetBoldStep), new object[] { which, bold });
				return;
			}
			// Only 1 to 4 name a step, and any other number is ignored. Step 2 is hidden, so
			// changes to it are not seen.
			switch(which)
			{
				case 1:
					step1.Bold = bold;
					break;
				case 2:
					step2.Bold = bold;
					break;
				case 3:
					step3.Bold = bold;
					break;
				case 4:
					step4.Bold = bold;
					break;
			}
		}

		public void SetStepImage(int which, Step.StepImage image)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new StepImageHandler(SetStepImage), new object[] { which, image });
				return;
			}
			switch(which)
			{
				case 1:
					step1.Image = image;
					break;
				case 2:
					step2.Image = image;
					break;
				case 3:
					step3.Image = image;
					break;
				case 4:
					step4.Image = image;
					break;
			}
		}

		public void SetInstallNumber(int current, int total, int progress)
		{
			OverallProgress = progress;
		}

		public void SetPercentaje(int val, string downloaded, string total, string remaining)
		{
			SetDetails(ResourceManager.GetString("BYTES_DOWNLOADED_TEXT", downloaded, total, remaining));
			// A value of zero or less updates only the details line and keeps the last overall
			// progress.
			if (val > 0)
				OverallProgress = val;
		}

		public void InvokeMethod(MethodInvoker invoker)
		{
			// Unlike the other members, this blocks the caller until the delegate has run on the
			// UI thread.
			Invoke(invoker);
		}

		public void Start()
		{
			progressthread.Start();
		}

		public void Cancel()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(Cancel));
				return;
			}
			// Only the button is disabled here.
			cancel.Enabled = false;
		}

		public void SetFocusScreen()
		{
			cancel.Focus();
		}

		public void SetActions(EventHandler[] eh)
		{
			// The first handler becomes the Cancel button's click action.
			cancel.Click += eh[0];
		}
	}
}
