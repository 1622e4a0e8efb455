/*
 * Shows a list of updates split by severity into critical, recommended, optional and extra tabs,
 * keeps a running count and size of the checked updates, and keeps the check and defer states of
 * co-requisite updates in step. Either constructor stores its input, builds the controls, routes
 * the tabs' disk, hide, co-requisite, check-all and defer callbacks back into this panel, and then
 * fills the tabs through SetUpdates. Co-requisite handling walks Detector.CoreqUpdates through
 * FindParentPanel and Detector.ChildUpdates through FindChildPanel, and finds panels only on the
 * first three tabs. When the extras tab is shown and has updates, a promo strip appears above the
 * tabs and the extras are rendered by HtmlBuilder from per-language lookup tables. SetActions must
 * be called to attach Next, Cancel and the empty-list handler that HideCheck invokes.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gui.FlowScreens
{
	public class PickList : Panel, FocusScreen
	{
		/// <summary>
		/// NORMAL declines hidden packages in the Update[] constructor, skips declined or deferred
		/// updates that are not specified, and allows the extras tab when the Extras setting is
		/// "YES"; DEFER does none of these.
		/// </summary>
		public enum PickListMode
		{
			NORMAL,
			DEFER,
		}

		private RendavanLogger logger = RendavanLogger.Instance;

		private System.Windows.Forms.TabPage criticaltab;
		private System.Windows.Forms.TabPage recommendedtab;
		private System.Windows.Forms.TabPage optionaltab;
		private System.Windows.Forms.TabPage extratab;
		private System.Windows.Forms.Panel extrasTabPanel;

		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.PictureBox pictureBox1;

		private	Tab tab1;
		private	Tab tab2;
		private	Tab tab3;
		private	Tab tab4;

		private	SULabel heading;
		private	SULabel disksize;
		private	SUButton next;
		private	SUButton cancel;

		/// <summary>
		/// This variable contains the tabs created.
		/// </summary>
		private   SUTabControl tabcontrol;
		private	SUReadOnlyRichTextBox richTextBox1;
		
		/// <summary>
		/// Only the constructor that matches the input type sets one of these two arrays; the other
		/// stays null.
		/// </summary>
		private		Update[]			updatearray;
		private		UpdateDetails[]		updatedetails;	 
		private		PickListMode		mode;
		/// <summary>
		/// Set from the third handler passed to SetActions and invoked by HideCheck once all four
		/// tabs are empty.
		/// </summary>
		private		EventHandler		emptypicklist;
		/// <summary>
		/// Set by SetUpdates when the extras tab has updates; ArrangeItems then lays out the
		/// picture and promo text under the heading.
		/// </summary>
		private			bool				displayExtrasPromoText;

		/// <summary>
		/// Rebuilt on every read of AllUpdatePanels, so it holds only the latest snapshot.
		/// </summary>
		private ArrayList _updatePanels;

		/// <summary>
		/// Filled by CanUncheckUpdate during a tab's uncheck-all: the parents that were checked
		/// again, and the checked children on other tabs that blocked them. OnCheckAllUpdates
		/// reports both lists and clears them.
		/// </summary>
		ArrayList CannotUncheckUpdates      = new ArrayList();
		ArrayList CannotUncheckUpdatesChilds = new ArrayList();
		/// <summary>
		/// True only while the UpdateDetails constructor fills the tabs; in NORMAL mode it makes
		/// UpdateCoreqUpdateDeferStatus return at once.
		/// </summary>
		bool IsReviewUpdates                 = false;

		private EventHandler showurl;

		/// <summary>
		/// Per-package lookup tables for URL, image file, summary and title, keyed by upper-cased
		/// language id; FillTable rebuilds them for each extra update.
		/// </summary>
		private Hashtable urlTb;
		private Hashtable imgTb;
		private Hashtable smTb;
		private Hashtable ttTb;

		#region Constructors
        
		/**
		 *	Constructor for PickList.
		 *	@param ud		Updates to be displayed.
		 *	@param eh		Handlers for the Back and Next buttons.
		 *	@param m		Mode for this screen.
		 */
        public PickList( Update[] ud, EventHandler[] eh, PickListMode m ) : base()
		{
			updatearray       = ud;
			mode              = m;
			displayExtrasPromoText = false;

			// InitializeComponent must run first, because AdjustComponent sets texts on the
			// controls it creates and registers the tab callbacks.
			InitializeComponent();
			AdjustComponent();

			ArrayList handlers = new ArrayList(eh);
			// The tabs receive the caller's handlers with RemoveCoreqs added at the end.
			handlers.Add(new EventHandler(RemoveCoreqs));

			// The caller's array must hold at least five handlers for this index.
			this.showurl      = eh[4];
			SetUpdateActions(handlers.ToArray(typeof(EventHandler)) as EventHandler[]);

			// In NORMAL mode hidden packages are marked DECLINED, so their updates leave the list
			// as well as being skipped by SetUpdates.
			if (updatearray != null) {
				foreach(Update u in updatearray) {					
					if( mode == PickListMode.NORMAL && u.Package.Hide ) {
						u.Status = UpdateStatus.DECLINED;
					}
				}
			}
			
			SetUpdates(false);
        }
        

		/**
		 *	Constructor for PickList.
		 *	@param ud		UpdateDetails to be displayed.
		 *	@param eh		Handlers for the Back and Next buttons.
		 *	@param m		Mode for this screen.
		 */
        public PickList( UpdateDetails[] ud, EventHandler[] eh, PickListMode m ) : base()
		{
			updatedetails     = ud;
			mode              = m;
			displayExtrasPromoText = false;

			InitializeComponent();
			AdjustComponent();

			ArrayList handlers = new ArrayList(eh);
			handlers.Add(new EventHandler(RemoveCoreqs));

			SetUpdateActions(handlers.ToArray(typeof(EventHandler)) as EventHandler[]);
			// The flag brackets only this population step, so any defer-status propagation reached
			// while filling the tabs is skipped in NORMAL mode.
			IsReviewUpdates = true;
			SetUpdates(true);
			IsReviewUpdates = false;
        }
                
		#endregion

		/// <summary>
		/// The extras tab page is added to the tab control only in NORMAL mode with the Extras
		/// setting "YES". The picture box and promo text are created here but added to the panel
		/// later by SetUpdates. Layout stays suspended until every child is configured.
		/// </summary>
		private void InitializeComponent() {

			this.disksize = new SULabel();
			this.criticaltab = new System.Windows.Forms.TabPage();
			this.tab1 = new Tab();
			this.recommendedtab = new System.Windows.Forms.TabPage();
			this.tab2 = new Tab();
			this.tab3 = new Tab();
			this.tab4 = new Tab(SeverityType.Extra);
			this.optionaltab = new System.Windows.Forms.TabPage();
			this.extratab = new System.Windows.Forms.TabPage();
			this.extrasTabPanel = new System.Windows.Forms.Panel();
			this.cancel = new SUButton();
			this.tabcontrol = new SUTabControl();
			this.next = new SUButton();
			this.heading = new SULabel();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.pictureBox1       = new PictureBox();
			this.richTextBox1 = new SUReadOnlyRichTextBox();
			this.criticaltab.SuspendLayout();
			this.recommendedtab.SuspendLayout();
			this.optionaltab.SuspendLayout();
			this.extratab.SuspendLayout();
			this.tabcontrol.SuspendLayout();
			this.SuspendLayout();

			//
			// disksize
			//
			disksize.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			disksize.AutoSize = true;
			disksize.Location = new System.Drawing.Point(21, 374);
			disksize.Name = "disksize";
			disksize.Size = new System.Drawing.Size(174, 17);
			disksize.TabIndex = 2;
			disksize.Text = "Total selected: 0 updates, 0 Bytes";

			//
			// criticaltab
			//
			this.criticaltab.Controls.Add(this.tab1);
			this.criticaltab.Location = new System.Drawing.Point(4, 22);
			this.criticaltab.Name = "criticaltab";
			this.criticaltab.Size = new System.Drawing.Size(467, 262);
			this.criticaltab.TabIndex = 0;
			this.criticaltab.Text = "Critical Updates (0)";
			
			//
			// tab 1
			//
			this.tab1.BackColor = System.Drawing.SystemColors.Window;
			this.tab1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tab1.Location = new System.Drawing.Point(0, 0);
			this.tab1.Name = "tab1";
			this.tab1.Size = new System.Drawing.Size(467, 262);
			this.tab1.TabIndex = 0;
			this.tab1.TabName = "?????";

			//
			// recommendedtab
			//
			this.recommendedtab.Controls.Add(this.tab2);
			this.recommendedtab.Location = new System.Drawing.Point(4, 22);
			this.recommendedtab.Name = "recommendedtab";
			this.recommendedtab.Size = new System.Drawing.Size(467, 300);
			this.recommendedtab.TabIndex = 1;
			this.recommendedtab.Text = "Recommended Updates (0)";
			
			//
			// tab 2
			//
			this.tab2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tab2.Location = new System.Drawing.Point(0, 0);
			this.tab2.Name = "tab2";
			this.tab2.Size = new System.Drawing.Size(467, 300);
			this.tab2.TabIndex = 0;
			this.tab2.TabName = "?????";

			//
			// optionaltab
			//
			this.optionaltab.Controls.Add(this.tab3);
			this.optionaltab.Location = new System.Drawing.Point(4, 22);
			this.optionaltab.Name = "optionaltab";
			this.optionaltab.Size = new System.Drawing.Size(467, 300);
			this.optionaltab.TabIndex = 2;
			this.optionaltab.Text = "Optional Updates (0)";
			
			//
			// tab 3
			//
			this.tab3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tab3.Location = new System.Drawing.Point(0, 0);
			this.tab3.Name = "tab3";
			this.tab3.Size = new System.Drawing.Size(467, 300);
			this.tab3.TabIndex = 0;
			this.tab3.TabName = "?????";
			
			//
			// extratab
			//
			this.extratab.Controls.Add(this.extrasTabPanel);
			this.extratab.Location = new System.Drawing.Point(4, 22);
			this.extratab.Name = "extratab";
			this.extratab.Size = new System.Drawing.Size(597, 266);
			this.extratab.TabIndex = 3;
			this.extratab.Text = "Extra Updates (0)";
			
			//
			// tab 4
			//
			this.tab4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tab4.Location = new System.Drawing.Point(0, 0);
			this.tab4.Name = "tab4";
			this.tab4.Size = new System.Drawing.Size(467, 300);
			this.tab4.TabIndex = 0;
			this.tab4.TabName = "?????";
			this.extrasTabPanel.AutoScroll  = true;
			// 
			// cancel
			// 
			this.cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.cancel.Location = new System.Drawing.Point( 415, 369 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";

			//
			// imageList1
			//
			this.imageList1.ColorDepth =System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(24, 14);
			Bitmap image = new Bitmap( ResourceManager.ExtraPadded );
			this.imageList1.Images.Add(image);
			this.imageList1.TransparentColor = Color.White;
			//
			// tabcontrol
			//
			this.tabcontrol.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tabcontrol.Controls.Add(this.criticaltab);
			this.tabcontrol.Controls.Add(this.recommendedtab);
			this.tabcontrol.Controls.Add(this.optionaltab);
			if( (this.mode == PickListMode.NORMAL) && 
				(EnvironmentManager.Instance.Extras == "YES") )
				this.tabcontrol.Controls.Add(this.extratab);
			this.tabcontrol.HotTrack = true;
			this.tabcontrol.Location = new System.Drawing.Point(15, 72);
			this.tabcontrol.Multiline = false;
			this.tabcontrol.ImageList = this.imageList1;
			this.tabcontrol.Name = "tabcontrol";
			this.tabcontrol.SelectedIndex = 0;
			this.tabcontrol.Size = new System.Drawing.Size(475, 288);
			this.tabcontrol.TabIndex = 3;
			this.pictureBox1.Image = new Bitmap( ResourceManager.Extra );
			this.pictureBox1.Location = new System.Drawing.Point( 22, 40 );
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size( 24, 12 );
			this.pictureBox1.TabIndex = 8;
			// 
			// next
			// 
			this.next.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.next.Location = new System.Drawing.Point( 334, 369 );
			this.next.Name = "next";
			this.next.TabIndex = 4;
			this.next.Text = "Next >";
			// 
			// heading
			// 
			this.heading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.heading.Location = new System.Drawing.Point( 21, 40 );
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size( 463, 17 );
			this.heading.TabIndex = 7;
			this.heading.Text = "Select the Updates to install and then click Next to review your choices.";
			
			this.richTextBox1.BorderStyle   = System.Windows.Forms.BorderStyle.None;
			this.richTextBox1.Cursor        = System.Windows.Forms.Cursors.Default;
			this.richTextBox1.Font          = SystemInformation.MenuFont;
			this.richTextBox1.ForeColor     = System.Drawing.SystemColors.MenuText;
			this.richTextBox1.Location      = new System.Drawing.Point( 50, 40 );
			this.richTextBox1.Name          = "richTextBox1";
			this.richTextBox1.Size          = new System.Drawing.Size( 434, 17 );
			this.richTextBox1.TabIndex      = 9;
			this.richTextBox1.Text          = "Extras";
			
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.heading);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.next);
			this.Controls.Add(this.disksize);
			this.Controls.Add(this.tabcontrol);
			this.Name = "PickList";
			this.Size = new System.Drawing.Size(505, 404);
			this.criticaltab.ResumeLayout(false);
			this.recommendedtab.ResumeLayout(false);
			this.optionaltab.ResumeLayout(false);
			this.extratab.ResumeLayout(false);
			this.tabcontrol.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#region Properties
		/// <summary>
		/// Holds only panels from the first three tabs, so co-requisite lookups never match an
		/// extra update. Each read builds a new list.
		/// </summary>
		private ArrayList AllUpdatePanels
		{
			get {
				_updatePanels = new ArrayList();
				_updatePanels.AddRange( this.tab1.UpdatesList );
				_updatePanels.AddRange( this.tab2.UpdatesList );
				_updatePanels.AddRange( this.tab3.UpdatesList );
				return _updatePanels;
			}
		}

		public UpdateDetails[] CriticalDetails {
			get { return tab1.UpdateDetails; }
		}

		public UpdateDetails[] RecommendedDetails {
			get { return tab2.UpdateDetails; }
		}

		public UpdateDetails[] OptionalDetails {
			get { return tab3.UpdateDetails; }
		}

		public UpdateDetails[] ExtraDetails {
			get { return tab4.UpdateDetails; }
		}

		/// <summary>
		/// Disk Space that needs to be allocated for the updates.
		/// Will be useful for size checking.
		/// </summary>
		public long DiskSpaceNeeded {
			// Sums the first three tabs only; extra updates add nothing to the disk space or
			// download size.
			get { return tab1.DiskSpaceNeeded + tab2.DiskSpaceNeeded + tab3.DiskSpaceNeeded; }
		}
		
		/// <summary>
		/// Space needed on disk to download and process updates.
		/// </summary>
		public long DownloadSize {
			get { return tab1.DownloadSize + tab2.DownloadSize + tab3.DownloadSize; }
		}

		public PickListMode Mode {
			get { return mode; }
		}

		#endregion

		#region Helper Rutines
		/// <summary>
		/// Next starts disabled and is enabled by DiskCheck or SetUpdates once something is
		/// checked. The same five callbacks go to tabs one to three; tab4 gets none of them.
		/// </summary>
		private void AdjustComponent() { 
			
			this.SetNLSTexts();
			
			this.next.Enabled = false;

			tab1.SetDiskHandler( new EventHandler(this.DiskCheck) );
			tab2.SetDiskHandler( new EventHandler(this.DiskCheck) );
			tab3.SetDiskHandler( new EventHandler(this.DiskCheck) );
			
			tab1.SetHideCheckHandler( new EventHandler(this.HideCheck) );
			tab2.SetHideCheckHandler( new EventHandler(this.HideCheck) );
			tab3.SetHideCheckHandler( new EventHandler(this.HideCheck) );

			tab1.SetCoreqCheckHandler( new EventHandler(this.CoreqUpdatesCheck) );
			tab2.SetCoreqCheckHandler( new EventHandler(this.CoreqUpdatesCheck) );
			tab3.SetCoreqCheckHandler( new EventHandler(this.CoreqUpdatesCheck) );

			tab1.SetCheckAllHandler( new EventHandler(OnCheckAllUpdates) );
			tab2.SetCheckAllHandler( new EventHandler(OnCheckAllUpdates) );
			tab3.SetCheckAllHandler( new EventHandler(OnCheckAllUpdates) );

			tab1.SetDeferHandler( new EventHandler(OnDeferUpdate) );
			tab2.SetDeferHandler( new EventHandler(OnDeferUpdate) );
			tab3.SetDeferHandler( new EventHandler(OnDeferUpdate) );

			//Set the right size for next and cancel buttons
			this.next.Size = Tools.GetLineSize(this.next);
			this.cancel.Size = Tools.GetLineSize(this.cancel);

			
			// Every resize relays the panel through ArrangeItems, which also regenerates the
			// extras HTML.
			this.Resize += new EventHandler(this.PickList_Resize);
		}

		private void SetNLSTexts() { 
			//Pick List Heading 
			if( mode == PickListMode.NORMAL )
				heading.Text  = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");
			else
				heading.Text  = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");

			// Builds the promo line as bold title text followed by regular advertisement text in
			// one rich text box.
			String tString          = ResourceManager.GetString("EXTRAS_TEXT");
			String aString          = ResourceManager.GetString("EXTRAS_AD");
			int tLength             = tString.Length;
			int tStart              = 0;

			richTextBox1.Text       = tString;
			// Selecting the title range makes the bold font apply only to it; Select(0,0) then
			// clears the selection.
			richTextBox1.Select(tStart,tLength);
			richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Bold);
			richTextBox1.Select(0,0);

			tLength                 = aString.Length;
			// The ad starts where the current text ends; for a title of 6 characters the ad is
			// selected from index 6 for its own length.
			tStart                  = richTextBox1.Text.Length;
			richTextBox1.AppendText(aString); // adding the "ad" text
			richTextBox1.Select(tStart,tLength);
			richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Regular);
			richTextBox1.Select(0,0);

			//Pick List Tab Titles
			tab1.TabName          = "CRITICAL_TAB_TEXT";
			tab2.TabName          = "RECOMMENDED_TAB_TEXT";
			tab3.TabName          = "OPTIONAL_TAB_TEXT";
			tab4.TabName          = "EXTRA_TAB_TEXT";

			//Options Pane labels
			next.Text            = ResourceManager.GetString("NEXT_TEXT");
			cancel.Text          = ResourceManager.GetString("CANCEL_TEXT");

			//Pick List Disk Utilization
			disksize.Text         = ResourceManager.GetString("SELECTED_UPDATES_TEXT", "0", Tools.GetByteSize(0L));
		}

		/// <summary>
		/// Lays the controls out from top to bottom: the heading, the optional promo row, the tab
		/// control filling the middle, and the size label and buttons along the bottom. gap tracks
		/// the next free y position by adding what Tools.ArrangeItem returns.
		/// </summary>
		private void ArrangeItems() { 
			int gap          = 15;
			this.heading.Width= this.Width - 41;
			if(displayExtrasPromoText)
			{
				gap           += Tools.ArrangeItem(this.heading, gap, 0);
				pictureBox1.Location=new Point(pictureBox1.Location.X,gap);
				// The promo text sits 5 pixels right of the picture and 1 pixel higher so that the
				// two line up.
				richTextBox1.Location=new Point(pictureBox1.Location.X+pictureBox1.Width+5,pictureBox1.Location.Y-1);
				this.AdjustExtrasPromoTextSize();
				gap +=richTextBox1.Height+2;
			}
			else
			{
				gap              += Tools.ArrangeItem(this.heading, gap, 5);
			}

			this.tabcontrol.Location = new System.Drawing.Point( 15, gap );
			// The tab control gets the height left after the top gap, a 30-pixel margin and the
			// button row.
			this.tabcontrol.Size     = new System.Drawing.Size( this.Width - 30, this.Height - gap - 30 - this.next.Height );

			// With a panel 505 wide and buttons 75 wide, Next goes to x = 505 - 75 - 75 - 30 = 325
			// and Cancel to 325 + 75 + 10 = 410.
			int wid     = this.Width - this.cancel.Width - this.next.Width - 30;

			gap        = this.Height - this.cancel.Height - 20;
			this.disksize.Location = new System.Drawing.Point( 21, gap);
			this.next.Location     = new System.Drawing.Point( wid, gap);
			this.cancel.Location   = new System.Drawing.Point( wid + this.next.Width + 10, gap );
			
			// The extras page is sized only once it belongs to a tab control with a positive size;
			// its HTML is then rebuilt at the new width on each pass.
			if(this.extratab != null && this.extratab.Parent != null)
			{
				if(this.extratab.Parent.Size.Width > 0)
				{
					if(this.extratab.Parent.Size.Height > 0)
					{
						this.extratab.Size      = new Size(this.extratab.Parent.Size.Width - 10, this.extratab.Parent.Size.Height - 30);
						this.extrasTabPanel.Location= new Point(0,0);
						this.extrasTabPanel.Size    = this.extratab.Size;
						this.GenerateHtml(this.extratab.Size.Width);
					}
				}
			}
		}

		/// <summary>
		/// The promo text gets the heading's width minus the picture and its 5-pixel gap, and its
		/// height comes from Tools.ArrangeItem.
		/// </summary>
		private void AdjustExtrasPromoTextSize()
		{     
			richTextBox1.Width = this.Width- 41 - (pictureBox1.Width+5);
			Tools.ArrangeItem(richTextBox1, richTextBox1.Location.Y, 5);
		}

		private void PickList_Resize(object sender, EventArgs e) {
			this.ArrangeItems();
        }
		#endregion

		#region Public rutines
		#region FocusScreen methods
		/// <summary>
		/// Selects the first tab that has valid updates, checked in critical, recommended,
		/// optional, extra order. Next gets focus only for critical updates; every other case
		/// focuses Cancel.
		/// </summary>
		public void SetFocusScreen() { 
			if( tab1.ValidUpdatesCount > 0 ) {
				this.tabcontrol.SelectedIndex = 0;
				this.next.Focus();
			}
			else if( tab2.ValidUpdatesCount > 0 ) {
				this.tabcontrol.SelectedIndex = 1;
				this.cancel.Focus();
			}
			else if( tab3.ValidUpdatesCount > 0 ) {
				this.tabcontrol.SelectedIndex = 2;
				this.cancel.Focus();
			}
			else if( tab4.ValidUpdatesCount > 0 ) {
				this.tabcontrol.SelectedIndex = 3;
				this.cancel.Focus();					
			}
		}
		#endregion

		#region Action Assignment
		/**
		 *	Sets the Click Action for Back and Next buttons.
		 *	@param eh		Event Handlers for buttons.
		 */
		public void SetActions( EventHandler[] eh ) {
			// The handlers are attached with +=, so each call adds another copy to the buttons.
			this.next.Click += eh[0];
			this.cancel.Click += eh[1];
			emptypicklist   = eh[2];
		}
		#endregion
		#endregion

		#region Event Handlers

		/// <summary>
		/// Recomputes the status line from the first three tabs; for example two checked critical
		/// updates and one checked optional update show "3". Next is enabled exactly when the count
		/// is above zero.
		/// </summary>
		private void DiskCheck ( object sender, EventArgs args ) {
			int count = 0;
			long size = 0;

			count += tab1.UpdatesCheckedCount;
			count += tab2.UpdatesCheckedCount;
			count += tab3.UpdatesCheckedCount;

			size += tab1.UpdatesSize;
			size += tab2.UpdatesSize;
			size += tab3.UpdatesSize;

			disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", ""+count, Tools.GetByteSize(size));
			if( count == 0 )
				this.next.Enabled = false;
			else
				this.next.Enabled = true;
		}

		/// <summary>
		/// Refreshes the tab captions. When no tab holds any update details, it raises the
		/// empty-list handler through Invoke on the control's thread.
		/// </summary>
		private void HideCheck ( object sender, EventArgs args ) {
			this.criticaltab.Text    = tab1.TabName;
			this.recommendedtab.Text = tab2.TabName;
			this.optionaltab.Text    = tab3.TabName;
			this.extratab.Text       = tab4.TabName;

			if( tab1.UpdateDetails.Length + tab2.UpdateDetails.Length + 
				tab3.UpdateDetails.Length + tab4.UpdateDetails.Length == 0 )
				Invoke(emptypicklist);
		}

		/// <summary>
		/// Returns true when every child panel is either unchecked or has its defer box checked; a
		/// null entry gives false, and an update with no child panels gives true.
		/// </summary>
		private bool GetChildAllDefer(Update up)
		{
			bool isAllDefer = true;
			UpdatePanel[] childpanels = FindChildPanel(up);
			if( childpanels != null )
			{
				for(int i=0; i<childpanels.Length; i++)
				{
					UpdatePanel p = childpanels[i];
					isAllDefer = isAllDefer && ( (p != null) && 
						       ( !p.Checked || p.UpdateDeferStatus == DeferStatus.CHECKED));
					if( !isAllDefer )
						break;
				}
			}
			return isAllDefer;
		}

		/// <summary>
		/// For each co-requisite panel of upp: if upp is checked and deferred, the co-requisite is
		/// deferred only when GetChildAllDefer holds for it; if upp is checked and not deferred,
		/// the co-requisite becomes CANNOTDEFFER. If upp is unchecked, the co-requisite's children
		/// decide its state, and the first blocking child ends the whole method.
		/// </summary>
		private void UpdateCoreqUpdateDeferStatus(UpdatePanel upp, bool isDeferCtrl)
		{
			if( IsReviewUpdates &&  mode == PickListMode.NORMAL ) 
				return;
			if( upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null)
			{
				UpdatePanel[] coreqpanels = FindParentPanel(upp.Update);
				foreach(UpdatePanel pl in coreqpanels)
				{
					if( pl == null )
						continue;

					// A checked upp with any other defer status falls through the switch and
					// leaves the co-requisite unchanged.
					if( upp.Checked ) 
					{
						switch(upp.UpdateDeferStatus)
						{
							case DeferStatus.CHECKED:
								//Update coreqpackage's status only when all dependent
								//packages are deffered or all dependent packages are checked.
								if( GetChildAllDefer(pl.UpdateDetails.Update) )
									pl.UpdateDeferStatus = DeferStatus.CHECKED;
								break;

							case DeferStatus.CANNOTDEFFER:
							case DeferStatus.UNCHECKED:
								pl.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
								break;
						}
					}
					else 
					{ //When uncheck parent panel, also should check it's dependent's status.
						UpdatePanel[] childpanels = FindChildPanel(pl.UpdateDetails.Update);
						// For a check-box change, a checked child that is not deferred pins the
						// co-requisite to CANNOTDEFFER; with no such child it returns to
						// UNCHECKED.
						if( !isDeferCtrl )
						{ 
							if( childpanels != null )
							{
								for(int i=0; i<childpanels.Length; i++)
								{
									UpdatePanel p = childpanels[i];
									if( p.Checked &&
										(
										 (p.UpdateDeferStatus == DeferStatus.UNCHECKED) ||
										 (p.UpdateDeferStatus == DeferStatus.CANNOTDEFFER)) )
									{
										pl.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
										return;
									}
								}
								pl.UpdateDeferStatus = DeferStatus.UNCHECKED;
							}
						}
						else { //OnDefer Check/unckecked
						    // For a defer-box change, one unchecked child that still has defer
						    // CHECKED makes the co-requisite deferred; otherwise its status stays
						    // as it is.
						    bool hasCheckedDefer = false;
							if( childpanels != null )
							{
								for(int i=0; i<childpanels.Length; i++)
								{
									UpdatePanel p = childpanels[i];
									if( !p.Checked &&(
										p.UpdateDeferStatus == DeferStatus.CHECKED) )
									{
										hasCheckedDefer = true;
										break;
									}
								}
							}

							if( hasCheckedDefer )
								pl.UpdateDeferStatus = DeferStatus.CHECKED;
						}
					}
				}
			}
		}

		private void OnDeferUpdate (object sender, EventArgs args ) {
			// The sender is the defer check box, and its grandparent must be the UpdatePanel, or
			// the cast throws.
			UpdatePanel upp = (UpdatePanel)(((SUCheckBox)sender).Parent.Parent);
			this.UpdateCoreqUpdateDeferStatus(upp, true);
		}

		/// <summary>
		/// Runs after a tab's check-all and shows one warning that combines every blocked parent
		/// and blocking child that CanUncheckUpdate gathered. Concatenating onto a null string
		/// yields "\nA\nB" for titles A and B.
		/// </summary>
		private void OnCheckAllUpdates (object sender, EventArgs args ) {
			try {
				if( CannotUncheckUpdatesChilds.Count > 0 )
				{
					string canNotUnckUpdatesParnets = null, canNotUnckUpdatesChilds = null ;
					for(int i=0; i<CannotUncheckUpdates.Count;i++)
						canNotUnckUpdatesParnets += "\n" + (string)CannotUncheckUpdates[i];
					for(int i=0; i<CannotUncheckUpdatesChilds.Count;i++)
						canNotUnckUpdatesChilds += "\n" + (string)CannotUncheckUpdatesChilds[i];
					Messages.ShowStaticMessage(
						Rendavan.Nls.NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] + "\n" + canNotUnckUpdatesParnets+
						"\n\n"+Rendavan.Nls.NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"]+
						"\n"+canNotUnckUpdatesChilds,
						"System Update", "", Messages.MessageType.WARNING, false);
				}
			}
			finally
			{
				// Clearing in finally means the next check-all starts with empty lists even if the
				// message throws.
				CannotUncheckUpdates.Clear();
				CannotUncheckUpdatesChilds.Clear();
			}
		}

		/// <summary>
		/// For each co-requisite it returns that update's panel when one is shown; otherwise it
		/// recurses into that update's own co-requisites. The result is never null, only possibly
		/// empty, and up.Detector must be non-null.
		/// </summary>
		private UpdatePanel[] FindParentPanel(Update up)
		{
			ArrayList handlerpanel = new ArrayList();
			if( up.Detector.CoreqUpdates != null )
			{
				for(int i=0; i< up.Detector.CoreqUpdates.Length; i++)
				{
					UpdatePanel p = FindUpdatePanel(up.Detector.CoreqUpdates[i]);
					if( p!=  null)
						handlerpanel.Add(p);
					else
					{
						UpdatePanel[] senPanels = FindParentPanel(up.Detector.CoreqUpdates[i]);
						if(senPanels.Length > 0 ) 
							handlerpanel.AddRange(senPanels);
					}
				}
			}

			return handlerpanel.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
		}

		/// <summary>
		/// Mirrors FindParentPanel over Detector.ChildUpdates, collecting the nearest shown
		/// descendants and recursing through updates that have no panel.
		/// </summary>
		private UpdatePanel[] FindChildPanel(Update up)
		{
			ArrayList handlerpanel = new ArrayList();
			if( up.Detector.ChildUpdates != null ) 
			{
				for(int i=0; i< up.Detector.ChildUpdates.Length; i++)
				{
					UpdatePanel p = FindUpdatePanel(up.Detector.ChildUpdates[i]);
					if( p!=  null)
						handlerpanel.Add(p);
					else
					{
						UpdatePanel[] senPanels = FindChildPanel(up.Detector.ChildUpdates[i]);
						if(senPanels.Length > 0 ) 
							handlerpanel.AddRange(senPanels);
					}
				}
			}

			return handlerpanel.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
		}

		/// <summary>
		/// The sender is the update check box, and its direct parent is the UpdatePanel. Checking
		/// forces every co-requisite panel on, and unless this update's defer box is checked, each
		/// co-requisite becomes CANNOTDEFFER. Unchecking goes through CanUncheckUpdate and releases
		/// the co-requisites only if that allows it.
		/// </summary>
		private void CoreqUpdatesCheck (object sender, EventArgs args ) {
			UpdatePanel upp = (UpdatePanel)(((SUCheckBox)sender).Parent);
			if(upp.Checked ) {
				if( upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null
					&& upp.Update.Detector.CoreqUpdates.Length > 0)
				{
					UpdatePanel[] coreqpanels = FindParentPanel(upp.Update);
					for(int i=0; i< coreqpanels.Length; i++)
                    {
						coreqpanels[i].UpdateCheckState = CheckState.Checked;

						if( upp.UpdateDeferStatus != DeferStatus.CHECKED )
							coreqpanels[i].UpdateDeferStatus = DeferStatus.CANNOTDEFFER;                           
                    }
				}
			}
			else{
				if( CanUncheckUpdate(upp))
						UncheckCoreqUpdates(upp);
			}
		}

		/// <summary>
		/// The result is true when the uncheck may proceed. During a tab's uncheck-all, only
		/// checked children on other tabs block it; the names are queued for OnCheckAllUpdates and
		/// no message appears here. For a single uncheck, any checked child blocks it and the
		/// warning appears at once. In both cases a blocked panel is checked again.
		/// </summary>
		private bool CanUncheckUpdate(UpdatePanel upp)
		{
			// The owning Tab is the panel's grandparent; a detached panel yields null and takes
			// the single-uncheck path.
			Tab tab = upp.Parent != null ?(Tab)(upp.Parent.Parent) : null;

			bool cannotUnchecked = true;
			if( upp.Update.Detector != null )
			{
				ArrayList updatesList = new ArrayList(); 
				foreach ( UpdatePanel p in FindChildPanel(upp.Update) )
				{
					if( tab != null && tab.isUncheckAll )
					{
						if((p != null) &&(p.Parent.Parent != tab) && p.Checked )
						{
							cannotUnchecked = false;
							CannotUncheckUpdatesChilds.Add(p.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", p.Update.Package.Version));
						}
					}
					else
					{
						if((p != null) && p.Checked )
						{
							updatesList.Add(p.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", p.Update.Package.Version) );
						}
					}
				}

				if( tab != null && tab.isUncheckAll )
				{
					if(!cannotUnchecked )
					{
						CannotUncheckUpdates.Add(upp.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", upp.Update.Package.Version));
						upp.UpdateCheckState = CheckState.Checked;
					}
				}
				else {
					if( updatesList.Count > 0 ) {
						upp.UpdateCheckState = CheckState.Checked;

						string canNotUnckUpdatesChilds=null;
						for(int i=0; i<updatesList.Count;i++)
							canNotUnckUpdatesChilds += "\n" + (string)updatesList[i];

						Messages.ShowStaticMessage(
							Rendavan.Nls.NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] +
							"\n"+Rendavan.Nls.NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"]+
							"\n"+canNotUnckUpdatesChilds,
							"System Update", "", Messages.MessageType.WARNING, false);
						cannotUnchecked = false;
					}
				}
			}
			return cannotUnchecked;
		}

		/// <summary>
		/// Updates defer states first, then looks at each co-requisite panel. During an
		/// uncheck-all, co-requisites on the same tab are skipped.
		/// </summary>
		private void UncheckCoreqUpdates(UpdatePanel upp) 
		{
			Tab tab = upp.Parent != null ?(Tab)(upp.Parent.Parent) : null;

			if( upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null 
				&& upp.Update.Detector.CoreqUpdates.Length > 0)
			{
				UpdateCoreqUpdateDeferStatus(upp, false);

				foreach ( UpdatePanel p in FindParentPanel(upp.Update) )
				{
					if( p != null )
					{
						if( tab != null && tab.isUncheckAll )
						{
							if( p.Parent.Parent == tab )
								continue;
						}

						//If there is no update checked on the same tab, uncheck it.
						bool uncheckFlag = false, allDefFlag = true;
						// Children are inspected only when there are two or more. A co-requisite
						// with zero or one child panel is always unchecked, while one with two
						// children, one of them still checked, stays checked.
						UpdatePanel[] childPanels = FindChildPanel(p.UpdateDetails.Update);
						if( (childPanels!= null) && (childPanels.Length > 1))
						{
							for(int i=0; i<childPanels.Length; i++)
							{
								UpdatePanel pChild = childPanels[i];
								uncheckFlag  = uncheckFlag || (pChild != null  && pChild.Checked);
								// allDefFlag stays true when every checked child is deferred;
								// unchecked children do not count against it.
								allDefFlag   = allDefFlag && ((pChild!=null && pChild.Checked)? 
									(pChild.UpdateDeferStatus == DeferStatus.CHECKED): true);
							}
						}
							
						if( !uncheckFlag )
							p.UpdateCheckState = System.Windows.Forms.CheckState.Unchecked;

						//Update the parent's defer status when it's unchecked and parent is
						//can't defer.(It can start up now.)
						if( p.UpdateDeferStatus == DeferStatus.CANNOTDEFFER )
						{
							if( allDefFlag )
								p.UpdateDeferStatus = DeferStatus.UNCHECKED;
						}
					}
				}			
			}
		}

		/// <summary>
		/// Linear search with ==, returning null when the update has no panel on the first three
		/// tabs. Each iteration reads AllUpdatePanels again.
		/// </summary>
		private UpdatePanel FindUpdatePanel(Update up)
		{
			for(int i=0; i< AllUpdatePanels.Count; i++)
			{
				if(((UpdatePanel)AllUpdatePanels[i]).Update == up)
					return (UpdatePanel)AllUpdatePanels[i];
			}
			return null;
		}

		/// <summary>
		/// All four tabs receive the same handler array, including the RemoveCoreqs entry added by
		/// the constructors.
		/// </summary>
		private void SetUpdateActions(EventHandler[] eh) {
			tab1.SetActions(eh);
			tab2.SetActions(eh);
			tab3.SetActions(eh);
			tab4.SetActions(eh);
		}
		#endregion


		#region Creates the tab logic.

		
		/// <summary>
		/// Populates the updates.
		/// </summary>
		/// <param name="details"></param>
		private void SetUpdates(bool details)
		{
			// Hidden packages are skipped in both branches. In NORMAL mode, declined or deferred
			// updates are skipped unless IsSpecified. Each remaining update goes to the tab
			// matching its severity, and any other severity is dropped.
			if (details)
			{
				if (updatedetails != null)
				{
					foreach (UpdateDetails d in updatedetails)
					{
						//If the package is marked as hidden, then ignore it.
						if (d.Update.Package.Hide)
						{
							continue;
						}
						//skip declined or deferred updates unless they are specified
						if (this.mode == PickListMode.NORMAL && (d.Update.Status == UpdateStatus.DECLINED || d.Update.Status == UpdateStatus.DEFERRED) && !d.Update.IsSpecified)
						{
							continue;
						}
						switch (d.Update.Package.Severity.Type)
						{
							case SeverityType.Critical:
								tab1.AddUpdate(d);
								break;
							case SeverityType.Recommended:
								tab2.AddUpdate(d);
								break;
							case SeverityType.Optional:
								tab3.AddUpdate(d);
								break;
							case SeverityType.Extra:
								tab4.AddUpdate(d);
								break;
						}
					}
				}
			}

			else
			{
				if (updatearray != null)
				{
					foreach (Update u in updatearray)
					{
						//If the package is marked as hidden, then ignore it.
						if (u.Package.Hide)
						{
							continue;
						}
						//skip declined or deferred updates unless they are specified
						if (this.mode == PickListMode.NORMAL && (u.Status == UpdateStatus.DECLINED || u.Status == UpdateStatus.DEFERRED) && !u.IsSpecified)
						{
							continue;
						}
						switch (u.Package.Severity.Type)
						{
							case SeverityType.Critical:
								tab1.AddUpdate(u);
								break;
							case SeverityType.Recommended:
								tab2.AddUpdate(u);
								break;
							case SeverityType.Optional:
								tab3.AddUpdate(u);
								break;
							case SeverityType.Extra:
								tab4.AddUpdate(u);
								break;
						}
					}
				}
			}
			                
			// Runs the check pass on the first three tabs only, after they are populated, so the
			// counts below are current.
			tab1.CheckUpdate(this, EventArgs.Empty);
			tab2.CheckUpdate(this, EventArgs.Empty);
			tab3.CheckUpdate(this, EventArgs.Empty);

			// This only enables Next; it stays disabled from AdjustComponent when nothing is
			// checked.
			if (tab1.UpdatesCheckedCount > 0 || tab2.UpdatesCheckedCount > 0 ||
				tab3.UpdatesCheckedCount > 0)
				this.next.Enabled = true;

			this.criticaltab.Text    = tab1.TabName;
			this.recommendedtab.Text = tab2.TabName;
			this.optionaltab.Text    = tab3.TabName;
			this.extratab.Text       = tab4.TabName;

			// Image index 0 is the padded extras bitmap in imageList1. The promo strip appears
			// only when extras exist and their tab is in the tab control.
			if(tab4.UpdateCount>0 && tabcontrol.Contains(extratab))
			{
				// Adding the picture and richtext box
				extratab.ImageIndex =0;
				this.Controls.Add(pictureBox1);
				this.Controls.Add(richTextBox1);
			    displayExtrasPromoText  = true;
				ArrangeItems();
			}
		}

		/// <summary>
		/// Rebuilds the four lookup tables for one package, keyed by upper-cased description id.
		/// Hashtable.Add throws if a package repeats an id. URL text is path-expanded, summaries
		/// are capped at 400 characters and titles at 40, and the image table is filled only when
		/// the package lists images.
		/// </summary>
		private void FillTable(PackageElement package)
		{
			this.urlTb = new Hashtable();
			this.imgTb = new Hashtable();
			this.smTb  = new Hashtable();
			ttTb  = new Hashtable();

			for(int i=0; i<package.Url.Descs.Length; i++)
			{
				String desc = PathExpander.getExpandedPath(package.Url.Descs[i].Desc);
				urlTb.Add(package.Url.Descs[i].Id.ToString().ToUpper(), desc);
			}

			if( package.ExtrasImages != null && package.ExtrasImages.ImageFiles.Length > 0)
			{
				for(int i=0; i<package.ExtrasImages.ImageFiles.Length; i++)
				{
					imgTb.Add(package.ExtrasImages.ImageFiles[i].Id.ToString().ToUpper(), package.ExtrasImages.ImageFiles[i].Name);
				}
				
			}
			for(int i=0; i<package.Summary.Descs.Length; i++)
			{
				string desc = this.AdjustSummaryText(package.Summary.Descs[i].Desc);
				smTb.Add(package.Summary.Descs[i].Id.ToString().ToUpper(), desc);
			}

			for(int i=0; i<package.Title.Descs.Length; i++)
			{
				string desc = this.AdjustTitleText(package.Title.Descs[i].Value);
				ttTb.Add(package.Title.Descs[i].Id.ToString().ToUpper(), desc);
			}
		}

		/// <summary>
		/// Trims the text and collapses each whitespace run to a single space, so "  a\n\n b "
		/// becomes "a b". Text over 400 characters is passed to StringUtil.GetSubString.
		/// </summary>
		private string AdjustSummaryText(string summary)
		{		
			int maxsize = 400;
			summary = summary.Trim();
			summary = Regex.Replace(summary, @"\s+", " ");
			if(summary != null && summary != "" && summary.Length > maxsize)
				summary = StringUtil.GetSubString(summary, maxsize);

			return summary;
		}

		/// <summary>
		/// Same normalisation as summaries with a 40-character cap; a 55-character title goes
		/// through StringUtil.GetSubString(title, 40).
		/// </summary>
		private string AdjustTitleText(string title)
		{		
			int maxsize = 40;
			title = title.Trim();
			title = Regex.Replace(title, @"\s+", " ");
			if(title != null && title != "" && title.Length > maxsize)
				title = StringUtil.GetSubString(title, maxsize);

			return title;
		}

		/// <summary>
		/// Makes sure session/temp/images exists under the install directory and writes the default
		/// GIF only if it is missing. It then builds one TableDataGrid per extra update and hands
		/// the sorted list to HtmlBuilder, which renders into the extras panel.
		/// </summary>
		private void GenerateHtml(int screenWidth)
		{
			String tempFolderName = Path.Combine(EnvironmentManager.InstallDirectory, "session");
			tempFolderName        = Path.Combine(tempFolderName, "temp");

			if( !Directory.Exists(tempFolderName) )
				Directory.CreateDirectory(tempFolderName);

			String imgFolderName = Path.Combine(tempFolderName, "images");
			if( !Directory.Exists(imgFolderName) )
				Directory.CreateDirectory(imgFolderName);

			HtmlBuilder hb = new HtmlBuilder(this.extrasTabPanel, screenWidth);

			//Save default image
			String defaultImageFileName = Path.Combine(imgFolderName, "defaultextrasimage" + ".gif");

			if( !File.Exists(defaultImageFileName) )
				ResourceManager.DefaultExtrasImage.Save(defaultImageFileName, System.Drawing.Imaging.ImageFormat.Gif);
            
			string url;
			string imgFile;
			string sumTxt;
			string ttlTxt;
			int pty     = 0;
			
			TableDataGrid tdg;

			ArrayList tdgList = new ArrayList();
			// Upper-casing matches the table keys, so an active language of "en" looks up "EN".
			string lang       = EnvironmentManager.Instance.ActiveLanguage.ToUpper();
			for(int i=0; i < tab4.UpdateCount; i++)
			{
				this.FillTable(tab4.UpdateDetails[i].Update.Package);

				// If the language has no entry, each lookup falls back to the entry named by the
				// package's Default id.
				if(!urlTb.ContainsKey(lang))
					url = (string)urlTb[tab4.UpdateDetails[i].Update.Package.Url.Default.ToString().ToUpper()];
				else
					url = (string)urlTb[lang];

				if( tab4.UpdateDetails[i].Update.Package.ExtrasImages != null &&
					tab4.UpdateDetails[i].Update.Package.ExtrasImages.ImageFiles.Length > 0)
				{
					if(!imgTb.ContainsKey(lang))
						imgFile = (string)imgTb[tab4.UpdateDetails[i].Update.Package.ExtrasImages.Default.ToString().ToUpper()];
					else
						imgFile = (string)imgTb[lang];
					
					// Package image names are relative to the update's LocalPath; the default
					// image already has a full path.
					imgFile = Path.Combine(tab4.UpdateDetails[i].Update.LocalPath, imgFile);
				}
				else
					imgFile = defaultImageFileName;

				if(!smTb.ContainsKey(lang))
					sumTxt = (string)smTb[tab4.UpdateDetails[i].Update.Package.Summary.Default.ToString().ToUpper()];
				else
					sumTxt = (string)smTb[lang];

				if(!ttTb.ContainsKey(lang))
					ttlTxt = (string)ttTb[tab4.UpdateDetails[i].Update.Package.Title.Default.ToString().ToUpper()];
				else
					ttlTxt = (string)ttTb[lang];
				
				try
				{
					// NumberStyles.Any accepts forms such as " 3 " or "+3"; a value that does not
					// parse gives priority 5.
					pty = int.Parse(tab4.UpdateDetails[i].Update.Package.Priority, NumberStyles.Any);
				}
				catch
				{
					pty = 5;
				}
				tdg = new TableDataGrid(url, imgFile, sumTxt, ttlTxt, pty);
				tdgList.Add(tdg);
			}

			// ArrayList.Sort orders the entries through TableDataGrid's IComparable
			// implementation.
			tdgList.Sort();

			hb.BuildHtml((TableDataGrid[])tdgList.ToArray(typeof(TableDataGrid)));

			this.extrasTabPanel.Visible = true;
		}

		private void RemoveCoreqs( object sender, EventArgs args )
		{
		}

        /// <summary>
        /// Removes the dependent packages along with the parent packages 
        /// </summary>
        /// <param name="up">update whose dependent package has to be removed</param>
		private void RemoveDependentPackages(Update up)
		{
			// Walks ChildUpdates depth first, hiding each child that has a panel on the tab for
			// its severity; Extra falls through the switch. The walk continues into every child's
			// own children whether or not a panel was found.
			Update[] childUpdates = up.Detector.ChildUpdates;
			if(childUpdates != null && childUpdates.Length > 0)
			{
                for (int i = 0; i < childUpdates.Length; i++)
                {
                    UpdatePanel childPanel = FindUpdatePanel(childUpdates[i]);
                    if (childPanel != null)
                    {
                        switch (childUpdates[i].Package.Severity.Type)
                        {
                            case SeverityType.Critical:
                                tab1.HideUpdate(childPanel);
                                break;
                            case SeverityType.Recommended:
                                tab2.HideUpdate(childPanel);
                                break;
                            case SeverityType.Optional:
                                tab3.HideUpdate(childPanel);
                                break;
                        }
                    }
                    RemoveDependentPackages(childUpdates[i]);
                }
			}
		}
		#endregion
	}
}
