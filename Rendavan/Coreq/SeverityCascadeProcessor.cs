/*
 * Returns the given updates unchanged. The private helper matches severity between an update and
 * its coreqs.
 */
using System;
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Engine;
using Rendavan.Util.Log;

namespace Rendavan.Coreq
{
	public class SeverityCascadeProcessor : AbstractUpdateProcessor
	{
		private static RendavanLogger rendavanLog = RendavanLogger.Instance;
		protected override Update[] ProcessUpdatesImplementation(Update[] updates)
		{
			return updates;
		}

		/// <summary>
		/// Compares Severity.Type as integers. If a coreq's value is higher, the coreq takes the
		/// update's severity and the same rule is applied to the coreq's own coreqs. Otherwise the
		/// update takes the coreq's severity. Example: update 1 and coreq 3 set the coreq to 1;
		/// update 3 and coreq 1 set the update to 1. The updates argument is only passed along.
		/// </summary>
		private void OverrideCoreqsSeverity(Update update, Update[] updates)
		{
			Update[] coreqUpdates = update.Detector.CoreqUpdates;
			Update coreqUpdate = null;
			if (coreqUpdates != null)
			{
				for (int i = 0; i < coreqUpdates.Length; i++)
				{
					coreqUpdate = coreqUpdates[i];
					if (coreqUpdate != null)
					{
						if ((Convert.ToInt32(coreqUpdate.Package.Severity.Type) > Convert.ToInt32(update.Package.Severity.Type)) )
						{
							coreqUpdate.Package.Severity = update.Package.Severity;
							OverrideCoreqsSeverity(coreqUpdate, updates);
						}
						else
							update.Package.Severity = coreqUpdate.Package.Severity;
					}
				}
			}
		}
	}
}
