using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SUListView
	//
	////////////////////////////////////////////////////////////
	public class SUListView : ListView {
		public SUListView() {
			AutoArrange = false;
			BorderStyle = BorderStyle.FixedSingle;
			ForeColor = System.Drawing.SystemColors.MenuText;
			BackColor = System.Drawing.SystemColors.Window;
			FullRowSelect = true;
			GridLines = true;
			LabelWrap = false;
			MultiSelect = false;
			View = View.Details;
			Font = SystemInformation.MenuFont;

			// Add the event, using the delegate built inot the .NET Framework.
			ColumnClick += new ColumnClickEventHandler (SortColumn);
		}

		/// <summary>
		/// Sorts rows by the clicked column and flips that column's direction on every click. Every
		/// column must be an SUColumnHeader, or the cast throws.
		/// </summary>
		private void SortColumn(object sender, ColumnClickEventArgs e) { 
			SUColumnHeader ch = (SUColumnHeader) Columns[e.Column];
			
			// Swap the ascending value between true and false
			ch.Ascending = !ch.Ascending;
			
			// Get the number of items to be sorted by the fucntion.
			int itemCount = Items.Count;
			
			// Prepare for the sorting...
			BeginUpdate();
			
			// Create array to hold the data from each list item.
			// Create a wrapper object which contains the ListViewItem and the 
			// sortColumn index info as well as what data is in the column.
			ArrayList sortArray = new ArrayList();
			for (int i = 0; i < itemCount; i++) {
				// Every item needs a subitem at this column index, or the comparer's SubItems
				// lookup throws.
				sortArray.Add(new SortWrapper(Items[i], e.Column));
			}
			
			// Sort the list.
			sortArray.Sort(0, sortArray.Count, 
				new SortWrapper.SortComparer(ch.Ascending));
			
			//  Move the list back into the listview control in sorted order.
			Items.Clear();
			// Items was cleared above, so adding back in array order leaves the view in sorted
			// order.
			for (int i = 0; i < itemCount; i++) {
				Items.Add(((SortWrapper)sortArray[i]).sortItem);
			}
			EndUpdate();
			return;
		}

		/// <summary>
		/// Acts as a click on column index 2, so each call flips the direction. The view needs at
		/// least three columns.
		/// </summary>
		public void SortByDate() {
			SortColumn (this, new ColumnClickEventArgs (2));
		}
	}
	////////////////////////////////////////////////////////////
	//
	// SortWrapper
	//
	////////////////////////////////////////////////////////////
	public class SortWrapper {
		
		internal ListViewItem sortItem;
		internal int sortColumn;
	  
		public SortWrapper(ListViewItem Item, int iColumn) {
			sortItem = Item;
			sortColumn = iColumn;
		}
		
		/// <summary>
		/// Same text the comparer reads, so sortColumn must be a valid subitem index.
		/// </summary>
		public string Text {
			get { return sortItem.SubItems[sortColumn].Text; } 
		}
		
		////////////////////////////////////////////////////////////
		//
		// SortComparer
		//
		////////////////////////////////////////////////////////////
		public class SortComparer : IComparer {
			private bool ascending;
			
			public SortComparer(bool asc) {
				ascending = asc;
			}
			
			/// <summary>
			/// Tries a date comparison first. If either text fails to parse, the pair is compared
			/// as culture-sensitive strings.
			/// </summary>
			public int Compare(Object x, Object y) {
				SortWrapper swx = (SortWrapper) x;
				SortWrapper swy = (SortWrapper) y;

				// Get the sub-item values.
				string sx = swx.sortItem.SubItems[swx.sortColumn].Text;
				string sy = swy.sortItem.SubItems[swy.sortColumn].Text;
					
				int result = 0;
				
				// First, try to sort them as DateTimes
				try {
					IFormatProvider ifp = Thread.CurrentThread.CurrentCulture;
					// NoCurrentDateDefault gives a time-only string the minimum date instead of
					// today's.
					DateTimeStyles style = DateTimeStyles.NoCurrentDateDefault;
					DateTime dx = DateTime.Parse(sx, ifp, style);
					DateTime dy = DateTime.Parse(sy, ifp, style);
					result = dx.CompareTo(dy);
				}
				// If that didn't work, just do string comparison
				catch {
					result = sx.CompareTo(sy);
				}
				// Flips the sign for descending order, e.g. 1 becomes -1.
				return result * (ascending ? 1 : -1);
			}
		}
	}
}
