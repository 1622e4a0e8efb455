using System;
using System.Windows.Forms;
using System.Drawing;
using Rendavan.Util.Log;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Beans;


namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// A Form used to display the user a bit of information about what will be sent to the IndexServer.  This form
	/// contains some preset choices and also has a check box which is connected to the Preferences object.
	/// </summary>
	public class UserInformation : Form
	{
		/// <summary>
		/// The choices that the user has on the User info screen.
		/// </summary>
		public enum Choice {SEND, DONOTSEND, NEVERSHOW}

		private static string mtmPrompted = "";
		private static bool promptMTM = false;
		const int MIN_MTM_CHARACTER = 7;	// minimum number of characters of MTM
		const int MAX_MTM_CHARACTERS = 15;	// maximum number of characters of MTM

		private RendavanLogger logger = RendavanLogger.Instance;
        private Rendavan.Gui.CustomComponents.SULabel directions;
        private Rendavan.Gui.CustomComponents.SULabel mtmNotFound;
        private TextBox promptMTMTextBox;
		private Panel    userinfopanel;
		private SULabel heading;
        private Rendavan.Gui.CustomComponents.Masthead masthead;
        private Rendavan.Gui.CustomComponents.SUButton cancel;
        private Rendavan.Gui.CustomComponents.SUButton ok;
        private Rendavan.Gui.CustomComponents.SUCheckBox dontaskagain;
        private Rendavan.Gui.CustomComponents.UserInfoItem mtm;
        private Rendavan.Gui.CustomComponents.UserInfoTextBox mtmTextBox;
		private Rendavan.Gui.CustomComponents.UserInfoItem os;
        private Rendavan.Gui.CustomComponents.UserInfoItem oslang;
	
		private Choice choice = Choice.DONOTSEND;

		/// <summary>
		/// The property which allows the Main class to get the MTM if it was entered by the user.  
		/// This is set by OkPressed, allowing the information(such as ignoring this screen next time)
		/// to all be returned at once.
		/// </summary>
		public static string MTMPrompted
		{
			get {return mtmPrompted;}
		}

		/// <summary>
		/// Creator method which allows external classes that the MTM can and should be prompted.  This is set before
		/// the ShowUserInformation is called.
		/// </summary>
		public static bool PromptMTM
		{
			set {promptMTM = value;}
		}

		/// <summary>
		/// Dialog that is built from SystemProperties
		/// </summary>
		/// <param name="properties">SystemProperty information returned from RtServices</param>
		private UserInformation(SystemProperties properties, string mh)
		{
			InitializeComponent();
			AdjustComponent(properties, mh);
		}

		private void InitializeComponent()
		{
			this.mtm				= new Rendavan.Gui.CustomComponents.UserInfoItem();
			this.os					= new Rendavan.Gui.CustomComponents.UserInfoItem();
			this.oslang				= new Rendavan.Gui.CustomComponents.UserInfoItem();
			this.directions			= new Rendavan.Gui.CustomComponents.SULabel();
			this.dontaskagain		= new Rendavan.Gui.CustomComponents.SUCheckBox();
			this.ok					= new Rendavan.Gui.CustomComponents.SUButton();
			this.cancel				= new Rendavan.Gui.CustomComponents.SUButton();
			this.masthead			= new Rendavan.Gui.CustomComponents.Masthead();
			this.userinfopanel		= new Panel();
			this.heading			= new Rendavan.Gui.CustomComponents.SULabel();
			this.userinfopanel.SuspendLayout();
			this.mtmTextBox			= new Rendavan.Gui.CustomComponents.UserInfoTextBox();
			this.mtmNotFound		= new Rendavan.Gui.CustomComponents.SULabel();
			this.SuspendLayout();

			//
			// mtm (this holds the MTM - SULabel.)
			// 
			if (!promptMTM)
			{
				this.mtm.Anchor			= AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.mtm.Location		= new System.Drawing.Point(20,  MAX_MTM_CHARACTERS);
				this.mtm.Name			= "mtm";
				this.mtm.Size			= new System.Drawing.Size(360, 30);
				this.mtm.DescriptionText= "6648KAU";
				this.mtm.Text			= "Machine Type & Model:";
				this.mtm.TabIndex		= 6;
			}
			else
			{
				this.mtmTextBox.Anchor		 = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.mtmTextBox.Location	 = new System.Drawing.Point(20,  MAX_MTM_CHARACTERS);
				this.mtmTextBox.Name		 = "mtmTextBox";
				this.mtmTextBox.Size		 = new System.Drawing.Size(360, 30);
				this.mtmTextBox.Text		 = "Machine Type & Model";
				this.mtmTextBox.MTMText      = "";
				this.mtmTextBox.TabIndex	 = 6;
				this.promptMTMTextBox		 = mtmTextBox.SUTextBox;
				this.promptMTMTextBox.MaxLength = MAX_MTM_CHARACTERS;
			}
			//
			// os (this holds the Operating System - SULabel.)
			// 
			this.os.Anchor			= AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.os.Location        = new System.Drawing.Point(20, 45);
			this.os.Name            = "os";
			this.os.Size			= new System.Drawing.Size(360, 30);
			this.os.DescriptionText = "Windows 2000";
			this.os.Text            = "Operating System:";
			this.os.TabIndex		= 7;
			// 
			// oslang (this holds the Operating System Language - SULabel)
			// 
			this.oslang.Anchor			= AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.oslang.Location		= new System.Drawing.Point(20, 75);
			this.oslang.Name			= "oslang";
			this.oslang.Size			= new System.Drawing.Size(360, 30);
			this.oslang.DescriptionText = "EN";
			this.oslang.Text            = "Operating System Language:";
			this.oslang.TabIndex		= 8;
			//
			// directions (this is directions on attempting to stop the display of the screen next time)
			// 
			this.directions.Anchor		= AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.directions.Location	= new System.Drawing.Point(21, 272);
			this.directions.Name		= "directions";
			this.directions.Size		= new System.Drawing.Size(459, 33);
			this.directions.TabIndex	= 3;
			this.directions.Text			= "Click the OK button to send the information. Click the Cancel button to cancel the search for updates.";
			//
			// dontaskagain (this is a check box allowing the user to hit it if it wishes to never be asked again)
			//
			if (!promptMTM)
			{
				this.dontaskagain.Anchor	= AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.dontaskagain.Location	= new System.Drawing.Point(21, 232);
				this.dontaskagain.Name		= "dontaskagain";
				this.dontaskagain.Size		= new System.Drawing.Size(459, 24);
				this.dontaskagain.TabIndex	= 2;
				this.dontaskagain.Text		= "Do not ask me again. I agree on sending this information every time.";
			}
			else
			{
				this.mtmNotFound.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.mtmNotFound.Location = new System.Drawing.Point(21, 232);
				this.mtmNotFound.Name = "mtmNotFoundLabel";
				this.mtmNotFound.Size = new System.Drawing.Size(459, 36);
				this.mtmNotFound.TabIndex = 2;
				this.mtmNotFound.Text = "System Update could not determine your machine type and model. Please enter the machine type and model.";
			}
			// 
			// ok (the ok button sets the preferences, sets the output property and then closes the screen)
			// 
			this.ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.ok.Location = new System.Drawing.Point(310, 325);
			this.ok.Name = "ok";
			this.ok.TabIndex = 4;
			this.ok.Text = "OK";
			if (promptMTM)
				this.ok.Enabled = false;
			// 
			// cancel (this button closes the window without sending the information)
			// 
			this.cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(407, 325);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";
			//
			// masthead (this holds the title)
			// 
			this.masthead.Dock = DockStyle.Top;
			this.masthead.Location = new System.Drawing.Point(0, 0);
			this.masthead.Name = "masthead";
			this.masthead.Size = new System.Drawing.Size(494, 39);
			this.masthead.TabIndex = 6;
			this.masthead.Text = "Get New Updates";
			//
			// userinfopanel (this holds all the informational text boxes)
			// 
			this.userinfopanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.userinfopanel.BorderStyle = BorderStyle.FixedSingle;
			this.userinfopanel.BackColor = SystemColors.Window;
			this.userinfopanel.Controls.Add(oslang);
			this.userinfopanel.Controls.Add(os);
			if (!promptMTM)
				this.userinfopanel.Controls.Add(mtm);
			else
				this.userinfopanel.Controls.Add(mtmTextBox);
			this.userinfopanel.Location = new System.Drawing.Point(50, 94);
			this.userinfopanel.Name = "userinfopanel";
			this.userinfopanel.Size = new System.Drawing.Size(400, 116);
			this.userinfopanel.TabIndex = 1;
			//
			// heading (this holds the intial title text)
			// 
			this.heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.heading.Location = new System.Drawing.Point(21, 54);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(459, 31);
			this.heading.TabIndex = 0;
			this.heading.Text = "In order to determine the updates available for your system, the following information must be sent to the Package Index Server.";
			//
			// UserInformation (the window we all know and love!)
			// 
			this.AcceptButton = this.ok;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(494, 368);
            this.Controls.Add(masthead);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.directions);
			if (!promptMTM)
				this.Controls.Add(this.dontaskagain);
			else
				this.Controls.Add(this.mtmNotFound);
			this.Controls.Add(this.userinfopanel);
			this.Controls.Add(this.heading);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserInformation";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "ZalneRia System Update";
			this.userinfopanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Used by the calling class to determine the result of the user information window.
		/// </summary>
		public Choice UserChoice
		{
			get {return this.choice;}
		}

		private void AdjustComponent(SystemProperties properties, string mh)
		{
			logger.Fine("Adjusting User information screen...");

			Text = ResourceManager.ProductName;
			Icon = ResourceManager.Icon;

			SetNLSTexts();
			masthead.Text	 = mh;
			
			if (!promptMTM)
			{
				mtm.DescriptionText = properties.Mtm;
				mtm.BoldStatus = true;
			}
			mtmTextBox.BoldStatus = false;
			os.DescriptionText = properties.Os;
			os.BoldStatus = true;
			oslang.DescriptionText = properties.OsLanguage;
			oslang.BoldStatus = true;

			// Main form is resized if the font size is large. If the form size is not 
			// changed, the components of the form disappear from the visible screen. 
			ok.Size = Tools.GetLineSize(ok);
			cancel.Size = Tools.GetLineSize(cancel);
			Width = 170 + (int)(30 * SystemInformation.MenuFont.Size);

			ArrangeItems();
			this.SizeChanged += new EventHandler(this.AdjustSize);
			ok.Click += new EventHandler(this.OkPressed);
			if (promptMTM)
			{
				promptMTMTextBox.KeyUp += new KeyEventHandler(MTMEntered);
                promptMTMTextBox.KeyPress += new KeyPressEventHandler(KeyPressed);
			}
		}

		// Load the NLS strings - Title, Header, Information strings for MTM, OS, OSLanguage, OKbutton, CancelButton
		private void SetNLSTexts()
		{
			logger.Fine("Loading User information NLS strings...");
			
			masthead.Text = ResourceManager.GetString("USER_INFORMATION_TEXT");;
			heading.Text = ResourceManager.GetString("USER_INFORMATION_HEADING_TEXT");
			if (!promptMTM)
				mtm.Text = ResourceManager.GetString("MTM_TEXT");
			else
				mtmTextBox.Text = ResourceManager.GetString("MTM_TEXT");
			os.Text = ResourceManager.GetString("OS_TEXT");
			oslang.Text = ResourceManager.GetString("OS_LANGUAGE_TEXT");
			if (!promptMTM)
				dontaskagain.Text = ResourceManager.GetString("DO_NOT_ASK_AGAIN_TEXT");
			else
				mtmNotFound.Text = ResourceManager.GetString("MTM_NOT_FOUND_TEXT");
			directions.Text = ResourceManager.GetString("USER_INFORMATION_DIR_TEXT");
			ok.Text = ResourceManager.GetString("OK_TEXT");
			cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
		}
		
		private void ArrangeItems()
		{
			int location = 54;
			int location2 = MAX_MTM_CHARACTERS;

			//heading
			location += Tools.ArrangeItem(heading, location, 10);

			//directions
			location += Tools.ArrangeItem(directions, location, 5);
			
			//MTM and Operating System panel
			if (!promptMTM)
				location2 += Tools.ArrangeItem(mtm, location2, 0);
			else
				location2 += Tools.ArrangeItem(mtmTextBox, location2, 0);
			location2 += Tools.ArrangeItem(os, location2, 0);
			location2 += Tools.ArrangeItem(oslang, location2, 0) + MAX_MTM_CHARACTERS;

			userinfopanel.Size = new System.Drawing.Size(userinfopanel.Width, location2);
			userinfopanel.Location = new System.Drawing.Point(userinfopanel.Location.X, location);
			location += location2 + MAX_MTM_CHARACTERS;

			//don't ask question and okay and cancel buttons.
			if (!promptMTM)
				location += Tools.ArrangeItem(dontaskagain, location, MAX_MTM_CHARACTERS);
			else
				location += Tools.ArrangeItem(mtmNotFound, location, MAX_MTM_CHARACTERS);
			
			this.Size = new System.Drawing.Size(this.Width, location + ok.Height + 20 + SystemInformation.CaptionHeight);
			int location3 = this.Width - ok.Width - cancel.Width - 30;
			ok.Location = new System.Drawing.Point(location3, location);
			cancel.Location = new System.Drawing.Point(location3 + ok.Width + 10, location);
		}

        /// <summary>
        /// Handler for the SizeChanged event; does nothing.
        /// </summary>
        private void AdjustSize(object sender, EventArgs args)
        {
        }

		private void MTMEntered(object sender, System.Windows.Forms.KeyEventArgs args)
		{
					if (mtmTextBox.MTMText.Trim().Length < MIN_MTM_CHARACTER)
							this.ok.Enabled = false;
					else
						this.ok.Enabled = true;
		}				

		/// <summary>
		/// This dont allow user to enter im any other character than numbers, english alphabetes and control characters
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="args">Key event contains the key that has generated this action. Check for alphabets and numbers
		/// anything else is treated as non-allowable key and it gets discarded</param>
		private void KeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs args)
		{
			if ((!char.IsLetterOrDigit(args.KeyChar)) && (!char.IsControl(args.KeyChar)))
				// user has entered some other character than letters and digits..discard it
				args.Handled = true;
		}

		private void OkPressed(object sender, EventArgs args)
		{
			if (promptMTM)
				mtmPrompted = mtmTextBox.MTMText.Trim().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			
			Close();
			this.choice = dontaskagain.Checked ? Choice.NEVERSHOW : Choice.SEND;
		}

		/// <summary>
		/// Called to show the user information.
		/// </summary>
		/// <param name="properties">The SystemProperty object from RtServices is used to populate the dialog</param>
		/// <param name="owner">Parent window that owns this dialog</param>
		/// <returns>A public enumeration is returned of Choice.</returns>
		public static Choice ShowUserInformation(SystemProperties properties, string mastheadtitle, IWin32Window owner)
		{
			UserInformation screen = new UserInformation(properties, mastheadtitle);
			screen.ShowDialog(owner);
			return screen.UserChoice;
		}
	}
}
