using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// UserInfoTextBox
	//
	////////////////////////////////////////////////////////////
	// Line of the User Information screen where the user types a value the
	// program could not find (the machine type and model): the name of the
	// item on the left and a text box on the right.
	public class UserInfoTextBox : Panel {
		private RendavanLogger logger = RendavanLogger.Instance;

		public UserInfoTextBox() {
			logger.Fine("Creating UserInfoTextBox");
			InitializeComponent();
			// Runs only on later size changes; until then the designer layout (label 180, text box
			// 160 in 360) stays.
			SizeChanged += new EventHandler(AdjustSize);
		}

		////////////////////////////////////////////////////////////
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			textlabel = new SULabel();
			textbox = new SUTextBox();
			SuspendLayout();
			// 
			// textlabel
			// 
			textlabel.Location = new System.Drawing.Point(0, 0);
			textlabel.Name = "textlabel";
			textlabel.Size = new System.Drawing.Size(180, 30);
			textlabel.TabIndex = 1;
			textlabel.Text = "Item";
			textlabel.TextAlign = ContentAlignment.TopLeft;
			// 
			// textbox
			// 
			textbox.Location = new System.Drawing.Point(180, 0);
			textbox.Name = "textbox";
			textbox.Size = new System.Drawing.Size(160, 20);
			textbox.TabIndex = 0;
			textbox.Text = "";
			// 
			// UserInfoTextBox
			// 
			BackColor = System.Drawing.SystemColors.Window;
			Controls.Add(textbox);
			Controls.Add(textlabel);
			Name = "UserInfoTextBox";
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

		[Description("Sets or gets the value typed by the user."),
		Category("Morgan Custom Properties")]
		public string MTMText {
			get { return textbox.Text; }
			set { textbox.Text = value; }
		}

		[Category("Morgan Custom Properties"), 
		DefaultValue(false),
		Description("Sets whether the typed value should be displayed bold or not.")]
		public bool BoldStatus {
			set {
				if (value)
					textbox.Font = Tools.BoldFont;
				else
					textbox.Font = Tools.PlainFont;
			}
		}

		/// <summary>
		/// Returns the inner text box itself, so whatever a caller changes on it shows on screen.
		/// </summary>
		public TextBox SUTextBox {
			get { return textbox; }
		}

		// The label takes the left half, the text box the right half.
		private void AdjustSize(object sender, EventArgs args) {
			textlabel.Location = new Point(0, 0);
			textlabel.Size = new Size(Width / 2, Height);
			textbox.Location = new Point(Width / 2, 0);
			// The text box keeps its own height and stops 10 pixels short of the right edge: at
			// Width 360 it starts at 180 and is 170 wide.
			textbox.Width = Width - Width / 2 - 10;
		}

		private SULabel textlabel;
		private SUTextBox textbox;
		#endregion
	}
}
