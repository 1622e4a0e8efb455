/*
 * Builds a read-only list screen from an array of Update records. The constructor lays out a
 * heading and a three-column list, puts in the localized texts, adds one row per update and then
 * has the list sort itself by date. ArrangeItems runs once at construction and again on every
 * SizeChanged: it stacks the list under the heading and gives the name column whatever width the
 * fixed status and date columns leave. The screen offers no actions, so SetActions ignores its
 * handlers.
 */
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
	/// Shows the updates installed, failed or that failed to download, sorted by date.
	/// </summary>
	public class History : Panel, FocusScreen
	{
		private RendavanLogger logger = RendavanLogger.Instance;
		private SULabel heading;
		private SUListView historylist;
		private SUColumnHeader namecolumn;
		private SUColumnHeader statuscolumn;
		private SUColumnHeader datecolumn;

		/// <summary>
		/// Creates the history screen for the given updates.
		/// </summary>
		/// <param name="updates">The updates installed, failed or that failed to download.</param>
		public History(Update[] updates)
		{
			logger.Fine("Creating History screen...");
			// The three calls must stay in this order: AdjustComponent writes into the controls
			// InitializeComponent creates, and UseUpdates fills the list they set up.
			InitializeComponent();
			AdjustComponent();
			UseUpdates(updates);
		}

		private void InitializeComponent()
		{
			this.heading = new SULabel();
			this.historylist = new SUListView();
			this.namecolumn = new SUColumnHeader();
			this.statuscolumn = new SUColumnHeader();
			this.datecolumn = new SUColumnHeader();
			this.SuspendLayout();

			//heading label
			heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			heading.Location = new System.Drawing.Point(21, 25);
			heading.Name = "heading";
			heading.Size = new System.Drawing.Size(463, 17);
			heading.TabIndex = 0;
			heading.Text = "The following updates have been processed by System Update.";

			//columns
			namecolumn.Text = "Name";
			namecolumn.Width = 250;
			statuscolumn.Text = "Status";
			statuscolumn.Width = 100;
			datecolumn.Text = "Date";
			datecolumn.Width = 110;

			//history list
			historylist.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			historylist.Columns.AddRange(new ColumnHeader[] { namecolumn, statuscolumn, datecolumn });
			historylist.Location = new System.Drawing.Point(20, 60);
			historylist.Name = "historylist";
			historylist.Size = new System.Drawing.Size(465, 320);
			historylist.TabIndex = 1;

			this.BackColor = SystemColors.Window;
			this.Controls.Add(historylist);
			this.Controls.Add(heading);
			this.Name = "History";
			this.Size = new System.Drawing.Size(505, 404);
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			logger.Finer("Adjusting History screen...");
			SetNLSTexts();
			ArrangeItems();
			SizeChanged += new EventHandler(this.AdjustSize);
		}

		private void SetNLSTexts()
		{
			heading.Text = ResourceManager.GetString("HISTORY_HEADING_TEXT");
			namecolumn.Text = ResourceManager.GetString("HISTORY_NAME_TEXT");
			statuscolumn.Text = ResourceManager.GetString("HISTORY_STATUS_TEXT");
			datecolumn.Text = ResourceManager.GetString("HISTORY_DATE_TEXT");
		}

		/// <summary>
		/// Adds a row per update: title, status and date, then sorts them by date.
		/// </summary>
		private void UseUpdates(Update[] updates)
		{
			// A null array leaves the list empty and unsorted.
			if (updates == null)
				return;
			// BeginUpdate and EndUpdate keep the list from redrawing for every added row.
			historylist.BeginUpdate();
			foreach (Update u in updates)
			{
				string date = "";
				// InstallDate is taken as DateTime ticks, and zero or less leaves the date cell
				// empty. The "g" format gives the short date and short time of the current
				// culture.
				if (u.InstallDate > 0)
					date = new DateTime(u.InstallDate).ToString("g");
				historylist.Items.Add(new SUListViewItem(new string[] { u.Title, GetStatus(u.Status), date }));
			}
			historylist.EndUpdate();
			historylist.SortByDate();
		}

		private string GetStatus(UpdateStatus status)
		{
			// Any status other than the three handled below is shown by its enum name.
			string statusValue = status.ToString();
			switch (status)
			{
				case UpdateStatus.INSTALL_SUCCESSFUL:
					statusValue = ResourceManager.GetString("HISTORY_INSTALLED_TEXT");
					break;
				case UpdateStatus.INSTALL_FAILED:
					statusValue = ResourceManager.GetString("HISTORY_INSTALL_FAILED_TEXT");
					break;
				case UpdateStatus.DOWNLOAD_FAILED:
					statusValue = ResourceManager.GetString("HISTORY_DOWNLOAD_FAILED_TEXT");
					break;
			}
			return statusValue;
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		private void ArrangeItems()
		{
			int location = 25;
			heading.Width = this.Width - 41;
			// The value ArrangeItem returns advances the running top position, so the list starts
			// right below the heading however tall the heading ends up.
			location += Tools.ArrangeItem(heading, location, 15);
			historylist.Location = new Point(20, location);
			historylist.Size = new Size(this.Width - 40, this.Height - location - 20);
			// The name column takes the rest of the list's client width. With a 465-pixel client
			// area it gets 465 - 100 - 110 - 4 = 251.
			namecolumn.Width = historylist.ClientSize.Width - statuscolumn.Width - datecolumn.Width - 4;
		}

		/// <summary>
		/// Sets focus to the list.
		/// </summary>
		public void SetFocusScreen()
		{
			historylist.Focus();
		}

		/// <summary>
		/// No action to set for this screen.
		/// </summary>
		/// <param name="eh">No actions available for this screen.</param>
		public void SetActions(EventHandler[] eh)
		{
		}
	}
}
