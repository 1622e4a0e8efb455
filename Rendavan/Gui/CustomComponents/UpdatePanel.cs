using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
/// <summary>
/// One update on the Pick List: a check box with the title of the update that
/// selects it, a button that expands it and, when expanded, its properties,
/// the "defer installation" check box and the links to the details, the
/// license, the web page of the update and to hide it.
/// </summary>
/// <remarks>
/// The handlers given by the Tab and the PickList rely on this layout: the
/// selection check box is a direct child of the panel, the defer check box
/// and the links are children of the properties panel.
/// </remarks>
public class UpdatePanel : Panel
{
	#region Fields

	private Panel properties;

	private SUCheckBox check;
	private SULabel expand;
	private SULabel manufacturer;
	private SULabel version;
	private SULabel downloadSize;
	private SULabel size;
	private SULabel status;
	private SUCheckBox defer;
	private SULinkLabel details;
	private SULinkLabel license;
	private SULinkLabel hide;
	private SULinkLabel url;

	private UpdateDetails updatedetails;
	private bool arranging = false;
	private int minheight;

	// Handlers run when the selection changes: coreq check, tab check, disk check.
	private EventHandler[] checkhandlers = new EventHandler[0];
	private EventHandler expandhandler;
	private EventHandler urlhandler;

	RendavanLogger logger = RendavanLogger.Instance;

	#endregion

	#region Constructor
	/// <summary>
	/// UseDetails fills the texts that AdjustComponent then measures, so it must run first.
	/// </summary>
	public UpdatePanel(UpdateDetails ud)
	{
		logger.Fine("Creating UpdatePanel, Update received");
		updatedetails = ud;
		InitializeComponent();
		UseDetails();
		AdjustComponent();
	}
	#endregion

	#region Properties
	public UpdateDetails UpdateDetails
	{
		get { return updatedetails; }
	}

	public Update Update
	{
		get { return updatedetails.Update; }
	}

	/// <summary>
	/// Expired and not supported updates are listed but can not be selected.
	/// </summary>
	public bool ValidUpdate
	{
		get
		{
			return !updatedetails.Update.Status.Equals(UpdateStatus.EXPIRED) &&
				!updatedetails.Update.Status.Equals(UpdateStatus.NOT_SUPPORTED);
		}
	}

	/// <summary>
	/// Selects the update and lets every handler know about it.
	/// </summary>
	public bool Checked
	{
		get { return check.Checked; }
		set
		{
			// An invalid update can be cleared but never selected.
			if (value && !ValidUpdate)
				return;
			// No handlers run when the state does not change.
			if (check.Checked != value)
			{
				check.Checked = value;
				SelectionChanged(true);
			}
		}
	}

	/// <summary>
	/// Selects the update without letting the tab know about it, so the
	/// "select all" check box of the tab is not changed by it.
	/// </summary>
	public CheckState UpdateCheckState
	{
		set
		{
			if (value != CheckState.Unchecked && !ValidUpdate)
				return;
			if (check.CheckState != value)
			{
				check.CheckState = value;
				// false skips the tab handler at index 1.
				SelectionChanged(false);
			}
		}
	}

	public bool Expanded
	{
		get { return updatedetails.Expanded; }
		set
		{
			updatedetails.Expanded = value;
			properties.Visible = value;
			expand.Image = value ? ResourceManager.Minus : ResourceManager.Plus;
			ArrangeItems();
		}
	}

	public DeferStatus UpdateDeferStatus
	{
		get
		{
			return defer.Enabled ?
				(defer.Checked ? DeferStatus.CHECKED : DeferStatus.UNCHECKED)
				: DeferStatus.CANNOTDEFFER;
		}

		set
		{
			switch (value)
			{
				case DeferStatus.CHECKED:
					defer.Enabled = true;
					defer.Checked = true;
					break;

				case DeferStatus.UNCHECKED:
					defer.Enabled = true;
					defer.Checked = false;
					break;

				case DeferStatus.CANNOTDEFFER:
					defer.Enabled = false;
					defer.Checked = false;
					break;
			}
			// CHECKED gives TODEFER only for PICK_LIST updates and only when selected. Otherwise
			// the type is REVIEW or PICKLIST.
			UpdateType();
		}
	}
	#endregion

