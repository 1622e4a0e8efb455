/*
 * A Windows Forms panel for one step of a flow, where the user reviews the updates they selected,
 * grouped into critical, recommended and optional grids, with a fourth "extra" grid that is built
 * but never shown. The constructor stores the mode, builds and localizes the controls, then fills
 * the grids; ArrangeItems lays everything out again whenever the panel is resized. Remove and
 * defer events from the grids run the coreq logic, which adjusts the defer state of related parent
 * panels and refreshes the count and size label. The public properties merge the grids' lists for
 * the caller, and SetActions attaches the caller's Back, Next and Cancel handlers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Beans;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
	public class ReviewUpdates : Panel, FocusScreen
	{
		private RendavanLogger logger = RendavanLogger.Instance;

		private Panel reviewpanel;
		private SULabel heading, disksize;
		private SUButton back, next, cancel;
		private ReviewGrid criticalgrid = null;
		private ReviewGrid recommendedgrid = null;
		private ReviewGrid optionalgrid = null;
		private ReviewGrid extragrid = null;
        PickList.PickListMode mode;
		/// <summary>
		/// Filled lazily from the three visible grids on the first read of ReviewUpdatePanels and
		/// never rebuilt; RemoveUpdateHandle takes entries out, so it is the set that
		/// FindUpdatePanel searches.
		/// </summary>
		private ArrayList allReviewUpdatePanels = null;

        /// <summary>
        /// Static, so every instance shares it; each SetUpdates call overwrites it.
        /// </summary>
        static UpdateDetails[] selectedAllUpdateDetails;

		public ReviewUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional, UpdateDetails[] extra, PickList.PickListMode m)
		{
            // The mode must be set before AdjustComponent, because SetNLSTexts reads it to pick
            // the heading and the Next button text.
            mode = m;
			InitializeComponent();
			AdjustComponent();
			// The grids are created last, so the first ArrangeItems call sees a null criticalgrid
			// and skips the grid sizing.
			SetUpdates(critical, recommended, optional, extra);
		}

		private void InitializeComponent()
		{
			this.cancel = new SUButton();
			this.next = new SUButton();
			this.back = new SUButton();
			this.disksize = new SULabel();
			this.heading = new SULabel();
			this.reviewpanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// cancel
			// 
			this.cancel.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.cancel.Location = new System.Drawing.Point(415, 365);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(70, 23);
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";
			// 
			// next
			// 
			this.next.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.next.Location = new System.Drawing.Point(334, 365);
			this.next.Name = "next";
			this.next.Size = new System.Drawing.Size(68, 23);
			this.next.TabIndex = 4;
			this.next.Text = "Next >";
			// 
			// back
			// 
			this.back.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.back.Location = new System.Drawing.Point(256, 365);
			this.back.Name = "back";
			this.back.Size = new System.Drawing.Size(66, 23);
			this.back.TabIndex = 3;
			this.back.Text = "< Back";
			// 
			// disksize
			// 
			this.disksize.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.disksize.AutoSize = true;
			this.disksize.Location = new System.Drawing.Point(21, 368);
			this.disksize.Name = "disksize";
			this.disksize.Size = new System.Drawing.Size(185, 17);
			this.disksize.TabIndex = 2;
			this.disksize.Text = "Total selected: 3 updates, 343.2 MB";
			// 
			// heading
			// 
			this.heading.Anchor = ((AnchorStyles) (((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.heading.Location = new System.Drawing.Point(21, 48);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(463, 17);
			this.heading.TabIndex = 0;
			this.heading.Text = "Review the updates you selected.  Click Next when you are ready to begin.";
			// 
			// reviewpanel
			// 
			this.reviewpanel.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right) 
				| AnchorStyles.Bottom)));
			this.reviewpanel.AutoScroll = true;
			this.reviewpanel.BorderStyle = BorderStyle.Fixed3D;
			this.reviewpanel.Location = new System.Drawing.Point(16, 80);
			this.reviewpanel.Name = "reviewpanel";
			this.reviewpanel.Size = new System.Drawing.Size(472, 272);
			this.reviewpanel.TabIndex = 1;
			// 
			// ReviewUpdates
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.reviewpanel);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.next);
			this.Controls.Add(this.back);
			this.Controls.Add(this.disksize);
			this.Controls.Add(this.heading);
			this.Name = "ReviewUpdates";
			this.Size = new System.Drawing.Size(505, 404);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Includes the hidden extra grid, so its updates count toward UpdatesCount and
		/// UpdatesSize.
		/// </summary>
		public Update[] AllUpdates
		{
			get 
			{
				ArrayList rups = new ArrayList();
				rups.AddRange(criticalgrid.AllUpdates);
				rups.AddRange(recommendedgrid.AllUpdates);
				rups.AddRange(optionalgrid.AllUpdates);
                rups.AddRange(extragrid.AllUpdates);


				return Tools.RemoveRepeatItem(rups).ToArray(typeof(Update)) as Update[]; 
			}
		}
		/// <summary>
		/// Unlike AllUpdates, this list is not passed through Tools.RemoveRepeatItem.
		/// </summary>
		public UpdateDetails[] AllUpdateDetails
		{
			get 
			{
				ArrayList rups = new ArrayList();
				rups.AddRange(criticalgrid.AllUpdateDetails);
				rups.AddRange(recommendedgrid.AllUpdateDetails);
				rups.AddRange(optionalgrid.AllUpdateDetails);
                rups.AddRange(extragrid.AllUpdateDetails);
       
                return rups.ToArray(typeof(UpdateDetails)) as UpdateDetails[]; 
			}
		}
		/// <summary>
		/// Only the three visible grids take part here; the extra grid is left out.
		/// </summary>
		public Update[] UpdatesToInstall
		{
			get 
			{
				ArrayList defer1 = new ArrayList();
				defer1.AddRange(criticalgrid.UpdatesToInstall);
				defer1.AddRange(recommendedgrid.UpdatesToInstall);
				defer1.AddRange(optionalgrid.UpdatesToInstall);

				return Tools.RemoveRepeatItem(defer1).ToArray(typeof(Update)) as Update[]; 
			}
		}
		public Update[] UpdatesToDefer
		{
			get 
			{
				ArrayList defer1 = new ArrayList();
				defer1.AddRange(criticalgrid.UpdatesToDefer);
				defer1.AddRange(recommendedgrid.UpdatesToDefer);
				defer1.AddRange(optionalgrid.UpdatesToDefer);

				// The deferred list is passed through Tools.RemoveRepeatItem, then handed with a
				// freshly built UpdatesToInstall list to the two-argument overload, so each read
				// also rebuilds the install list.
				defer1 = Tools.RemoveRepeatItem(defer1);

				ArrayList install = new ArrayList(this.UpdatesToInstall);

				return Tools.RemoveRepeatItem(defer1, install).ToArray(typeof(Update)) as Update[];
			}
		}
		public PickList.PickListMode Mode
		{
			get { return mode; }
		}

		private void AdjustComponent()
		{
			SetNLSTexts();
			// The buttons are measured after SetNLSTexts, so their sizes follow the localized
			// text.
			back.Size = Tools.GetLineSize(back);
			next.Size = Tools.GetLineSize(next);
			cancel.Size = Tools.GetLineSize(cancel);
			this.SizeChanged += new EventHandler(AdjustSize);
			ArrangeItems();
		}

		private void SetNLSTexts()
		{

            if (mode.Equals(PickList.PickListMode.NORMAL))
            {
                heading.Text = ResourceManager.GetString("REVIEW_UPDATES_HEADING_TEXT");
                next.Text = ResourceManager.GetString("DOWNLOAD_TEXT");
            }
            else 
            {
                heading.Text = ResourceManager.GetString("REVIEW_DEFERRED_UPDATES_HEADING_TEXT");
                next.Text = ResourceManager.GetString("INSTALL_TEXT");
            }

			back.Text = ResourceManager.GetString("BACK_TEXT");
			cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
			// A placeholder of zero updates; DiskCheck replaces it once SetUpdates has filled the
			// grids.
			disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", "0", Tools.GetByteSize(0));
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			this.reviewpanel.SuspendLayout();
			ArrangeItems();
			this.reviewpanel.ResumeLayout();
		}

		/// <summary>
		/// Sets the three visible grids to the review panel's client width and lays them out again;
		/// the extra grid is not touched.
		/// </summary>
		private void AdjustPanelSize(object sender, EventArgs args)
		{
			if(this.criticalgrid != null)
			{
				this.criticalgrid.Width = reviewpanel.ClientRectangle.Width;
				this.recommendedgrid.Width = reviewpanel.ClientRectangle.Width;
				this.optionalgrid.Width = reviewpanel.ClientRectangle.Width;

				this.criticalgrid.ArrangeItems();
				this.recommendedgrid.ArrangeItems();
				this.optionalgrid.ArrangeItems();
			}
		}

		private void ArrangeItems()
		{
			int actualheightfilled = 15;
			// actualwidthfilled is the x of the Back button, e.g. Width 505 with buttons 70, 68
			// and 66 gives 505 - 204 - 40 = 261, which puts Next at 337 and Cancel at 415.
			int actualwidthfilled = this.Width - this.cancel.Width - this.next.Width - this.back.Width - 40;

			this.heading.Width = this.Width - 41;

			actualheightfilled += Tools.ArrangeItem(this.heading, actualheightfilled, 0);

			this.reviewpanel.Location = new Point(50, actualheightfilled);

			// When the size label is wider than the space left of the buttons, it gets its own
			// row, so the review panel loses that row's height too.
			if(actualwidthfilled - this.disksize.Width < 0)
				this.reviewpanel.Size = new Size(Width - 100, Height - actualheightfilled - this.cancel.Height - this.disksize.Height - 35);
			else
				this.reviewpanel.Size = new Size(Width - 100, Height - actualheightfilled - this.cancel.Height - 30);

			if(this.criticalgrid != null)
			{
				this.criticalgrid.Width = reviewpanel.ClientRectangle.Width;
				this.recommendedgrid.Width = reviewpanel.ClientRectangle.Width;
				this.optionalgrid.Width = reviewpanel.ClientRectangle.Width;

				this.criticalgrid.ArrangeItems();
				this.recommendedgrid.ArrangeItems();
				this.optionalgrid.ArrangeItems();
			}
			
			
			// Two-row case with Height 404, label 17 and button 23: the label goes at y 339 and
			// the buttons at 361; in the one-row case both sit at 404 - 23 - 20 = 361.
			if(actualwidthfilled - this.disksize.Width < 0)
			{
				actualheightfilled = Height - this.disksize.Height - this.cancel.Height - 25;
				this.disksize.Location = new Point(21, actualheightfilled);
				actualheightfilled += disksize.Height + 5;
			}
			else
			{
				actualheightfilled = Height - this.cancel.Height - 20;
				this.disksize.Location = new Point(21, actualheightfilled);
			}

			this.back.Location = new Point(actualwidthfilled, actualheightfilled);
			this.next.Location = new Point(actualwidthfilled + this.back.Width + 10, actualheightfilled);
			this.cancel.Location = new Point(actualwidthfilled + this.back.Width + this.next.Width + 20, actualheightfilled);
		}

		/// <summary>
		/// Next is disabled when no visible updates remain, and nothing in this method enables it
		/// again.
		/// </summary>
		private void DiskCheck(object sender, EventArgs args)
		{
			this.disksize.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", this.UpdatesCount + "", Tools.GetByteSize(this.UpdatesSize));
			if(this.UpdatesCount == 0)
				this.next.Enabled = false;
		}

		private void RemoveUpdateHandle(object sender, EventArgs args)
		{
			ReviewUpdate rup = (ReviewUpdate)sender;
			// The coreq update runs before rup leaves the panel list, so the parent's child lookup
			// still counts rup, and its Length > 1 test means at least one other sibling.
			UpdateCoreqAfterRemoveUpdate(rup);
			allReviewUpdatePanels.Remove(rup);
			DiskCheck(sender, args);
		}
		/// <summary>
		/// Skips updates whose Package.Hide is set, while UpdatesSize adds the download size of all
		/// of them.
		/// </summary>
		private int UpdatesCount
		{
			get 
			{
				int size = 0;
				Update[] allups = this.AllUpdates;

				if(allups != null)
				{
					foreach(Update up in allups)
						if(!up.Package.Hide)
							size ++;
				}
				
				return size;	
			}
		}

		private long UpdatesSize
		{
			get 
			{
				long size = 0;
				Update[] allups = this.AllUpdates;

				if(allups != null)
				{
					foreach(Update up in allups)
						size += up.DownloadSize;
				}
				
				return size;	
			}
		}

		private void DeferUpdateHandle(object sender, EventArgs args)
		{
			// The sender is the defer check box, and its grandparent control is the ReviewUpdate
			// row.
			ReviewUpdate rup = (ReviewUpdate)((CheckBox)sender).Parent.Parent;
			UpdateCoreqAfterCheckDefer(rup);
		}

		/// <summary>
		/// For each parent reached through coreqs, the parent's other child panels are checked: the
		/// parent stays operable only if no other sibling remains, and if none of the siblings is
		/// unchecked and the removed row was not CHECKED, the parent is reset to UNCHECKED.
		/// </summary>
		private void UpdateCoreqAfterRemoveUpdate(ReviewUpdate rup)
		{
			if(rup.UpdateDetails.Update.Detector != null)
				if(rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
				{
					ReviewUpdate[] pups = this.FindParentPanel(rup.UpdateDetails.Update);

					if(pups != null)
					{
						for(int i=0; i<pups.Length; i++)
						{
							ReviewUpdate pup = pups[i];
							if(pup != null)
							{
								bool anyotherunchecked = false;
								bool hasothersibling = false;

								ReviewUpdate[] cups = this.FindChildPanel(pup.UpdateDetails.Update);
								if(cups != null && cups.Length > 1)
								{
									for(int ii=0; ii<cups.Length; ii++)
									{
										if(cups[ii] != rup)
										{
											anyotherunchecked = (anyotherunchecked || (cups[ii] != null && cups[ii].UpdateDeferStatus != DeferStatus.CHECKED));
											hasothersibling = (hasothersibling || cups[ii] != null);
											if(anyotherunchecked && hasothersibling)
												break;
										}
									}
								}
								// A parent with one remaining sibling, e.g. children A and B where
								// B is removed and A remains, gets CanBeOperated false.
								pup.CanBeOperated = !hasothersibling;
								if(!anyotherunchecked && rup.UpdateDeferStatus != DeferStatus.CHECKED)
									pup.UpdateDeferStatus = DeferStatus.UNCHECKED;
							}
						}
					}
				}
		}

		private void UpdateCoreqAfterCheckDefer(ReviewUpdate rup)
		{
			if(rup.UpdateDetails.Update.Detector != null)
				if(rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
				{
					ReviewUpdate[] pups = this.FindParentPanel(rup.UpdateDetails.Update);

					if(pups != null)
					{
						for(int i=0; i<pups.Length; i++)
						{
							ReviewUpdate pup = pups[i];
							if(pup != null)
							{
								// anyotherunchecked starts true only if rup is CHECKED, and it
								// stays true only while every other non-null child of the parent
								// is CHECKED as well.
								bool anyotherunchecked = (rup.UpdateDeferStatus == DeferStatus.CHECKED);

								ReviewUpdate[] cups = this.FindChildPanel(pup.UpdateDetails.Update);
								if(cups != null && cups.Length > 1)
								{
									for(int ii=0; ii<cups.Length; ii++)
									{
										if(cups[ii] != rup)
										{
											anyotherunchecked = (anyotherunchecked && (cups[ii] == null || cups[ii].UpdateDeferStatus == DeferStatus.CHECKED));
											if(!anyotherunchecked)
												break;
										}
									}
								}
								// A parent is marked CHECKED only when all of its children are
								// deferred; any child that is UNCHECKED or CANNOTDEFFER marks the
								// parent CANNOTDEFFER.
								switch(rup.UpdateDeferStatus)
								{
									case DeferStatus.CHECKED:
										if(anyotherunchecked)
											pup.UpdateDeferStatus = DeferStatus.CHECKED;
										break;
									case DeferStatus.UNCHECKED:
									case DeferStatus.CANNOTDEFFER:
										pup.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
										break;
								}
							}
						}
					}
				}
		}

		/// <summary>
		/// Every panel is shown every other panel's details, which makes n*(n-1) calls; each access
		/// to ReviewUpdatePanels also copies the list into a new array.
		/// </summary>
		private void UpdateCoreqAfterNew()
		{
			for(int i=0; i< this.ReviewUpdatePanels.Length; i++)
			{
				for(int j=0; j< this.ReviewUpdatePanels.Length; j++)
				{
					if(i != j)
						this.ReviewUpdatePanels[j].UpdateCoreqAfterNew(this.ReviewUpdatePanels[i].UpdateDetails);
				}
			}
		}

		/// <summary>
		/// Matches by reference on the Update object, and returns null when the update has no row
		/// in the three visible grids.
		/// </summary>
		private ReviewUpdate FindUpdatePanel(Update up)
		{
			for(int i=0; i<this.ReviewUpdatePanels.Length; i++)
			{
				if(this.ReviewUpdatePanels[i].UpdateDetails.Update == up)
					return this.ReviewUpdatePanels[i];
			}
			return null;
		}

		public void SetFocusScreen() { next.Focus(); }
	   
		/// <summary>
		/// Expects at least three handlers, in the order Back, Next, Cancel.
		/// </summary>
		public void SetActions(EventHandler[] eh)
		{
			this.back.Click += eh[0];
			this.next.Click += eh[1];
			this.cancel.Click += eh[2];
		}

		private void SetUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional, UpdateDetails[] extra)
		{
			this.reviewpanel.SuspendLayout();

            // Only critical, recommended and optional are joined; the extra updates are left out.
            selectedAllUpdateDetails=Tools.JoinLists(critical, Tools.JoinLists(recommended, optional));



            // Docked to the top, the grid added last docks first, so critical ends up above
            // recommended, which sits above optional.
            this.optionalgrid = new ReviewGrid(optional, new EventHandler[] {new EventHandler(RemoveUpdateHandle), new EventHandler(DeferUpdateHandle)});
			this.optionalgrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.optionalgrid.Text = ResourceManager.GetString("REVIEW_OPTIONAL_UPDATES_TEXT");
			this.reviewpanel.Controls.Add(this.optionalgrid);

			this.recommendedgrid = new ReviewGrid(recommended, new EventHandler[] {new EventHandler(RemoveUpdateHandle), new EventHandler(DeferUpdateHandle)});
			this.recommendedgrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.recommendedgrid.Text = ResourceManager.GetString("REVIEW_RECOMMENDED_UPDATES_TEXT");
			this.reviewpanel.Controls.Add(this.recommendedgrid);

			this.criticalgrid = new ReviewGrid(critical, new EventHandler[] {new EventHandler(RemoveUpdateHandle), new EventHandler(DeferUpdateHandle)});
			this.criticalgrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.criticalgrid.Text = ResourceManager.GetString("REVIEW_CRITICAL_UPDATES_TEXT");
			this.reviewpanel.Controls.Add(this.criticalgrid);

			// The extra grid gets an array of two null handlers and is never added to reviewpanel,
			// yet it still feeds AllUpdates and AllUpdateDetails.
			this.extragrid = new ReviewGrid(extra, new EventHandler[2]);
			this.extragrid.Visible = false;
            // Runs after all grids exist; its first read of ReviewUpdatePanels fills the cached
            // panel list.
            this.UpdateCoreqAfterNew();
            
			this.reviewpanel.ResumeLayout();
			this.DiskCheck(this, EventArgs.Empty);
		}
			
		/// <summary>
		/// Walks Detector.CoreqUpdates, and where a coreq has no row of its own, recurses through
		/// that coreq's own coreqs, so rows further up the chain are still found.
		/// </summary>
		private ReviewUpdate[] FindParentPanel(Update up)
		{
			ArrayList ups = new ArrayList();
			if(up.Detector.CoreqUpdates != null)
			{
				for(int i=0; i<up.Detector.CoreqUpdates.Length; i++)
				{
					ReviewUpdate rup = FindUpdatePanel(up.Detector.CoreqUpdates[i]);
					if(rup != null)
						ups.Add(rup);
					else
					{
						ReviewUpdate[] jjj = FindParentPanel(up.Detector.CoreqUpdates[i]);
						if(jjj.Length > 0)
							ups.AddRange(jjj);
					}
				}
			}

			return ups.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[];
		}

		/// <summary>
		/// The same walk as FindParentPanel, but over Detector.ChildUpdates.
		/// </summary>
		private ReviewUpdate[] FindChildPanel(Update up)
		{
			ArrayList ups = new ArrayList();
			if(up.Detector.ChildUpdates != null)
			{
				for(int i=0; i<up.Detector.ChildUpdates.Length; i++)
				{
					ReviewUpdate rup = FindUpdatePanel(up.Detector.ChildUpdates[i]);
					if(rup != null)
						ups.Add(rup);
					else
					{
						ReviewUpdate[] jjj = FindChildPanel(up.Detector.ChildUpdates[i]);
						if(jjj.Length > 0)
							ups.AddRange(jjj);
					}
				}
			}
			return ups.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[];
		}

		public ReviewUpdate[] ReviewUpdatePanels
		{
			get
			{
				if(this.allReviewUpdatePanels == null)
				{
					this.allReviewUpdatePanels = new ArrayList();
					this.allReviewUpdatePanels.AddRange(this.criticalgrid.ReviewUpdatePanels);
					this.allReviewUpdatePanels.AddRange(this.recommendedgrid.ReviewUpdatePanels);
					this.allReviewUpdatePanels.AddRange(this.optionalgrid.ReviewUpdatePanels);
				}
                

				// Returns a new array on each call, so callers cannot change the cached list
				// through it.
				return allReviewUpdatePanels.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[];
			}
		}

        public static UpdateDetails[] SelectedAllUpdateDetails
        {
            get { return selectedAllUpdateDetails; }
        }


	}
}
