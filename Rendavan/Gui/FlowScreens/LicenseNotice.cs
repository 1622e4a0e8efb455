/*
 * Builds a fixed-size modal dialog that shows the license text and returns the user's decision as
 * a Choice. The constructor first creates the controls with placeholder layout. It then replaces
 * their texts with localized resources, sizes the form from the system menu font and stacks the
 * controls top to bottom. ShowLicenseNotice shows the form modally and returns choice. choice
 * stays DECLINE unless Accept is clicked; Accept with the checkbox ticked yields DONOTSHOW
 * instead. The static overload builds a fresh instance for every call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;


namespace Rendavan.Gui.FlowScreens
{
	public class LicenseNotice
	{
		private Form licensenotice;
		private SULabel heading;
		private SURichTextBox license;
		private SULabel headexp;
		private SUCheckBox donotshow;
		private SULabel directions;
		private SUButton accept;
		private SUButton decline;

		/// <summary>
		/// Selects which of the two heading explanation strings SetNLSTexts loads into headexp.
		/// </summary>
		private bool showinpicklist;

		private RendavanLogger logger = RendavanLogger.Instance;

		public enum Choice
		{
			ACCEPT,
			DECLINE,
			DONOTSHOW
		}

		/// <summary>
		/// Starts as DECLINE so that closing by Decline, Escape or the title bar returns DECLINE;
		/// only UserAccepted changes it.
		/// </summary>
		private Choice choice = Choice.DECLINE;

		public LicenseNotice(bool picklist)
		{
			showinpicklist = picklist;
			// Must run before AdjustComponent, which dereferences every control created here.
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			licensenotice = new Form();

			decline = new SUButton();
			accept = new SUButton();
			directions = new SULabel();
			donotshow = new SUCheckBox();
			headexp = new SULabel();
			license = new SURichTextBox();
			heading = new SULabel();
			licensenotice.SuspendLayout();
			// 
			// decline
			// 
			decline.DialogResult = DialogResult.Cancel;
			decline.Location = new Point(346, 405);
			decline.Name = "decline";
			decline.TabIndex = 6;
			decline.Text = "Decline";
			// 
			// accept
			// 
			accept.Location = new Point(249, 405);
			accept.Name = "accept";
			accept.TabIndex = 5;
			accept.Text = "Accept";
			// 
			// directions
			// 
			directions.Location = new Point(10, 323);
			directions.Name = "directions";
			directions.Size = new Size(419, 40);
			directions.TabIndex = 3;
			directions.Text = "Indicate by clicking on the appropriate button below whether you accept or decline the terms of this License Notice.";
			// 
			// donotshow
			// 
			donotshow.Location = new Point(10, 359);
			donotshow.Name = "donotshow";
			donotshow.Size = new Size(417, 34);
			donotshow.TabIndex = 4;
			donotshow.Text = "I agree to this License Notice for all future packages. Do not show me this License Notice again.";
			// 
			// headexp
			// 
			headexp.Location = new Point(10, 34);
			headexp.Name = "headexp";
			headexp.Size = new Size(422, 70);
			headexp.TabIndex = 1;
			headexp.Text = "In order to set System Update to automatically download updates or to automatically download and install updates you must indicate that you accept the terms of the License Notice below.";
			// 
			// license
			// 
			license.Location = new Point(10, 115);
			license.Name = "license";
			license.ReadOnly = true;
			license.Size = new Size(422, 200);
			license.TabIndex = 2;
			license.TabStop = false;
			license.Font = new Font(license.Font.Name, 9);
			license.Text = "By selecting an item for download or install, you agree that (1) the software code, samples, updates, and fixes (Code) are subject to the terms of the license agreement which accompanied, or was contained in, the Program or system for which you are obtaining the Code and (2) you have previously read and accepted those terms. Some software you select may display a license prior to download, installation or first use of the software. You must agree to those terms to download or install and use the Code. You are not authorized to download or install or use the Code except to update a validly licensed Program or system for which you have a valid Proof of Entitlement.\n\nSUBJECT TO ANY STATUTORY WARRANTIES WHICH CAN NOT BE EXCLUDED, EVRITRA MAKES NO WARRANTIES OR CONDITIONS EITHER EXPRESS OR IMPLIED, INCLUDING, BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OR CONDITIONS OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE, AND NON-INFRINGEMENT, REGARDING THE CODE OR TECHNICAL SUPPORT, IF ANY.";
			// 
			// heading
			// 
			heading.AutoSize = true;
			heading.Location = new Point(10, 10);
			heading.Name = "heading";
			heading.Size = new Size(78, 16);
			heading.TabIndex = 0;
			heading.Text = "License Notice";
			// 
			// licensenotice
			// 
			licensenotice.AcceptButton = accept;
			licensenotice.BackColor = SystemColors.Window;
			licensenotice.CancelButton = decline;
			licensenotice.ClientSize = new Size(444, 443);
			licensenotice.Controls.Add(decline);
			licensenotice.Controls.Add(accept);
			licensenotice.Controls.Add(donotshow);
			licensenotice.Controls.Add(directions);
			licensenotice.Controls.Add(license);
			licensenotice.Controls.Add(headexp);
			licensenotice.Controls.Add(heading);
			licensenotice.FormBorderStyle = FormBorderStyle.FixedDialog;
			licensenotice.MaximizeBox = false;
			licensenotice.MinimizeBox = false;
			licensenotice.Name = "LicenseNotice";
			licensenotice.ShowInTaskbar = false;
			licensenotice.StartPosition = FormStartPosition.CenterScreen;
			licensenotice.Text = "LicenseNotice";
			licensenotice.ResumeLayout(false);
		}
		
		private void AdjustComponent()
		{
			logger.Fine("Arranging License Notice");
			licensenotice.Text = ResourceManager.ProductName;
			licensenotice.Icon = ResourceManager.Icon;
			SetNLSTexts();
			// Width grows with the menu font; a 9-point font gives 170 + 270 = 440 pixels.
			licensenotice.Width = 170 + (int)(30 * SystemInformation.MenuFont.Size);
			accept.Size = Tools.GetLineSize(accept);
			decline.Size = Tools.GetLineSize(decline);
			ArrangeItems();
			// Accept has no DialogResult, so this handler is what records the choice and closes
			// the form, also when Enter triggers it as AcceptButton.
			accept.Click += new EventHandler(UserAccepted);
		}



		private void UserAccepted(object sender, EventArgs args)
		{
			// The checkbox is only read on Accept; ticking it and then declining still returns
			// DECLINE.
			if (donotshow.Checked) {
				logger.Info("User accepted the License Notice. Check box was selected too.");
				choice = Choice.DONOTSHOW;
			}
			else {
				logger.Info("User accepted the License Notice.");
				choice = Choice.ACCEPT;
			}
			licensenotice.Close();
		}



		private void SetNLSTexts()
		{
			logger.Fine("Loading NLS strings for License Notice");
			licensenotice.Text = ResourceManager.ProductName;
			heading.Text = ResourceManager.GetString("LICENSE_NOTICE_TEXT");
			if (showinpicklist)
				headexp.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT");
			else
				headexp.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING2_TEXT");

			license.Text = ResourceManager.LicenseNotice;
			donotshow.Text = ResourceManager.GetString("DO_NOT_SHOW_LICENSE_TEXT");
			directions.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
			accept.Text = ResourceManager.GetString("ACCEPT_TEXT");
			decline.Text = ResourceManager.GetString("DECLINE_TEXT");
		}



		private void ArrangeItems()
		{
			logger.Fine("Arranging License Notice components");
			// declare a total width in which our components lay
			int width = licensenotice.Width - 20;
			// set our startpos
			int pos = 25;
			// start arranging items
			heading.Width = width;
			// ArrangeItem's return value advances pos so the next control starts below this one.
			pos += Tools.ArrangeItem(heading, pos, 10);
			headexp.Width = width;
			pos += Tools.ArrangeItem(headexp, pos, 0);
			license.Location = new Point(10, pos);
			// License box height scales with the menu font: a 9-point font gives 70 + 90 = 160
			// pixels.
			license.Size = new Size(licensenotice.Width - 20, (int)(70 + 10 * SystemInformation.MenuFont.Size));
			pos += license.Height + 10;
			directions.Width = width;
			pos += Tools.ArrangeItem(directions, pos, 10);
			donotshow.Width = width;
			pos += Tools.ArrangeItem(donotshow, pos, 10);
			// Right-aligns the button pair with a 10-pixel gap, leaving Decline's right edge 20
			// pixels from the form edge; width 440 with two 75-pixel buttons gives Accept at 260
			// and Decline at 345.
			int butpos = (licensenotice.Width - 30 - accept.Width - decline.Width);
			accept.Location = new Point(butpos, pos);
			decline.Location = new Point((int)(butpos + 10 + accept.Width), pos);
			// Height is the outer size, so the caption bar height is added on top of the laid-out
			// content.
			licensenotice.Height = pos + 20 + accept.Height + SystemInformation.CaptionHeight;
		}



		public static Choice ShowLicenseNotice(bool picklist, IWin32Window owner)
		{
			LicenseNotice lnotice = new LicenseNotice(picklist);
			return lnotice.ShowLicenseNotice(owner);
		}



		public Choice ShowLicenseNotice(IWin32Window owner)
		{
			//Trick to ensure this window is TopMost.
			licensenotice.TopMost = true;
			// Reset straight away so the dialog is not left pinned above other windows.
			licensenotice.TopMost = false;
			licensenotice.ShowDialog(owner);
			return choice;
		}
	}
}
