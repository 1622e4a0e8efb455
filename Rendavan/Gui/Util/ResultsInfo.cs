/*
 * Holds the outcome of an update run as plain mutable fields: counts of installed, deferred,
 * download-failed and hidden updates, the array of updates that failed, and whether a reboot is
 * needed.
 */
using Rendavan.Gui.FlowScreens;
using Rendavan.Beans;

namespace Rendavan.Gui.Util
{
	public class ResultsInfo
	{
		private Update[] failedUpdates;
		private bool reboot;
		private int installed;
		private int deferred;
		private int downloadFailed = 0;
		private int hidden;

		public ResultsInfo()
		{
			installed = 0;
			failedUpdates = null;
			deferred = 0;
			downloadFailed = 0;
			hidden = 0;
			reboot = false;
		}

		/// <summary>
		/// Arguments go in this order: installed, failed updates, deferred, download-failed,
		/// hidden, reboot. The parameterless constructor starts every count at 0, FailedUpdates at
		/// null and RebootNeeded at false.
		/// </summary>
		public ResultsInfo( int i, Update[] fus, int d, int df, int h, bool r )
		{
			installed = i;
			failedUpdates = fus;
			deferred = d;
			downloadFailed = df;
			hidden = h;
			reboot = r;
		}

		public int InstalledUpdates { get { return installed; } set { installed = value; } }
		public Update[] FailedUpdates { get { return failedUpdates; } set { failedUpdates = value; } }
		public int DeferredUpdates { get { return deferred; } set { deferred = value; } }
		public int DownloadFailedUpdates { get { return downloadFailed; } set { downloadFailed = value; } }
		public int HiddenUpdates { get { return hidden; } set { hidden = value; } }
		public bool RebootNeeded { get { return reboot; } set { reboot = value; } }
	}
}
