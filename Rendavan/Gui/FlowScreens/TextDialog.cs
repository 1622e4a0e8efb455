/*
 * Wraps a Form, rather than subclassing one, to show a readme or license file read-only and report
 * whether the user accepted it. The constructor builds the form, loads the file and wires the
 * buttons. The static ShowTextDialog creates one instance and shows it modally. The choice field,
 * set by the button handlers, is returned after the form has closed and been disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Shows a text file (readme or license of an update). When asked for,
	/// it shows Accept and Decline buttons; closing the dialog without
	/// choosing means the text was declined.
	/// </summary>
	public class TextDialog
	{
		private Form textdialog;
		private SURichTextBox text;
		private SUButton accept;
		private SUButton decline;

		private bool showbuttons;

		private RendavanLogger logger = RendavanLogger.Instance;

		public enum Choice
		{
			ACCEPT,
			DECLINE
		}

		/// <summary>
		/// Stays DECLINE unless UserAccepted runs, so the close box counts as declining.
		/// </summary>
		private Choice choice = Choice.DECLINE;

		public TextDialog(string filepath, string title, bool buttons)
		{
			showbuttons = buttons;
			InitializeComponent();
			AdjustComponent(filepath, title);
		}

		private void InitializeComponent()
		{
			textdialog = new Form();

			decline = new SUButton();
			accept = new SUButton();
			text = new SURichTextBox();
			textdialog.SuspendLayout();
			// 
			// decline
			// 
			decline.DialogResult = DialogResult.Cancel;
			decline.Location = new Point(446, 405);
			decline.Name = "decline";
			decline.TabIndex = 2;
			decline.Text = "Decline";
			// 
			// accept
			// 
			accept.Location = new Point(349, 405);
			accept.Name = "accept";
			accept.TabIndex = 1;
			accept.Text = "Accept";
			// 
			// text
			// 
			text.Location = new Point(10, 10);
			text.Name = "text";
			text.ReadOnly = true;
			text.Size = new Size(522, 380);
			text.TabIndex = 0;
			text.TabStop = false;
			text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// 
			// textdialog
			// 
			textdialog.AcceptButton = accept;
			textdialog.BackColor = SystemColors.Window;
			textdialog.CancelButton = decline;
			textdialog.ClientSize = new Size(544, 443);
			textdialog.Controls.Add(decline);
			textdialog.Controls.Add(accept);
			textdialog.Controls.Add(text);
			textdialog.MaximizeBox = false;
			textdialog.MinimizeBox = false;
			textdialog.Name = "TextDialog";
			textdialog.ShowInTaskbar = false;
			textdialog.StartPosition = FormStartPosition.CenterParent;
			textdialog.Text = "TextDialog";
			textdialog.ResumeLayout(false);
		}

		private void AdjustComponent(string filepath, string title)
		{
			logger.Fine("Arranging Text Dialog");
			textdialog.Icon = ResourceManager.Icon;
			textdialog.Text = title;
			SetNLSTexts();
			LoadText(filepath);
			// The sizes must be set before ArrangeItems, which places the buttons by their widths
			// and heights.
			accept.Size = Tools.GetLineSize(accept);
			decline.Size = Tools.GetLineSize(decline);
			// Without buttons only the decline button shows, labelled OK by SetNLSTexts, and
			// clicking it records DECLINE.
			accept.Visible = showbuttons;
			ArrangeItems();
			accept.Click += new EventHandler(UserAccepted);
			decline.Click += new EventHandler(UserDeclined);
			textdialog.SizeChanged += new EventHandler(AdjustSize);
		}

		private void SetNLSTexts()
		{
			logger.Fine("Loading NLS strings for Text Dialog");
			if (showbuttons)
			{
				accept.Text = ResourceManager.GetString("ACCEPT_TEXT");
				decline.Text = ResourceManager.GetString("DECLINE_TEXT");
			}
			else
				decline.Text = ResourceManager.GetString("OK_TEXT");
		}

		/// <summary>
		/// Loads the file in the text box: rtf as rich text, html without its
		/// tags, anything else as plain text.
		/// </summary>
		private void LoadText(string filepath)
		{
			// A null path or missing file leaves the box empty, and the dialog still opens.
			if (filepath == null || !File.Exists(filepath))
			{
				logger.Info("Text file not found: " + filepath);
				return;
			}
			try
			{
				// The extension is lowercased so .RTF or .Html match as well.
				string extension = Path.GetExtension(filepath).ToLower();
				if (extension.Equals(".rtf"))
					text.LoadFile(filepath, RichTextBoxStreamType.RichText);
				else if (extension.Equals(".htm") || extension.Equals(".html"))
				{
					string html = File.ReadAllText(filepath, System.Text.Encoding.Default);
					// Removes script and style elements along with their content. Singleline lets
					// a match span lines, and \1 makes the closing tag match the opening one.
					html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
					// Tags that end a line, such as br or a closing p, div, tr, li or heading,
					// become newlines so paragraphs stay apart.
					html = Regex.Replace(html, @"<(br|/p|/div|/tr|/li|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
					// All remaining tags are dropped, and entities such as &amp; are decoded
					// afterwards.
					html = Regex.Replace(html, @"<[^>]*>", "");
					text.Text = System.Net.WebUtility.HtmlDecode(html);
				}
				else
					text.Text = File.ReadAllText(filepath, System.Text.Encoding.Default);
			}
			catch (Exception e)
			{
				logger.Info("Error trying to load the text as RTF, will use plain text", e);
				// Any failure in loading falls back to reading the whole file as plain text.
				text.Text = File.ReadAllText(filepath, System.Text.Encoding.Default);
			}
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		private void ArrangeItems()
		{
			logger.Finer("Arranging Text Dialog components");
			int width = textdialog.ClientSize.Width;
			// pos is the top of the button row, 10 pixels above the bottom. With the initial
			// 443-pixel height and a 23-pixel button it is 410, which gives the text box 390
			// pixels of height.
			int pos = textdialog.ClientSize.Height - 10 - decline.Height;
			text.Location = new Point(10, 10);
			text.Size = new Size(width - 20, pos - 20);
			decline.Location = new Point(width - 10 - decline.Width, pos);
			// Accept sits 10 pixels left of decline, and its place is computed even when it is
			// hidden.
			accept.Location = new Point(decline.Location.X - 10 - accept.Width, pos);
		}

		private void UserAccepted(object sender, EventArgs args)
		{
			logger.Info("User accepted the text: " + textdialog.Text);
			choice = Choice.ACCEPT;
			textdialog.Close();
		}

		private void UserDeclined(object sender, EventArgs args)
		{
			logger.Info("User declined the text: " + textdialog.Text);
			choice = Choice.DECLINE;
			textdialog.Close();
		}

		/// <summary>
		/// Shows a text file and waits until the user closes it.
		/// </summary>
		/// <param name="filePath">The text file (rtf, txt or htm).</param>
		/// <param name="title">The dialog's title.</param>
		/// <param name="showButtons">Whether Accept and Decline are shown.</param>
		/// <param name="owner">The owner window.</param>
		/// <returns>ACCEPT only when Accept was clicked, otherwise DECLINE.</returns>
		public static Choice ShowTextDialog(string filePath, string title, bool showButtons, IWin32Window owner)
		{
			TextDialog dialog = new TextDialog(filePath, title, showButtons);
			return dialog.ShowTextDialog(owner);
		}

		public Choice ShowTextDialog(IWin32Window owner)
		{
			//Trick to ensure this window is TopMost.
			textdialog.TopMost = true;
			textdialog.TopMost = false;
			textdialog.ShowDialog(owner);
			// The form is disposed once it closes, so an instance can be shown only once. choice
			// lives in this object and can still be read.
			textdialog.Dispose();
			return choice;
		}
	}
}
