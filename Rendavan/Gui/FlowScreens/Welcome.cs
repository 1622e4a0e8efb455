using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The first screen a user sees.
	/// </summary>
	public class Welcome : Panel, FocusScreen
	{
		private SUButton next;
		private SURichTextBox welcometext;
		private bool usebackgroundimage = true;

		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Constructor that builds the welcome screen.
		/// </summary>
		public Welcome(Rendavan.Gui.Util.Tools.SchedulerLockOption schedulerlock)
		{
			logger.Fine("Creating Welcome Panel");

			InitializeComponent();
			AdjustComponent(schedulerlock);
		}

		/// <summary>
		/// This is called by every constructor to intialize all the components of our form
		/// </summary>
		private void InitializeComponent()
		{
			this.next				= new Rendavan.Gui.CustomComponents.SUButton();
			this.welcometext		= new Rendavan.Gui.CustomComponents.SURichTextBox();
			this.SuspendLayout();
			
			// 
			// next
			// 
			this.next.Anchor        = AnchorStyles.Bottom | AnchorStyles.Right;
			this.next.Location      = new System.Drawing.Point(410, 364);
			this.next.Name          = "next";
			this.next.TabIndex      = 3;
			this.next.Text          = "Next >";
			// 
			// welcometext
			// 
			this.welcometext.Anchor     = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.welcometext.Location   = new System.Drawing.Point(16, 16);
			this.welcometext.Name       = "welcometext";
			this.welcometext.Size       = new System.Drawing.Size(472, 320);
			this.welcometext.TabIndex   = 2;
			this.welcometext.ReadOnly   = true;
			welcometext.Text		    = "";
			welcometext.TabStop         = false;
			welcometext.BorderStyle     = BorderStyle.None;
            
			//
			// Welcome - the main panel for this screen
			//
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.welcometext);
			this.Controls.Add(this.next);
			this.Name = "Welcome";
			this.Size = new System.Drawing.Size(505, 404);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// This is called by the Constructor to do any additional configurations required.
		/// </summary>
		private void AdjustComponent(Rendavan.Gui.Util.Tools.SchedulerLockOption schedulerlock)
		{
			logger.Fine("Adjusting Welcome Panel");
			// The background image is only used when the back colour is white. Otherwise the flag
			// is cleared so that resizes never rebuild the image.
			if (this.BackColor.ToArgb() == Color.White.ToArgb()) 
				this.BackgroundImage = ResourceManager.Background.GetThumbnailImage(
					this.Width, this.Height, null, new IntPtr() );
			else
				this.usebackgroundimage = false;
			SetNLSTexts(schedulerlock);

			// Runtime exception when running in BLV such as 800x600 with compatibility mode.  
			// The text disappears when the text box is small. This is bug in framework.
			if (this.BackColor.ToArgb()==Color.Black.ToArgb())
				welcometext.Font = Tools.PlainFont;
			// Attached before the first ArrangeItems call, which runs directly below.
			this.SizeChanged += new EventHandler(this.AdjustSize);
			ArrangeItems();
		}

		/// <summary>
		/// Loads the NLS Strings from the properties files.
		/// </summary>
		private void SetNLSTexts(Rendavan.Gui.Util.Tools.SchedulerLockOption schedulerlock)
		{
			logger.Fine("Loading Welcome Panel NLS Strings");
			try 
			{
				// DISABLE and HIDE both select the text without the scheduler. Any other option
				// loads the regular welcome text.
				if (schedulerlock.Equals(Tools.SchedulerLockOption.DISABLE) ||schedulerlock.Equals(Tools.SchedulerLockOption.HIDE))
					welcometext.LoadFile(ResourceManager.WelcomeTextNoScheduler, RichTextBoxStreamType.RichText);
			    else
					welcometext.LoadFile(ResourceManager.WelcomeText, RichTextBoxStreamType.RichText);
			}
			catch (FileNotFoundException e)
			{
				logger.Severe("Welcome file was not found!", e);
			}
			catch (Exception e)
			{
				logger.Info("Error trying to load Welcome text as RTF, will use Plain stream type",e);
				if (schedulerlock.Equals(Tools.SchedulerLockOption.DISABLE) ||schedulerlock.Equals(Tools.SchedulerLockOption.HIDE))
					welcometext.LoadFile(ResourceManager.WelcomeTextNoScheduler,RichTextBoxStreamType.PlainText);
				else
					welcometext.LoadFile(ResourceManager.WelcomeText,RichTextBoxStreamType.PlainText);
			}
			// High contrast overrides any font the loaded RTF set.
			if(System.Windows.Forms.SystemInformation.HighContrast)
				welcometext.Font = Rendavan.Gui.Util.Tools.PlainFont;

			next.Text = ResourceManager.GetString("NEXT_TEXT");
		}

		/// <summary>
		/// This method is called everytime the panel is resized.
		/// </summary>
		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
			// Rescaled on every resize so the image matches the new panel size.
			if (this.usebackgroundimage)
				this.BackgroundImage = ResourceManager.Background.GetThumbnailImage(
					this.Width, this.Height, null, new IntPtr() );
		}

		/// <summary>
		/// This method is called to arrange items on the screen during resizes and loading.
		/// </summary>
		private void ArrangeItems()
		{
			logger.Finer("Arranging Welcome Panel Components");

			// The text takes three quarters of the panel height. For example, a height of 404
			// gives 303.
			welcometext.Height = this.Height * 3 / 4;
			next.Size = Tools.GetLineSize(next);
			
			// The button sits 20 pixels in from the bottom-right corner. For example, a height of
			// 404 and a button height of 23 give y = 361.
			int location = this.Height - 20 - next.Height;
			next.Location = new System.Drawing.Point(this.Width - 20 - next.Width, location);
		}
		
		/// <summary>
		/// Sets focus to the next button.
		/// </summary>
		public void SetFocusScreen()
		{
			next.Focus();
		}

		/// <summary>
		/// Adds action events to the next button.
		/// </summary>
		/// <param name="eh">eh is an array of event handlers. Next button event handler will be 
		/// in array element 0.</param>
		public void SetActions(System.EventHandler[] eh)
		{
			// eh needs at least one element, and only eh[0] is used. Calling this twice adds the
			// handler twice.
			next.Click += eh[0];
		}
	}
}
