/*
 * The main window swaps action screens in a right-hand panel under a masthead, beside a navigation
 * panel with Help and About items. SetController must come first, because SetScreen reads the
 * controller's model, events and progress thread. SetScreen builds the screen named by a
 * ScreenNames value, passes it the handlers, swaps it in through ShowScreen, updates the masthead
 * and the disabled navigation items, and only then starts progress screens. The pick list mode
 * travels from PickList to ReviewUpdates to InstallProgress through the screen being replaced, and
 * a one-shot pause-and-resume flag can override it. Closing asks the controller first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Rendavan.Billboard;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Telrevex.Util;

namespace Rendavan.Gui
{
	/// <summary>
	/// The main window: the masthead on top, the navigation panel with Help and About
	/// on the left and the current action screen on the right. GUIController asks it
	/// for every screen change.
	/// </summary>
	public class MainFrame : Form
	{
		private RendavanLogger logger = RendavanLogger.Instance;

		private Masthead masthead;
		private Panel leftpanel;
		private NavigationPanel navigationpanel;
		private NavigationItem helpitem;
		private NavigationItem aboutitem;
		private Panel screenpanel;

		private GUIController controller;
		/// <summary>
		/// The screen on display; SetScreen reads it to carry the mode and selections into the next
		/// screen.
		/// </summary>
		private Control currentcontrol;
		/// <summary>
		/// Set by SetPauseAndResumeMode and cleared by the next INSTALL_PROGRESS screen, whatever
		/// screen came before it.
		/// </summary>
		private bool pauseandresume = false;
		/// <summary>
		/// The navigation option of the last screen, kept so OnShown can apply it when SetScreen
		/// ran before the window was visible.
		/// </summary>
		private NavigationPanel.DisableOptions shownoption = NavigationPanel.DisableOptions.None;

		private delegate void SetScreenHandler(string screen, EventHandler[] eh);

		/// <summary>
		/// Creates the main window with no screen yet.
		/// </summary>
		public MainFrame()
		{
			logger.Fine("Creating MainFrame...");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.masthead = new Masthead();
			this.leftpanel = new Panel();
			this.navigationpanel = new NavigationPanel();
			this.helpitem = new NavigationItem();
			this.aboutitem = new NavigationItem();
			this.screenpanel = new Panel();
			this.leftpanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// masthead
			// 
			this.masthead.Dock = DockStyle.Top;
			this.masthead.Location = new System.Drawing.Point(0, 0);
			this.masthead.Name = "masthead";
			this.masthead.Size = new System.Drawing.Size(710, 39);
			this.masthead.TabIndex = 2;
			// 
			// navigationpanel
			// 
			this.navigationpanel.Dock = DockStyle.Fill;
			this.navigationpanel.Name = "navigationpanel";
			this.navigationpanel.TabIndex = 0;
			// 
			// helpitem
			// 
			this.helpitem.Dock = DockStyle.Bottom;
			this.helpitem.Name = "helpitem";
			this.helpitem.Size = new System.Drawing.Size(197, 30);
			this.helpitem.TabIndex = 1;
			this.helpitem.Text = "Help";
			// 
			// aboutitem
			// 
			this.aboutitem.Dock = DockStyle.Bottom;
			this.aboutitem.Name = "aboutitem";
			this.aboutitem.Size = new System.Drawing.Size(197, 30);
			this.aboutitem.TabIndex = 2;
			this.aboutitem.Text = "About";
			// 
			// leftpanel
			// 
			this.leftpanel.BackColor = SystemColors.Window;
			this.leftpanel.Controls.Add(this.navigationpanel);
			this.leftpanel.Controls.Add(this.helpitem);
			this.leftpanel.Controls.Add(this.aboutitem);
			this.leftpanel.Dock = DockStyle.Left;
			this.leftpanel.DockPadding.Left = 5;
			this.leftpanel.DockPadding.Bottom = 10;
			this.leftpanel.Name = "leftpanel";
			this.leftpanel.Size = new System.Drawing.Size(205, 410);
			this.leftpanel.TabIndex = 1;
			// 
			// screenpanel
			// 
			this.screenpanel.BackColor = SystemColors.Window;
			this.screenpanel.Dock = DockStyle.Fill;
			this.screenpanel.Name = "screenpanel";
			this.screenpanel.TabIndex = 0;
			// 
			// MainFrame
			// 
			this.BackColor = SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(710, 450);
			this.Controls.Add(this.screenpanel);
			this.Controls.Add(this.leftpanel);
			this.Controls.Add(this.masthead);
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "MainFrame";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.leftpanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			// The final size adds 10 pixels of width per point of menu font above 8, truncated to
			// an int. With the designer sizes, a 9-point font gives 205 + 505 + 10 = 720 wide and
			// 39 + 450 = 489 high.
			logger.Fine("Adjusting MainFrame");
			this.Icon = ResourceManager.Icon;
			this.Text = ResourceManager.ProductName;
			this.helpitem.SelectedImage = NavigationItem.ItemImage.HELP;
			this.helpitem.Text = ResourceManager.GetString("HELP_TEXT");
			this.aboutitem.Text = ResourceManager.GetString("ABOUT_TEXT");
			this.helpitem.Click += new EventHandler(ShowHelp);
			this.aboutitem.Click += new EventHandler(ShowAbout);
			// the screens are laid out for this size, and a bigger font needs more room
			this.ClientSize = new Size(this.leftpanel.Width + 505 + (int)(10 * (SystemInformation.MenuFont.Size - 8)), this.masthead.Height + 450);
		}

		#region Properties
		/// <summary>
		/// Gets the action screen being shown.
		/// </summary>
		public Control CurrentControl
		{
			get { return currentcontrol; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Sets the controller whose events the navigation panel raises.
		/// </summary>
		public void SetController(GUIController c)
		{
			controller = c;
			// The navigation items get the controller's handlers, and the model's scheduler lock
			// decides the options shown.
			navigationpanel.SetActions(controller.NavigationEvents);
			navigationpanel.ShowOptions(controller.Model.SchedulerLock);
		}

		/// <summary>
		/// The next install progress screen resumes a paused installation.
		/// </summary>
		public void SetPauseAndResumeMode()
		{
			logger.Info("MainFrame -- resuming a paused installation");
			pauseandresume = true;
		}

		/// <summary>
		/// Gives the focus to the screen being shown.
		/// </summary>
		public void SetFocusOnShowingScreen()
		{
			// Screens that do not implement FocusScreen are left as they are.
			FocusScreen fs = currentcontrol as FocusScreen;
			if (fs != null)
				fs.SetFocusScreen();
		}

		/// <summary>
		/// Creates and shows an action screen with what the controller holds.
		/// </summary>
		/// <param name="screen">One of the ScreenNames.</param>
		/// <param name="eh">The screen's events.</param>
		public void SetScreen(string screen, EventHandler[] eh)
		{
			if (InvokeRequired)
			{
				// Invoke, not BeginInvoke, so a worker thread calling this waits until the new
				// screen is in place.
				Invoke(new SetScreenHandler(SetScreen), new object[] { screen, eh });
				return;
			}
			logger.Info("MainFrame -- setting screen " + screen);

			GUIModel model = controller.Model;
			Control newscreen = null;
			NavigationPanel.DisableOptions option = NavigationPanel.DisableOptions.None;
			PickList.PickListMode mode = PickList.PickListMode.NORMAL;

			if (screen.Equals(ScreenNames.WELCOME))
			{
				newscreen = new Welcome(model.SchedulerLock);
				option = NavigationPanel.DisableOptions.Welcome;
			}
			else if (screen.Equals(ScreenNames.SEARCH_PROGRESS))
			{
				BillboardManager.Instance.Step = BillBoardStep.SEARCHING;
				newscreen = new SearchProgress();
				option = NavigationPanel.DisableOptions.Searching;
			}
			else if (screen.Equals(ScreenNames.PICK_LIST))
			{
				// Coming back from ReviewUpdates rebuilds the pick list from the review's details
				// and mode. From any other screen it starts from the controller's list in NORMAL
				// mode.
				ReviewUpdates review = currentcontrol as ReviewUpdates;
				if (review != null)
				{
					// back from the review: keep what was selected there
					mode = review.Mode;
					newscreen = new PickList(review.AllUpdateDetails, controller.UpdateEvents, mode);
				}
				else
					newscreen = new PickList(controller.PickListUpdates, controller.UpdateEvents, mode);
				// NORMAL mode disables the Summary set of items, and the other mode uses
				// NoneDeferred.
				option = mode.Equals(PickList.PickListMode.NORMAL) ? NavigationPanel.DisableOptions.Summary
					: NavigationPanel.DisableOptions.NoneDeferred;
			}
			else if (screen.Equals(ScreenNames.DEFERRED))
			{
				mode = PickList.PickListMode.DEFER;
				newscreen = new PickList(model.DeferredUpdates, controller.UpdateEvents, mode);
				option = NavigationPanel.DisableOptions.NoneDeferred;
			}
			else if (screen.Equals(ScreenNames.REVIEW_UPDATES))
			{
				// The cast requires the current screen to be a PickList, whose four detail groups
				// and mode feed the review.
				PickList picklist = (PickList)currentcontrol;
				mode = picklist.Mode;
				newscreen = new ReviewUpdates(picklist.CriticalDetails, picklist.RecommendedDetails,
					picklist.OptionalDetails, picklist.ExtraDetails, mode);
				option = mode.Equals(PickList.PickListMode.NORMAL) ? NavigationPanel.DisableOptions.Summary
					: NavigationPanel.DisableOptions.DeferredSummary;
			}
			else if (screen.Equals(ScreenNames.INSTALL_PROGRESS))
			{
				ReviewUpdates review = currentcontrol as ReviewUpdates;
				// A review screen passes on its mode unless a paused installation is being
				// resumed, which uses NORMAL mode. The flag is cleared either way.
				if (review != null && !pauseandresume)
					mode = review.Mode;
				pauseandresume = false;
				newscreen = new InstallProgress(mode);
				option = mode.Equals(PickList.PickListMode.NORMAL) ? NavigationPanel.DisableOptions.All
					: NavigationPanel.DisableOptions.Deferred;
			}
			else if (screen.Equals(ScreenNames.RESULTS))
			{
				newscreen = new Results(model.InstallationSummary);
				option = NavigationPanel.DisableOptions.Summary;
			}
			else if (screen.Equals(ScreenNames.UP_TO_DATE))
			{
				newscreen = new UpToDate();
				option = NavigationPanel.DisableOptions.Summary;
			}
			else if (screen.Equals(ScreenNames.SCHEDULE_UPDATES))
			{
				newscreen = new ScheduleUpdates(model.SchedulerInfo);
				option = NavigationPanel.DisableOptions.Scheduler;
			}
			else if (screen.Equals(ScreenNames.HISTORY))
			{
				newscreen = new History(model.HistoryUpdates);
				option = NavigationPanel.DisableOptions.History;
			}
			else if (screen.Equals(ScreenNames.HIDDEN))
			{
				newscreen = new HiddenUpdates(model.HiddenUpdates, controller.UpdateEvents);
				option = NavigationPanel.DisableOptions.Hidden;
			}
			else
				throw new ArgumentException("Unknown screen: " + screen);

			((FocusScreen)newscreen).SetActions(eh);
			// The cast just above requires every screen built here to implement FocusScreen.
			// Progress screens get the thread before they are shown.
			ProgressScreen progressscreen = newscreen as ProgressScreen;
			if (progressscreen != null)
				progressscreen.ProgressThread = controller.ProgressThread;

			ShowScreen(newscreen);
			// The screen name doubles as the resource key for the masthead title.
			masthead.Text = ResourceManager.GetString(screen);
			// items hidden before the window is shown are never shown again by Mono's X11 driver
			shownoption = option;
			if (Visible)
				navigationpanel.DisableItems = option;
			SetFocusOnShowingScreen();

			// Started last, so the thread reports to a screen that is already displayed, focused
			// and has its navigation set.
			if (progressscreen != null)
				progressscreen.Start();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Puts a screen in place of the current one.
		/// </summary>
		private void ShowScreen(Control newscreen)
		{
			Control oldscreen = currentcontrol;
			screenpanel.SuspendLayout();
			newscreen.Dock = DockStyle.Fill;
			// The new screen is added before the old one is removed, inside one suspended layout,
			// so the panel is not laid out empty in between.
			screenpanel.Controls.Add(newscreen);
			if (oldscreen != null)
				screenpanel.Controls.Remove(oldscreen);
			screenpanel.ResumeLayout();
			currentcontrol = newscreen;

			if (oldscreen != null)
			{
				// the billboard is shared by the progress screens: it must outlive them
				if (oldscreen is ProgressScreen)
				{
					Control billboard = BillboardManager.Instance.BillboardControl;
					// The billboard is detached only while the old screen still holds it.
					// Otherwise disposing the old screen would also dispose the shared billboard
					// as one of its child controls.
					if (billboard.Parent == oldscreen)
						oldscreen.Controls.Remove(billboard);
				}
				// the old screen may be raising the event that brought us here
				if (IsHandleCreated)
					BeginInvoke(new MethodInvoker(oldscreen.Dispose));
				else
					oldscreen.Dispose();
			}
		}

		private void ShowHelp(object sender, EventArgs args)
		{
			logger.Info("Displaying help...");
			try
			{
				// A failure to open the help address is only logged.
				URLUtility.RunURL(ResourceManager.HelpOnline);
			}
			catch (Exception e)
			{
				logger.Info("Help could not be opened", e);
			}
		}

		private void ShowAbout(object sender, EventArgs args)
		{
			logger.Info("Displaying about...");
			Form about = new Form();
			PictureBox image = new PictureBox();
			SULabel product = new SULabel();
			SULabel version = new SULabel();
			SUButton ok = new SUButton();

			image.Location = new Point(0, 0);
			image.Image = ResourceManager.About;
			image.SizeMode = PictureBoxSizeMode.AutoSize;

			// The text starts 10 pixels below the image, or at 10 when there is no image.
			int y = (image.Image == null ? 0 : image.Image.Height) + 10;
			product.Font = Tools.BoldFont;
			product.Text = ResourceManager.ProductName;
			product.Width = 380;
			y += Tools.ArrangeItem(product, y, 5);
			version.Text = ResourceManager.GetString("VERSION_TEXT", Assembly.GetExecutingAssembly().GetName().Version.ToString());
			version.Width = 380;
			y += Tools.ArrangeItem(version, y, 10);

			ok.Text = ResourceManager.GetString("OK_TEXT");
			ok.DialogResult = DialogResult.OK;
			ok.Size = Tools.GetLineSize(ok);

			// The dialog is at least 400 pixels wide, and wider when the image is.
			int width = Math.Max(400, image.Image == null ? 0 : image.Image.Width);
			ok.Location = new Point(width - 10 - ok.Width, y);
			product.Location = new Point(10, product.Location.Y);
			version.Location = new Point(10, version.Location.Y);

			about.AcceptButton = ok;
			// OK serves as both the accept and the cancel button, so Enter and Escape both close
			// the dialog.
			about.CancelButton = ok;
			about.BackColor = SystemColors.Window;
			about.ClientSize = new Size(width, y + ok.Height + 10);
			about.Controls.Add(image);
			about.Controls.Add(product);
			about.Controls.Add(version);
			about.Controls.Add(ok);
			about.FormBorderStyle = FormBorderStyle.FixedDialog;
			about.Icon = ResourceManager.Icon;
			about.MaximizeBox = false;
			about.MinimizeBox = false;
			about.ShowInTaskbar = false;
			about.StartPosition = FormStartPosition.CenterParent;
			about.Text = ResourceManager.GetString("ABOUT_TEXT");
			about.ShowDialog(this);
			// ShowDialog blocks until the dialog closes. A modally shown form is not disposed on
			// close, so it is disposed here.
			about.Dispose();
		}
		#endregion

		#region Overrides
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Applies the option saved by SetScreen now that the window is visible.
			navigationpanel.DisableItems = shownoption;
		}

		/// <summary>
		/// Asks the controller before closing: a running progress is stopped, or
		/// the close waits until its critical part ends.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// With no controller set the window closes without asking; otherwise a false answer
			// from AskBeforeClosing keeps it open.
			if (controller != null && !controller.AskBeforeClosing())
				e.Cancel = true;
			base.OnClosing(e);
		}
		#endregion
	}
}
