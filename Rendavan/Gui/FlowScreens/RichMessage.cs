/*
 * Modal dialog that shows a bold headline, a read-only rich text body with clickable links, and a
 * masthead above an OK button, then returns the user's choice. There are two ways to use it.
 * ShowMessage fills in and lays out an existing instance, then shows it modal to an owner.
 * ShowStaticMessage builds a fresh topmost dialog through the private constructor. In both cases
 * the choice is reset to CANCEL and becomes ACCEPT only when OK is clicked, so any other way of
 * closing reports CANCEL.
 */
namespace Rendavan.Gui.FlowScreens
{
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;

using Rendavan.Util.Log;

/// <summary>
/// Dialog showing a message with a rich text body that may contain links.
/// </summary>
public class RichMessage : Form
{
	private Masthead masthead;
	private SULabel textlabel;
	private SURichTextBox richText;

	private SUButton cancel;
	private SUButton ok;
	/// <summary>
	/// Reset to CANCEL before each display; only UserAccepted changes it to ACCEPT.
	/// </summary>
	private MessageChoice choice;

	public enum MessageChoice
	{
		ACCEPT, CANCEL, DONOTSHOW
	}

	private RendavanLogger logger = RendavanLogger.Instance;

	public RichMessage()
	{
		logger.Fine("Creating Rich Message Dialog");
		InitializeComponent();
		AdjustComponent();
	}

	/// <summary>
	/// Fills in the text and runs layout immediately, so ShowStaticMessage can show the dialog
	/// right after construction.
	/// </summary>
	private RichMessage(string m,string bodyMessage, string title,string mt)
	{
		logger.Fine("Creating Message Dialog");
		InitializeComponent();
		AdjustComponent(m, bodyMessage, title, mt);
	}
	
	/// <summary>
	/// Creates the controls of the dialog
	/// </summary>
	private void InitializeComponent()
	{
		this.ok = new SUButton();
		this.cancel = new SUButton();
		this.masthead = new Masthead();
		this.textlabel = new SULabel();
		this.richText=new  SURichTextBox();
		this.SuspendLayout();
		
		//okbutton
		this.ok.Location = new System.Drawing.Point(84,119);
		this.ok.Name = "ok";
		this.ok.TabIndex=3;
		this.ok.Text = "OK";
		
		//cancel
		this.cancel.DialogResult = DialogResult.Cancel;
		this.cancel.Location = new System.Drawing.Point(178,119);
		this.cancel.Name="cancel";
		this.cancel.TabIndex=4;
		this.cancel.Text = "Cancel";
		
		//masthead
		this.masthead.Dock = DockStyle.Top;
		this.masthead.Location = new System.Drawing.Point(0,0);
		this.masthead.Name = "masthead";
		this.masthead.Size = new System.Drawing.Size(337,39);
		this.masthead.TabIndex = 0;
		this.masthead.Text = "Get New Updates";
		
		//Label
		this.textlabel.Location = new System.Drawing.Point(20,54);
		this.textlabel.Name = "textlabel";
		this.textlabel.Size=new System.Drawing.Size(254,29);
		this.textlabel.TabIndex = 2;
		this.textlabel.Text = "Message text itself";
		this.textlabel.Font = Tools.BoldFont;
		
		//textbox
		this.richText.Location=new System.Drawing.Point(20,84);
		this.richText.Name = "richText";
		this.richText.Size = new System.Drawing.Size(300,70);
		this.richText.TabIndex = 3;
		this.richText.ReadOnly=true;
		this.richText.Text="";
		this.richText.TabStop=false;
		this.richText.BorderStyle=BorderStyle.None;
		
		richText.LinkClicked +=new LinkClickedEventHandler(OpenLink);
		//this Form
		this.AcceptButton = this.ok;
		this.BackColor = System.Drawing.SystemColors.Window;
		this.CancelButton = this.cancel;
		this.ClientSize = new System.Drawing.Size(340,156);
		this.Controls.Add(cancel);
		this.Controls.Add(ok);
		this.Controls.Add(richText);
		this.Controls.Add(this.textlabel);
		this.Controls.Add(this.masthead);
		this.FormBorderStyle = FormBorderStyle.Fixed3D;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "RichMessage";
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "RichMessage";
		this.ResumeLayout(false);
	}
	/// <summary>
	/// Property for getting Choice
	/// </summary>
	private MessageChoice Choice
	{
		get
		{
			return this.choice;
		}
	}
	
