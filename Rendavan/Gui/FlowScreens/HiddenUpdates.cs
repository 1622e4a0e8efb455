using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Lists the hidden updates so that they can be restored.
	/// </summary>
	public class HiddenUpdates : Panel, FocusScreen
	{
		private RendavanLogger logger = RendavanLogger.Instance;
		private SULabel heading;
		private Panel hiddenpanel;
		private SULabel title;
		private SULabel empty;
		private ReviewUpdate[] hiddenrows = new ReviewUpdate[0];

		/// <summary>
		/// Creates the hidden updates screen.
		/// </summary>
		/// <param name="updates">The hidden updates.</param>
		/// <param name="updateevents">Show details, show license, hide, restore and show url events.</param>
		public HiddenUpdates(Update[] updates, EventHandler[] updateevents)
		{
			logger.Fine("Creating Hidden Updates screen...");
			InitializeComponent();
			AdjustComponent();
			// Texts and fonts are set first, so the layout at the end of UseUpdates works with the
			// final heading.
			UseUpdates(updates, updateevents);
		}

		private void InitializeComponent()
		{
			this.heading = new SULabel();
			this.hiddenpanel = new Panel();
			this.title = new SULabel();
			this.empty = new SULabel();
			this.SuspendLayout();

			//heading label
			heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			heading.Location = new System.Drawing.Point(21, 25);
			heading.Name = "heading";
			heading.Size = new System.Drawing.Size(463, 17);
			heading.TabIndex = 0;
			heading.Text = "Click Unhide to restore an update to the list of available updates.";

			//panel holding the hidden updates
			hiddenpanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			hiddenpanel.AutoScroll = true;
			hiddenpanel.BorderStyle = BorderStyle.Fixed3D;
			hiddenpanel.Location = new System.Drawing.Point(20, 60);
			hiddenpanel.Name = "hiddenpanel";
			hiddenpanel.Size = new System.Drawing.Size(465, 320);
			hiddenpanel.TabIndex = 1;

			//title of the list
			title.BackColor = System.Drawing.SystemColors.ControlLight;
			title.Dock = DockStyle.Top;
			title.Name = "title";
			title.Size = new System.Drawing.Size(400, 23);
			title.Text = "Hidden";
			title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			//shown when nothing is hidden
			empty.AutoSize = true;
			empty.Location = new System.Drawing.Point(21, 33);
			empty.Name = "empty";
			empty.Text = "None";

			this.BackColor = SystemColors.Window;
			this.Controls.Add(hiddenpanel);
			this.Controls.Add(heading);
			this.Name = "HiddenUpdates";
			this.Size = new System.Drawing.Size(505, 404);
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			logger.Finer("Adjusting Hidden Updates screen...");
			heading.Text = ResourceManager.GetString("RESTORE_HIDDEN_HEADING_TEXT");
			title.Text = ResourceManager.GetString("HIDDEN_TEXT");
			title.Font = Tools.BoldFont;
			// The title is 10 pixels taller than its font size, truncated: a 9.75 size gives 19.
			title.Height = 10 + (int)title.Font.Size;
			empty.Text = ResourceManager.GetString("NO_SELECTIONS_TEXT");
			SizeChanged += new EventHandler(this.AdjustSize);
		}

		/// <summary>
		/// Builds a row per hidden update, with its details, license and unhide actions.
		/// </summary>
		private void UseUpdates(Update[] updates, EventHandler[] updateevents)
		{
			hiddenpanel.SuspendLayout();
			// A null array gives zero rows, so only the title and the "empty" label are shown.
			hiddenrows = new ReviewUpdate[updates == null ? 0 : updates.Length];
			// Rows dock to the top, so the last one added shows first. Walking backwards puts
			// updates[0] at the top.
			for (int i = hiddenrows.Length - 1; i >= 0; i--)
			{
				UpdateDetails details = new UpdateDetails(updates[i]);
				details.Type = UpdateDetails.ReviewType.HIDDEN;
				// docked to the top: the last one added is shown first
				hiddenrows[i] = new ReviewUpdate(details);
				hiddenrows[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				hiddenrows[i].Dock = DockStyle.Top;
				hiddenrows[i].SetUpdateActions(updateevents);
				hiddenpanel.Controls.Add(hiddenrows[i]);
			}
			// The "empty" label is not docked and keeps its fixed location.
			if (hiddenrows.Length == 0)
				hiddenpanel.Controls.Add(empty);
			// Added after the rows so that, by the same docking rule, the title sits above all of
			// them.
			hiddenpanel.Controls.Add(title);
			hiddenpanel.ResumeLayout();
			ArrangeItems();
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		private void ArrangeItems()
		{
			int location = 25;
			heading.Width = this.Width - 41;
			location += Tools.ArrangeItem(heading, location, 15);
			hiddenpanel.Location = new Point(20, location);
			// The panel fills the space under the heading, with 20 pixels of margin left, right
			// and below.
			hiddenpanel.Size = new Size(this.Width - 40, this.Height - location - 20);
		}

		/// <summary>
		/// Sets focus to the list of hidden updates.
		/// </summary>
		public void SetFocusScreen()
		{
			hiddenpanel.Focus();
		}

		/// <summary>
		/// Refreshes the screen after an update is restored.
		/// </summary>
		/// <param name="eh">eh[0] shows the hidden updates again.</param>
		public void SetActions(EventHandler[] eh)
		{
			// eh[0] is read only when there is at least one row.
			foreach (ReviewUpdate ru in hiddenrows)
				ru.SetReviewAction(eh[0]);
		}
	}
}