	protected override void OnPaint(PaintEventArgs e)
	{
		e.Graphics.DrawLine(new Pen(SystemColors.ActiveBorder), 0, (Height - 1), Width - 1, Height - 1);
		base.OnPaint(e);
	}

	private void InitializeComponent()
	{
		this.check = new Rendavan.Gui.CustomComponents.SUCheckBox();
		this.expand = new Rendavan.Gui.CustomComponents.SULabel();
		this.properties = new System.Windows.Forms.Panel();
		this.manufacturer = new Rendavan.Gui.CustomComponents.SULabel();
		this.version = new Rendavan.Gui.CustomComponents.SULabel();
		this.downloadSize = new Rendavan.Gui.CustomComponents.SULabel();
		this.size = new Rendavan.Gui.CustomComponents.SULabel();
		this.status = new Rendavan.Gui.CustomComponents.SULabel();
		this.defer = new Rendavan.Gui.CustomComponents.SUCheckBox();
		this.details = new Rendavan.Gui.CustomComponents.SULinkLabel();
		this.license = new Rendavan.Gui.CustomComponents.SULinkLabel();
		this.hide = new Rendavan.Gui.CustomComponents.SULinkLabel();
		this.url = new Rendavan.Gui.CustomComponents.SULinkLabel();

		this.properties.SuspendLayout();
		this.SuspendLayout();

		this.expand.Cursor = System.Windows.Forms.Cursors.Hand;
		this.expand.Location = new System.Drawing.Point(2, 4);
		this.expand.Name = "expand";
		this.expand.Size = new System.Drawing.Size(16, 16);
		this.expand.TabIndex = 1;
		this.expand.ImageAlign = ContentAlignment.MiddleCenter;

		this.check.Location = new System.Drawing.Point(20, 0);
		this.check.Name = "check";
		this.check.Size = new System.Drawing.Size(370, 24);
		this.check.TabIndex = 0;
		this.check.Text = "Package Name";
		this.check.TextAlign = ContentAlignment.MiddleLeft;

		this.properties.Controls.Add(this.manufacturer);
		this.properties.Controls.Add(this.version);
		this.properties.Controls.Add(this.downloadSize);
		this.properties.Controls.Add(this.size);
		this.properties.Controls.Add(this.status);
		this.properties.Controls.Add(this.defer);
		this.properties.Controls.Add(this.details);
		this.properties.Controls.Add(this.license);
		this.properties.Controls.Add(this.url);
		this.properties.Controls.Add(this.hide);
		this.properties.Location = new System.Drawing.Point(36, 24);
		this.properties.Name = "properties";
		this.properties.Size = new System.Drawing.Size(360, 100);
		this.properties.TabIndex = 2;
		this.properties.Visible = false;

		this.manufacturer.Location = new System.Drawing.Point(0, 0);
		this.manufacturer.Name = "manufacturer";
		this.manufacturer.Size = new System.Drawing.Size(160, 17);
		this.manufacturer.TabIndex = 0;
		this.manufacturer.Text = "Manufacturer: Intervideo Corp.";

		this.version.Location = new System.Drawing.Point(170, 0);
		this.version.Name = "version";
		this.version.Size = new System.Drawing.Size(104, 17);
		this.version.TabIndex = 1;
		this.version.Text = "Version: 5.0-B011.2";

		this.downloadSize.Location = new System.Drawing.Point(0, 20);
		this.downloadSize.Name = "downloadSize";
		this.downloadSize.Size = new System.Drawing.Size(80, 17);
		this.downloadSize.TabIndex = 2;
		this.downloadSize.Text = "Download size: 1.5 MB";

		this.size.Location = new System.Drawing.Point(90, 20);
		this.size.Name = "size";
		this.size.Size = new System.Drawing.Size(80, 17);
		this.size.TabIndex = 3;
		this.size.Text = "Size: 212.5 MB";

		this.status.Location = new System.Drawing.Point(180, 20);
		this.status.Name = "status";
		this.status.Size = new System.Drawing.Size(88, 17);
		this.status.TabIndex = 4;
		this.status.Text = "Status: Expired";

		this.defer.Location = new System.Drawing.Point(2, 40);
		this.defer.Name = "defer";
		this.defer.Size = new System.Drawing.Size(184, 24);
		this.defer.TabIndex = 5;
		this.defer.Text = "Defer installation (download only)";

		this.details.Location = new System.Drawing.Point(0, 66);
		this.details.Name = "details";
		this.details.Size = new System.Drawing.Size(70, 17);
		this.details.TabIndex = 6;
		this.details.TabStop = true;
		this.details.Text = "View Details";

		this.license.Location = new System.Drawing.Point(80, 66);
		this.license.Name = "license";
		this.license.Size = new System.Drawing.Size(72, 17);
		this.license.TabIndex = 7;
		this.license.TabStop = true;
		this.license.Text = "View License";

		this.url.Location = new System.Drawing.Point(160, 66);
		this.url.Name = "url";
		this.url.Size = new System.Drawing.Size(72, 17);
		this.url.TabIndex = 8;
		this.url.TabStop = true;
		this.url.Text = "http://";

		this.hide.Location = new System.Drawing.Point(240, 66);
		this.hide.Name = "hide";
		this.hide.Size = new System.Drawing.Size(72, 17);
		this.hide.TabIndex = 9;
		this.hide.TabStop = true;
		this.hide.Text = "Hide";

		this.Controls.Add(this.check);
		this.Controls.Add(this.expand);
		this.Controls.Add(this.properties);

		this.Name = "UpdatePanel";
		this.Size = new System.Drawing.Size(400, 26);
		this.properties.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	private void AdjustComponent()
	{
		logger.Finer("Adjusting UpdatePanel");
		SetNLSTexts();

		BackColor = SystemColors.Window;
		check.Font = Tools.UpdateFont;
		expand.Image = ResourceManager.Plus;

		manufacturer.Size = Tools.GetLineSize(manufacturer);
		version.Size = Tools.GetLineSize(version);
		downloadSize.Size = Tools.GetLineSize(downloadSize);
		size.Size = Tools.GetLineSize(size);
		status.Size = Tools.GetLineSize(status);
		defer.Size = Tools.GetLineSize(defer);
		details.Size = Tools.GetLineSize(details);
		license.Size = Tools.GetLineSize(license);
		url.Size = Tools.GetLineSize(url);
		hide.Size = Tools.GetLineSize(hide);

		ArrangeItems();

		//add event handlers
		SizeChanged += new EventHandler(AdjustSize);
		check.Click += new EventHandler(CheckClicked);
		expand.Click += new EventHandler(ExpandClicked);
		defer.CheckedChanged += new EventHandler(AdjustDefer);
		url.Click += new EventHandler(UrlClicked);
	}

	private void SetNLSTexts()
	{
		logger.Finer("Loading UpdatePanel NLS Strings");

		defer.Text = ResourceManager.GetString("DEFER_UPDATE_TEXT");
		details.Text = ResourceManager.GetString("VIEW_DETAILS_TEXT");
		license.Text = ResourceManager.GetString("VIEW_LICENSE_TEXT");
		hide.Text = ResourceManager.GetString("HIDE_TEXT");
	}

	private void UseDetails()
	{
		logger.Finer("Populating UpdatePanel with Update details.");
		Update u = updatedetails.Update;

		check.Text = u.Title;
		manufacturer.Text = ResourceManager.GetString("MANUFACTURER_TEXT", new string[] { u.Package.Vendor.VendorValue });
		version.Text = ResourceManager.GetString("VERSION_TEXT", new string[] { u.Package.Version });
		downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", new string[] { Tools.GetByteSize(u.DownloadSize) });
		size.Text = ResourceManager.GetString("SIZE_TEXT", new string[] { Tools.GetByteSize(u.DiskSpaceNeeded) });
		status.Text = ResourceManager.GetString("STATUS_TEXT", new string[] { GetStatus(u.Status) });

		string link = u.URL;
		url.Text = link == null ? string.Empty : link;

		status.Visible = !u.Status.Equals(UpdateStatus.PICK_LIST);
		defer.Visible = u.Status.Equals(UpdateStatus.PICK_LIST);
		license.Visible = u.LicenseAvailable;
		url.Visible = url.Text.Length > 0;
		hide.Visible = ValidUpdate;
		check.Enabled = ValidUpdate;
		size.Visible = u.DiskSpaceNeeded > 0;
		properties.Visible = updatedetails.Expanded;
	}

	private String GetStatus(UpdateStatus status)
	{
		String statusValue = status.ToString();
		switch (status)
		{
			case UpdateStatus.DEFERRED:
				statusValue = ResourceManager.GetString("DEFERRED_TEXT");
				break;
			case UpdateStatus.DECLINED:
				statusValue = ResourceManager.GetString("HIDDEN_TEXT");
				break;
		}

		return statusValue;
	}

	/// <summary>
	/// Places the components according to the width of the panel and the
	/// sizes of their texts.
	/// </summary>
	public void ArrangeItems()
	{
		// Setting Width or Height below raises SizeChanged, which calls AdjustSize and this method
		// again. The flag stops that re-entry.
		if (arranging)
			return;
		arranging = true;
		try
		{
			logger.Finest("Arranging UpdatePanel components");

			check.Width = Math.Max(Width - check.Left - 5, 50);
			Size s = Tools.GetOptimumSize(check);
			// At least 24 high so the 16-pixel expand image fits. For example, with a minheight of
			// 24 the image sits at y = (24 - 16) / 2 = 4.
			check.Height = Math.Max(s.Height, 24);
			minheight = check.Height;
			expand.Location = new Point(2, (minheight - expand.Height) / 2);

			properties.Location = new Point(36, minheight);
			properties.Width = Math.Max(Width - properties.Left - 5, 50);

			int X = 0, Y = 0;
			int width = properties.Width;

			// one item per line if the rows don't fit the available width
			manufacturer.Location = new Point(X, Y);
			if (manufacturer.Width + version.Width + 10 > width)
			{
				Y += manufacturer.Height;
				version.Location = new Point(X, Y);
			}
			else
				version.Location = new Point(X + manufacturer.Width + 10, Y);
			Y += version.Height;

			int lineX = X;
			foreach (Control c in new Control[] { downloadSize, size, status })
			{
				if (c == size && updatedetails.Update.DiskSpaceNeeded <= 0)
					continue;
				if (c == status && updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST))
					continue;
				// A row wraps only after its first item, so an item wider than the panel still
				// gets a line of its own.
				if (lineX > X && lineX + c.Width > width)
				{
					lineX = X;
					// Every row advances by the height of downloadSize.
					Y += downloadSize.Height;
				}
				c.Location = new Point(lineX, Y);
				lineX += c.Width + 10;
			}
			Y += downloadSize.Height;

			if (updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST))
			{
				defer.Location = new Point(X + 2, Y);
				Y += defer.Height;
			}

			lineX = X;
			int linkheight = details.Height;
			foreach (Control c in new Control[] { details, license, url, hide })
			{
				if (c == license && !updatedetails.Update.LicenseAvailable)
					continue;
				if (c == url && url.Text.Length == 0)
					continue;
				if (c == hide && !ValidUpdate)
					continue;
				if (lineX > X && lineX + c.Width > width)
				{
					lineX = X;
					Y += linkheight;
				}
				c.Location = new Point(lineX, Y);
				lineX += c.Width + 10;
			}
			Y += linkheight + 5;

			properties.Height = Y;
			// When collapsed, the panel is minheight + 2 high. The 2 pixels leave room for the
			// bottom line drawn in OnPaint.
			Height = minheight + (Expanded ? properties.Height : 0) + 2;
		}
		finally
		{
			arranging = false;
		}
	}

	#region Event Handlers

	private void AdjustSize(Object sender, EventArgs args)
	{
		ArrangeItems();
	}

	// The user clicked the check box: it has the new state already.
	private void CheckClicked(Object sender, EventArgs args)
	{
		SelectionChanged(true);
	}

	// Runs the handlers of the check box; the tab's own handler only when it
	// must know about this change.
	private void SelectionChanged(bool notifytab)
	{
		// An update that is not selected is not deferred either.
		if (!check.Checked && defer.Checked)
			defer.Checked = false;
		UpdateType();
		for (int i = 0; i < checkhandlers.Length; i++)
		{
			if (checkhandlers[i] == null || (i == 1 && !notifytab))
				continue;
			// Handlers receive the check box as sender, not this panel.
			checkhandlers[i](check, EventArgs.Empty);
		}
	}

	private void ExpandClicked(Object sender, EventArgs args)
	{
		Expanded = !Expanded;
		if (expandhandler != null)
			expandhandler(this, EventArgs.Empty);
	}

	// Deferring an update selects it: it is downloaded now, installed later.
	private void AdjustDefer(Object sender, EventArgs args)
	{
		if (defer.Checked && !check.Checked && ValidUpdate)
		{
			// Setting Checked in code does not raise Click, so the handlers are run here
			// explicitly.
			check.Checked = true;
			SelectionChanged(true);
		}
		else
			UpdateType();
	}

	// The handler of the url receives the url as sender.
	private void UrlClicked(Object sender, EventArgs args)
	{
		if (urlhandler != null)
			urlhandler(url.Text, EventArgs.Empty);
	}

	// Keeps the details in line with the choices made on this panel.
	private void UpdateType()
	{
		if (!check.Checked)
			updatedetails.Type = UpdateDetails.ReviewType.PICKLIST;
		else if (UpdateDeferStatus == DeferStatus.CHECKED && updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST))
			updatedetails.Type = UpdateDetails.ReviewType.TODEFER;
		else
			updatedetails.Type = UpdateDetails.ReviewType.REVIEW;
	}

	#endregion

	#region Action Assignment

	public void SetExpandUpdateAction(EventHandler eh)
	{
		// This replaces any earlier handler, while the Set…Action methods that take an array add
		// to the existing ones.
		expandhandler = eh;
	}

	public void SetDetailsAction(EventHandler eh)
	{
		details.Click += eh;
	}

	public void SetLicenseAction(EventHandler eh)
	{
		license.Click += eh;
	}

	public void SetUrlAction(EventHandler eh)
	{
		urlhandler = eh;
	}

	/// <summary>
	/// Handlers run, in order, when the selection of the update changes:
	/// coreq check, tab check and disk check.
	/// </summary>
	public void SetCheckUpdateAction(EventHandler[] eh)
	{
		checkhandlers = eh;
	}

	/// <summary>
	/// Handlers run, in order, when the user hides the update.
	/// </summary>
	public void SetHideAction(EventHandler[] eh)
	{
		// Handlers are added, so calling this twice runs each one twice. Null entries are ignored.
		foreach (EventHandler h in eh)
			if (h != null)
				hide.Click += h;
	}

	public void SetDeferAction(EventHandler[] eh)
	{
		foreach (EventHandler h in eh)
			if (h != null)
				defer.CheckedChanged += h;
	}

	#endregion

}//End of class
}//End of namespace
