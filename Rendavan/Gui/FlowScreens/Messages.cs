/*
 * Shows a reusable modal message form: a masthead, message text, a painted system icon, an
 * optional checkbox and one or two buttons whose labels depend on MessageType. There are two ways
 * in. The private constructor behind ShowStaticMessage configures everything before showing. The
 * public constructor leaves the form blank, and ShowMessage fills in text, type and icon on each
 * call, so one instance can be shown repeatedly. ArrangeItems chooses the form width, and
 * SetButtons places the checkbox and buttons and sets the final height. choice is reset to CANCEL
 * before each showing, and only UserAccepted raises it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	public class Messages : Form
	{
		private SULabel textlabel;
		private Masthead masthead;
		private SUButton cancel;
		private SUButton ok;
		private SUCheckBox donotshow;
		/// <summary>
		/// Drives the icon, the button labels and whether OK counts as acceptance.
		/// </summary>
		private MessageType type;
		private MessageChoice choice;
		private Icon icon;
		/// <summary>
		/// Read by SetButtons, so it must be set before ArrangeItems runs.
		/// </summary>
		private bool showcheckbox;
		
		public enum MessageChoice
		{
			ACCEPT,
			CANCEL,
			DONOTSHOW
		}

		public enum MessageType
		{
			ERROR,
			QUESTION,
			WARNING,
			INFORMATION,
			LICENSE,
			RETRY,
			INSTALLNOW,
			/// <summary>
			/// These aliases share their targets' values, so they behave exactly like ERROR and
			/// INFORMATION in every switch and comparison.
			/// </summary>
			MESSAGE_ERROR = ERROR,
			MESSAGE_INFORMATION = INFORMATION
		}

		private RendavanLogger logger = RendavanLogger.Instance;

		public Messages()
		{
			logger.Fine("Creating Message Dialog");
			// Required for Windows Form Designer support
			InitializeComponent();
			AdjustComponent();
		}

		private Messages (string m, string title, string mt, MessageType t, bool check)
		{
			logger.Fine("Creating Message Dialog");
			// Required for Windows Form Designer support
			InitializeComponent();

			// Set before AdjustComponent because its ArrangeItems call reads this flag.
			showcheckbox = check;

			AdjustComponent (m, title, mt, t);
		}

		private void InitializeComponent()
		{
			ok = new SUButton();
			cancel = new SUButton();
			masthead = new Masthead();
			textlabel = new SULabel();
			donotshow = new SUCheckBox();
			SuspendLayout();
			// 
			// ok
			// 
			ok.Location = new Point(84, 119);
			ok.Name = "ok";
			ok.TabIndex = 3;
			ok.Text = "OK";
			// 
			// cancel
			// 
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(178, 119);
			cancel.Name = "cancel";
			cancel.TabIndex = 4;
			cancel.Text = "Cancel";
			// 
			// masthead
			// 
			masthead.Dock = DockStyle.Top;
			masthead.Location = new Point(0, 0);
			masthead.Name = "masthead";
			masthead.Size = new Size(337, 39);
			masthead.TabIndex = 0;
			masthead.Text = "Get New Updates";
			// 
			// textlabel
			// 
			textlabel.Location = new Point(64, 54);
			textlabel.Name = "textlabel";
			textlabel.Size = new Size(254, 29);
			textlabel.TabIndex = 2;
			textlabel.Text = "Message text itself";
			// 
			// donotshow
			// 
			donotshow.Location = new Point(16, 88);
			donotshow.Name = "donotshow";
			donotshow.Size = new Size(304, 24);
			donotshow.TabIndex = 5;
			donotshow.Text = "Do not ask again";
			// 
			// Messages
			// 
			AcceptButton = ok;
			BackColor = SystemColors.Window;
			CancelButton = cancel;
			ClientSize = new Size(337, 156);
			Controls.Add(donotshow);
			Controls.Add(cancel);
			Controls.Add(ok);
			Controls.Add(textlabel);
			Controls.Add(masthead);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "Messages";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Messages";
			ResumeLayout(false);
		}

		private MessageChoice Choice
		{
			get { return choice; }
		}

		/// <summary>
		/// Used to create the component.
		/// </summary>
		private void AdjustComponent (string m, string title, string mt, MessageType t)
		{
			logger.Fine("Adjusting Message");
			Icon = ResourceManager.Icon;
			textlabel.Text = m;
			Text = title;
			masthead.Text = mt;
			type = t;
			// Exclamation is the fallback, which is what WARNING ends up with.
			icon = SystemIcons.Exclamation;
			switch(type) {
				case MessageType.ERROR:
					icon = SystemIcons.Error;
					break;
				case MessageType.INFORMATION:
				case MessageType.RETRY:
					icon = SystemIcons.Information;
					break;
				case MessageType.QUESTION:
				case MessageType.LICENSE:
				case MessageType.INSTALLNOW:
					icon = SystemIcons.Question;
					break;
				default:
					break;
			}
			ArrangeItems();
			choice = MessageChoice.CANCEL;
			ok.Click += new EventHandler(UserAccepted);
		}
		
		/// <summary>
		/// Used when the ShowMessage method has to be called to provide the 
		/// parameters.
		/// </summary>
		private void AdjustComponent()
		{
			logger.Fine("Adjusting Message");
			Icon = ResourceManager.Icon;
			choice = MessageChoice.CANCEL;
			ok.Click+=new EventHandler(UserAccepted);
		}



		private void UserAccepted(object sender, EventArgs args)
		{
			// A ticked checkbox wins over type; otherwise only QUESTION, LICENSE and INSTALLNOW
			// turn OK into ACCEPT, and every other type leaves CANCEL.
			if (donotshow.Checked)
				choice = MessageChoice.DONOTSHOW;
			else if (type.Equals(MessageType.QUESTION) || type.Equals(MessageType.LICENSE) || type.Equals(MessageType.INSTALLNOW))
				choice = MessageChoice.ACCEPT;

			Close();
		}



		private void ArrangeItems()
		{
			logger.Finer("Arranging Message Components");
			
			// Get width for masthead and set final width to 110px wider than this
			int width = Tools.GetLineSize(masthead.Text, masthead.Font).Width + 110;
			
			// Then get the width of the message content
			textlabel.Size = Tools.GetLineSize(textlabel);
			// 74 pixels of padding covers the icon column and margins; a 300-pixel message needs a
			// 374-pixel form.
			int min = textlabel.Size.Width + 74;
			
			int screenwidth = SystemInformation.WorkingArea.Width;
			// Caps the form at two thirds of the working area, e.g. 1280 on a 1920-pixel-wide
			// screen.
			int maxwidth = screenwidth*2/3;
			if (width > maxwidth)
				width = maxwidth;

			// Example: a masthead needing 310 and a message needing 324 fall to the second branch,
			// giving a 324-pixel form while under the cap.
			if (min <= width) {
				// message fits in the masthead width
				// no need to change textlabel anything
				SetButtons (width);
			}
			else if (min <= maxwidth) {
				// message width plus padding becomes the form width
				// no need to change textlabel anything
				SetButtons (min);
			}
			else {
				// else limit textlabel to the maximum width, recalculate its height
				// and use the maximum form width.
				textlabel.Size = new Size (maxwidth-74, 23);
				// Re-run with the narrowed width so the label's height grows to fit wrapped lines;
				// the return value is not needed because SetButtons works from the label height.
				Tools.ArrangeItem(textlabel, textlabel.Location.Y, 0);
				SetButtons (maxwidth);
			}
		}

		private void SetButtons (int formwidth)
		{
			// Controls start below the label or the 32-pixel icon, whichever is taller; a 20-pixel
			// label gives pos 93.
			int pos = 61 + ((textlabel.Height>32)? textlabel.Height: 32);

			if (showcheckbox) {
				donotshow.Visible = true;
				donotshow.Text = ResourceManager.GetString("DO_NOT_SHOW_MESSAGE_TEXT");
				donotshow.Width = formwidth - 40;
				donotshow.Location = new Point(20, pos);
				pos += Tools.ArrangeItem(donotshow, pos, 10);
			}
			else
				donotshow.Visible = false;

			// These types show a single centered OK button, and the cancel button is hidden.
			if (type == MessageType.ERROR || type == MessageType.WARNING || type == MessageType.INFORMATION) {
				try {
					ok.Text = ResourceManager.GetString("OK_TEXT");
				}
				catch (Exception e) {
					logger.Severe("No Nls object was found, using hardcoded 'OK'", e);
					ok.Text = "OK";
				}
				ok.Size = Tools.GetLineSize(ok);

				ok.Location = new Point(formwidth/2-ok.Width/2, pos);
				cancel.Visible = false;
			}		
			else if (type == MessageType.QUESTION) {
				ok.Text = ResourceManager.GetString("YES_TEXT");
				ok.Size = Tools.GetLineSize(ok);

				cancel.Text = ResourceManager.GetString("NO_TEXT");
				cancel.Size = Tools.GetLineSize(cancel);
				cancel.Visible = true;

				// Centers the pair around the middle with a 20-pixel gap; a width of 400 with two
				// 80-pixel buttons places OK at 110 and the second button at 210.
				ok.Location = new Point(formwidth/2-(ok.Width)/2-(cancel.Width)/2-10, pos);
				cancel.Location = new Point(formwidth/2+10, pos);
			}
			else if (type == MessageType.LICENSE) {
				ok.Text = ResourceManager.GetString("ACCEPT_TEXT");
				ok.Size = Tools.GetLineSize(ok);

				cancel.Text = ResourceManager.GetString("DECLINE_TEXT");
				cancel.Size = Tools.GetLineSize(cancel);
				cancel.Visible = true;

				ok.Location = new Point(formwidth/2-(ok.Width)/2-(cancel.Width)/2-10, pos);
				cancel.Location = new Point(formwidth/2+10, pos);
			}
			else if (type == MessageType.RETRY) {
				ok.Text = ResourceManager.GetString("AU_RETRY_TEXT");
				ok.Size = Tools.GetLineSize(ok);

				cancel.Text = ResourceManager.GetString("DECLINE_TEXT");
				cancel.Size = Tools.GetLineSize(cancel);
				cancel.Visible = true;

				ok.Location = new Point(formwidth/2-(ok.Width)/2-(cancel.Width)/2-10, pos);
				cancel.Location = new Point(formwidth/2+10, pos);
			}
			else if (type == MessageType.INSTALLNOW) {
				ok.Text = ResourceManager.GetString("AU_INSTALL_NOW_TEXT");
				ok.Size = Tools.GetLineSize(ok);

				cancel.Text = ResourceManager.GetString("AU_INSTALL_LATER_TEXT");
				cancel.Size = Tools.GetLineSize(cancel);
				cancel.Visible = true;

				ok.Location = new Point(formwidth/2-(ok.Width)/2-(cancel.Width)/2-10, pos);
				cancel.Location = new Point(formwidth/2+10, pos);
			}

			// Adds the button height, bottom margin and caption bar, since Size is the outer size
			// of the form.
			Size = new Size (formwidth, pos+ok.Height+12+SystemInformation.CaptionHeight+5);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The icon is painted, not a control, so it is redrawn at a fixed spot on every paint.
			e.Graphics.DrawIcon(icon, new Rectangle(new Point(12, 51), new Size (32, 32)));
		}

		public MessageChoice ShowMessage(string message, string title, string mastheadtext, MessageType t, bool check, IWin32Window owner)
		{
			// Reset so a reused instance does not return the previous showing's choice.
			choice = MessageChoice.CANCEL;
			textlabel.Text = message;
			Text = title;
			masthead.Text = mastheadtext;
			type = t;
			showcheckbox = check;

			icon = SystemIcons.Exclamation;
			switch(type) {
				case MessageType.ERROR:
					icon = SystemIcons.Error;
					break;
				case MessageType.INFORMATION:
				case MessageType.RETRY:
					icon = SystemIcons.Information;
					break;
				case MessageType.QUESTION:
				case MessageType.LICENSE:
				case MessageType.INSTALLNOW:
					icon = SystemIcons.Question;
					break;
				default:
					break;
			}

			ArrangeItems();
			logger.Info("Showing " + t + " Message: < " + message + " >");
			ShowDialog(owner);
			return choice;
		}

		public static MessageChoice ShowStaticMessage(string message, string title, string mastheadtext, MessageType t, bool check)
		{
			Messages msg = new Messages(message, title, mastheadtext, t, check);
			RendavanLogger.Instance.Info("Showing " + t + " Message: < " + message + " >");

			//Trick to ensure this window is TopMost.
			msg.TopMost = true;
			// Shown without an owner, unlike ShowMessage.
			msg.ShowDialog();

			// Read after the modal dialog closes, when UserAccepted has had its chance to change
			// it.
			return msg.Choice;
		}

		public void HideMessage()
		{
			// Closes only a form that is showing, so calling this while no message is up does
			// nothing.
			if (Visible)
				Close();
		}
	}
}
