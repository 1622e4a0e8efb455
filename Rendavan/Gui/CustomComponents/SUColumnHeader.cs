/*
 * Column header that carries a sort direction flag, which SUListView flips before each sort; it
 * starts false, so the first click sorts ascending.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SUColumnHeader
	//
	////////////////////////////////////////////////////////////
    public class SUColumnHeader : ColumnHeader {
	    private bool ascending;

	    public SUColumnHeader() {
	    }

	    public bool Ascending { 
		    get { return ascending; }
		    set { ascending = value; }
	    }
    }
}
