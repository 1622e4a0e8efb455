/*
 * Mostly write-only contract that a progress screen exposes to its ProgressThread. The thread sets
 * overall and per-item progress, step images, boldness and text, and passes MethodInvoker calls
 * through InvokeMethod.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.Util
{
	public interface ProgressScreen
	{
		ProgressThread ProgressThread
		{
			set;
		}
		string InstallingUpdate
		{
			set;
		}
		int OverallProgress
		{
			set;
		}
		Image ProgressImage
		{
			set;
		}
		int Percentaje
		{
			set;
		}
		void SetBoldStep(int which, bool bold);
		void SetStepImage(int which, Rendavan.Gui.CustomComponents.Step.StepImage image);
		void SetInstallNumber(int current, int total, int progress);
		void SetPercentaje(int val, string downloaded, string total, string remaining);
		void InvokeMethod(MethodInvoker invoker);
		void Start();
		void Cancel();
	}
}
