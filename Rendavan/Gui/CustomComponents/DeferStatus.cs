/*
 * State of a defer option: not allowed, checked or unchecked.
 */
namespace Rendavan.Gui.CustomComponents
{
	public enum DeferStatus
	{
		CANNOTDEFFER, CHECKED, UNCHECKED,
	}
}
