/*
 * States of a worker thread at close time, from safe to close through cancelling a critical
 * process.
 */
namespace Rendavan.Gui
{
	public enum ThreadStatus
	{
		SafeClose,
		CriticalProcessRunning,
		CancelingCriticalProcess,
		CancelSuccessful,
		ProcessFinishedAlready,
	}
}
