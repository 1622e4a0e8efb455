/*
 * Loads each candidate's coreqs and returns the candidates in install order. Only updates without
 * a coreq list are kept at the top level, ordered by reboot type. A recursive pass then places
 * each update's children after it, taking only children that are among the original candidates.
 * The list is logged before and after ordering.
 */
using System;
using System.Collections;
using System.Text;

using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Coreq;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util.Log;
using Rendavan.Util.Log;

namespace Rendavan.Coreq
{
	public class LoadCoreqsProcessor : AbstractUpdateProcessor
	{
		private static RendavanLogger rendavanLog = RendavanLogger.Instance;

		protected override Update[] ProcessUpdatesImplementation(Update[] ups)
		{
			GUR2.CandidateUpdates = ups;//to avoid deps with other updates in GUR2
			foreach (Update up in ups)
				up.LoadUpdateCoreqs();

			rendavanLog.Logger.Log(Level.DEBUG, "Candidate list:\r\n" + GetUpdateListAsString(ups));
			//ordering by corequistement
			Update[] orderedUps = GetUncoreqUpdates(ups);
			orderedUps = OrderUpdatesByRebootType(orderedUps);
			orderedUps = OrderUpdatesByCoreq(orderedUps, ups);
			rendavanLog.Logger.Log(Level.DEBUG, "Resulted order of candidate list:\r\n" + GetUpdateListAsString(orderedUps));

			return orderedUps;
		}

		/// <summary>
		/// Updates that have coreqs are dropped here; they come back only if they are a child
		/// reached in OrderUpdatesByCoreq.
		/// </summary>
		private Update[] GetUncoreqUpdates(Update[] ups)
		{
			ArrayList list = new ArrayList();
			foreach (Update up in ups)
				if (up.Detector == null || (up.Detector.CoreqUpdates == null))
					list.Add(up);

			return (Update[]) list.ToArray(typeof(Update));
		}

		/// <summary>
		/// Three stable passes: other and null reboot types first, then LOW_IMPACT, then
		/// SYSTEM_INSTALLER. Example: [S, N, L] with those types becomes [N, L, S].
		/// </summary>
		private Update[] OrderUpdatesByRebootType(Update[] ups)
		{	
			ArrayList list = new ArrayList();
			//add UPDATES ALL REBOOT TYPE != Low-Impact && != System Installer Reboot
			foreach (Update up in ups)
				if (up.Package.Reboot == null
					|| ((up.Package.Reboot.Type != RebootType.LOW_IMPACT) && (up.Package.Reboot.Type != RebootType.SYSTEM_INSTALLER)))
					list.Add(up);

			//add UPDATES Low-Impact
			foreach (Update up in ups)
				if ((up.Package.Reboot != null) && (up.Package.Reboot.Type == RebootType.LOW_IMPACT))
					list.Add(up);

			//add UPDATES System Installer Reboot
			foreach (Update up in ups)
				if ((up.Package.Reboot != null) && (up.Package.Reboot.Type == RebootType.SYSTEM_INSTALLER))
					list.Add(up);

			return (Update[])list.ToArray(typeof(Update));
		}

		private Update[] OrderUpdatesByCoreq(Update[] ups, Update[] updates)
		{
			return OrderUpdatesByCoreq(ups, updates, new ArrayList());
		}

		/// <summary>
		/// Walks ups in order and adds each one that is also in updates, then recurses into its
		/// children. FilterUpdates then moves the returned children to the end, so they come after
		/// their parent even if they were added earlier. parents holds the current path, so a child
		/// that loops back to an ancestor is not expanded again.
		/// </summary>
		private Update[] OrderUpdatesByCoreq(Update[] ups, Update[] updates, ArrayList parents)
		{
			ArrayList list = new ArrayList();
			//add updates not coreq
			foreach (Update up in ups)
			{
				// Equals with the candidate array filters out children that were never candidates,
				// and IndexOf prevents duplicates.
				foreach (Update up2 in updates)
					if (up2.Equals(up) && list.IndexOf(up) < 0)
						list.Add(up);

				if (up.Detector != null && up.Detector.ChildUpdates != null && parents.IndexOf(up) < 0)
				{
					parents.Add(up);
					FilterUpdates(list, OrderUpdatesByCoreq(up.Detector.ChildUpdates, updates, parents));
					parents.Remove(up);
				}
			}

			return (Update[]) list.ToArray(typeof(Update));
		}

		/// <summary>
		/// Moves each given update to the end of list, adding it if absent, and keeps the order of
		/// the given array.
		/// </summary>
		private void FilterUpdates(ArrayList list, Update[] updates)
		{
			foreach (Update up in updates)
			{
				if (list.IndexOf(up) >= 0)
					list.Remove(up);

				list.Add(up);
			}
		}

		private string GetUpdateListAsString(Update[] ups)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Update up in ups)
			{
				string reboot;
				if (up.Package.Reboot != null)
					reboot = ((int)up.Package.Reboot.Type).ToString();
				else
					reboot = "null";

				sb.AppendFormat("{0}[reboot type {1}]\r\n", up.Title, reboot);
			}

			return sb.ToString();
		}
	}
}
