/*
 * Shows one ReviewUpdate panel for each UpdateDetails whose type is not PICKLIST, stacked under a
 * bold title, and builds install and defer lists from them. The constructor stores the details and
 * two handlers, builds the title and inner panel, then adds the panels and grows its own height by
 * each one. Pressing a panel's review button removes that panel, marks its details PICKLIST and
 * calls the review handler. The install and defer lists are rebuilt from the remaining panels each
 * time either property is read.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// Lists the update groups to review, install or defer.
	/// </summary>
	public class ReviewGrid : Panel
	{
		private RendavanLogger logger = RendavanLogger.Instance;

        Panel updatepanel;
        ArrayList reviewlist;
		SULabel title;
		SULabel empty;

		Rendavan.Beans.Update[] updatestoinstall = null;
		Rendavan.Beans.Update[] updatestodefer = null;
		Rendavan.Gui.CustomComponents.UpdateDetails[] updatedetails;
		EventHandler reviewhandler;
		EventHandler deferhandler;
		int ylocation = 0;
		
		/// <summary>
		/// eh must hold at least two handlers: the first runs after a review button press, and the
		/// second is attached as every panel's defer action.
		/// </summary>
		public ReviewGrid(UpdateDetails[] upd, EventHandler[] eh)
		{
			logger.Fine("Creating Review Grid");
			updatedetails = upd;
			reviewhandler = eh[0];
			deferhandler = eh[1];
			InitializeComponent();
			AdjustComponent();
			UseUpdates();
		}

		private void InitializeComponent()
        {          
			updatepanel = new System.Windows.Forms.Panel();
			title = new SULabel();
			this.SuspendLayout();
			// 
			// updatepanel
			// 
			this.updatepanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.updatepanel.Location = new System.Drawing.Point(0, 23);
			this.updatepanel.Name = "updatepanel";
			this.updatepanel.Size = new System.Drawing.Size(400, 87);
			this.updatepanel.TabIndex = 1;
			// 
			// UpdateTitle
			// 
			this.title.BackColor = System.Drawing.SystemColors.ControlLight;
			this.title.Dock = System.Windows.Forms.DockStyle.Top;
			this.title.Location = new System.Drawing.Point(0, 0);
			this.title.Name = "title";
			this.title.Size = new System.Drawing.Size(400, 23);
			this.title.TabIndex = 0;
			this.title.Text = "Type Of Updates";
			this.title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// put all components together
			this.Controls.Add(updatepanel);
			this.Controls.Add(title);
			this.Name = "ReviewGrid";
            this.Size = new System.Drawing.Size(400, 500);
			this.ResumeLayout(false);
        }

		/// <summary>
		/// Gets the updates that is to be installed
		/// </summary>
		public Rendavan.Beans.Update[] UpdatesToInstall
		{
			// Rebuilds both lists from the current panels on every read, so the result reflects
			// any panels removed since the last call.
			get
			{
				ProcessUpdatesToInstallDefer();
				return updatestoinstall; 
			}
		}

		/// <summary>
		/// Gets the updates that is to be deferred
		/// </summary>
		public Rendavan.Beans.Update[] UpdatesToDefer
		{
			get
			{
                ProcessUpdatesToInstallDefer();
				return updatestodefer; 
			}
		}

		/// <summary>
		/// Gets all the updates in a single array
		/// </summary>
		public Rendavan.Beans.Update[] AllUpdates
		{
			get
			{
				ArrayList allupdates = new ArrayList();
				
				foreach(ReviewUpdate ru in reviewlist)
				{
					foreach(Rendavan.Beans.Update u in ru.UpdateList)
						allupdates.Add(u);
				}

				return((Rendavan.Beans.Update[])Tools.RemoveRepeatItem(allupdates).ToArray(typeof(Rendavan.Beans.Update)));
			}
		}

		/// <summary>
		/// Gets all the UpdateDetails in an array
		/// </summary>
		public UpdateDetails[] AllUpdateDetails
		{
			get
			{
				return(updatedetails);
			}
		}

		/// <summary>
		/// Gets all the ReviewUpdate Panels in an array
		/// </summary>
		public ReviewUpdate[] ReviewUpdatePanels
		{
			get
			{
				return(reviewlist.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[]);
			}
		}

		public override string Text
		{
			get
			{
				return title.Text;
			}

			set
			{
				title.Text = value;
			}
		}

		/// <summary>
		/// Sets the required behaviour default member
		/// </summary>
		private void AdjustComponent()
        {
			logger.Fine("Adjusting Review Grid");	
			empty = new SULabel();
			empty.Location = new System.Drawing.Point(21, 10);
			empty.Name = "NoneSelected";
			empty.AutoSize = true;
			empty.Text = ResourceManager.GetString("NO_SELECTIONS_TEXT");
			reviewlist = new ArrayList();
			title.Font = Tools.BoldFont;
			// The title is ten pixels taller than its font size, and the grid starts at that
			// height before any panels are added.
			title.Height = 10 + (int)title.Font.Size;
			this.Height = title.Height;
            this.BackColor = System.Drawing.SystemColors.Window;
        }

		public void ArrangeItems()
		{
			ylocation = 0;
			// With no panels, the space kept is 20 pixels plus the height of the empty-selection
			// label.
			if(reviewlist.Count == 0)
				ylocation = 20 + empty.Height;
			else
			{
				foreach(ReviewUpdate ru in reviewlist)
				{
					ru.Location = new Point(0, ylocation);
					ru.Width = updatepanel.Width;
					ylocation = ylocation + ru.Height;
				}
			}
			this.Height = ylocation + title.Height;
		}

		private void SetTabOrder()
		{
			int count = reviewlist.Count;
			int count2 = 1;

			foreach(ReviewUpdate ru in reviewlist)
				ru.TabIndex = count - count2++;
		}

		private void UseUpdates()
		{
			ReviewUpdate ru;
			foreach(Rendavan.Gui.CustomComponents.UpdateDetails ud in updatedetails)
			{
				if(!ud.Type.Equals(UpdateDetails.ReviewType.PICKLIST))
				{
					ru = new ReviewUpdate(ud);
					ru.SetReviewAction(new EventHandler(ReviewButtonPressed));
					ru.SetDeferAction(deferhandler);
					AddUpdate(ru);
				}
			}

			if(reviewlist.Count == 0)
				AddEmpty();
			SetTabOrder();
		}

		private void AddUpdate(ReviewUpdate u)
		{
			u.Anchor =	AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right; 
			u.Dock = DockStyle.Top;
			ylocation += u.Height;
            updatepanel.Controls.Add(u);
			reviewlist.Add(u);
			this.Height = this.Height + u.Height;
		}

		private void AddEmpty()
		{
			updatepanel.Controls.Add(empty);
			this.Height = this.Height + 20 + empty.Height;
			empty.Invalidate();
		}

		private void RemoveUpdate(ReviewUpdate ru)
		{
			updatepanel.Controls.Remove(ru);
			reviewlist.Remove(ru);
			//Set type as picklist
			ru.UpdateDetails.Type = UpdateDetails.ReviewType.PICKLIST;
            // Both the inner panel and the grid shrink by the removed panel's height, and the
            // empty label returns once no panel remains.
            updatepanel.Height -= ru.Height;
			this.Height -= ru.Height;
			
			if(reviewlist.Count == 0)
				AddEmpty();
		}

		private void ReviewButtonPressed(object sender, EventArgs args)
		{
			// The sender is the button, and its grandparent control is taken to be the owning
			// ReviewUpdate. That panel is removed before the review handler runs through Invoke on
			// it.
			ReviewUpdate ru = (ReviewUpdate)((SUButton)sender).Parent.Parent;
			RemoveUpdate(ru);
			ru.Invoke(reviewhandler);
		}

		private void ProcessUpdatesToInstallDefer()
		{
			ArrayList updates = new ArrayList();
			ArrayList defers = new ArrayList();

			foreach(ReviewUpdate ru in reviewlist)
			{
				if(ru.UpdateDetails.Type.Equals(UpdateDetails.ReviewType.REVIEW))
				{
					foreach(Rendavan.Beans.Update u in ru.UpdateList)
						updates.Add(u);
				}
				else if(ru.UpdateDetails.Type.Equals(UpdateDetails.ReviewType.TODEFER))
				{
					foreach(Rendavan.Beans.Update u in ru.UpdateList)
					{
						// Updates already in DEFERRED status are left out of the defer list.
						if(u.Status != UpdateStatus.DEFERRED)
						    defers.Add(u);
					}
				}
			}

			updates = RemoveRepeat(updates);
			// Defers are first deduplicated by text. Then any update that is the same object as
			// one in the install list is dropped, so an update in both a review group and a defer
			// group is only installed.
			defers = RemoveRepeat(RemoveRepeat(defers), updates);

			updatestoinstall = (Rendavan.Beans.Update[])updates.ToArray(typeof(Rendavan.Beans.Update));
			updatestodefer = (Rendavan.Beans.Update[])defers.ToArray(typeof(Rendavan.Beans.Update));
		}

		private ArrayList RemoveRepeat(ArrayList arr)
		{
			for(int i=0; i<arr.Count; i++)
			{
				for(int j=i+1; j<arr.Count; j++)
				{
					// Entries count as repeats when their ToString results match. The later one is
					// removed and j is stepped back, so the item that slides into its place is
					// still checked.
					if(arr[i].ToString() == arr[j].ToString())
					{
						arr.RemoveAt(j);
						j--;
					}
				}
			}
			return(arr);
		}

		private ArrayList RemoveRepeat(ArrayList list1, ArrayList list2)
		{
			for(int i=0; i<list1.Count; i++)
			{
				for(int j=0;j<list2.Count;j++)
				{
					// Here == on object compares references, so an item is removed from list1 only
					// when the very same instance is in list2.
					if(list1[i] == list2[j])
					{
						list1.RemoveAt(i);
						i--;
						break;
					}
				}
			}
			return(list1);
		}
	}
}
