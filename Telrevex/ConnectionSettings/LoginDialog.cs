/*
 * Builds a WinForms login form in code, replaces its default texts with caller-supplied strings,
 * sizes each control from its measured text, then stacks the controls top to bottom. GetLoginInfo
 * constructs the dialog and calls ShowDialog, which runs the modal form on the owner form's thread
 * and packs the typed values into a LoginInfo. The static Logger must be set before construction,
 * because the constructor and ArrangeItems log through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telrevex.Util.Log;

namespace Telrevex.ConnectionSettings {
	/// <summary>
	/// LoginDialog is used to prompt the user for the proxy server's username
	/// and password.
	/// </summary>
	public class LoginDialog {
		private Form owner;
		private Form login;
        private Button cancel;
        private Label password;
        private Label heading;
        private TextBox usernamefield;
        private Button ok;
        private CheckBox savepassword;
        private TextBox passwordfield;
        private Label username;
		private bool usercanceled;
		/// <summary>
		/// Shared by every instance and null until the Logger setter runs.
		/// </summary>
		static private ILogger logger = null;

		/// <summary>
		/// InitializeComponent must run first, because AdjustComponent writes into the controls it
		/// creates.
		/// </summary>
		private LoginDialog(Form owner, Icon icon, string title, string heading, string user, string password, string savepassword, string ok, string cancel) {
			logger.Log(Level.Fine, "Creating Login Dialog");
            this.InitializeComponent();
			this.AdjustComponent(owner, icon, title, heading, user, password, savepassword, ok, cancel);
		}
		public static ILogger Logger 
		{
			get { return logger; }
			set { logger = value; }
		}

		private void InitializeComponent() {
			this.login = new Form();
			this.username = new Label();
			this.passwordfield = new TextBox();
			this.savepassword = new CheckBox();
			this.ok = new Button();
			this.usernamefield = new TextBox();
			this.heading = new Label();
			this.password = new Label();
			this.cancel = new Button();
			this.login.SuspendLayout();
			//this.username
			this.username.BackColor = System.Drawing.Color.Transparent;
			this.username.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.username.ForeColor = System.Drawing.SystemColors.MenuText;
			this.username.Location = new System.Drawing.Point(11, 96);
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size(80, 23);
			this.username.TabIndex = 1;
			this.username.Text = "User name";
			//this.passwordfield
			this.passwordfield.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.passwordfield.BackColor = System.Drawing.SystemColors.Window;
			this.passwordfield.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.passwordfield.ForeColor = System.Drawing.SystemColors.MenuText;
			this.passwordfield.Location = new System.Drawing.Point(103, 134);
			this.passwordfield.Name = "passwordfield";
			this.passwordfield.PasswordChar = '*';
			this.passwordfield.Size = new System.Drawing.Size(182, 20);
			this.passwordfield.TabIndex = 4;
			this.passwordfield.Text = "";
			//this.savepassword
			this.savepassword.FlatStyle = FlatStyle.System;
			this.savepassword.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.savepassword.ForeColor = System.Drawing.SystemColors.MenuText;
			this.savepassword.Location = new System.Drawing.Point(15, 165);
			this.savepassword.Name = "savepassword";
			this.savepassword.TabIndex = 6;
			this.savepassword.Text = "Save password";
			//this.ok
			this.ok.FlatStyle = FlatStyle.System;
			this.ok.DialogResult = DialogResult.OK;
			this.ok.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.ok.ForeColor = System.Drawing.SystemColors.MenuText;
			this.ok.Location = new System.Drawing.Point(115, 209);
			this.ok.Name = "ok";
			this.ok.TabIndex = 7;
			this.ok.Text = "OK";
			this.ok.Click += new EventHandler(this.ok_Click);
			//this.usernamefield
			this.usernamefield.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.usernamefield.BackColor = System.Drawing.SystemColors.Window;
			this.usernamefield.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.usernamefield.ForeColor = System.Drawing.SystemColors.MenuText;
			this.usernamefield.Location = new System.Drawing.Point(103, 96);
			this.usernamefield.Name = "usernamefield";
			this.usernamefield.Size = new System.Drawing.Size(182, 20);
			this.usernamefield.TabIndex = 3;
			this.usernamefield.Text = "";
			//this.heading
			this.heading.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.heading.BackColor = System.Drawing.Color.Transparent;
			this.heading.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.heading.ForeColor = System.Drawing.SystemColors.MenuText;
			this.heading.Location = new System.Drawing.Point(10, 10);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(275, 74);
			this.heading.TabIndex = 5;
			this.heading.Text = "A user name and password are required in order to connect. Use the fields below" +
				" to provide the necessary information to complete the login.";
			//this.password
			this.password.BackColor = System.Drawing.Color.Transparent;
			this.password.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.password.ForeColor = System.Drawing.SystemColors.MenuText;
			this.password.Location = new System.Drawing.Point(13, 134);
			this.password.Name = "password";
			this.password.Size = new System.Drawing.Size(80, 23);
			this.password.TabIndex = 2;
			this.password.Text = "Password";
			//this.cancel
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.FlatStyle = FlatStyle.System;
			this.cancel.Font = System.Windows.Forms.SystemInformation.MenuFont;
			this.cancel.ForeColor = System.Drawing.SystemColors.MenuText;
			this.cancel.Location = new System.Drawing.Point(205, 209);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 8;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new EventHandler(this.cancel_Click);
			//this.login
			this.login.AcceptButton = this.ok;
			this.login.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.login.BackColor = System.Drawing.SystemColors.Window;
			this.login.CancelButton = this.cancel;
			this.login.ClientSize = new System.Drawing.Size(294, 248);
			this.login.Controls.Add(this.cancel);
			this.login.Controls.Add(this.ok);
			this.login.Controls.Add(this.savepassword);
			this.login.Controls.Add(this.heading);
			this.login.Controls.Add(this.passwordfield);
			this.login.Controls.Add(this.usernamefield);
			this.login.Controls.Add(this.password);
			this.login.Controls.Add(this.username);
			this.login.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.login.MaximizeBox = false;
			this.login.MinimizeBox = false;
			this.login.Name = "LoginDialog";
			this.login.ShowInTaskbar = false;
			this.login.StartPosition = FormStartPosition.CenterScreen;
			this.login.Text = "Proxy Login";
			this.login.ResumeLayout(false);
		}
		
		private void AdjustComponent(Form owner, Icon icon, string title, string heading, string user, string password, string savepassword, string ok, string cancel) {
			this.owner = owner;
			this.login.Icon = icon;
			this.login.Text = title;
			this.heading.Text = heading;
			this.username.Text = user;
			this.password.Text = password;
			this.savepassword.Text = savepassword;
			this.ok.Text = ok;
			this.cancel.Text = cancel;
			// Width grows with the menu font; a 9-point font gives 150+40+90 = 280 pixels.
			this.login.Width = 150+40+(int)(10*SystemInformation.MenuFont.Size);
			// username
			this.username.Size = GetLineSize(username);
			// The text boxes take the font's point size, truncated, as their height.
			this.usernamefield.Height = (int)SystemInformation.MenuFont.Size;
			// password
			this.password.Size = GetLineSize(this.password);
			this.passwordfield.Height = (int)SystemInformation.MenuFont.Size;
			// savepassword
			this.savepassword.Size = GetLineSize(this.savepassword);
			// ok 
			this.ok.Size = GetLineSize(this.ok);
			// cancel
			this.cancel.Size = GetLineSize(this.cancel);
			this.ArrangeItems();
		}

		/// The arrangeItems method arranges the controls (heading, okay/cancel 
		/// buttons, etc) of this LoginDialog, then resizes itself to appropriately
		/// fit those arranged components.
		private void ArrangeItems() {
			logger.Log(Level.Fine, "Arranging Login Dialog Components");
			int y = 10;
			// Both text boxes start at one column, 10 pixels past the wider label; labels 70 and
			// 80 wide give 90.
			int center = 10 +(username.Width > password.Width ? username.Width : password.Width);
			y += this.ArrangeItem(this.heading, y, 10);
			
			this.username.Location = new System.Drawing.Point(10, y);
			this.usernamefield.Location = new System.Drawing.Point(center, y);
			// The field reaches to 15 pixels short of the form's right edge: 280-90-15 = 175.
			this.usernamefield.Width = this.login.Width-center-15;
			y += this.username.Height;
			
			this.password.Location = new System.Drawing.Point(10, y);
			this.passwordfield.Location = new System.Drawing.Point(center, y);
			this.passwordfield.Width = this.login.Width-center-15;
			y += this.password.Height;
			y += this.ArrangeItem(this.savepassword, y, 20);

			// Centers the button pair with a 10-pixel gap: form 280, OK 60, Cancel 70 gives
			// 140-30-35-10 = 65, and Cancel lands at 65+60+10 = 135.
			center = (this.login.Width/2)-(ok.Width/2)-(cancel.Width/2)-10;
			this.ok.Location = new System.Drawing.Point(center, y);
			this.cancel.Location = new System.Drawing.Point((center += ok.Width+10), y);
			// Adds the caption height because Height includes the title bar.
			this.login.Height = y+20+ok.Height+SystemInformation.CaptionHeight;
		}

		/// <summary>
		/// Keeps the control's width and measures the wrapped text height at that width, plus 10
		/// pixels of padding.
		/// </summary>
		private Size GetOptimumSize(Control c) {
			Graphics g = c.CreateGraphics();
			SizeF size = g.MeasureString(c.Text, c.Font, c.Width);
			g.Dispose();
			return new Size(c.Width, (int)Math.Ceiling(size.Height)+10);
		}

		/// <summary>
		/// Text wraps only past the working-area width minus 200. Padding of 30 and 10 is added, so
		/// 47.3 by 14.2 becomes 78 by 25.
		/// </summary>
		private Size GetLineSize(Control c) {
			Graphics g = c.CreateGraphics();
			SizeF size = new SizeF(0, 0);
			size = g.MeasureString(c.Text, c.Font, (SystemInformation.WorkingArea.Width-200));
			g.Dispose();
			int width = (int)Math.Ceiling(size.Width)+30;
			int height =  (int)Math.Ceiling(size.Height)+10;
			return new Size(width, height);
		}

		/// <summary>
		/// Returns the height plus gap so the caller can advance y to the next row.
		/// </summary>
		private int ArrangeItem(Control c, int y, int gap) {
			Size s = GetOptimumSize(c);
			c.Size = new Size(c.Size.Width, s.Height);
			c.Location = new Point(c.Location.X, y);
			return s.Height+gap;
		}

		private void ok_Click(object sender, EventArgs e) {
			login.Close();
			this.usercanceled = false;
		}

		private void cancel_Click(object sender, EventArgs e) {
			login.Close();
			this.usercanceled = true;
		}

		public LoginInfo ShowDialog() {
			// Only ok_Click clears this, so any other way of closing reports a cancel.
			this.usercanceled = true;
			// Invoke runs showDialog on the owner's UI thread and waits for the modal form to
			// close.
			owner.Invoke(new MethodInvoker(showDialog));
			// The field texts are returned even when the user canceled.
			return new LoginInfo(this.usernamefield.Text, this.passwordfield.Text, savepassword.Checked, usercanceled);
		}

		public static LoginInfo GetLoginInfo(Form form, Icon icon, string title, string heading, string user, string password, string savepassword, string ok, string cancel) {
			LoginDialog login = new LoginDialog(form, icon, title, heading, user, password, savepassword, ok, cancel);
			return login.ShowDialog();
		}

		private void showDialog() {
			this.login.TopMost = true;
			this.login.ShowDialog(owner);
		}
	}
}
