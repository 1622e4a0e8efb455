using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Rendavan.Billboard;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// BillboardControl
	//
	////////////////////////////////////////////////////////////
	// Shows the image of the current billboard, scaled to fit, and runs its
	// click action. The billboard is changed from worker threads too.
	public class BillboardControl : Control {
		private RendavanLogger logger = RendavanLogger.Instance;
		private Rendavan.Billboard.Billboard billboard = null;
		private Rendavan.Billboard.Billboard clicked = null;

		public BillboardControl() {
			logger.Fine("Creating BillboardControl");
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | 
				ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = SystemColors.Window;
			Size = new Size(650, 150);
			Click += new EventHandler(BillboardClicked);
			// Exited is static, so application exit flags every billboard.
			Application.ApplicationExit += new EventHandler(ApplicationExit);
		}

		// Sets the billboard to be shown. Safe to call from any thread.
		public void SetBillboard(Rendavan.Billboard.Billboard b) {
			// Before the handle exists there is no thread to post to, so the field is set
			// directly.
			if (InvokeRequired && IsHandleCreated && !IsDisposed) {
				BeginInvoke(new SetBillboardDelegate(SetBillboard), new object[] { b });
				return;
			}
			billboard = b;
			Cursor = IsClickable(b) ? Cursors.Hand : Cursors.Default;
			Invalidate();
		}

		public Rendavan.Billboard.Billboard CurrentBillboard {
			get { return billboard; }
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Image img = billboard != null ? billboard.BillboardImage : null;
			if (img == null || Width <= 0 || Height <= 0)
				return;
			// Scale the image down to fit and keep its proportions.
			float scale = Math.Min(1f, Math.Min((float) Width / img.Width, (float) Height / img.Height));
			int w = (int) (img.Width * scale);
			int h = (int) (img.Height * scale);
			// Drawing is serialised with any other code that locks the same image.
			lock (img) {
				e.Graphics.DrawImage(img, 0, 0, w, h);
			}
		}

		// The embedded default billboard has no page to open.
		private bool IsClickable(Rendavan.Billboard.Billboard b) {
			if (b == null)
				return false;
			if (b is DefaultBillboard)
				return ResourceManager.IsBillBoardClickable;
			return true;
		}

		// The click action may wait for the program it starts, so it runs on
		// its own thread.
		private void BillboardClicked(object sender, EventArgs args) {
			// The field is read once, so a change from another thread between the check and its
			// use has no effect.
			Rendavan.Billboard.Billboard b = billboard;
			if (!IsClickable(b))
				return;
			clicked = b;
			Thread t = new Thread(new ThreadStart(RunClick));
			t.IsBackground = true;
			t.Start();
		}

		private void RunClick() {
			Rendavan.Billboard.Billboard b = clicked;
			try {
				b._OnClick();
			}
			catch (Exception e) {
				logger.Warning("Click on billboard failed: " + e.Message);
			}
		}

		private void ApplicationExit(object sender, EventArgs args) {
			Rendavan.Billboard.Billboard.Exited = true;
		}

		private delegate void SetBillboardDelegate(Rendavan.Billboard.Billboard b);
	}
}
