using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// UserInfoItem
	//
	////////////////////////////////////////////////////////////
	// One line of the User Information screen: the name of the item on the
	// left (Text) and its value on the right (DescriptionText).
	public class UserInfoItem : Panel {
		private RendavanLogger logger = RendavanLogger.Instance;

		public UserInfoItem() {
			logger.Fine("Creating UserInfoItem");
			InitializeComponent();
			// Runs only on later size changes; until then the designer sizes from
			// InitializeComponent (two 180-pixel labels in 360) stay as they are.
			SizeChanged += new EventHandler(AdjustSize);
		}

		////////////////////////////////////////////////////////////
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			textlabel = new SULabel();
			statuslabel = new SULabel();
			SuspendLayout();
			// 
			// textlabel
			// 
			textlabel.Location = new System.Drawing.Point(0, 0);
			textlabel.Name = "textlabel";
			textlabel.Size = new System.Drawing.Size(180, 30);
			textlabel.TabIndex = 0;
			textlabel.Text = "Item";
			textlabel.TextAlign = ContentAlignment.TopLeft;
			// 
			// statuslabel
			// 
			statuslabel.Location = new System.Drawing.Point(180, 0);
			statuslabel.Name = "statuslabel";
			statuslabel.Size = new System.Drawing.Size(180, 30);
			statuslabel.TabIndex = 1;
			statuslabel.Text = "";
			statuslabel.TextAlign = ContentAlignment.TopLeft;
			// 
			// UserInfoItem
			// 
			BackColor = System.Drawing.SystemColors.Window;
			Controls.Add(statuslabel);
			Controls.Add(textlabel);
			Name = "UserInfoItem";
			Size = new System.Drawing.Size(360, 30);
			ResumeLayout(false);
		}

		////////////////////////////////////////////////////////////
		#region [....] members 

		// Overriden so the name of the item is shown by the left label.
		[Description("Sets the name of this user information item."),
		Category("Morgan Custom Properties")]
		public override string Text {
			get { return textlabel.Text; }
			set { textlabel.Text = value; }
		}

		[Description("Sets the value of this user information item."),
		Category("Morgan Custom Properties")]
		public string DescriptionText {
			get { return statuslabel.Text; }
			set { statuslabel.Text = value; }
		}

		[Category("Morgan Custom Properties"), 
		DefaultValue(false),
		Description("Sets whether the value should be displayed bold or not.")]
		public bool BoldStatus {
			// Write-only. False puts back the plain font, so the value can be switched between
			// bold and plain any number of times.
			set {
				if (value)
					statuslabel.Font = Tools.BoldFont;
				else
					statuslabel.Font = Tools.PlainFont;
			}
		}

		// Width available for the name of the item.
		public int StepWidth {
			get { return textlabel.Width; }
		}

		// Width available for the value of the item.
		public int StatusWidth {
			get { return statuslabel.Width; }
		}

		// Each label takes half of the width and the whole height.
		private void AdjustSize(object sender, EventArgs args) {
			textlabel.Location = new Point(0, 0);
			textlabel.Size = new Size(Width / 2, Height);
			statuslabel.Location = new Point(Width / 2, 0);
			// Width - Width / 2 gives any odd pixel to the value label: at Width 361 the name gets
			// 180 and the value 181.
			statuslabel.Size = new Size(Width - Width / 2, Height);
		}

		private SULabel textlabel;
		private SULabel statuslabel;
		#endregion
	}
}
