/*
 * Drives a progress screen while a long SDK call runs on a background thread. The constructor
 * binds one of three entry methods (search, install, deferred install) to a worker thread, and
 * Start launches it. Each entry method starts a reporter thread that polls the SDK's current task
 * to animate steps and percentages, makes the blocking SDK call itself, then aborts the reporter
 * and asks the controller for the next screen. Both threads share currentstep and processfinished,
 * and SetThreadStatus guards threadstatus. Stop and Pause come from other threads through
 * nextscreen, threadstatus and pausing, and the worker reads them once its SDK call returns.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Engine.Process;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Sdk.Event;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.Quest;

namespace Rendavan.Gui.Util
{

	/// <summary>
	/// The ProgressScreen setter should be called before Start, because the worker and reporter
	/// methods use progressscreen without checking it for null.
	/// </summary>
	public class ProgressThread
	{

		/// <summary>
		/// Chooses which Init method the constructor binds. TerminateCurrentThread also reads it to
		/// pick which reporter threads to abort, and it aborts none for INSTALLDEFERRED.
		/// </summary>
		public enum ProgressType
		{
			SEARCH,
			INSTALL,
			INSTALLDEFERRED
		}


		/// <summary>
		/// SafeClose and CriticalProcessRunning tell Stop whether it can cancel at once.
		/// CancelSuccessful and CancelingCriticalProcess record a Stop request.
		/// ProcessFinishedAlready marks the SDK call as returned. All changes go through
		/// SetThreadStatus.
		/// </summary>
		public enum ThreadStatus
		{
			SafeClose,
			CriticalProcessRunning,
			CancelingCriticalProcess,
			CancelSuccessful,
			ProcessFinishedAlready,
		}


		// Constants
		private const int hellomax = 15; //Percentage at the end of hello
		/// <summary>
		/// Used as Total in every reporter loop: the loop ends when the SDK value reaches it, and
		/// the smoothed value is kept below it.
		/// </summary>
		private const int taskmax = 99; //Percentage of end of process


		private GUIController controller;

		private ProgressType progresstype;

		private ProgressScreen progressscreen;

		private SystemProperties properties;

		private Update[] updatedetails;

		/// <summary>
		/// SEARCH and INSTALLDEFERRED start out critical. INSTALL starts at SafeClose and becomes
		/// critical only when ReportInstallationProgress reaches step 3.
		/// </summary>
		private ThreadStatus threadstatus = ThreadStatus.SafeClose;

		/// <summary>
		/// Runs the Init method chosen in the constructor. It is created there and started only by
		/// Start.
		/// </summary>
		private Thread startThread;

		/// <summary>
		/// Reporter for the first search phase. INSTALL mode never creates it.
		/// </summary>
		private Thread helloprogressthread;

		private Thread listprogressthread;

		/// <summary>
		/// Reporter thread for both install modes.
		/// </summary>
		private Thread installthread;

		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Reporter loops run until this is true. Reporters clear it on entry and set it when the
		/// SDK value reaches Total.
		/// </summary>
		private bool processfinished = true;

		/// <summary>
		/// Used only as the lock object in SetThreadStatus.
		/// </summary>
		private string safeclose = "";

		/// <summary>
		/// Stop sets this. The worker compares it with "EXIT" and "CANCEL", and an empty value
		/// means no Stop was requested.
		/// </summary>
		private string nextscreen = string.Empty;

		/// <summary>
		/// Index of the highlighted step. Reporter threads advance it, the worker reads it to mark
		/// a failed step, and it carries over from the hello reporter to the search reporter.
		/// </summary>
		private int currentstep;

		/// <summary>
		/// Pause sets this. While it is true, GotoStep and most overall-bar updates are skipped.
		/// </summary>
		private bool pausing = false;


		public ProgressScreen ProgressScreen
		{
			set
			{
				progressscreen = value;
			}
		}

		/// <summary>
		///			Constructor.
		/// </summary>
		/// <param name="c"></param>
		/// <param name="progtype"></param>
		public ProgressThread(GUIController c, ProgressType progtype)
		{
			controller = c;
			progresstype = progtype;
			ThreadStart st = null;

			// Starting SEARCH and INSTALLDEFERRED as critical means a Stop during them becomes
			// CancelingCriticalProcess, and the worker finishes the move instead of Stop aborting
			// right away.
			switch (progresstype)
			{
				case ProgressType.SEARCH:
					threadstatus = ThreadStatus.CriticalProcessRunning;
					st = new ThreadStart(InitSearch);
					break;

				case ProgressType.INSTALL:
					st = new ThreadStart(InitInstall);
					break;

				case ProgressType.INSTALLDEFERRED:
					threadstatus = ThreadStatus.CriticalProcessRunning;
					st = new ThreadStart(InitInstallDeferred);
					break;
			}

			// The thread is only created here. Start launches it, and a Thread can be started only
			// once.
			startThread = new Thread(st);
			startThread.Name = "GUIProgress";
		}


		/// <summary>
		/// 	Initializes the search call to SDK.
		/// </summary>
		private void InitSearch()
		{
			logger.Info("GUI -- Reporting progress for the Search");

			// Search runs in two phases. The hello reporter animates about 0–15 while
			// GetSystemProperties blocks, then the search reporter continues from 15 while
			// GetApplicableUpdates blocks.
			ThreadStart st = new ThreadStart(ReportHelloProgress);
			helloprogressthread = new Thread(st);
			helloprogressthread.Name = "GUIHelloThread";
			bool ok = false;

			try
			{
				helloprogressthread.Start();
				properties = controller.Sdk.GetSystemProperties();
				// The hello reporter is aborted before the status changes. SafeClose does not
				// overwrite CancelingCriticalProcess, so a Stop that arrived during
				// GetSystemProperties is still seen by the check below.
				TerminateCurrentThread();
				SetThreadStatus(ThreadStatus.SafeClose);

				// A cancel recorded during the critical hello phase is resolved here: "EXIT" shuts
				// down, any other target returns to main, and ok stays false so no search starts.
				if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
				{
					if (nextscreen.Equals("EXIT"))
						controller.ShutdownApplication();
					else
						progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
				}
				else
				{
					controller.Model.SystemProperties = properties;

					// When the session asks for user information, the search goes on only if
					// DisplayUserInformation returns true.
					if (controller.Model.SessionDisplayUserInformation)
					{
						if (controller.DisplayUserInformation())
							ok = true;
						else
							progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
					}
					else
					{
						ok = true;
					}
				}
			}
			catch (Exception e)
			{
				// In both branches ok stays false, so the search phase is skipped.
				// RestartNeededException only shows the error and leaves the step image and screen
				// alone.
				TerminateCurrentThread();

				// Handle error when thread hello failed due to restart needed flag
				if (e is RestartNeededException)
				{
					controller.ShowErrorMessage(e);
				}
				else
				{
					progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
					controller.ShowErrorMessage(e);
					progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
				}
			}

			if (ok)
			{
				// Set when the search failed with anything but NoResultsFoundException, which
				// sends the flow to the return-to-main branch instead of the result-screen choice.
				bool needCallHCLearnResults = false;
				st = new ThreadStart(ReportSearchProgress);
				listprogressthread = new Thread(st);
				listprogressthread.Name = "GUISearchThread";
				processfinished = false;

				// After the hello phase the status is SafeClose, so a Stop issued since then
				// becomes CancelSuccessful at once. In that case the reporter has already been
				// aborted and the task canceled, and the search is skipped.
				if (!threadstatus.Equals(ThreadStatus.CancelSuccessful))
				{
					try
					{
						listprogressthread.Start();

						updatedetails = controller.Sdk.GetApplicableUpdates(new searchingFolderDelegate(OnSearchingRepFolder), new showErrMsgDelegate(ShowErrorMessage));
						// This has no effect if a cancel was recorded first, so the
						// CancelSuccessful checks below still apply. SetStepsToDone also aborts
						// the reporter.
						SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
						SetStepsToDone();
					}
					catch (Exception e)
					{
						TerminateCurrentThread();
						progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);

						if (!threadstatus.Equals(ThreadStatus.CancelSuccessful))
						{
							controller.ShowErrorMessage(e);
						}

						// A NoResultsFoundException still reaches the result-screen choice. In a
						// new instance updatedetails is still null after a throw, so ShowUpToDate
						// is chosen.
						if (!(e is NoResultsFoundException))
						{
							needCallHCLearnResults = true;
						}
					}

					if (!needCallHCLearnResults && !threadstatus.Equals(ThreadStatus.CancelSuccessful))
					{
						MethodInvoker met;

						// The pick list appears only when updates exist, IsAllDeferOrHiddenUpdates
						// returns true for them, and the license notice is accepted. Declining the
						// notice returns to main, and every other case shows the up-to-date
						// screen.
						if (updatedetails != null && updatedetails.Length != 0 && controller.IsAllDeferOrHiddenUpdates(updatedetails))
						{
							if (controller.DisplayLicenseNotice(true))
							{
								controller.Model.PickListUpdates = updatedetails;
								met = new MethodInvoker(controller.SetPickList);
							}
							else
							{
								met = new MethodInvoker(controller.BackToMain);
							}
						}
						else
						{
							met = new MethodInvoker(controller.ShowUpToDate);
						}

						progressscreen.InvokeMethod(met);
					}
					else
					{
						// After a failure or cancel, the flow returns to main unless Stop asked
						// for "EXIT".
						if (!nextscreen.Equals("EXIT"))
							progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
					}
				}
			}
		}


		/// <summary>
		/// 	Puts the progress screen to end.
		/// </summary>
		private void SetStepsToDone()
		{
			//Terminating thread in case of success, since it can finish its execution
			TerminateCurrentThread();

			// Marks every step from currentstep up to index 4 as done and not bold, so steps the
			// reporter never reached still end DONE. Only this path sets the bar to taskmax (99).
			for (int i = currentstep; i < 5; i++)
			{
				progressscreen.SetBoldStep(i, false);
				progressscreen.SetStepImage(i, Step.StepImage.DONE);
			}
			progressscreen.OverallProgress = taskmax;
		}


		/// <summary>
		/// 	Report hello progress.
		/// </summary>
		private void ReportHelloProgress()
		{
			// Maps smoothed progress onto about 0–15 of the bar. For example, Current 98 gives
			// ceil(14.7) = 15.
			ReportProgress(0, 0.15f);
		}


		/// <summary>
		/// 	Report search progress.
		/// </summary>
		private void ReportSearchProgress()
		{
			// Starts at hellomax. For example, Current 60 gives 15 + ceil(51) = 66.
			ReportProgress(hellomax, 0.85f);
		}


		/// <summary>
		/// Bolds the given step and marks it processing, and marks the previous step done. For step
		/// 3 it marks step 1 done instead of 2. While paused it does nothing at all.
		/// </summary>
		private void GotoStep(int step)
		{
			if (!pausing)
			{
				if (step > 1)
				{
					// Hack to skip the activation of the step 3: computing updates
					if (step == 3)
					{
						progressscreen.SetBoldStep(step - 2, false);
						progressscreen.SetStepImage(step - 2, Step.StepImage.DONE);
					}
					else
					{
						progressscreen.SetBoldStep(step - 1, false);
						progressscreen.SetStepImage(step - 1, Step.StepImage.DONE);
					}
				}
				progressscreen.SetBoldStep(step, true);
				progressscreen.SetStepImage(step, Step.StepImage.PROCESSING);
			}
		}


		/// <summary>
		/// 	Updates the progress accordingly to the GroupProcess being called by SDK.
		/// </summary>
		/// <param name="initial"></param>
		/// <param name="factor"></param>
		private void ReportProgress(int initial, float factor)
		{
			int MyProgress = initial, Current = 0, SDKCurrent = 0, Total = taskmax, diff = 0;
			processfinished = false;
			// Starting at "x" makes the first task event always count as a new group.
			string currentgroup = "x";
			var currentTask = default(TaskEvent);
			this.progressscreen.OverallProgress = initial;

			// Polls every 20 ms until the task runs. Without this wait, the not-running branch
			// would set SDKCurrent to Total and end the loop at once.
			while (!controller.Sdk.IsTaskRunning())
			{
				Thread.Sleep(20);
			}

			while (!processfinished)
			{

				if (controller.Sdk.IsTaskRunning())
				{
					currentTask = controller.Sdk.getCurrentTaskProgress();

					// A new group name advances currentstep. For example, a first "HelloGroup"
					// calls GotoStep(1), leaving currentstep at 2, so the next group reaches 3
					// (downloading image). A later "RecognizerGroup" selects step 4 (installing
					// image).
					if (!currentgroup.Equals(currentTask.Event.GroupProcessName))
					{
						currentgroup = currentTask.Event.GroupProcessName;
						currentstep++;
						if (currentstep == 1 && currentgroup.Equals("HelloGroup"))
						{
							this.GotoStep(currentstep++);
							this.progressscreen.ProgressImage = ResourceManager.Sending;
						}
						if (currentstep == 3)
						{
							this.GotoStep(3);
							progressscreen.ProgressImage = ResourceManager.Downloading;
						}
						else if (currentgroup.Equals("RecognizerGroup"))
						{
							this.GotoStep(4);
							progressscreen.ProgressImage = ResourceManager.Installing;
						}
					}

					MyProgress = (int)(initial + currentTask.Progress * factor);

					SDKCurrent = currentTask.Progress;
				}
				else
				{
					// Once the SDK task stops running, SDKCurrent is forced to Total, so the check
					// below ends the loop.
					MyProgress = (int)(initial + Total * factor);
					SDKCurrent = Total;
				}



				logger.Fine("GUI reporting progress \n\t*****MyProgress=" + Current + "\n\t*****Current=" + SDKCurrent);
				// Current chases SDKCurrent. A gap over 20 adds 5 every 10 ms, over 12 adds 3
				// every 50 ms, over 6 adds 2 every 200 ms, and 0–6 adds 1 every 600 ms. When
				// Current is ahead, the loop sleeps 1.5 s per point of lead (a lead of 4 sleeps 6
				// s) and adds 1 only when the lead is under 10.
				diff = SDKCurrent - Current;
				if (SDKCurrent == Total)
				{
					processfinished = true;
				}
				else if (diff > 20)
				{
					Current += 5;
					Thread.Sleep(10);
				}
				else if (diff > 12)
				{
					Current += 3;
					Thread.Sleep(50);
				}
				else if (diff > 6)
				{
					Current += 2;
					Thread.Sleep(200);
				}
				else if (diff >= 0)
				{
					Current += 1;
					Thread.Sleep(600);
				}
				else if (diff < 0)
				{
					if (Math.Abs(diff) < 10)
						Current += 1;
					Thread.Sleep(1500 * Math.Abs(diff));
				}

				// Keeps Current at or below Total - 1 (98).
				if (Current > Total)
					Current = Total - 1;

				// During downloads, the scaled value and byte counts go to SetPercentaje.
				// Otherwise the bar gets initial + ceil(Current × factor), capped at Total - 2.
				// For example, in search 15 + ceil(83.3) = 99 becomes 97.
				if (currentTask != null && currentTask.Event.DownloadEvent != null)
				{
					progressscreen.SetPercentaje(initial + (int)(Math.Ceiling(Current * factor)),
												Tools.GetByteSize(currentTask.Event.DownloadEvent.BytesDownloaded),
												Tools.GetByteSize(currentTask.Event.DownloadEvent.TotalBytesToDownload),
												Tools.GetByteSize(currentTask.Event.DownloadEvent.BytesRemainig));
				}
				else
				{
					if (!pausing)
					{
						var val = initial + (int)(Math.Ceiling(Current * factor));
						progressscreen.OverallProgress = (val >= Total - 1 ? Total - 2 : val);
					}
				}

			}
		}


		/// <summary>
		/// 	Delegate that refreshes the screen when scans a new folder
		/// 	during the step 3.
		/// </summary>
		/// <param name="folderName"></param>
		private void OnSearchingRepFolder(string folderName)
		{
			// Passed to GetApplicableUpdates as a callback. It updates the screen only when the
			// screen is a SearchProgress and the SDK has a current task.
			TaskEvent progress = controller.Sdk.getCurrentTaskProgress();
			if (progress != null)
			{
				SearchProgress sp = progressscreen as SearchProgress;
				if (sp != null)
				{
					var currentFolder = progress.Event.SearchingEvent == null ? null : progress.Event.SearchingEvent.DisplayText;
					// A trimmed name that starts with the fixed help-center label is passed with
					// that label second. Any other name goes second, after the SDK's
					// SearchingEvent display text or null.
					if (folderName != null && folderName.Trim().IndexOf("Evritra Help Center") == 0)
					{
						sp.OnSearchingRepFolder(folderName.Trim(), "Evritra Help Center");
					}
					else
					{
						sp.OnSearchingRepFolder(currentFolder, folderName);
					}
				}
			}
		}


		/// <summary>
		/// Also passed to GetApplicableUpdates as a callback. A null exception is ignored.
		/// </summary>
		public void ShowErrorMessage(Exception e)
		{
			if (e != null)
			{
				controller.ShowErrorMessage(e);
			}
		}


		/// <summary>
		/// 	Initializes the install call to SDK.
		/// </summary>
		private void InitInstall()
		{
			logger.Info("GUI -- Reporting progress for the Install");
			// In a new instance currentstep goes from 0 to 1, and that step is shown processing
			// before the SDK call.
			currentstep++;
			progressscreen.SetBoldStep(currentstep, true);
			progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);

			//Animating the progress briefly...
			int i;
			// Runs 50 times with no delay, setting Percentaje to 0, 2, …, 98 and the overall bar
			// to i / 10 (0–9 by integer division).
			for (i = 0; i < 100; i = i + 2)
			{
				progressscreen.Percentaje = i;
				progressscreen.OverallProgress = i / 10;
			}

			ThreadStart st = new ThreadStart(ReportInstallProgress);
			installthread = new Thread(st);
			installthread.Name = "GUIInstallThread";
			try
			{
				installthread.Start();
				// Blocks until the SDK finishes. OnDownload(long) serves as the download callback.
				updatedetails = controller.Sdk.InstallUpdates(controller.Model.UpdatesToInstall, controller.Model.UpdatesToDefer, new downloadingDelegate(OnDownload));
				TerminateCurrentThread();
				SetThreadStatus(ThreadStatus.ProcessFinishedAlready);

				// A cancel recorded during installation ends with shutdown for "EXIT" and with the
				// results for any other target. Without that cancel, "CANCEL" returns to main, an
				// empty nextscreen shows the results, and any other value does nothing here.
				if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
				{
					if (nextscreen.Equals("EXIT"))
						controller.ShutdownApplication();
					else
					{
						controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
						ShowResults();
					}
				}
				else if (nextscreen.Equals("CANCEL"))
				{
					progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
				}
				else if (nextscreen.Equals(string.Empty))
				{
					controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
					ShowResults();
				}
			}
			catch (Exception e)
			{
				// When Stop asked for "EXIT", a failure is ignored. Otherwise the reporter is
				// aborted, the step is marked FAILED, the error is shown, and the flow returns to
				// main.
				if (!nextscreen.Equals("EXIT"))
				{
					TerminateCurrentThread();
					progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
					controller.ShowErrorMessage(e);
					progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
				}
			}
		}


		/// <summary>
		/// 	Report install progress.
		/// </summary>
		private void ReportInstallProgress()
		{
			// Starts the bar at 10, just above the 0–9 that InitInstall's animation reaches, and
			// spans 90% of the range.
			ReportInstallationProgress(10, 0.90f);
		}


		/// <summary>
		/// 	Refreshes the screen with installation progress information.
		/// </summary>
		/// <param name="initial"></param>
		/// <param name="factor"></param>
		private void ReportInstallationProgress(int initial, float factor)
		{
			//Handling the progress bars...
			int MyProgress = initial, Current = 0, SDKCurrent = 0, Total = taskmax, diff = 0;
			// Half of the scaled range, (int)(99 × 0.9 / 2) = 44, is the overall share given to
			// the step-2 phase before step 3.
			int step = (int)(Total * factor / 2);

			processfinished = false;
			string currentgroup = "x";
			var currentTask = default(TaskEvent);
			progressscreen.OverallProgress = initial;

			//Waiting for the SDK to report progress...
			while (!controller.Sdk.IsTaskRunning())
			{
			}

			while (!processfinished)
			{

				if (controller.Sdk.IsTaskRunning())
				{
					currentTask = controller.Sdk.getCurrentTaskProgress();

					// Reinitializing the counter for every new group process -- processfinished will not be calculated
					if (!currentgroup.Equals(currentTask.Event.GroupProcessName))
					{

						progressscreen.Percentaje = 0;

						currentgroup = currentTask.Event.GroupProcessName;

						progressscreen.SetBoldStep(currentstep, false);
						progressscreen.SetStepImage(currentstep, Step.StepImage.DONE);
						currentstep++;
						// DownloaderGroup forces step 2 and InstallerGroup forces step 3, marking
						// the skipped earlier steps done. This ties the step index to the group
						// name rather than to how many groups were seen.
						if (currentgroup.Equals("DownloaderGroup") && currentstep != 2)
						{
							progressscreen.SetBoldStep(1, false);
							progressscreen.SetStepImage(1, Step.StepImage.DONE);
							currentstep = 2;
						}
						else if (currentgroup.Equals("InstallerGroup") && currentstep != 3)
						{
							progressscreen.SetBoldStep(1, false);
							progressscreen.SetStepImage(1, Step.StepImage.DONE);
							progressscreen.SetBoldStep(2, false);
							progressscreen.SetStepImage(2, Step.StepImage.DONE);
							currentstep = 3;
						}
						switch (currentstep)
						{
							case 2:
								progressscreen.ProgressImage = ResourceManager.Downloading;
								break;
							case 3:
								// From here Stop records CancelingCriticalProcess instead of
								// aborting. SetThreadStatus refuses the change if a cancel already
								// succeeded.
								SetThreadStatus(ThreadStatus.CriticalProcessRunning);
								progressscreen.ProgressImage = ResourceManager.Installing;
								break;
						}

						Current = 0;
						progressscreen.SetBoldStep(currentstep, true);
						progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
					}

					// Smoothing follows Event.Progress, clamped at 0. The end test below instead
					// compares the last-read currentTask.Progress with Total.
					SDKCurrent = currentTask.Event.Progress;
					if (SDKCurrent < 0)
						SDKCurrent = 0;


				}
				else
				{
					MyProgress = (int)(initial + Total * factor);
					SDKCurrent = Total;
				}

				logger.Info("GUI reporting progress \n\t*****MyProgress=" + Current + "\n\t*****Current=" + SDKCurrent);
				// Uses the same chase with slower steps. A gap over 20 adds 3 every 10 ms, over 12
				// adds 2 every 50 ms, 0–12 adds 1 per second, and a lead adds 1 after sleeping 1 s
				// per point.
				diff = SDKCurrent - Current;
				if (currentTask.Progress == Total)
				{
					processfinished = true;
				}
				else if (diff > 20)
				{
					Current += 3;
					Thread.Sleep(10);
				}
				else if (diff > 12)
				{
					Current += 2;
					Thread.Sleep(50);
				}
				else if (diff >= 0)
				{
					Current += 1;
					Thread.Sleep(1000);
				}
				else if (diff < 0)
				{
					Current += 1;
					Thread.Sleep(1000 * Math.Abs(diff));
				}

				if (Current > Total)
					Current = Total - 1;

				// The bar is initial + (currentstep − 2) × step + SDKCurrent / 2 × factor, with
				// integer halving. For example, step 3 with SDKCurrent 50 gives 10 + 44 + 25 × 0.9
				// = 76.5, which truncates to 76.
				MyProgress = (int)(initial + (currentstep - 2) * step + (SDKCurrent / 2 * factor));

				// Download events go through OnDownload with initial + ceil(Current × 0.9).
				// Install events show the description and the counter with Current. Any other
				// event shows Current as the section percentage.
				if (currentTask.Event.DownloadEvent != null)
				{
					OnDownload(initial + (int)(Math.Ceiling(Current * factor)), currentTask.Event.DownloadEvent.BytesDownloaded);
				}
				else if (currentTask.Event.InstallEvent != null)
				{
					progressscreen.InstallingUpdate = currentTask.Event.InstallEvent.CurrentDescriptionInstalling;
					progressscreen.SetInstallNumber(currentTask.Event.InstallEvent.CurrentUpdateInstalled, currentTask.Event.InstallEvent.TotalUpdatesToInstall, Current);
				}
				else
				{
					progressscreen.Percentaje = Current;
				}

				if (!pausing)
					progressscreen.OverallProgress = MyProgress;
			}
		}


		/// <summary>
		/// 	Delegate that refreshes the screen when downloading updates.
		/// </summary>
		/// <param name="size"></param>
		private void OnDownload(int val, long size)
		{
			// Changes only an InstallProgress screen, and only while a DownloadEvent exists and
			// nothing is paused. The byte figures come from the SDK's current task rather than
			// from the size argument.
			TaskEvent progress = controller.Sdk.getCurrentTaskProgress();
			if (progress != null)
			{
				InstallProgress inspr = progressscreen as InstallProgress;
				if (inspr != null)
				{
					if (progress.Event.DownloadEvent != null)
					{
						if (!pausing)
							progressscreen.SetPercentaje(val, Tools.GetByteSize(progress.Event.DownloadEvent.BytesDownloaded),
												Tools.GetByteSize(progress.Event.DownloadEvent.TotalBytesToDownload),
												Tools.GetByteSize(progress.Event.DownloadEvent.BytesRemainig));

					}
				}
			}
		}


		/// <summary>
		/// 	Delegate that refreshes the screen when downloading updates.
		/// </summary>
		/// <param name="size"></param>
		private void OnDownload(long size)
		{
			// This overload is the SDK callback. It has no bar value, so it passes -1.
			OnDownload(-1, size);
		}


		/// <summary>
		/// 	Initializes the install call to SDK.
		/// </summary>
		private void InitInstallDeferred()
		{
			logger.Info("GUI -- Reporting progress for the Install Deferred");
			// Starts at step 2, so the first group the reporter sees moves to step 3 with the
			// installing image.
			currentstep = 2;
			ThreadStart st = new ThreadStart(ReportDeferredInstallProgress);
			installthread = new Thread(st);
			installthread.Name = "GUIInstallDeferredThread";
			try
			{
				installthread.Start();
				updatedetails = controller.Sdk.InstallDeferredUpdates(controller.Model.UpdatesToInstall);
				TerminateCurrentThread();
				SetThreadStatus(ThreadStatus.ProcessFinishedAlready);

				// Only a critical cancel with "EXIT" shuts down. Every other outcome parses and
				// shows the results.
				if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
				{
					if (nextscreen.Equals("EXIT"))
						controller.ShutdownApplication();
					else
					{
						controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
						ShowResults();
					}
				}
				else
				{
					controller.Model.InstallationSummary = Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
					ShowResults();
				}
			}
			catch (Exception e)
			{
				TerminateCurrentThread();
				progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
				controller.ShowErrorMessage(e);
				progressscreen.InvokeMethod(new MethodInvoker(controller.BackToMain));
			}
		}


		/// <summary>
		/// 	Refreshes the screen with installation progress information.
		/// </summary>
		private void ReportDeferredInstallProgress()
		{
			//Handling the progress bars...
			int MyProgress = 0, Current = 0, SDKCurrent = 0, Total = taskmax, diff = 0;
			processfinished = false;
			string currentgroup = "x";
			var currentTask = default(TaskEvent);

			//Waiting for the SDK to report progress...
			while (!controller.Sdk.IsTaskRunning())
			{
			}

			while (!processfinished)
			{

				if (controller.Sdk.IsTaskRunning())
				{
					currentTask = controller.Sdk.getCurrentTaskProgress();

					// Each new group closes the current step and opens the next one. Only step 3
					// changes the image.
					if (!currentgroup.Equals(currentTask.Event.GroupProcessName))
					{
						currentgroup = currentTask.Event.GroupProcessName;
						progressscreen.SetBoldStep(currentstep, false);
						progressscreen.SetStepImage(currentstep, Step.StepImage.DONE);
						currentstep++;
						switch (currentstep)
						{
							case 3:
								progressscreen.ProgressImage = ResourceManager.Installing;
								break;
						}

						progressscreen.SetBoldStep(currentstep, true);
						progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
					}

					SDKCurrent = currentTask.Progress;
					MyProgress = SDKCurrent;
				}
				else
				{
					MyProgress = Total;
					SDKCurrent = Total;
				}

				logger.Info("GUI reporting progress \n\t*****MyProgress=" + Current + "\n\t*****Current=" + SDKCurrent);
				diff = SDKCurrent - Current;
				// Uses the same slower chase as ReportInstallationProgress, but ends when
				// SDKCurrent reaches Total.
				if (SDKCurrent == Total)
				{
					processfinished = true;
				}
				else if (diff > 20)
				{
					Current += 3;
					Thread.Sleep(10);
				}
				else if (diff > 12)
				{
					Current += 2;
					Thread.Sleep(50);
				}
				else if (diff >= 0)
				{
					Current += 1;
					Thread.Sleep(1000);
				}
				else if (diff < 0)
				{
					Current += 1;
					Thread.Sleep(1000 * Math.Abs(diff));
				}

				if (Current > Total)
					Current = Total - 1;


				if (currentTask.Event.InstallEvent != null)
				{
					progressscreen.InstallingUpdate = currentTask.Event.InstallEvent.CurrentDescriptionInstalling;
					progressscreen.SetInstallNumber(currentTask.Event.InstallEvent.CurrentUpdateInstalled, currentTask.Event.InstallEvent.TotalUpdatesToInstall, Current);
				}
				else
				{
					progressscreen.Percentaje = Current;
				}
				// Here the bar shows Current directly, with no offset or factor, and it updates
				// even while paused.
				progressscreen.OverallProgress = Current;

			}
		}


		/// <summary>
		/// 	Terminates the current thread.
		/// </summary>
		private void TerminateCurrentThread()
		{
			// In INSTALLDEFERRED mode nothing is aborted, so the deferred reporter ends only
			// through its own loop. The worker and Stop's caller both call this method.
			if (!progresstype.Equals(ProgressType.INSTALLDEFERRED))
			{
				#region Terminating Hello progress thread
				if (helloprogressthread != null && helloprogressthread.IsAlive)
				{
					try
					{
						helloprogressthread.Abort();

					}
					catch (ThreadAbortException)
					{
					}
				}
				#endregion

				// The hello reporter is aborted in both other modes. SEARCH then aborts the search
				// reporter, and INSTALL aborts the install reporter.
				if (progresstype.Equals(ProgressType.SEARCH))
				{
					#region Terminating Search progress thread
					if (listprogressthread != null && listprogressthread.IsAlive)
					{
						try
						{
							listprogressthread.Abort();
						}
						catch (ThreadAbortException)
						{
						}
					}
					#endregion
				}
				else
				{
					#region Terminating Install progress thread
					if (installthread != null && installthread.IsAlive)
					{
						try
						{
							installthread.Abort();
						}
						catch (ThreadAbortException)
						{
						}
					}
					#endregion
				}
			}
		}


		/// <summary>
		/// 	Sets the status of the current thread.
		/// </summary>
		/// <param name="status"></param>
		/// <returns></returns>
		private ThreadStatus SetThreadStatus(ThreadStatus status)
		{
			// A ProcessFinishedAlready request applies unless a cancel is recorded. A
			// CancelSuccessful request turns SafeClose into CancelSuccessful and
			// CriticalProcessRunning into CancelingCriticalProcess, and is ignored after the
			// process finishes. A SafeClose request applies unless a critical cancel is pending. A
			// CriticalProcessRunning request applies unless a cancel already succeeded.
			lock (safeclose)
			{
				if (status.Equals(ThreadStatus.ProcessFinishedAlready))
				{
					if ((!threadstatus.Equals(ThreadStatus.CancelSuccessful)) &&
						(!threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)))
					{
						threadstatus = ThreadStatus.ProcessFinishedAlready;
					}
				}
				else if (status.Equals(ThreadStatus.CancelSuccessful))
				{
					if (threadstatus.Equals(ThreadStatus.SafeClose))
						threadstatus = ThreadStatus.CancelSuccessful;
					else if (threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
						threadstatus = ThreadStatus.CancelingCriticalProcess;
				}
				else if (status.Equals(ThreadStatus.SafeClose))
				{
					if (!threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
						threadstatus = ThreadStatus.SafeClose;
				}
				else if (status.Equals(ThreadStatus.CriticalProcessRunning))
				{
					if (!threadstatus.Equals(ThreadStatus.CancelSuccessful))
						threadstatus = ThreadStatus.CriticalProcessRunning;
				}
			}
			return threadstatus;
		}


		/// <summary>
		/// 	Displays the results of success in the applications.
		/// </summary>
		private void ShowResults()
		{
			// The results screen is invoked through the progress screen, and the reboot message is
			// then requested from this thread.
			progressscreen.InvokeMethod(new MethodInvoker(controller.ShowResults));
			controller.ShowRebootMessage();
		}


		/// <summary>
		/// 	Launches a new thread.
		/// </summary>
		public void Start()
		{
			startThread.Start();
		}


		/// <summary>
		/// 	Pauses the current installation progress.
		/// </summary>
		public bool Pause(bool bPause)
		{
			// pausing changes only if the SDK accepts the pause or resume. On refusal the saved
			// value is written back.
			bool ret = false;
			bool pauseStatus = this.pausing;
			if (this.controller.Sdk.PauseCurrentTask(bPause))
			{
				lock (this)
				{
					this.pausing = bPause;
				}

				logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
				ret = true;
			}
			else
			{
				lock (this)
				{
					this.pausing = pauseStatus;
				}
			}

			return ret;
		}


		/// <summary>
		/// 	Stops the current progress.
		/// </summary>
		public ThreadStatus Stop(string next)
		{
			try
			{
				logger.Info("Stopping screen progress...");
				// Must be set before the status change, because the worker may read nextscreen as
				// soon as it sees a cancel.
				nextscreen = next;
				SetThreadStatus(ThreadStatus.CancelSuccessful);

				// Outside a critical phase, the reporters are aborted and the SDK task is canceled
				// at once.
				if (threadstatus.Equals(ThreadStatus.CancelSuccessful))
				{
					logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
					TerminateCurrentThread();
					controller.Sdk.CancelCurrentTask();
				}
				else if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
				{
					// During a critical phase, the worker makes the final move after its SDK call
					// returns. Install modes also cancel the SDK task, while search lets it run.
					logger.Info("Critical process is running... waiting until this process finishes...");
					progressscreen.Cancel();
					if (!progresstype.Equals(ProgressType.SEARCH))
					{
						logger.Info("Canceling task (SDK)");
						controller.Sdk.CancelCurrentTask();
					}

					// "EXIT" shows the CLOSING image and every other target shows CANCELING.
					if (next.Equals("EXIT"))
						progressscreen.SetStepImage(currentstep, Step.StepImage.CLOSING);
					else
						progressscreen.SetStepImage(currentstep, Step.StepImage.CANCELING);
				}
			}
			catch (Exception)
			{
			}

			// Exceptions above are swallowed. The caller gets CancelSuccessful,
			// CancelingCriticalProcess, or the unchanged status if the process had already
			// finished.
			return threadstatus;
		}

	}
}
