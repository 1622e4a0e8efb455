/*
 * Checks that the update array is not null, then hands it to the subclass's
 * ProcessUpdatesImplementation and returns that result.
 */
using System;
using Rendavan.Beans;


namespace Rendavan.Coreq
{
	public abstract class AbstractUpdateProcessor
	{
		private void ValidateArguments(Rendavan.Beans.Update[] updates)
		{
			if( updates == null )
				throw new System.NullReferenceException("Updates cannot be null");
		}

		public Update[] ProcessUpdates(Update[] updates)
		{
			ValidateArguments(updates);
			// Validation always runs first, so implementations can assume a non-null array.
			return ProcessUpdatesImplementation(updates);
		}

		protected abstract Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates);
	}
}
