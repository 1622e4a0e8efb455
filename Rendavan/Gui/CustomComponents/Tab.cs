using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// Tab
	//
	////////////////////////////////////////////////////////////
	
	public class Tab : Panel {
		public Tab() {
			logger.Fine("Creating Pick List Tab");
			InitializeComponent();
			AdjustComponent();
		}
		
		/// <summary>
		/// With SeverityType.NONE the select-all checkbox is never added. severitytype must be set
		/// before InitializeComponent, which reads it.
		/// </summary>
		public Tab(Telrevex.XmlPackageProcessor.SeverityType type) {
			logger.Fine("Creating Pick List Tab");
			severitytype = type;
			InitializeComponent();
			AdjustComponent();
		}

		////////////////////////////////////////////////////////////
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			selectdeselect = new SUCheckBox();
			expandcollapse = new NavigationItem();
			updatespanel = new Panel();
			
			SuspendLayout();
			// 
			// selectdeselect
			// 
			selectdeselect.Location = new System.Drawing.Point(10, 2);
			selectdeselect.Name = "selectdeselect";
			selectdeselect.TabIndex = 0;
			selectdeselect.Text = "Select all";
			// 
			// expandcollapse
			// 
			expandcollapse.Location = new System.Drawing.Point(118, 2);
			expandcollapse.Name = "expandcollapse";
			expandcollapse.Text = "Expand All";
			expandcollapse.Size = new System.Drawing.Size(100, 26);
			expandcollapse.TabIndex = 1;
			// 
			// updatespanel
			// 
			updatespanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			updatespanel.AutoScroll = true;
			updatespanel.AutoScrollMargin = new System.Drawing.Size(5, 5);
			updatespanel.AutoScrollMinSize = new System.Drawing.Size(5, 5);
			updatespanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			updatespanel.Location = new System.Drawing.Point(10, 30);
			updatespanel.Name = "updatespanel";
			updatespanel.Size = new System.Drawing.Size(400, 160);
			updatespanel.TabIndex = 3;
			updatespanel.Tag = "MyPanel";
			// 
			// Tab
			// 
			if (severitytype != Telrevex.XmlPackageProcessor.SeverityType.NONE)
				Controls.Add(selectdeselect);
				
			Controls.Add(expandcollapse);
			Controls.Add(updatespanel);
			
			Name = "Tab";
			Size = new System.Drawing.Size(430, 200);
			
			ResumeLayout(false);
		}


		#region [....] properties

		public int UpdateCount {
			get { return updatelist.Count; }
		}

		/// <summary>
		/// Counts updatespanel.Controls, so every control there must be an UpdatePanel or the cast
		/// throws.
		/// </summary>
		public int UpdatesCheckedCount {
			get { 
				int count = 0;
				foreach (UpdatePanel up in updatespanel.Controls) {
					if (up.Checked)
						count++;
				}
				return count; 
			}
		}

		/// <summary>
		/// Gives the same sum as DownloadSize as long as updatespanel.Controls and updatelist hold
		/// the same panels.
		/// </summary>
		public long UpdatesSize {
			get {
				long size = 0;
				foreach (UpdatePanel up in updatespanel.Controls) {
					if (up.Checked)
						size += up.Update.DownloadSize;
				}
				return size;
			}
		}

		public string TabName {
			get {
				// Looks up tabname with the valid count as a string, e.g. "3", as the second
				// argument.
				return ResourceManager.GetString (tabname, ValidUpdatesCount + "");
			}
			set { tabname = value; }
		}

		public int ValidUpdatesCount {
			get {
				int validCount = 0;
				foreach (UpdatePanel up in updatespanel.Controls) {
					if (up.ValidUpdate)
						validCount++;
				}

				return validCount;
			}
		}

		public UpdateDetails[] UpdateDetails {
			get {
				// The array length equals ValidUpdatesCount, so it holds exactly the valid panels,
				// in control order.
				UpdateDetails[] ud = new UpdateDetails[ValidUpdatesCount];
				int udi = 0;
				foreach (UpdatePanel up in updatespanel.Controls) {
					if (up.ValidUpdate)
						ud[udi++] = up.UpdateDetails;
				}
				return ud;
			}
		}

		public long DiskSpaceNeeded {
			get { 
				long sum = 0;
				foreach (UpdatePanel up in updatelist) {
					if (up.Checked)
						sum += up.Update.DiskSpaceNeeded;
				}
				return sum;
			}
		}

		public long DownloadSize {
			get {
				long sum = 0;
				foreach (UpdatePanel up in updatelist) {
					if (up.Checked)
						sum += up.Update.DownloadSize;
				}
				return sum;
			}
		}

		public ArrayList UpdatesList {
			get { return updatelist; }
		}

		public bool isUncheckAll {
			// True only while SelectDeselectAll is clearing every box.
			get { return inUncheckAll; }
		}
		
		#endregion
		
		#region [....] support

		// Sets up tab according to current options and NLS.
		void AdjustComponent() {
			// Creates updatelist and updatehash, so AddUpdate must not run before the constructor
			// finishes.
			logger.Fine("Adjusting Tab");
			// Adjust NLS values
			SetNLSTexts();
			
			// Adjust images.
			expandcollapse.SelectedImage = NavigationItem.ItemImage.EXPAND;

			BackColor = SystemColors.Window;
			updatespanel.BackColor = SystemColors.Window;
			
			// Sizing uses Width and Height. At 430x200 with a 24 px checkbox, the updates panel is
			// 420x166 at (5, 29).
			ArrangeItems();
			expandcollapse.Click += new EventHandler(ExpandCollapseAll);
			selectdeselect.Click += new EventHandler(SelectDeselectAll);

			// Both stay disabled until AddUpdate adds a panel.
			expandcollapse.Enabled = false;
			selectdeselect.Enabled = false;

			updatelist = new ArrayList();
			updatehash = new Hashtable();
			
			// Not that we will need it, but here's the event.
			updatespanel.SizeChanged += new EventHandler(PanelSizeChanged);
			
		}

		// Calls update panels to adjust when this component's size changes.
		void PanelSizeChanged(object sender, EventArgs args) {
			foreach (UpdatePanel up in updatelist)
				up.ArrangeItems();
		}

		void SetNLSTexts() {
			logger.Fine("Adjusting Tab NLS Strings");
			expandcollapse.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
			selectdeselect.Text = ResourceManager.GetString("SELECT_ALL_TEXT");
		}

		void ArrangeItems() {
			// Adjust the selectdeselect checkbox's size to it's text.
			selectdeselect.Size = Tools.GetLineSize(selectdeselect);
			
			// Adjust the expand all button to it's text.
			expandcollapse.Size = Tools.GetLineSize(expandcollapse);
			System.Drawing.Size ss1 = 
				Tools.GetLineSize(ResourceManager.GetString("EXPAND_ALL_TEXT"), 
					expandcollapse.Font);
			System.Drawing.Size ss2 = 
				Tools.GetLineSize(ResourceManager.GetString("COLLAPSE_ALL_TEXT"), 
					expandcollapse.Font);
			
			// ExpandCollapseAll swaps the two captions, so the button must fit the longer one.
			// E.g. 80 px for expand and 95 px for collapse widens it by 15.
			if (ss1.Width < ss2.Width)
				expandcollapse.Size = 
					new System.Drawing.Size(expandcollapse.Width + ss2.Width - ss1.Width, 
						expandcollapse.Height);

			// Move the right-aligned components.
			if (severitytype != Telrevex.XmlPackageProcessor.SeverityType.NONE)
				expandcollapse.Location = 
					new System.Drawing.Point(15 + selectdeselect.Width, 2); 
			else
				expandcollapse.Location = selectdeselect.Location;

			// Adjust the update panel's size.
			updatespanel.Location = new System.Drawing.Point(5, selectdeselect.Height + 5);
			updatespanel.Size = new System.Drawing.Size(Width - 10, 
				Height - 10 - selectdeselect.Height);
		}

		void SetTabOrder() {
			// Reverse tab order: with 3 panels, the first added gets TabIndex 2 and the last gets
			// 0.
			int lastused = updatelist.Count;
			int i = 1;
			foreach (UpdatePanel up in updatelist) {
				up.TabIndex = lastused - i++;
			}
		}

		/// <summary>
		/// Removes the panel from the view and the list before CheckUpdate recounts, so it is not
		/// counted. The critical-pending counter never drops below 0.
		/// </summary>
		public void HideUpdate(UpdatePanel upp) {
			if (upp != null) {
				updatespanel.Controls.Remove(upp);
				updatelist.Remove(upp);
				upp.Checked = false;
				CheckUpdate(this, EventArgs.Empty);
				if (updatelist.Count == 0) {
					selectdeselect.Enabled = false;
					expandcollapse.Enabled = false;
				}
				
				if (upp.Update.Package != null &&
					upp.Update.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.CRITICAL) {
						env.NumberOfCriticalPending--;
						if (env.NumberOfCriticalPending < 0)
							env.NumberOfCriticalPending = 0;
				}
			}
		}

		/// <summary>
		/// Select-all is checked when every panel is either checked or not a valid update. With no
		/// panels, 0 == 0 checks it.
		/// </summary>
		public void CheckUpdate(object sender, EventArgs args) {
			int count = 0;
			foreach (UpdatePanel up in updatespanel.Controls) {
				if (up.Checked || !up.ValidUpdate)
					count++;
			}
			
			if (count == updatelist.Count)
				selectdeselect.Checked = true;
			else
				selectdeselect.Checked = false;
		}

		public void SetDiskHandler(EventHandler  eh) {
			diskCheckHandler = eh;
		}

		public void SetCheckAllHandler(EventHandler eh) {
			selectdeselect.Click += eh;
		}

		public void SetCoreqCheckHandler (EventHandler eh) {
			coreqCheckHandler = eh;
		}
		
		public void SetDeferHandler(EventHandler eh) {
			deferHandler = eh;
		}

		public void SetHideCheckHandler(EventHandler eh) {
			hideCheckHandler = eh;
		}
		
		/// <summary>
		/// eh needs at least six entries. Call this before AddUpdate: each panel wraps the handlers
		/// current when it is created, so later changes don't reach existing panels.
		/// </summary>
		public void SetActions(EventHandler [] eh) {
			detailshandler = eh[0];
			licensehandler = eh[1];
			hidehandler = eh[2];
			urlhandler = eh[4];
			coreqhandler = eh[5];
		}
		#endregion

		// The rest of the functions are invoked via actions
		#region [....] actions and handlers

		// Adds an update to this tab. First creates an UpdatePanel with the Update
		// and initializes it.
		public void AddUpdate(Update ud) {
			UpdatePanel up = new UpdatePanel(new UpdateDetails(ud));
			InitUpdatePanel(up);
			// Only PICK_LIST and DEFERRED updates go into updatehash. A repeated Id makes
			// Hashtable.Add throw.
			if (ud.Status.Equals(Rendavan.Beans.UpdateStatus.PICK_LIST) || 
				ud.Status.Equals(Rendavan.Beans.UpdateStatus.DEFERRED))
				updatehash.Add(ud.Id, up);

			SetTabOrder();
			expandcollapse.Enabled = true;
			
			if (up.ValidUpdate)
				selectdeselect.Enabled = true;
			// Package must not be null here. Critical updates start checked.
			if (ud.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.CRITICAL)
				up.Checked = true;
		}

		public void AddUpdate(UpdateDetails ud) {
			UpdatePanel up = new UpdatePanel(ud);
			InitUpdatePanel(up);
			// Every update goes into updatehash, so a repeated Id throws.
			updatehash.Add(ud.Update.Id, up);

			SetTabOrder();
			expandcollapse.Enabled = true;
			selectdeselect.Enabled = true;
			
			if (ud.Type.Equals(Rendavan.Gui.CustomComponents.UpdateDetails.ReviewType.REVIEW))
				up.Checked = true;
			else if (ud.Type.Equals(Rendavan.Gui.CustomComponents.UpdateDetails.ReviewType.TODEFER))
				up.UpdateDeferStatus=DeferStatus.CHECKED;
			
			up.Expanded = ud.Expanded;
			// Refreshes the expand-all caption after the panel takes its saved Expanded state.
			ExpandCollapseUpdate(this, EventArgs.Empty);
		}

		// Expands or collapses all updates.
		void ExpandCollapseAll(object sender, EventArgs args) {
			if (expandedall) {
				foreach (UpdatePanel up in updatelist)
						up.Expanded = false;
				expandcollapse.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
				expandcollapse.SelectedImage = NavigationItem.ItemImage.EXPAND;
				expandedall = false;
			}
			else {
				foreach (UpdatePanel up in updatelist)
					up.Expanded = true;
				expandcollapse.Text = ResourceManager.GetString("COLLAPSE_ALL_TEXT");
				expandcollapse.SelectedImage = NavigationItem.ItemImage.COLLAPSE;
				expandedall = true;
			}
			// Hack to get it to forward the focus and not the kludgy way we were
			// doing it before.
			expandcollapse.Focus();
		}

		// Method to select all from the select all button for this tab.
		void SelectDeselectAll(object sender, System.EventArgs args) {
			// Click fires after the checkbox has toggled, so this is already the new state.
			bool check = selectdeselect.Checked;

			// Set state before updating all the updates because 
			// CheckUpdate events are being sent during the foreach
			inUncheckAll = !check;

			try {
				foreach (UpdatePanel up in updatelist) {
					if (check && !up.Checked) {
						// call this method to avoid bubbling upt to the all
						// checkbox
						up.UpdateCheckState = CheckState.Checked;
					}
					else if(!check && up.Checked) {
						// call this method to avoid bubbling upt to the all
						// checkbox
						up.UpdateCheckState = CheckState.Unchecked;
					}
				} 
			}
			finally {
				// Reset in finally so the flag clears even if a panel's handler throws.
				inUncheckAll = false;

				// Hack to get it to forward the focus instead of the kludgy
				// way we were doing it before.
				selectdeselect.Focus();
			}
		}
			     
		// sees how many are expanded.  Change the Text of the 
		// expandcollapsebutton and the expandedall fields appropriately.
		void ExpandCollapseUpdate(object sender, EventArgs args) {
			int count = 0;
			foreach (UpdatePanel up in updatespanel.Controls)
				if (up.Expanded)
					count++;

			// The collapse caption appears once every panel is expanded. The expand caption
			// returns only when none are expanded, so mixed states keep the current caption.
			if (count == updatelist.Count) {
				expandcollapse.Text = 
					ResourceManager.GetString("COLLAPSE_ALL_TEXT");
				expandcollapse.SelectedImage = NavigationItem.ItemImage.COLLAPSE;
				expandedall = true;
			}
			else if(count == 0 && expandedall) {
				expandcollapse.Text = 
					ResourceManager.GetString("EXPAND_ALL_TEXT");
				expandcollapse.SelectedImage = NavigationItem.ItemImage.EXPAND;
				expandedall = false;
			}
		}
		
		// Removes the referenced update panel from the Tab.
		void HideUpdate(object sender, EventArgs args) {
			// sender must be a link label two levels inside an UpdatePanel.
			UpdatePanel up = ((UpdatePanel) (((SULinkLabel) sender).Parent.Parent));
			HideUpdate (up);
		}

		void InitUpdatePanel(UpdatePanel u) {
			// Docked to the top so the panels stack and stretch to the width of updatespanel.
			u.Dock = DockStyle.Top;
			u.SetExpandUpdateAction(new EventHandler(ExpandCollapseUpdate));
			u.SetDetailsAction(new EventHandler(detailshandler));
			u.SetCheckUpdateAction(new EventHandler[]{coreqCheckHandler, 
				new EventHandler(CheckUpdate), diskCheckHandler});
			u.SetHideAction(new EventHandler[]{hidehandler, 
								   new EventHandler(HideUpdate), hideCheckHandler, coreqhandler});
			u.SetDeferAction(new EventHandler[]{deferHandler});
			u.SetLicenseAction(new EventHandler(licensehandler));
			u.SetUrlAction(new EventHandler(urlhandler));

			// Add the update panel to the tab.
			updatespanel.Controls.Add(u);

			// Add it to the list so we can reference it later.
			updatelist.Add(u);
		}
		#endregion

		#region [....] members
		SUCheckBox selectdeselect;
		NavigationItem expandcollapse;
		Panel updatespanel;
		Telrevex.XmlPackageProcessor.SeverityType severitytype;

		// Hold all the updates in the tab.
		ArrayList updatelist;
		Hashtable updatehash;

		RendavanLogger logger = RendavanLogger.Instance;
		EnvironmentManager env = EnvironmentManager.Instance;
		String tabname = string.Empty;

		private bool expandedall = false;
		private bool inUncheckAll = false;

		// Event handlers so we can assign different funcitonality to the
		// same panels.
		EventHandler
			diskCheckHandler,
			coreqCheckHandler,
			deferHandler,
			detailshandler,
			licensehandler,
			urlhandler,
			hidehandler,
			coreqhandler,
			hideCheckHandler;

		
		#endregion
	}
}
