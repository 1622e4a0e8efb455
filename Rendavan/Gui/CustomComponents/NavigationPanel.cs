/*
 * Builds a navigation panel of six clickable items plus an "Advanced" caption, and a companion
 * panel that shows one item as the current, non-clickable entry. NavigationPanel creates the items
 * at fixed positions. AdjustComponent then adds the overlay, loads localized texts and hooks
 * resizing to ShowOptions. ShowOptions stacks the items top to bottom and moves the overlay onto
 * whichever item SetNonClickableItem last chose. The DisableItems property switches between screen
 * states: it first undoes the bold and visibility changes of the previous state, then enables,
 * disables or covers items for the new one, and finally applies the stored scheduler lock mode so
 * it overrides the schedule item.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Rendavan.Util.Log;
namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// The items are held as separate fields rather than a collection, so DisableItems, every
	/// ShowOptions overload, SetNLSTexts, SetActions and IsItemEnabled each name every item; adding
	/// an item means touching all of them.
	/// </summary>
	public class NavigationPanel : Panel
	{
		private NavigationItem deferreditem,historyitem,scheduleitem,hiddenitem;
		/// <summary>
		/// A caption label only: it has no entry in NavigationItems and gets no click handler in
		/// SetActions.
		/// </summary>
		private SULabel advanceditem;
		private NavigationItem searchitem,welcomeitem;
		/// <summary>
		/// Overlay drawn for the active item; SetNonClickableItem copies the item's text, location
		/// and size onto it. It is created in AdjustComponent, so it is null while
		/// InitializeComponent runs.
		/// </summary>
		private NonClickableNavigationItem nonclickableitem;
		/// <summary>
		/// The item the overlay currently covers; it starts as welcomeitem and is never null
		/// afterwards, so ShowOptions can always copy its location.
		/// </summary>
		private NavigationItem currenthiddenitem;
		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Spacing passed to Tools.ArrangeItem for every item.
		/// </summary>
		private readonly int gap = 5;
		/// <summary>
		/// Last scheduler lock mode given to a ShowOptions overload that takes one; DisableItems
		/// and the resize handler both reuse it.
		/// </summary>
		private Rendavan.Gui.Util.Tools.SchedulerLockOption showingmode = Rendavan.Gui.Util.Tools.SchedulerLockOption.SHOW;

		/// <summary>
		/// Used only by IsItemEnabled.
		/// </summary>
		public enum NavigationItems {Welcome,Search,Defer,Scheduler,History,Hidden};
	
		/// <summary>
		/// States accepted by DisableItems; Searching, Deferred, Scheduler and All disable the
		/// other items, while None enables every item.
		/// </summary>
		public enum DisableOptions {Welcome,Searching,Summary,Deferred,NoneDeferred,
				DeferredSummary,Scheduler,History,Hidden,All,None};
		private DisableOptions disableitems = DisableOptions.None;

		public NavigationPanel() 
		{
			logger.Fine("Creating Navigation Panel");
			// Must run before AdjustComponent, which reads welcomeitem and sets texts on the items
			// created here.
			InitializeComponent();
			AdjustComponent();
		}

		/// <summary>
		/// The top three items sit 35 pixels apart at x 5, and the schedule, history and hidden
		/// items are indented to x 25 under the Advanced caption. These positions hold only until
		/// ShowOptions runs; it is not called here, because the SizeChanged handler is attached
		/// only after this method sets the size.
		/// </summary>
		private void InitializeComponent() 
		{
			/*
			 * Panel properties
			 */ 
			this.AutoScroll = true;
			this.BackColor = SystemColors.Window;

			/*
			 * Navigation items
			 */ 
			this.searchitem = new NavigationItem();
			this.welcomeitem = new NavigationItem();
			this.advanceditem = new SULabel();
			this.hiddenitem = new NavigationItem();
			this.scheduleitem = new NavigationItem();
			this.historyitem = new NavigationItem();
			this.deferreditem = new NavigationItem();

			this.SuspendLayout();

			this.welcomeitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.welcomeitem.Location = new System.Drawing.Point(5,15);
			this.welcomeitem.Name = "welcomeitem";
			this.welcomeitem.Text = "User Control";
			this.welcomeitem.Size = new System.Drawing.Size(197,30);
			this.welcomeitem.TabIndex = 0;

			this.searchitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.searchitem.Location = new System.Drawing.Point(5,50);
			this.searchitem.Name = "searchitem";
			this.searchitem.Text = "User Control";
			this.searchitem.Size = new System.Drawing.Size(197,30);
			this.searchitem.TabIndex = 1;

			this.advanceditem.AutoSize = true;
			this.advanceditem.Location = new System.Drawing.Point(15,135);
			this.advanceditem.Name = "advanceditem";
			this.advanceditem.Size = new System.Drawing.Size(55,16);
			this.advanceditem.TabIndex = 3;
			this.advanceditem.Text = "Advanced";
			this.advanceditem.TextAlign = ContentAlignment.MiddleLeft;

			this.hiddenitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.hiddenitem.Location = new System.Drawing.Point(25,235);
			this.hiddenitem.Name = "hiddenitem";
			this.hiddenitem.Text = "User Control";
			this.hiddenitem.Size = new System.Drawing.Size(177,30);
			this.hiddenitem.TabIndex = 6;

			this.scheduleitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.scheduleitem.Location = new System.Drawing.Point(25,165);
			this.scheduleitem.Name = "scheduleitem";
			this.scheduleitem.Text = "User Control";
			this.scheduleitem.Size = new System.Drawing.Size(177,30);
			this.scheduleitem.TabIndex = 4;

			this.historyitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.historyitem.Location = new System.Drawing.Point(25,200);
			this.historyitem.Name = "historyitem";
			this.historyitem.Text = "User Control";
			this.historyitem.Size = new System.Drawing.Size(177,30);
			this.historyitem.TabIndex = 5;

			this.deferreditem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.deferreditem.Location = new System.Drawing.Point(5,85);
			this.deferreditem.Name = "deferreditem";
			this.deferreditem.Text = "User Control";
			this.deferreditem.Size = new System.Drawing.Size(197,30);
			this.deferreditem.TabIndex = 2;

			/*
			 * Adding the navigation controls to the panel
			 */ 
			this.Controls.Add(this.hiddenitem);
			this.Controls.Add(this.deferreditem);
			this.Controls.Add(this.scheduleitem);
			this.Controls.Add(this.historyitem);
			this.Controls.Add(this.searchitem);
			this.Controls.Add(this.welcomeitem);
			this.Controls.Add(this.advanceditem);
			/*
			 * Finally the panel's properties
			 */ 
			this.Name = "NavigationPanel";
			this.Size = new Size(205,410);
			this.ResumeLayout(false);
		}

		#region Properties
		/// <summary>
		/// Setting a value runs in three steps: the first switch undoes the Bold and Visible
		/// changes left by the previous state, the second applies the new state, then the scheduler
		/// lock overrides the schedule item. Only Welcome, Summary, NoneDeferred, DeferredSummary,
		/// Scheduler, History and Hidden have anything undone.
		/// </summary>
		[Category("Navigation Custom Properties"),DefaultValue(DisableOptions.None)]
		[Description("Sets the enabled/disabled items according to the specific screen displayed.")]
		public DisableOptions DisableItems
		{
			get{ return this.disableitems; }
			set{
				// Switches on the stored previous value, not the incoming one, so setting the same
				// state twice undoes it and then reapplies it.
				switch(this.disableitems)
				{
					case DisableOptions.Welcome:
						this.welcomeitem.Visible = true;
						break;
					case DisableOptions.Summary:
						this.searchitem.Bold = false;
						break;
					case DisableOptions.NoneDeferred:
						this.deferreditem.Bold = false;
						this.deferreditem.Visible = true;
						break;
					case DisableOptions.DeferredSummary:
						this.deferreditem.Bold = false;
						break;
					case DisableOptions.Scheduler:
						this.scheduleitem.Bold = false;
						this.scheduleitem.Visible = true;
						break;
					case DisableOptions.History:
						this.historyitem.Bold = false; 
						this.historyitem.Visible = true;
						break;
					case DisableOptions.Hidden:
						this.hiddenitem.Bold = false;
						this.hiddenitem.Visible = true;
						break;
					case DisableOptions.All:
						break;
					case DisableOptions.None:
						break;
				}
				// Most states hand the active item to SetNonClickableItem; Summary and
				// DeferredSummary instead hide the overlay and make the search or deferred item
				// bold.
				switch(value)
				{
					case DisableOptions.Welcome:
						this.SetNonClickableItem(this.welcomeitem);
						this.searchitem.ShowEnabled = true;
						this.deferreditem.ShowEnabled = true;
						this.scheduleitem.ShowEnabled = true;
						this.historyitem.ShowEnabled = true;
						this.hiddenitem.ShowEnabled = true;
						break;
					case DisableOptions.Searching:
						this.welcomeitem.Enabled = false;
						this.SetNonClickableItem(this.searchitem);
						this.deferreditem.Enabled = false;
						this.scheduleitem.Enabled = false;
						this.historyitem.Enabled = false;
						this.hiddenitem.Enabled = false;
						break;
					case DisableOptions.Summary:
						this.welcomeitem.Enabled = true;
						// nonclickableitem is dereferenced here and in DeferredSummary, so these
						// states must not be set before AdjustComponent has run.
						this.nonclickableitem.Visible = false;
						this.searchitem.ShowEnabled = true;
						this.searchitem.Bold = true;
						this.deferreditem.ShowEnabled = true;
						this.scheduleitem.ShowEnabled = true;
						this.historyitem.ShowEnabled = true;
						this.hiddenitem.ShowEnabled = true;
						break;
					case DisableOptions.Deferred:
						this.welcomeitem.Enabled = false;
						this.searchitem.Enabled = false;
						this.SetNonClickableItem(this.deferreditem);
						this.scheduleitem.Enabled = false;
						this.historyitem.Enabled = false;
						this.hiddenitem.Enabled = false;
						break;
					case DisableOptions.NoneDeferred:
						this.welcomeitem.Enabled = true;
						this.searchitem.Enabled = true;
						this.SetNonClickableItem(this.deferreditem);
						this.scheduleitem.Enabled = true;
						this.historyitem.Enabled = true;
						this.hiddenitem.Enabled = true;
						break;
					case DisableOptions.DeferredSummary:
						this.welcomeitem.Enabled = true;
						this.nonclickableitem.Visible = false;
						this.searchitem.Enabled = true;
						this.deferreditem.ShowEnabled = true;
						this.deferreditem.Bold = true;
						this.scheduleitem.Enabled = true;
						this.historyitem.Enabled = true;
						this.hiddenitem.Enabled = true;
						break;
					case DisableOptions.Scheduler:
						this.welcomeitem.Enabled = false;
						this.searchitem.Enabled = false;
						this.deferreditem.Enabled = false;
						this.SetNonClickableItem(this.scheduleitem);
						this.historyitem.Enabled = false;
						this.hiddenitem.Enabled = false;
						break;
					case DisableOptions.History:
						this.welcomeitem.Enabled = true;
						this.searchitem.Enabled = true;
						this.deferreditem.Enabled = true;
						this.scheduleitem.Enabled = true;
						this.SetNonClickableItem(this.historyitem);
						this.hiddenitem.Enabled = true;
						break;
					case DisableOptions.Hidden:
						this.welcomeitem.Enabled = true;
						this.searchitem.Enabled = true;
						this.deferreditem.Enabled = true;
						this.scheduleitem.Enabled = true;
						this.historyitem.Enabled = true;
						this.SetNonClickableItem(this.hiddenitem);
						this.welcomeitem.Visible = true;
						this.welcomeitem.Invalidate();
						break;
					// Only disables items; the overlay is neither moved nor hidden, so it stays
					// where the previous state put it.
					case DisableOptions.All:
						this.welcomeitem.Enabled = false;
						this.searchitem.Enabled = false;
						this.deferreditem.Enabled = false;
						this.scheduleitem.Enabled = false;
						this.historyitem.Enabled = false;
						this.hiddenitem.Enabled = false;
						break;
					// Like All, this leaves the overlay untouched.
					case DisableOptions.None:
						this.welcomeitem.Enabled = true;
						this.searchitem.Enabled = true;
						this.deferreditem.Enabled = true;
						this.scheduleitem.Enabled = true;
						this.historyitem.Enabled = true;
						this.hiddenitem.Enabled = true;
						break;
				}
				// Runs after the state switch so the lock wins. For example, with showingmode
				// DISABLE, setting None first enables scheduleitem and then disables it again.
				// Under HIDE the item is also made invisible, even if the undo step for a previous
				// Scheduler state made it visible.
				if ( this.showingmode == Rendavan.Gui.Util.Tools.SchedulerLockOption.DISABLE )
					this.scheduleitem.Enabled = false;
				else if ( this.showingmode == Rendavan.Gui.Util.Tools.SchedulerLockOption.HIDE )
				{
					this.scheduleitem.Enabled = false;
					this.scheduleitem.Visible = false;
				}
				// Stored last so that the next set knows which state to undo.
				this.disableitems = value;
			}
		}
		#endregion

		/// <summary>
		/// Adds the overlay hidden and points currenthiddenitem at welcomeitem, then replaces the
		/// placeholder texts from InitializeComponent with resource strings.
		/// </summary>
		private void AdjustComponent() 
		{
			logger.Fine("Adjusting Navigation Panel");
			this.nonclickableitem = new NonClickableNavigationItem();
			this.currenthiddenitem = this.welcomeitem;
			this.nonclickableitem.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(this.nonclickableitem);
			this.nonclickableitem.Visible = false;
			this.SetNLSTexts();
			// Every resize re-runs the layout with the stored scheduler mode.
			this.SizeChanged+=new EventHandler(AdjustSize);
		}

		#region private Methods
		/// <summary>
		/// Each caption is looked up by key. The overlay copies its text from an item only in
		/// SetNonClickableItem, so calling this again would not update an overlay that is already
		/// shown.
		/// </summary>
		private void SetNLSTexts() 
		{
			logger.Fine("Setting Navigation Panel NLS Strings");
			this.welcomeitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("WELCOME_TEXT");
			this.searchitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("NAVIGATION_GET_NEW_TEXT");
			this.deferreditem.Text = Rendavan.Gui.Util.ResourceManager.GetString("NAVIGATION_INSTALL_DEFERRED_TEXT");
			this.advanceditem.Text = Rendavan.Gui.Util.ResourceManager.GetString("ADVANCED_TEXT");
			this.scheduleitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("NAVIGATION_SCHEDULE_UPDATES_TEXT");
			this.historyitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("NAVIGATION_VIEW_HISTORY_TEXT");
			this.hiddenitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("NAVIGATION_RESTORE_HIDDEN_TEXT");
		}

		/// <summary>
		/// Uses the one-argument ShowOptions, which changes no Enabled value except disabling the
		/// schedule item under DISABLE.
		/// </summary>
		private void AdjustSize(Object sender,EventArgs args)
		{
			this.ShowOptions(this.showingmode);
		}

		/// <summary>
		/// Each Show*Item helper positions one control at y through Tools.ArrangeItem and returns
		/// its result, which the caller adds to the running y. The overloads that take enabled set
		/// Enabled first.
		/// </summary>
		private int ShowWelcomeItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.welcomeitem,y,gap);
		}

		private int ShowWelcomeItem(int y,bool enabled)
		{
			this.welcomeitem.Enabled = enabled;
			return this.ShowWelcomeItem(y);
		}

		private int ShowSearchItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.searchitem,y,gap);
		}
		private int ShowSearchItem(int y,bool enabled)
		{
			this.searchitem.Enabled = enabled;
			return this.ShowSearchItem(y);
		}
		private int ShowDeferredItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.deferreditem,y,gap);
		}
		private int ShowDeferredItem(int y,bool enabled)
		{
			this.deferreditem.Enabled = enabled;
			return this.ShowDeferredItem(y);
		}
		private int ShowAdvancedItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.advanceditem,y,gap);
		}
		private int ShowAdvancedItem(int y,bool enabled)
		{
			this.advanceditem.Enabled = enabled;
			return this.ShowAdvancedItem(y);
		}
		private int ShowScheduleItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.scheduleitem,y,gap);
		}
		private int ShowScheduleItem(int y,bool enabled)
		{
			this.scheduleitem.Enabled = enabled;
			return this.ShowScheduleItem(y);
		}
		private void HideScheduleItem()
		{
			this.scheduleitem.Visible = false;
		}
		private int ShowHistoryItem(int y)
		{
			return Rendavan.Gui.Util.Tools.ArrangeItem(this.historyitem,y,gap);
		}
		private int ShowHistoryItem(int y,bool enabled)
		{
			this.historyitem.Enabled = enabled;
			return this.ShowHistoryItem(y);
		}
		/// <summary>
		/// Unlike the other helpers this returns nothing, because the hidden item is placed last in
		/// every ShowOptions overload.
		/// </summary>
		private void ShowDeclinedItem(int y)
		{
			Rendavan.Gui.Util.Tools.ArrangeItem(this.hiddenitem,y,gap);
		}
		private void ShowDeclinedItem(int y,bool enabled)
		{
			this.hiddenitem.Enabled = enabled;
			this.ShowDeclinedItem(y);
		}
		
		/// <summary>
		/// The item itself stays visible; the overlay takes its text, location and size and is
		/// repainted. The location is copied only once here, so each ShowOptions overload moves the
		/// overlay again after relayout.
		/// </summary>
		private void SetNonClickableItem(NavigationItem itemtoreplace)
		{
			this.currenthiddenitem = itemtoreplace;
			itemtoreplace.ShowEnabled = false;
			this.nonclickableitem.Visible = true;
			this.nonclickableitem.Text = itemtoreplace.Text;
			this.nonclickableitem.Location = itemtoreplace.Location;
			this.nonclickableitem.Size = itemtoreplace.Size;
			this.nonclickableitem.Invalidate();
		}
		#endregion

		#region public methods
		
		/// <summary>
		/// Stacks the items from y 15, adding ArrangeItem's result after each item and 20 extra
		/// after the deferred item before the Advanced caption. The three modes differ only in the
		/// schedule item: it is arranged, arranged and disabled, or hidden and given no space.
		/// </summary>
		public void ShowOptions(Rendavan.Gui.Util.Tools.SchedulerLockOption option)
		{
			this.showingmode = option;
			int height = 15;
			switch (option)
			{
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.SHOW:
					height += this.ShowWelcomeItem(height);
					height += this.ShowSearchItem(height);
					height += this.ShowDeferredItem(height)+20;
					height += this.ShowAdvancedItem(height);
					height += this.ShowScheduleItem(height);
					height += this.ShowHistoryItem(height);
					this.ShowDeclinedItem(height);
					break;
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.DISABLE:
					height += this.ShowWelcomeItem(height);
					height += this.ShowSearchItem(height);
					height += this.ShowDeferredItem(height)+20;
					height += this.ShowAdvancedItem(height);
					height += this.ShowScheduleItem(height,false);
					height += this.ShowHistoryItem(height);
					this.ShowDeclinedItem(height);	
					break;
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.HIDE:
					height += this.ShowWelcomeItem(height);
					height += this.ShowSearchItem(height);
					height += this.ShowDeferredItem(height)+20;
					height += this.ShowAdvancedItem(height);
					this.HideScheduleItem();
					height += this.ShowHistoryItem(height);
					this.ShowDeclinedItem(height);	
					break;
			}
			// Moves the overlay to the position the covered item may have been moved to.
			this.nonclickableitem.Location = this.currenthiddenitem.Location;
		}

		/// <summary>
		/// Same layout, but also sets Enabled on every item, including the Advanced caption, to the
		/// given value; under DISABLE the schedule item is disabled regardless.
		/// </summary>
		public void ShowOptions(Rendavan.Gui.Util.Tools.SchedulerLockOption option,bool enabled)
		{
			this.showingmode = option;
			int height = 15;
			switch (option)
			{
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.SHOW:
					height += this.ShowWelcomeItem(height,enabled);
					height += this.ShowSearchItem(height,enabled);
					height += this.ShowDeferredItem(height,enabled)+20;
					height += this.ShowAdvancedItem(height,enabled);
					height += this.ShowScheduleItem(height,enabled);
					height += this.ShowHistoryItem(height,enabled);
					this.ShowDeclinedItem(height,enabled);
					break;
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.DISABLE:
					height += this.ShowWelcomeItem(height,enabled);
					height += this.ShowSearchItem(height,enabled);
					height += this.ShowDeferredItem(height,enabled)+20;
					height += this.ShowAdvancedItem(height,enabled);
					height += this.ShowScheduleItem(height,false);
					height += this.ShowHistoryItem(height,enabled);
					this.ShowDeclinedItem(height,enabled);	
					break;
				case Rendavan.Gui.Util.Tools.SchedulerLockOption.HIDE:
					height += this.ShowWelcomeItem(height,enabled);
					height += this.ShowSearchItem(height,enabled);
					height += this.ShowDeferredItem(height,enabled)+20;
					height += this.ShowAdvancedItem(height,enabled);
					this.HideScheduleItem();
					height += this.ShowHistoryItem(height,enabled);
					this.ShowDeclinedItem(height,enabled);	
					break;
			}
			this.nonclickableitem.Location = this.currenthiddenitem.Location;
		}

		/// <summary>
		/// Lays out without any schedule item step: the scheduler is neither arranged nor hidden
		/// and keeps its earlier position and Enabled value, and showingmode is left unchanged.
		/// </summary>
		public void ShowOptions(bool enabled)
		{
			int height = 15;
			height += this.ShowWelcomeItem(height,enabled);
			height += this.ShowSearchItem(height,enabled);
			height += this.ShowDeferredItem(height,enabled)+20;
			height += this.ShowAdvancedItem(height,enabled);
			height += this.ShowHistoryItem(height,enabled);
			this.ShowDeclinedItem(height,enabled);
			this.nonclickableitem.Location = this.currenthiddenitem.Location;
		}

		/// <summary>
		/// Expects at least six handlers, in the order welcome, search, deferred, schedule,
		/// history, hidden. A shorter array throws IndexOutOfRangeException after the earlier
		/// handlers are already attached. Handlers are added, not replaced, so calling this twice
		/// attaches each one twice.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			this.welcomeitem.Click+=eh[0];
			this.searchitem.Click+=eh[1];
			this.deferreditem.Click+=eh[2];
			this.scheduleitem.Click+=eh[3];
			this.historyitem.Click+=eh[4];
			this.hiddenitem.Click+=eh[5];
		}

		/// <summary>
		/// Reports only the item's Enabled value, ignoring ShowEnabled and the overlay; a value
		/// outside the enum returns false.
		/// </summary>
		public bool IsItemEnabled(NavigationItems which)
		{
			bool ret = false;
			switch(which)
			{
				case NavigationItems.Welcome:
					ret = this.welcomeitem.Enabled;
					break;
				case NavigationItems.Search:
					ret = this.searchitem.Enabled;
					break;
				case NavigationItems.Defer:
					ret = this.deferreditem.Enabled;
					break;
				case NavigationItems.Scheduler:
					ret = this.scheduleitem.Enabled;
					break;
				case NavigationItems.History:
					ret = this.historyitem.Enabled;
					break;
				case NavigationItems.Hidden:
					ret = this.hiddenitem.Enabled;
					break;
			}
			return ret;
		}
		#endregion
	}

	/// <summary>
	/// A panel with a bullet image and a text label that NavigationPanel uses as the overlay for
	/// the active item; it adds no click handling of its own.
	/// </summary>
	public class NonClickableNavigationItem:Panel
	{
		private SULabel textlabel, imagelabel;
		private RendavanLogger logger = RendavanLogger.Instance;
		private bool bold = false;

		public enum ItemImage {BULLET,HELP,EXPAND,COLLAPSE};

		public NonClickableNavigationItem() 
		{
			logger.Fine("Creating Non Clickable Navigation Item");
			InitializeComponent();
			AdjustComponent();
		}

		/// <summary>
		/// The image label sits at y 7 so the 16-pixel image is centred in the 30-pixel height. The
		/// text label starts at x 20 and is anchored on all sides, so it stretches with the panel.
		/// </summary>
		private void InitializeComponent() 
		{
			this.BackColor = SystemColors.Window;
			/*
			 * Components
			 */ 
			this.imagelabel = new SULabel();
			this.textlabel = new SULabel();

			this.SuspendLayout();

			this.imagelabel.Anchor = AnchorStyles.Left;
			this.imagelabel.Location = new System.Drawing.Point(0,7);
			this.imagelabel.Name = "imagelabel";
			this.imagelabel.Size = new System.Drawing.Size(16,16);
			this.imagelabel.TabIndex = 0;
			this.imagelabel.TextAlign = ContentAlignment.MiddleLeft;

			this.textlabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textlabel.Location = new System.Drawing.Point(20,0);
			this.textlabel.Name = "textlabel";
			this.textlabel.Size = new System.Drawing.Size(100,30);
			this.textlabel.TabIndex = 1;
			this.textlabel.Text = "Navigation Item";
			this.textlabel.TextAlign = ContentAlignment.MiddleLeft;

			this.Controls.Add(this.textlabel);
			this.Controls.Add(this.imagelabel);

			this.Name = "NavigationItem";
			this.Size = new Size(120,30);
			this.ResumeLayout(false);
		}
		#region Properties
		/// <summary>
		/// Forwards to the text label only; the image label and the panel's own base font are left
		/// unchanged.
		/// </summary>
		public override Font Font
		{
			get{ return this.textlabel.Font; }
			set{ this.textlabel.Font = value; }
		}
		/// <summary>
		/// Replaces the text label's font with Tools.BoldFont or Tools.PlainFont, discarding any
		/// font set through Font.
		/// </summary>
		[Category("Navigation Custom Properties")]
		[DefaultValue(false)]
		[Description("Sets whether this component's text should be displayed bold or not.")]
		public bool Bold
		{
			get{ return this.bold; }
			set{
				this.bold = value;
				if(this.bold)
					this.textlabel.Font = Rendavan.Gui.Util.Tools.BoldFont;
				else
					this.textlabel.Font = Rendavan.Gui.Util.Tools.PlainFont;
			}
		}

		[Category("Navigation Custom Properties")]
		[DefaultValue("NonClickableNavitagionItem")]
		[Description("Sets the text for this non-clickable navigation item.")]
		public override String Text
		{
			get{ return this.textlabel.Text; }
			set{ this.textlabel.Text = value; }
		}

		/// <summary>
		/// Write-only. A value outside the enum leaves selectedimage null and clears the image
		/// label.
		/// </summary>
		[Category("Navigation Custom Properties")]
		[Description("Sets the image to be displayed by this component.")]
		public ItemImage SelectedImage
		{
			set{
				Image selectedimage = null;
				switch(value)
				{
					case ItemImage.BULLET:
						selectedimage = Rendavan.Gui.Util.ResourceManager.Bullet;
						break;
					case ItemImage.HELP:
						selectedimage = Rendavan.Gui.Util.ResourceManager.Help;
						break;
					case ItemImage.EXPAND:
						selectedimage = Rendavan.Gui.Util.ResourceManager.Expand;
						break;
					case ItemImage.COLLAPSE:
						selectedimage = Rendavan.Gui.Util.ResourceManager.Collapse;
						break;
				}
				this.imagelabel.Image = selectedimage;

			}
			
		}
		#endregion

		#region private Methods
		/// <summary>
		/// Starts with the bullet image and bold text; NavigationPanel never changes either, so the
		/// overlay keeps them.
		/// </summary>
		private void AdjustComponent() 
		{
			logger.Fine("Adjusting Non-Clickable Navigation Item");
			this.imagelabel.Image = Rendavan.Gui.Util.ResourceManager.Bullet;
			this.Bold = true;
		}
		#endregion
	}
}
