/*
 * A WinForms panel that shows one update's title, vendor, version, sizes and either its status or
 * a defer checkbox, with one action button beside them and, for REVIEW and TODEFER entries, an
 * indented list of declined or deferred co-requisite updates. The UpdateDetails constructor builds
 * the controls, fills their texts and visibility from the update, sizes and lays them out, then
 * walks the co-requisite graph. Layout is recomputed by ArrangeItems on every SizeChanged, reading
 * shared fields such as isExistCoreqUpdate and the co-requisite panel height. Callers attach
 * behaviour through the Set*Action methods and read back the collected updates and defer state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
public class ReviewUpdate : Panel
{
	#region Fields

	private Panel properties;
	private Panel coreqpanel;
	private Panel buttonpanel;

	private SULabel status;
	private SULinkLabel license;
	private SUCheckBox defer;
	private SULinkLabel details;
	private SULabel manufacturer;
	private SULabel version;
	private SULabel downloadSize;
	private SULabel size;
	private SUButton reviewbutton;
	private SULabel packagename;
	private SULabel coreqtag;

	private UpdateDetails updatedetails;
	private int minheight;
	private ArrayList updateList;

	RendavanLogger logger = RendavanLogger.Instance;

	#endregion

	#region Constructor
	/// <summary>
	/// With no UpdateDetails, AdjustComponent returns at once, so the designer positions and texts
	/// stay and no handlers are attached.
	/// </summary>
	public ReviewUpdate()
	{
		logger.Fine("Creating ReviewUpdate");
		InitializeComponent();
		AdjustComponent();
	}

	public ReviewUpdate(UpdateDetails ud)
	{
		logger = RendavanLogger.Instance;
		isExistCoreqUpdate = false;
		logger.Fine("Creating ReviewUpdate, Update received");
		InitializeComponent();
		updatedetails = ud;
		// Order matters: UseDetails sets visibility and texts before AdjustComponent measures
		// them. AddCoreqPanel runs after the first layout, so co-requisite rows take space only
		// once ArrangeItems runs again, as it does on each SizeChanged.
		UseDetails();
		AdjustComponent();
		updateList = new ArrayList();
		updateList.Add(updatedetails.Update);
		if (updatedetails.Type.Equals(UpdateDetails.ReviewType.REVIEW) || updatedetails.Type.Equals(UpdateDetails.ReviewType.TODEFER))
			AddCoreqPanel(ud.Update);
	}
	#endregion

	#region Properties
	public UpdateDetails UpdateDetails
	{
		  get
		  {
				return updatedetails;
		  }
	}

	/// <summary>
	/// The first element is this panel's update; any co-requisites collected by AddCoreqPanel
	/// follow it.
	/// </summary>
	public Update[] UpdateList
	{
		  get
		  {
				return (Update[])updateList.ToArray(typeof(Update));
		  }
	}

	public DeferStatus UpdateDeferStatus
	{
		get
		{
			// A disabled checkbox reads as CANNOTDEFFER whatever its Checked value.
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
					// Changing Checked raises CheckedChanged, so AdjustDefer rewrites
					// updatedetails.Type and any handler given to SetDeferAction also runs.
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
		}
	}

	public bool CanBeOperated
	{
		get { return reviewbutton.Enabled; }
		set { reviewbutton.Enabled = value; }
	}
	#endregion

	protected override void OnPaint(PaintEventArgs e)
	{
		// Draws a one-pixel separator along the bottom edge, under the children drawn by
		// base.OnPaint.
		e.Graphics.DrawLine(new Pen(SystemColors.ActiveBorder), 0, (Height - 1), Width - 1, Height - 1);
		base.OnPaint(e);
	}

	/// <summary>
	/// Creates the child controls with sample design-time texts and positions; UseDetails,
	/// SetNLSTexts and ArrangeItems replace most of them.
	/// </summary>
	private void InitializeComponent()
	{
		this.downloadSize = new Rendavan.Gui.CustomComponents.SULabel();
		this.size = new Rendavan.Gui.CustomComponents.SULabel();
		this.properties = new System.Windows.Forms.Panel();
		this.license = new Rendavan.Gui.CustomComponents.SULinkLabel();
		this.details = new Rendavan.Gui.CustomComponents.SULinkLabel();
		this.status = new Rendavan.Gui.CustomComponents.SULabel();
		this.version = new Rendavan.Gui.CustomComponents.SULabel();
		this.manufacturer = new Rendavan.Gui.CustomComponents.SULabel();
		this.defer = new Rendavan.Gui.CustomComponents.SUCheckBox();
		this.buttonpanel = new System.Windows.Forms.Panel();
		this.reviewbutton = new Rendavan.Gui.CustomComponents.SUButton();
		this.packagename = new Rendavan.Gui.CustomComponents.SULabel();
		this.coreqpanel = new Panel();
		this.coreqtag = new SULabel();

		this.coreqpanel.SuspendLayout();
		this.properties.SuspendLayout();
		this.buttonpanel.SuspendLayout();
		this.SuspendLayout();

		this.size.Location = new System.Drawing.Point(8, 43);
		this.size.Name = "size";
		this.size.Size = new System.Drawing.Size(80, 13);
		this.size.TabIndex = 3;
		this.size.Text = "Size: 212.5 MB";

		this.properties.Controls.Add(this.license);
		this.properties.Controls.Add(this.details);
		this.properties.Controls.Add(this.status);
		this.properties.Controls.Add(this.downloadSize);
		this.properties.Controls.Add(this.size);
		this.properties.Controls.Add(this.version);
		this.properties.Controls.Add(this.manufacturer);
		this.properties.Controls.Add(this.defer);
		this.properties.Controls.Add(this.coreqtag);
		this.properties.Controls.Add(this.coreqpanel);
		this.properties.Location = new System.Drawing.Point(16, 24);
		this.properties.Name = "properties";
		this.properties.Size = new System.Drawing.Size(280, 120);
		this.properties.TabIndex = 3;

		this.coreqpanel.Location = new System.Drawing.Point(26,90);
		this.coreqpanel.Name = "coreqpanel";
		this.coreqpanel.Size = new System.Drawing.Size(500, 0);
		this.coreqpanel.TabIndex = 4;

		this.coreqtag.Location = new System.Drawing.Point(176,23);
		this.coreqtag.Name = "coreqtag";
		this.coreqtag.ForeColor = System.Drawing.Color.YellowGreen;
		this.coreqtag.Size = new System.Drawing.Size(450,17);
		this.coreqtag.TabIndex = 2;
		this.coreqtag.Text = "The package A relies on following package(s):";
		this.coreqtag.Visible = false;

		this.license.Location = new System.Drawing.Point(184, 95);
		this.license.Name = "license";
		this.license.Size = new System.Drawing.Size(72, 23);
		this.license.TabIndex = 7;
		this.license.TabStop = true;
		this.license.Text = "View License";

		this.details.Location = new System.Drawing.Point(10, 95);
		this.details.Name = "details";
		this.details.Size = new System.Drawing.Size(70, 23);
		this.details.TabIndex = 5;
		this.details.TabStop = true;
		this.details.Text = "View Details";

		this.status.Location = new System.Drawing.Point(104, 43);
		this.status.Name = "status";
		this.status.Size = new System.Drawing.Size(88, 13);
		this.status.TabIndex = 4;
		this.status.Text = "Status: Deferred";

		this.version.Location = new System.Drawing.Point(176, 23);
		this.version.Name = "version";
		this.version.Size = new System.Drawing.Size(104, 17);
		this.version.TabIndex = 2;
		this.version.Text = "Version: 5.0-B011.2";

		this.manufacturer.Location = new System.Drawing.Point(10, 23);
		this.manufacturer.Name = "manufacturer";
		this.manufacturer.Size = new System.Drawing.Size(160, 17);
		this.manufacturer.TabIndex = 1;
		this.manufacturer.Text = "Manufacturer: Intervideo Corp.";

		this.defer.Location = new System.Drawing.Point(10, 63);
		this.defer.Name = "defer";
		this.defer.Size = new System.Drawing.Size(184, 24);
		this.defer.TabIndex = 0;
		this.defer.Text = "Defer installation (download only)";

		this.buttonpanel.Controls.Add(this.reviewbutton);
		this.buttonpanel.Location = new System.Drawing.Point(296, 24);
		this.buttonpanel.Name = "buttonpanel";
		this.buttonpanel.Size = new System.Drawing.Size(96, 120);
		this.buttonpanel.TabIndex = 4;

		this.reviewbutton.Location = new System.Drawing.Point(24, 48);
		this.reviewbutton.Name = "reviewbutton";
		this.reviewbutton.Size = new System.Drawing.Size(56, 23);
		this.reviewbutton.TabIndex = 0;
		this.reviewbutton.Text = "Remove";

		this.packagename.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
		this.packagename.Location = new System.Drawing.Point(0, 0);
		this.packagename.Name = "packagename";
		this.packagename.TabIndex = 5;
		this.packagename.Text = "Package Name";

		this.Controls.Add(this.packagename);
		this.Controls.Add(this.buttonpanel);
		this.Controls.Add(this.properties);

		this.Name = "ReviewUpdate";
		this.properties.ResumeLayout(false);
		this.coreqpanel.ResumeLayout(false);
		this.buttonpanel.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	private void AdjustComponent()
	{
		logger.Finer("Adjusting UpdatePanel");
		// a panel created with no update has nothing to lay out
		if (updatedetails == null)
			return;
		SetNLSTexts();

		//adjust fonts and sizes
		packagename.Width = Width;

		BackColor = SystemColors.Window;

		packagename.Font = Tools.UpdateFont;

		packagename.Size = Tools.GetOptimumSize(packagename);

		// The title strip's height plus two pixels; the property block and button panel start one
		// pixel above that offset.
		minheight = packagename.Height + 2;
		properties.Location = new Point(0, minheight-1);

		manufacturer.Size = Tools.GetLineSize(manufacturer);
		version.Size = Tools.GetLineSize(version);
		downloadSize.Size = Tools.GetLineSize(downloadSize);
		size.Size = Tools.GetLineSize(size);
		status.Size = Tools.GetLineSize(status);
		defer.Size = Tools.GetLineSize(defer);
		details.Size = Tools.GetLineSize(details);
		license.Size = Tools.GetLineSize(license);


		reviewbutton.Size = Tools.GetLineSize(reviewbutton);

		Size s = Tools.GetOptimumSize(coreqtag);
		// The co-requisite heading is kept ten pixels shorter than its measured optimum height.
		coreqtag.Size = new Size(s.Width, s.Height - 10);

		//arrange in the layout based on fonts
		ArrangeItems();

		//add event handlers
		SizeChanged += AdjustSize;
		// Handlers are attached only here, so they exist only when the panel was built with
		// UpdateDetails.
		defer.CheckedChanged += AdjustDefer;

	}

	private void SetNLSTexts()
	{
		logger.Finer("Loading ReviewUpdate NLS Strings");

		properties.Text = ResourceManager.GetString("PROPERTIES_TEXT");
		defer.Text = ResourceManager.GetString("DEFER_UPDATE_TEXT");
		details.Text = ResourceManager.GetString("VIEW_DETAILS_TEXT");
		license.Text = ResourceManager.GetString("VIEW_LICENSE_TEXT");
		coreqtag.Text = ResourceManager.GetString("COREQ_PANEL_TEXT", new string[] { updatedetails.Update.Title });

		// HIDDEN entries get the unhide label; every other type gets the remove label.
		switch (updatedetails.Type)
		{
			case UpdateDetails.ReviewType.REVIEW:
			case UpdateDetails.ReviewType.TODEFER:
				reviewbutton.Text = ResourceManager.GetString("REMOVE_TEXT");
				break;

			case UpdateDetails.ReviewType.HIDDEN:
				reviewbutton.Text = ResourceManager.GetString("UNHIDE_TEXT");
				break;

			default:
				reviewbutton.Text = ResourceManager.GetString("REMOVE_TEXT");
				break;
		}
	}

	private void ArrangeItems()
	{
		logger.Finer("Arranging ReviewUpdate components");

		//adjust sizes
		packagename.Size = Tools.GetOptimumSize(packagename);

		minheight = packagename.Height + 2;
		properties.Location = new Point(0, minheight - 1);

		reviewbutton.Size = Tools.GetLineSize(reviewbutton);
		// The button panel is the button plus 15 pixels; the property block and co-requisite
		// heading take the remaining width.
		buttonpanel.Width = reviewbutton.Width + 15;
		properties.Width = Width - buttonpanel.Width;
		coreqtag.Width = Width - buttonpanel.Width;
		coreqpanel.Width = Width;

		int X = 10, Y = 0;
		bool pickListStatus = updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST);
		bool licenseAvailable = updatedetails.Update.LicenseAvailable;

		//one item per line if the rows don't fit the available width
		if (manufacturer.Width + version.Width + 20 > properties.Width || downloadSize.Width + size.Width + (pickListStatus ? 0 : status.Width) + 30 > properties.Width)
		{
			manufacturer.Location = new Point(X, Y);
			Y += manufacturer.Height;
			version.Location = new Point(X, Y);
			Y += version.Height;
			downloadSize.Location = new Point(X, Y);
			// The installed-size label is shown only for a positive disk space need.
			if (updatedetails.Update.DiskSpaceNeeded > 0)
				size.Location = new Point(X + downloadSize.Width + 10, Y);
			else
				size.Visible = false;
			Y += downloadSize.Height;
			// In the pick list the defer checkbox takes the line that status would use; status was
			// hidden by UseDetails.
			if (!pickListStatus)
			{
				status.Location = new Point(X, Y);
				Y += status.Height;
			}
			else
			{
				defer.Location = new Point(X+2, Y);
				Y += defer.Height;
			}
		}
		else
		{
			manufacturer.Location = new Point(X, Y);
			version.Location = new Point(X + manufacturer.Width + 10, Y);
			Y += version.Height;
			downloadSize.Location = new Point(X, Y);
			if (updatedetails.Update.DiskSpaceNeeded > 0)
			{
				size.Location = new Point(X + downloadSize.Width + 10, Y);
				status.Location = new Point(size.Location.X + size.Width + 10, Y);
			}
			else
			{
				size.Visible = false;
				status.Location = new Point(downloadSize.Location.X + downloadSize.Width + 10, Y);
			}
			Y += downloadSize.Height;
			if (pickListStatus)
			{
				defer.Location = new Point(X+2, Y);
				Y += defer.Height;
			}
		}

		// Detail and license links are laid out only for HIDDEN entries; the license link sits
		// beside the details link if it fits, otherwise on the next line.
		if (updatedetails.Type.Equals(UpdateDetails.ReviewType.HIDDEN))
		{
			int length = X + details.Width;
			details.Location = new Point(X, Y);
			if (licenseAvailable)
			{
				if (length + 10 + license.Width < properties.Width)
				{
					license.Location = new Point(length + 10, Y);
					length += 10 + license.Width;
					Y += license.Height;
				}
				else
				{
					Y += details.Height;
					length = X + license.Width;
					license.Location = new Point(X, Y);
					Y += license.Height;
				}
			}
			else Y += details.Height;
		}


		buttonpanel.Height = Y;
		buttonpanel.Location = new Point(Width - buttonpanel.Width, minheight - 1);
		// Centers the button vertically; for a 60-pixel panel and a 23-pixel button it lands at 30
		// - 11 = 19.
		reviewbutton.Location = new Point(5, buttonpanel.Height / 2 - reviewbutton.Height / 2);

		if(isExistCoreqUpdate)
		{
			coreqtag.Location = new Point(X,Y);
			Y += coreqtag.Height;
			coreqtag.Visible = true;
		}
		else
		{
			coreqtag.Visible = false;
		}


		// The co-requisite panel is indented 20 pixels past the text and starts 5 below; its
		// height is zero until AddCoreqUpdate grows it.
		coreqpanel.Location = new Point(X+20, Y+5);
		Y += 3+ coreqpanel.Height;

		properties.Height = Y;
		// The whole control's height is the property block plus the title strip.
		Height = Y + minheight;

	}

	private void AdjustSize(Object sender, EventArgs args)
	{
		ArrangeItems();
	}

	private void AdjustDefer(Object sender, EventArgs args)
	{
		// Toggling switches Type between TODEFER and REVIEW, which decides how the rest of the
		// screen treats this update.
		if (defer.Checked)
			updatedetails.Type = UpdateDetails.ReviewType.TODEFER;

		else
			updatedetails.Type = UpdateDetails.ReviewType.REVIEW;
	}

	private void UseDetails()
	{
		logger.Finer("Populating ReviewUpdate with Update details.");

		// Optional controls start hidden and are shown below only in the cases that need them.
		details.Visible = false;
		license.Visible = false;
		defer.Visible = false;

		packagename.Text = updatedetails.Update.Title;
		manufacturer.Text = ResourceManager.GetString("MANUFACTURER_TEXT", new string[] { updatedetails.Update.Package.Vendor.VendorValue });
		version.Text = ResourceManager.GetString("VERSION_TEXT", new string[] { updatedetails.Update.Package.Version });
		downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", new string[] { Tools.GetByteSize(updatedetails.Update.DownloadSize) });
		size.Text = ResourceManager.GetString("SIZE_TEXT", new string[] { Tools.GetByteSize(updatedetails.Update.DiskSpaceNeeded) });

		if (updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST))
		{
			status.Visible = false;
			defer.Visible = true;
			// This runs before AdjustDefer is attached, so pre-checking the box does not change
			// Type.
			if (updatedetails.Type.Equals(UpdateDetails.ReviewType.TODEFER))
				defer.Checked = true;
		}

		else
		{
			status.Text = ResourceManager.GetString("STATUS_TEXT", new string[] { GetStatus(updatedetails.Update.Status) });
		}

		if (updatedetails.Type.Equals(UpdateDetails.ReviewType.HIDDEN))
		{
			details.Visible = true;
			if (updatedetails.Update.LicenseAvailable)
				license.Visible = true;
		}
	}

	private String GetStatus(UpdateStatus status)
	{
		// Statuses other than DEFERRED and DECLINED fall back to the enum name; DECLINED is shown
		// with the hidden text.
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

	private void AddCoreqUpdate(CoreqUpdate cu)
	{
		cu.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		cu.Dock = DockStyle.Top;

		// Growing the panel by each row's height is what makes ArrangeItems reserve space for the
		// rows.
		coreqpanel.Height = coreqpanel.Height + cu.Height;

	coreqpanel.Controls.Add(cu);
	}

	Update[] FindAllCoreqUpdates(Update up)
	{
		return FindAllCoreqUpdates(up, new ArrayList());
	}

	/// <summary>
	/// Depth-first walk over Detector.CoreqUpdates; visited stops recursion on cycles and Contains
	/// drops duplicates. Example: A needs B, B needs C, C needs A. C returns [A], B returns [C, A],
	/// and A keeps C but drops itself, giving [B, C].
	/// </summary>
	private Update[] FindAllCoreqUpdates(Update up, ArrayList visited)
	{
		visited.Add(up);
		ArrayList updateList = new ArrayList();
		if(up.Detector!=null && up.Detector.CoreqUpdates!=null)
		{
			foreach (Update corequpdate in up.Detector.CoreqUpdates)
			{
				if (corequpdate != null)
				{
					if (!updateList.Contains(corequpdate))
						updateList.Add(corequpdate);
					if (corequpdate.Detector != null && corequpdate.Detector.CoreqUpdates != null && !visited.Contains(corequpdate))
					{
						Update[] ichild = FindAllCoreqUpdates(corequpdate, visited);
						if (ichild != null)
						{
							foreach (Update childup in ichild)
								if (!updateList.Contains(childup) && childup != up)
									updateList.Add(childup);
						}
					}
				}
			}
		}
		return (Update[]) updateList.ToArray(typeof(Update));
	}
	/// <summary>
	/// Set once a visible co-requisite row is added; ArrangeItems reads it to show the heading.
	/// </summary>
	bool isExistCoreqUpdate = false;
  	void AddCoreqPanel(Update up)
    	{
		Update[] coreqs = FindAllCoreqUpdates(up);

		foreach (Update core in coreqs)
		{
			// Only declined or deferred co-requisites are listed; those already present in the
			// ReviewUpdates selection are skipped.
			if (core.Status == UpdateStatus.DECLINED || core.Status == UpdateStatus.DEFERRED)
			{
				UpdateDetails[] alre = Gui.FlowScreens.ReviewUpdates.SelectedAllUpdateDetails;
				if (alre != null)
				{
					bool found = false;
					foreach (UpdateDetails ap in alre)
					{
						if (core.Equals(ap.Update))
						{
							found = true;
							break;
						}
					}
					if (found)
						continue;
				}
				// Packages marked Hide get no row but are still added to UpdateList.
				if (!core.Package.Hide)
				{
					CoreqUpdate cu = new CoreqUpdate(core);
					AddCoreqUpdate(cu);
					isExistCoreqUpdate = true;
				}
				updateList.Add(core);
			}
		}
   	}

	/// <summary>
	/// Handlers are added, not replaced, so calling a setter twice attaches the handler twice.
	/// </summary>
	public void SetDeferAction(EventHandler eh)
	{
		defer.CheckedChanged += eh;
	}

	public void SetDetailsAction(EventHandler eh)
	{
		details.Click += eh;
	}

	public void SetDeclineAction(EventHandler eh)
	{
	}

	public void SetLicenseAction(EventHandler eh)
	{
		license.Click += eh;
	}

	public void SetReviewAction(EventHandler eh)
	{
		reviewbutton.Click += eh;
	}

	/// <summary>
	/// When another entry's update needs this panel's update, the remove button is disabled and,
	/// unless that entry is being deferred, deferral is blocked too; nothing here turns them back
	/// on.
	/// </summary>
	public void UpdateCoreqAfterNew(UpdateDetails upd)
	{
		Update[] up = FindAllCoreqUpdates(upd.Update);
		if (up != null)
		{
			foreach (Update u in up)
			{
				if (updatedetails != upd && updatedetails.Update == u)
				{
					reviewbutton.Enabled = false;
					if (upd.Type != UpdateDetails.ReviewType.TODEFER)
						UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
				}
			}
		}
	}

	/// <summary>
	/// The array must hold at least four handlers; index 2 is not read.
	/// </summary>
	public void SetUpdateActions(EventHandler[] eh)
	{
		details.Click += eh[0];
		license.Click += eh[1];
		reviewbutton.Click += eh[3];
	}

}//End of class
}//End of namespace
