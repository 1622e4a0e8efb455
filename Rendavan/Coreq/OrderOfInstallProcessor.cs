/*
 * Runs the inherited CoreqProcessor pipeline unchanged and returns its pick list.
 */
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Engine;
using Rendavan.Util.Log;


namespace Rendavan.Coreq
{
	public class OrderOfInstallProcessor : CoreqProcessor
	{
		private static RendavanLogger rendavanLog = RendavanLogger.Instance;

		protected override Update[] ProcessUpdatesImplementation(Update[] updates)
		{
			Update[] updatesInPickList = base.ProcessUpdatesImplementation(updates);
			return updatesInPickList;
		}
	}
}
