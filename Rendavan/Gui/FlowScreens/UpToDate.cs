using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Up2Date will be shown if applicability testing completes without finding anything applicable.
	/// </summary>
	public class UpToDate : Panel, FocusScreen
	{
		private Panel panel1;
		private RendavanLogger logger = RendavanLogger.Instance;
		private SULabel results;
		private SULabel message;
		private SULabel heading;

		/// <summary>
		/// Creates the screen if there is nothing applicable.
		/// </summary>
		public UpToDate()
		{
			logger.Fine("Creating Up2Date screen...");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.results = new SULabel();
			this.message = new SULabel();
			this.heading = new SULabel();
			this.panel1 = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			//results label
			results.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			results.Location = new System.Drawing.Point(20, 10);
			results.Name = "results";
			results.Size = new System.Drawing.Size(425, 16);
			results.TabIndex = 0;
			results.Text = "Results from this session:";

			//message sub-label
			message.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			message.Location = new System.Drawing.Point(40, 32);
			message.Name = "message";
			message.Size = new System.Drawing.Size(405, 16);
			message.TabIndex = 1;
			message.Text = "No packages applicable to your system were found.";

			//heading label
			heading.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			heading.Location = new System.Drawing.Point(21, 25);
			heading.Name = "heading";
			heading.Size = new System.Drawing.Size(463, 17);
			heading.TabIndex = 0;
			heading.Text = "System Update has finished the updating process.";

			//panel (holds results label and message label)
			panel1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			panel1.BackColor = System.Drawing.SystemColors.Window;
			panel1.BorderStyle = BorderStyle.Fixed3D;
			panel1.Controls.Add(message);
			panel1.Controls.Add(results);
			panel1.Location = new System.Drawing.Point(20, 60);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(465, 67);
			panel1.TabIndex = 1;

			//goes on the panel!
			this.BackColor = SystemColors.Window;
			this.Controls.Add(panel1);
			this.Controls.Add(heading);
			this.Name = "UpToDate";
            this.Size = new System.Drawing.Size(506, 409);
			panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		private void AdjustComponent()
		{
			logger.Finer("Adjusting Up2Date screen...");
			// Localized strings replace the designer defaults before layout, so ArrangeItems works
			// with the final texts.
			SetNLSTexts();
			ArrangeItems();
			// Subscribed after the first ArrangeItems call, so later resizes repeat the same
			// layout.
			SizeChanged += new EventHandler(this.AdjustSize);
		}

		private void SetNLSTexts()
		{
			heading.Text = ResourceManager.GetString("UP_TO_DATE_HEADING_TEXT");
			results.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT");
			message.Text = ResourceManager.GetString("UP_TO_DATE_EXP_TEXT");
		}
		
		private void AdjustSize(object sender, EventArgs args)
		{
            ArrangeItems();
		}

		private void ArrangeItems()
		{
			// Vertical layout starts 25 pixels from the top. Each ArrangeItem call returns an
			// amount that pushes the next item down.
			int location = 25;

			//heading
			location += Tools.ArrangeItem(heading, location, 20);

			//results in the panel
			panel1.Location = new System.Drawing.Point(panel1.Location.X, location);
		    // Children are placed in panel coordinates starting 10 from the panel's top. The
		    // panel's height then becomes the running total, so it fits both labels.
		    int panellocation = 10;
		    panellocation += Tools.ArrangeItem(results, panellocation, 10);
		    panellocation += Tools.ArrangeItem(message, panellocation, 20);
            panel1.Height = panellocation;
		}

		/// <summary>
		/// Does not have any actions for this screen.
		/// </summary>
		public void SetFocusScreen()
		{
		}

		/// <summary>
		/// No action to set for this event.
		/// </summary>
		/// <param name="eh">No actions available for this screen.</param>
		public void SetActions(EventHandler[] eh)
		{
		}
	}
}
