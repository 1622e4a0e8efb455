using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// HtmlBuilder
	//
	////////////////////////////////////////////////////////////
	// Fills the panel of the Extras tab with one row per extra package, like
	// a table of a web page: the image on the left, the title as a link to the
	// page of the package and the summary under it.
	public class HtmlBuilder {
		private const int IMAGE_WIDTH = 100;
		private const int IMAGE_HEIGHT = 75;
		private const int GAP = 10;

		private RendavanLogger logger = RendavanLogger.Instance;
		private Panel panel;
		private int width;

		public HtmlBuilder(Panel panel, int width) {
			this.panel = panel;
			this.width = width;
		}

		/// <summary>
		/// rows must not be null. Each call replaces every control in the panel.
		/// </summary>
		public void BuildHtml(TableDataGrid[] rows) {
			logger.Fine("Building the Extras tab with " + rows.Length + " rows");
			panel.SuspendLayout();
			try {
				// The tab is built again each time its size changes.
				while (panel.Controls.Count > 0) {
					Control c = panel.Controls[0];
					panel.Controls.RemoveAt(0);
					// Removed controls are disposed so their window handles are freed.
					c.Dispose();
				}
				panel.BackColor = SystemColors.Window;

				int y = GAP;
				int textx = GAP + IMAGE_WIDTH + GAP;
				// Room is left for a vertical scroll bar, and the width never goes below 50. With
				// width 600 and a 17-pixel scroll bar: textx is 120 and the text width is 600 -
				// 120 - 10 - 17 = 453.
				int textwidth = Math.Max(width - textx - GAP - SystemInformation.VerticalScrollBarWidth, 50);
				foreach (TableDataGrid row in rows) {
					PictureBox picture = new PictureBox();
					picture.Location = new Point(GAP, y);
					picture.Size = new Size(IMAGE_WIDTH, IMAGE_HEIGHT);
					picture.SizeMode = PictureBoxSizeMode.Zoom;
					picture.Image = LoadImage(row.ImageFile);
					panel.Controls.Add(picture);

					SULinkLabel title = new SULinkLabel();
					title.Font = Tools.BoldFont;
					title.Text = row.Title == null ? string.Empty : row.Title;
					// OpenUrl reads the address back from the Tag.
					title.Tag = row.Url;
					title.Location = new Point(textx, y);
					title.Width = textwidth;
					title.Height = Tools.GetOptimumSize(title).Height;
					title.Click += new EventHandler(OpenUrl);
					panel.Controls.Add(title);

					SULabel summary = new SULabel();
					summary.Text = row.Summary == null ? string.Empty : row.Summary;
					summary.Location = new Point(textx, y + title.Height);
					summary.Width = textwidth;
					summary.Height = Tools.GetOptimumSize(summary).Height;
					panel.Controls.Add(summary);

					// A row is as tall as the taller of the image and the text. A 17-pixel title
					// over a 40-pixel summary still advances 75 + 10.
					y += Math.Max(IMAGE_HEIGHT, title.Height + summary.Height) + GAP;
				}
			}
			finally {
				panel.ResumeLayout(true);
			}
		}

		// Images are read into memory so their files are not kept open.
		private Image LoadImage(string file) {
			try {
				if (file != null && File.Exists(file)) {
					using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read)) {
						// The memory stream is not disposed because GDI+ needs the stream of an
						// image from FromStream kept open for the image's lifetime.
						MemoryStream ms = new MemoryStream();
						byte[] buffer = new byte[4096];
						int read;
						while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
							ms.Write(buffer, 0, read);
						ms.Position = 0;
						return Image.FromStream(ms);
					}
				}
			}
			catch (Exception e) {
				logger.Warning("Extras image could not be loaded: " + file, e);
			}
			// A null, missing or unreadable file gets the default image.
			return ResourceManager.DefaultExtrasImage;
		}

		private void OpenUrl(object sender, EventArgs args) {
			string url = ((Control) sender).Tag as string;
			try {
				Rendavan.Billboard.Billboard.OpenPage(url);
			}
			catch (Exception e) {
				logger.Warning("Extras page could not be opened: " + url, e);
			}
		}
	}
}
