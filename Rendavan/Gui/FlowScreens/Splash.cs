/*
 * A borderless, top-most window centered on screen that shows the skin's splash image, sized to
 * the image when it loads, with one line of text along its bottom edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// The splash screen shown while the application starts.
	/// </summary>
	public class Splash : Form
	{
		private SULabel splashtext;
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Creates the splash screen with the skin's splash image.
		/// </summary>
		public Splash()
		{
			logger.Fine("Creating Splash screen");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.splashtext = new SULabel();
			this.SuspendLayout();
			// 
			// splashtext
			// 
			this.splashtext.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.splashtext.BackColor = Color.Transparent;
			this.splashtext.Location = new System.Drawing.Point(10, 270);
			this.splashtext.Name = "splashtext";
			this.splashtext.Size = new System.Drawing.Size(380, 20);
			this.splashtext.TabIndex = 0;
			this.splashtext.Text = "";
			this.splashtext.TextAlign = ContentAlignment.BottomLeft;
			// 
			// Splash
			// 
			this.BackColor = SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Controls.Add(this.splashtext);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "Splash";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			Image splash = null;
			// A failure to load the image is only logged, and the window keeps its 400x300 size
			// and plain background.
			try
			{
				splash = ResourceManager.Splash;
			}
			catch (Exception e)
			{
				logger.Info("Splash image could not be loaded", e);
			}
			if (splash != null)
			{
				this.BackgroundImage = splash;
				this.ClientSize = splash.Size;
			}
			// Pins the text 10 pixels above the bottom edge. At the default 400x300 size with a
			// 20-pixel label, it lands at y 270.
			this.splashtext.Location = new Point(10, this.ClientSize.Height - 10 - this.splashtext.Height);
			this.splashtext.Width = this.ClientSize.Width - 20;
		}

		/// <summary>
		/// Sets the text shown at the bottom of the splash screen.
		/// </summary>
		public void SetSpalshText(string text)
		{
			this.splashtext.Text = text;
		}
	}
}
