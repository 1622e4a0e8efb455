using System;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// TableDataGrid
	//
	////////////////////////////////////////////////////////////
	// One row of the Extras tab: the page, image, summary and title of an
	// extra package. Rows sort by priority, lowest number first.
	public class TableDataGrid : IComparable {
		private string url;
		private string imgFile;
		private string summary;
		private string title;
		private int priority;

		public TableDataGrid(string url, string imgFile, string summary, string title, int priority) {
			this.url = url;
			this.imgFile = imgFile;
			this.summary = summary;
			this.title = title;
			this.priority = priority;
		}

		public string Url {
			get { return url; }
		}

		public string ImageFile {
			get { return imgFile; }
		}

		public string Summary {
			get { return summary; }
		}

		public string Title {
			get { return title; }
		}

		public int Priority {
			get { return priority; }
		}

		/// <summary>
		/// A null or non-TableDataGrid argument sorts before this row. Equal priorities compare as
		/// 0.
		/// </summary>
		public int CompareTo(object obj) {
			TableDataGrid other = obj as TableDataGrid;
			if (other == null)
				return 1;
			return priority.CompareTo(other.priority);
		}
	}
}
