/*
 * Builds a Windows Forms login prompt in code and returns what the user entered as a LoginInfo.
 * The constructor first creates the controls with default layout. AdjustComponent then applies the
 * caller's captions, sizes labels and buttons to their measured text, and ArrangeItems stacks
 * everything top to bottom. ShowDialog runs the modal form on the owner's thread and reads the
 * fields afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Telrevex.Util.Log;

namespace Telrevex.UNC_Authenticator
{
	public class LoginDialog
	{
		ILogger       logger     = null;
		Form          login      = null;
		Button        cancel     = null;
		Label         password   = null;
		Label         heading    = null;
		TextBox       usernamefield      = null;
		Button        ok         = null;
		CheckBox      savepassword = null;
		TextBox       passwordfield = null;
		Label         username   = null;

		/// <summary>
		/// ShowDialog sets this to true before display, and only the OK click clears it. Cancel,
		/// Escape or closing the window therefore all report a cancel.
		/// </summary>
		bool          usercanceled = false;
		Form          owner      = null;

		LoginDialog(Form owner,
			Icon icon,
			string title,
			string heading,
			string user,
			string password,
			string savepassword,
			string ok,
			string cancel,
			ILogger logger)
		{
			this.logger = logger;
			logger.Log(Level.Fine, "Creating Login Dialog");

			InitializeComponent();

			AdjustComponent(
				owner,
				icon,
				title,
				heading,
				user,
				password,
				savepassword,
				ok,
				cancel);
		}

		void InitializeComponent()
		{
			login  = new Form();
			username    = new Label();
			passwordfield  = new TextBox();
			savepassword  = new CheckBox();
			ok   = new Button();
			usernamefield   = new TextBox();
			heading  = new Label();
			password  = new Label();
			cancel = new Button();
			login.SuspendLayout();
			// 
			// username
			// 
			username.BackColor = Color.Transparent;
			username.Font = SystemInformation.MenuFont;
			username.ForeColor = SystemColors.MenuText;
			username.Location = new Point(11, 96);
			username.Name = "username";
			username.Size = new Size(80, 23);
			username.TabIndex = 1;
			username.Text = "User name";
			// 
			// passwordfield
			// 
			passwordfield.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right));
			passwordfield.BackColor = SystemColors.Window;
			passwordfield.Font = SystemInformation.MenuFont;
			passwordfield.ForeColor = SystemColors.MenuText;
			passwordfield.Location = new Point(103, 134);
			passwordfield.Name = "passwordfield";
			passwordfield.PasswordChar = '*';
			passwordfield.Size = new Size(182, 20);
			passwordfield.TabIndex = 4;
			passwordfield.Text = "";
			// 
			// savepassword
			// 
			savepassword.FlatStyle = FlatStyle.System;
			savepassword.Font = SystemInformation.MenuFont;
			savepassword.ForeColor = SystemColors.MenuText;
			savepassword.Location = new Point(15, 165);
			savepassword.Name = "savepassword";
			savepassword.TabIndex = 6;
			savepassword.Text = "Save password";
			// 
			// ok
			// 
			ok.DialogResult = DialogResult.OK;
			ok.FlatStyle = FlatStyle.System;
			ok.Font = SystemInformation.MenuFont;
			ok.ForeColor = SystemColors.MenuText;
			ok.Location = new Point(115, 209);
			ok.Name = "ok";
			ok.TabIndex = 7;
			ok.Text = "OK";
			ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// usernamefield
			// 
			usernamefield.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right));
			usernamefield.BackColor = SystemColors.Window;
			usernamefield.Font = SystemInformation.MenuFont;
			usernamefield.ForeColor = SystemColors.MenuText;
			usernamefield.Location = new Point(103, 96);
			usernamefield.Name = "usernamefield";
			usernamefield.Size = new Size(182, 20);
			usernamefield.TabIndex = 3;
			usernamefield.Text = "";
			// 
			// heading
			// 
			heading.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right));
			heading.BackColor = Color.Transparent;
			heading.Font = SystemInformation.MenuFont;
			heading.ForeColor = SystemColors.MenuText;
			heading.Location = new Point(10, 10);
			heading.Name = "heading";
			heading.Size = new Size(275, 74);
			heading.TabIndex = 5;
			heading.Text = "A user name and password are required in order to connect. Use the fields below to provide the necessary information to complete the login.";
			// 
			// password
			// 
			password.BackColor = Color.Transparent;
			password.Font = SystemInformation.MenuFont;
			password.ForeColor = SystemColors.MenuText;
			password.Location = new Point(13, 134);
			password.Name = "password";
			password.Size = new Size(80, 23);
			password.TabIndex = 2;
			password.Text = "Password";
			// 
			// cancel
			// 
			cancel.DialogResult = DialogResult.Cancel;
			cancel.FlatStyle = FlatStyle.System;
			cancel.Font = SystemInformation.MenuFont;
			cancel.ForeColor = SystemColors.MenuText;
			cancel.Location = new Point(205, 209);
			cancel.Name = "cancel";
			cancel.TabIndex = 8;
			cancel.Text = "Cancel";
			cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// login
			// 
			login.AcceptButton = ok;
			login.AutoScaleBaseSize = new Size(5, 13);
			login.BackColor = SystemColors.Window;
			login.CancelButton = cancel;
			login.ClientSize = new Size(294, 248);
			login.Controls.Add(cancel);
			login.Controls.Add(ok);
			login.Controls.Add(savepassword);
			login.Controls.Add(heading);
			login.Controls.Add(passwordfield);
			login.Controls.Add(usernamefield);
			login.Controls.Add(password);
			login.Controls.Add(username);
			login.FormBorderStyle = FormBorderStyle.FixedDialog;
			login.MaximizeBox = false;
			login.MinimizeBox = false;
			login.Name = "LoginDialog";
			login.ShowInTaskbar = false;
			login.StartPosition = FormStartPosition.CenterScreen;
			login.Text = "Proxy Login";
			login.ResumeLayout(false);
		}

		void AdjustComponent(Form owner,
			Icon icon,
			string title,
			string heading,
			string user,
			string password,
			string savepassword,
			string ok,
			string cancel)
		{
			this.owner = owner;
			this.login.Icon = icon;
			this.login.Text = title;
			this.heading.Text = heading;
			this.username.Text = user;
			this.password.Text = password;
			this.savepassword.Text = savepassword;
			this.ok.Text = ok;
			this.cancel.Text = cancel;
			// Width grows with the menu font; a font Size of 8 gives 190 + 80 = 270.
			this.login.Width = 190 + (int)(10 * SystemInformation.MenuFont.Size);
			this.username.Size = GetLineSize(this.username);
			this.usernamefield.Height = (int) SystemInformation.MenuFont.Size;
			this.password.Size = GetLineSize(this.password);
			this.passwordfield.Height = (int) SystemInformation.MenuFont.Size;
			this.savepassword.Size = GetLineSize(this.savepassword);
			this.ok.Size = GetLineSize(this.ok);
			this.cancel.Size = GetLineSize(this.cancel);

			ArrangeItems();
		}

		void ArrangeItems()
		{
			logger.Log(Level.Fine, "Arranging Login Dialog Components");

			int y = 10;
			// Fields start right of the wider label. Labels 70 and 85 wide give x = 95, and each
			// field then fills to 15 short of the form width.
			int x = 10 + ((username.Width > password.Width) ? username.Width : password.Width);
			y += ArrangeItem(heading, y, 10);
			username.Location = new Point(10, y);
			usernamefield.Location = new Point(x, y);
			usernamefield.Width = login.Width - x - 15;
			y += username.Height;
			password.Location = new Point(10, y);
			passwordfield.Location = new Point(x, y);
			passwordfield.Width = login.Width - x - 15;
			y += password.Height;
			y += ArrangeItem(savepassword, y, 20);

			// Centers the button pair. With form width 270, OK 60 and Cancel 70, OK lands at 135 -
			// 30 - 35 - 10 = 60 and Cancel at 60 + 70 = 130.
			x = (login.Width/2) - (ok.Width/2) - (cancel.Width/2) - 10;
			ok.Location = new Point(x, y);
			cancel.Location = new Point(x += ok.Width + 10, y);

			// Height is the outer window height, so the caption bar is added to the content plus a
			// 20 margin.
			login.Height = y + 20 + ok.Height + SystemInformation.CaptionHeight;
		}

		/// <summary>
		/// Keeps the control's width and returns the height of its text wrapped to that width, plus
		/// 10.
		/// </summary>
		Size GetOptimumSize(Control c)
		{
			Graphics g = c.CreateGraphics();
			SizeF size = g.MeasureString(c.Text, c.Font, c.Width);
			g.Dispose();
			return new Size(c.Width, (int)Math.Ceiling(size.Height) + 10);
		}

		/// <summary>
		/// Text wraps only past the working area width minus 200, so short captions measure as one
		/// line. The 30 and 10 are padding.
		/// </summary>
		Size GetLineSize(Control c)
		{
			Graphics g = c.CreateGraphics();
			SizeF size = new SizeF(0, 0);
			size = g.MeasureString(c.Text, c.Font, SystemInformation.WorkingArea.Width - 200);
			g.Dispose();
			int width = (int)Math.Ceiling(size.Width) + 30;
			int height = (int)Math.Ceiling(size.Height) + 10;
			return new Size(width, height);
		}

		/// <summary>
		/// Returns the vertical space used (height plus gap) for the caller to add to its running
		/// y.
		/// </summary>
		int ArrangeItem(Control c, int y, int gap)
		{
			Size size = GetOptimumSize(c);
			c.Size = new Size(c.Size.Width, size.Height);
			c.Location = new Point(c.Location.X, y);
			return size.Height + gap;
		}

		void ok_Click(object sender, EventArgs e)
		{
			usercanceled = false;
			login.Close();
		}

		void cancel_Click(object sender, EventArgs e)
		{
			login.Close();
		}

		public LoginInfo ShowDialog()
		{
			usercanceled = true;
			// Invoke blocks until the modal form closes, so the fields read next hold the final
			// input. The owner must be non-null with a created handle.
			owner.Invoke(new MethodInvoker(showDialog));
			return new LoginInfo(usernamefield.Text, passwordfield.Text, savepassword.Checked, usercanceled);
		}

		public static LoginInfo GetLoginInfo(
			Form owner,
			Icon icon,
			string title,
			string heading,
			string user,
			string password,
			string savepassword,
			string ok,
			string cancel,
			ILogger logger)
		{
			LoginDialog d = new LoginDialog(owner, icon, title, heading, user, password, savepassword, ok, cancel, logger);
			return d.ShowDialog();
		}

		public Form Owner
		{
			get { return owner; }
			set
			{
				if (value == null)
					throw new NullReferenceException("The owner can not be null");
				owner = value;
			}
		}

		void showDialog()
		{
			login.ShowDialog(owner);
		}
	}
}