	//Function for adjusting the components wrt to content.
	//Also calls some other functions
	private void AdjustComponent(string m,string bodyMessage,string title,string mt)
	{
		logger.Fine("Adjusting Message");
		this.Icon = Rendavan.Gui.Util.ResourceManager.Icon;
		this.textlabel.Text=m;
		this.richText.Text = bodyMessage;
		this.Text = title;
		this.masthead.Text = mt;
		ArrangeItems();
		this.choice=MessageChoice.CANCEL;

		// Each constructor calls only one AdjustComponent overload, so the OK handler is attached
		// once per instance.
		this.ok.Click += new EventHandler(UserAccepted);
	}
	//Function for initializing the choice and the OK handler
	private void AdjustComponent()
	{
		logger.Fine("Adjusting Message");
		this.choice=MessageChoice.CANCEL;
		this.ok.Click += new EventHandler(UserAccepted);
	}
	//When user closes the message by clicking OK
	private void UserAccepted(object sender, EventArgs args)
	{
		this.choice=MessageChoice.ACCEPT;
		this.Close();
	}
	
	//Function for fixing Sizes and Locations
	private void ArrangeItems()
	{
		logger.Finer("Arranging Message Components");
		//Size of form
		this.Width = 170+ (int)(30* SystemInformation.MenuFont.Size);
		
		int newtop = 54;
		//label

		textlabel.Size = Tools.GetLineSize(textlabel);
		// Moves the running top offset down by whatever Tools.ArrangeItem returns for the sized
		// label, so the body starts below it.
		newtop += Tools.ArrangeItem(textlabel, newtop, 10);
		this.richText.Width = this.Width - 40;
		this.richText.Location = new System.Drawing.Point(richText.Location.X,
			newtop);
		// Body height also follows the menu font; a font size of 9 gives 9 * 4 + 55 = 91 pixels.
		this.richText.Height = (int)(SystemInformation.MenuFont.Size * 4) + 55;

		SetButtons(this.Width);
	}

	private void SetButtons(int formwidth)
	{
		// Recomputed from the fixed 54 plus 7 and the label and body heights; a 29-pixel label and
		// a 91-pixel body put the button at 181.
		int newtop = 54+ 7 + this.textlabel.Height + this.richText.Height;
		
		try
		{
			// If the resource lookup throws, the hardcoded "OK" is used and the error is logged.
			ok.Text = Rendavan.Gui.Util.ResourceManager.GetString("OK_TEXT");
		}
		catch(Exception e)
		{
			logger.Severe("No Nls object was found, using hardcoded 'OK'",e);
			ok.Text = "OK";
		}

		this.ok.Size = Tools.GetLineSize(ok);
		//okbutton
		this.ok.Location = new System.Drawing.Point(formwidth/2-ok.Width/2,newtop);
		
		cancel.Visible = false;
		//this
		this.Size = new System.Drawing.Size(
			formwidth,
			newtop+
			ok.Height+12+
			SystemInformation.CaptionHeight+5);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
	}

	public MessageChoice ShowMessage(string message,string bodyMessage, string title,string mastheadtext, IWin32Window owner)
	{

		this.choice=MessageChoice.CANCEL;
		this.textlabel.Text =message;
		this.richText.Text = bodyMessage;
		this.Text = title;
		this.masthead.Text = mastheadtext;
		ArrangeItems();

		logger.Info("Showing  rich message: < " + message + " >");
		
		this.ShowDialog(owner);
		// ShowDialog blocks until Close, so the choice read here is final.
		return this.choice;
	}
	public static MessageChoice ShowStaticMessage(string message,string bodyMessage, string title,string mastheadtext)
	{
		RichMessage dialog = new RichMessage(message,bodyMessage,title,mastheadtext);

		RendavanLogger.Instance.Info("Showing  Message: < " + message + " >");

		dialog.TopMost = true;
		dialog.ShowDialog();
		return dialog.Choice;
	}
	
	/// <summary>
	/// Simply represents clicking the cancel button
	/// </summary>
	public void HideMessage()
	{
		// Closing this way leaves the choice unchanged, which is CANCEL unless OK was already
		// clicked.
		if (this.Visible)
			this.Close();
	}

	/// <summary>
	/// event handler for clicking a "url" text. simply calls a browser with given url
	/// </summary>
	/// <param name="sender">Object sent thisnotification</param>
	/// <param name="e">EventArgs</param>
	private void OpenLink(object sender, LinkClickedEventArgs e)
	{
		try
		{
			string url = e.LinkText;
		
			// If opening the link throws, the exception is logged and the dialog stays open.
			Telrevex.Util.URLUtility.RunURL(url);
			
		}
		catch(Exception ex)
		{
			logger.Info("Can open the url ", ex);
		}
	}
}
}
