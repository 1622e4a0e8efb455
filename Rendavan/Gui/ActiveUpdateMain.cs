/*
 * Static properties are set on the class before a window is built, and each stage reads its own:
 * DisplayText in the constructor, TargetApp during the search, and ProcessList at install time.
 * Once the form is shown, a background thread gets the updates from SuSdk and filters them. The
 * filtered list goes back to the UI thread through BeginInvoke, where the user checks items.
 * Install then runs the license prompts and closes the application's processes, and a second
 * background thread downloads and installs through the same SuSdk instance. Results go into an
 * overlay panel, and closing the form cancels the SDK task and starts the calling application
 * again if its processes were closed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.Util;
using LocalRepository = Telrevex.Helpcenter.LocalRepository;

namespace Rendavan.Gui
{
	/// <summary>
	/// The window of an active update: another application asks System Update for
	/// its own updates. It searches the repositories the application names, lists
	/// the updates for the target application and downloads and installs those
	/// the user selects, closing the application's processes first.
	/// </summary>
	public class ActiveUpdateMain : Form
	{
		/// <summary>
		/// Read by IsTargetAppUpdate on the search thread; null lets every update through the
		/// target check.
		/// </summary>
		private static string targetapp = null;
		/// <summary>
		/// Read only in AdjustComponent, that is inside the constructor, so it must be set before
		/// the window is created; blank or null falls back to the searching heading.
		/// </summary>
		private static string displaytext = null;
		/// <summary>
		/// Process names may carry an ".exe" suffix in any case; null or an empty result means no
		/// question is asked before installing.
		/// </summary>
		private static string[] processlist = null;
		private static string[] repositorylist = null;

		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Created on the search thread and then reused by license lookup, the install thread and
		/// OnClosed; it stays null if the window closes before a search runs.
		/// </summary>
		private SuSdk sdk;
		private string pathoftelrevex = "";
		/// <summary>
		/// Set when at least one process is closed or killed without an exception; only then does
		/// OnClosed start pathoftelrevex again.
		/// </summary>
		private bool processesclosed = false;
		private Update[] updates = new Update[0];

		private Masthead masthead;
		private SULabel heading;
		private SULabel status;
		private ProgressBalls progressballs;
		private SUListView updatelist;
		private SUColumnHeader titlecolumn;
		private SUColumnHeader versioncolumn;
		private SUColumnHeader sizecolumn;
		private SUButton install;
		private SUButton close;
		private Panel resultspanel;

		/// <summary>
		/// Signatures used with BeginInvoke so the worker threads can pass text, update lists and
		/// exceptions to the UI thread.
		/// </summary>
		private delegate void TextHandler(string text);
		private delegate void UpdatesHandler(Update[] ups);
		private delegate void ExceptionHandler(Exception e);

		#region Static Properties
		/// <summary>
		/// Gets or sets the name of the application whose updates are searched (null: all).
		/// </summary>
		public static string TargetApp
		{
			get { return targetapp; }
			set { targetapp = value; }
		}

		/// <summary>
		/// Gets or sets the text the application wants shown.
		/// </summary>
		public static string DisplayText
		{
			get { return displaytext; }
			set { displaytext = value; }
		}

		/// <summary>
		/// Gets or sets the processes to close before installing.
		/// </summary>
		public static string[] ProcessList
		{
			get { return processlist; }
			set { processlist = value; }
		}

		/// <summary>
		/// Gets or sets the repositories to search, before the local ones.
		/// </summary>
		public static string[] RepositoryList
		{
			get { return repositorylist; }
			set { repositorylist = value; }
		}
		#endregion

		/// <summary>
		/// Gets or sets the command line of the calling application, started again
		/// when its processes were closed for the installation.
		/// </summary>
		public string PathOfTELREVEX
		{
			get { return pathoftelrevex; }
			set { pathoftelrevex = value; }
		}

		/// <summary>
		/// The search is not started here but on the Shown event, after the window handle exists,
		/// because the worker thread reports back with BeginInvoke.
		/// </summary>
		public ActiveUpdateMain()
		{
			logger.Fine("Creating ActiveUpdateMain...");
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent()
		{
			this.masthead = new Masthead();
			this.heading = new SULabel();
			this.status = new SULabel();
			this.progressballs = new ProgressBalls();
			this.updatelist = new SUListView();
			this.titlecolumn = new SUColumnHeader();
			this.versioncolumn = new SUColumnHeader();
			this.sizecolumn = new SUColumnHeader();
			this.install = new SUButton();
			this.close = new SUButton();
			this.resultspanel = new Panel();
			this.SuspendLayout();
			// 
			// masthead
			// 
			this.masthead.Dock = DockStyle.Top;
			this.masthead.Name = "masthead";
			this.masthead.Size = new System.Drawing.Size(560, 39);
			this.masthead.TabIndex = 0;
			// 
			// heading
			// 
			this.heading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.heading.Location = new System.Drawing.Point(20, 55);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(520, 17);
			this.heading.TabIndex = 1;
			this.heading.Text = "Searching for updates...";
			// 
			// status
			// 
			this.status.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.status.AutoEllipsis = true;
			this.status.Location = new System.Drawing.Point(20, 80);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(520, 17);
			this.status.TabIndex = 2;
			this.status.Text = " ";
			// 
			// progressballs
			// 
			this.progressballs.AccessibleRole = AccessibleRole.ProgressBar;
			this.progressballs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressballs.Location = new System.Drawing.Point(20, 100);
			this.progressballs.Name = "progressballs";
			this.progressballs.Size = new System.Drawing.Size(520, 14);
			this.progressballs.TabIndex = 3;
			// 
			// columns
			// 
			this.titlecolumn.Text = "Name";
			this.titlecolumn.Width = 330;
			this.versioncolumn.Text = "Version";
			this.versioncolumn.Width = 90;
			this.sizecolumn.Text = "Size";
			this.sizecolumn.Width = 90;
			// 
			// updatelist
			// 
			this.updatelist.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.updatelist.CheckBoxes = true;
			this.updatelist.Columns.AddRange(new ColumnHeader[] { titlecolumn, versioncolumn, sizecolumn });
			this.updatelist.Location = new System.Drawing.Point(20, 125);
			this.updatelist.Name = "updatelist";
			this.updatelist.Size = new System.Drawing.Size(520, 190);
			this.updatelist.TabIndex = 4;
			// 
			// resultspanel
			// 
			this.resultspanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.resultspanel.Location = new System.Drawing.Point(0, 39);
			this.resultspanel.Name = "resultspanel";
			this.resultspanel.Size = new System.Drawing.Size(560, 285);
			this.resultspanel.TabIndex = 5;
			this.resultspanel.Visible = false;
			// 
			// install
			// 
			this.install.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.install.Enabled = false;
			this.install.Location = new System.Drawing.Point(370, 330);
			this.install.Name = "install";
			this.install.TabIndex = 6;
			this.install.Text = "Install now";
			// 
			// close
			// 
			this.close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.close.DialogResult = DialogResult.Cancel;
			this.close.Location = new System.Drawing.Point(460, 330);
			this.close.Name = "close";
			this.close.TabIndex = 7;
			this.close.Text = "Install later";
			// 
			// ActiveUpdateMain
			// 
			this.BackColor = SystemColors.Window;
			this.CancelButton = this.close;
			this.ClientSize = new System.Drawing.Size(560, 365);
			this.Controls.Add(this.resultspanel);
			this.Controls.Add(this.install);
			this.Controls.Add(this.close);
			this.Controls.Add(this.updatelist);
			this.Controls.Add(this.progressballs);
			this.Controls.Add(this.status);
			this.Controls.Add(this.heading);
			this.Controls.Add(this.masthead);
			this.MinimumSize = new System.Drawing.Size(480, 360);
			this.Name = "ActiveUpdateMain";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			logger.Fine("Adjusting ActiveUpdateMain");
			this.Icon = ResourceManager.Icon;
			this.Text = ResourceManager.ActiveUpdateName;
			masthead.Text = ResourceManager.GetString("AU_MESSAGE_HEAD_TEXT");
			if (displaytext != null && displaytext.Trim().Length > 0)
				heading.Text = displaytext;
			else
				heading.Text = ResourceManager.GetString("SEARCHING_HEADING_TEXT");
			titlecolumn.Text = ResourceManager.GetString("HISTORY_NAME_TEXT");
			// Trailing blanks and colons are stripped, so a label text such as "Version:" becomes
			// the column header "Version".
			versioncolumn.Text = ResourceManager.GetString("VERSION_TEXT", "").Trim().TrimEnd(':');
			sizecolumn.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", "").Trim().TrimEnd(':');
			install.Text = ResourceManager.GetString("AU_INSTALL_NOW_TEXT");
			close.Text = ResourceManager.GetString("AU_INSTALL_LATER_TEXT");
			// Sizes are measured after the localized texts are set, because ArrangeItems places
			// the buttons from these widths.
			install.Size = Tools.GetLineSize(install);
			close.Size = Tools.GetLineSize(close);
			heading.Size = Tools.GetOptimumSize(heading);

			install.Click += new EventHandler(InstallUpdates);
			close.Click += new EventHandler(CloseWindow);
			updatelist.ItemChecked += new ItemCheckedEventHandler(UpdateChecked);
			this.SizeChanged += new EventHandler(AdjustSize);
			this.Shown += new EventHandler(StartSearch);
			ArrangeItems();
		}

		private void AdjustSize(object sender, EventArgs args)
		{
			ArrangeItems();
		}

		/// <summary>
		/// Stacks heading, status and progress bar below the masthead with 20-pixel side margins
		/// and pins both buttons to the bottom right. The list fills the rest, with a height of at
		/// least 40. For example, a 560x365 client area with a 23-pixel close button gives end =
		/// 365 - 15 - 23 = 327, so the list ends at 317.
		/// </summary>
		private void ArrangeItems()
		{
			int width = this.ClientSize.Width - 40;
			int y = masthead.Height + 15;
			heading.Width = width;
			y += Tools.ArrangeItem(heading, y, 10);
			status.Width = width;
			y += Tools.ArrangeItem(status, y, 5);
			progressballs.Location = new Point(20, y);
			progressballs.Width = width;
			y += progressballs.Height + 10;
			int end = this.ClientSize.Height - 15 - close.Height;
			close.Location = new Point(this.ClientSize.Width - 20 - close.Width, end);
			install.Location = new Point(close.Location.X - 10 - install.Width, end);
			updatelist.Location = new Point(20, y);
			updatelist.Size = new Size(width, Math.Max(40, end - 10 - y));
			// The title column takes what the fixed 90-pixel columns leave; a 516-pixel list
			// client width gives 516 - 90 - 90 - 4 = 332.
			titlecolumn.Width = updatelist.ClientSize.Width - versioncolumn.Width - sizecolumn.Width - 4;
			resultspanel.Location = new Point(0, masthead.Height);
			// The results overlay stops 10 pixels above the buttons, so the close button stays
			// visible and usable over it.
			resultspanel.Size = new Size(this.ClientSize.Width, end - 10 - masthead.Height);
		}

		#region Search
		/// <summary>
		/// Also called again from SearchFailed to retry, so it first clears the list, the progress
		/// and the install button.
		/// </summary>
		private void StartSearch(object sender, EventArgs args)
		{
			install.Enabled = false;
			updatelist.Items.Clear();
			progressballs.ProgressValue = 0;
			SetStatus(ResourceManager.GetString(ScreenNames.SEARCH_PROGRESS));
			Thread search = new Thread(new ThreadStart(Search));
			search.Name = "ActiveUpdateSearch";
			// A background thread, so an unfinished search does not keep the process alive after
			// the window closes.
			search.IsBackground = true;
			search.Start();
		}

		/// <summary>
		/// Gets the system properties and the updates for the target application (worker thread).
		/// </summary>
		private void Search()
		{
			try
			{
				// The SDK instance is kept across retries and for the install step.
				if (sdk == null)
					sdk = SuSdk.Instance;
				// An exception here or in the search is caught below and leads to SearchFailed.
				sdk.GetMTMProperties();
				SetProgress(15);
				// Folder names go to the status line; errors passed to ShowErrorMessage are only
				// logged and never shown.
				Update[] found = sdk.GetApplicableActiveUpdates(new LocalRepository.searchingFolderDelegate(OnSearchingFolder),
					new showErrMsgDelegate(ShowErrorMessage));
				ArrayList list = new ArrayList();
				// Drops expired and not-supported updates and those that IsTargetAppUpdate
				// rejects; a null result yields an empty list.
				if (found != null)
					foreach (Update u in found)
						if (!u.Status.Equals(UpdateStatus.EXPIRED) && !u.Status.Equals(UpdateStatus.NOT_SUPPORTED)
							&& IsTargetAppUpdate(u))
							list.Add(u);
				SetProgress(100);
				BeginInvoke(new UpdatesHandler(ShowUpdates), new object[] { list.ToArray(typeof(Update)) });
			}
			catch (Exception e)
			{
				logger.Severe("The search of active updates failed", e);
				// BeginInvoke throws InvalidOperationException once the window handle is gone, so
				// a window closed during the search ends the thread with a log line instead.
				try
				{
					BeginInvoke(new ExceptionHandler(SearchFailed), new object[] { e });
				}
				catch (InvalidOperationException ex)
				{
					logger.Info("The window was closed before the search ended", ex);
				}
			}
		}

		/// <summary>
		/// Whether the update, or one of its children, belongs to the target application.
		/// A hidden or deferred update of the target application is specified to be applied.
		/// </summary>
		private bool IsTargetAppUpdate(Update update)
		{
			// With no target application, every update counts as a match.
			if (targetapp == null)
				return true;
			bool response = false;
			try
			{
				if (update.Package.TargetApps != null)
					foreach (string s in update.Package.TargetApps.Names)
					{
						// Exact, case-sensitive comparison with each target name; the loop stops
						// at the first match.
						response = s.Equals(targetapp);
						if (response)
						{
							// Side effect of the check: a declined or deferred match is marked
							// IsSpecified on the update object itself.
							if (update.Status == UpdateStatus.DECLINED || update.Status == UpdateStatus.DEFERRED)
								update.IsSpecified = true;
							break;
						}
					}
				// When the update's own names do not match, it still counts if any child does. For
				// example, a parent naming another application with one child naming the target
				// returns true, and the recursive call marks that child.
				if (!response && update.Detector != null && update.Detector.ChildUpdates != null)
					foreach (Update child in update.Detector.ChildUpdates)
						if (IsTargetAppUpdate(child))
						{
							response = true;
							break;
						}
			}
			catch (Exception e)
			{
				logger.Info("Target applications of " + update.Title + " could not be read", e);
				// Any failure while reading target data excludes the update rather than aborting
				// the search.
				response = false;
			}
			return response;
		}

		private void OnSearchingFolder(string folderName)
		{
			if (folderName != null)
				SetStatus(ResourceManager.GetString("SEARCHING_FOLDER_TEXT", folderName));
		}

		private void ShowErrorMessage(Exception e)
		{
			if (e != null)
				logger.Info("Error while searching a repository", e);
		}

		private void SearchFailed(Exception e)
		{
			string message = ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
			// Errors from these three exception types get a different message than connection
			// failures.
			if (e is HelloProcessException || e is EgatherException || e is MappingInterfaceException)
				message = ResourceManager.GetString("HELLO_ERR_PROCESS");
			SetStatus(" ");
			Messages.MessageChoice choice = new Messages().ShowMessage(message, ResourceManager.ActiveUpdateName,
				ResourceManager.GetString("AU_MESSAGE_HEAD_TEXT"), Messages.MessageType.RETRY, false, this);
			// Accept retries the search on the UI thread; any other choice closes the window.
			if (choice.Equals(Messages.MessageChoice.ACCEPT))
				StartSearch(this, EventArgs.Empty);
			else
				Close();
		}

		private void ShowUpdates(Update[] ups)
		{
			updates = ups;
			updatelist.BeginUpdate();
			foreach (Update u in updates)
			{
				// Every row starts checked and keeps its Update in Tag, which SelectedUpdates
				// reads back.
				SUListViewItem item = new SUListViewItem(new string[] { u.Title, u.Package.Version, Tools.GetByteSize(u.DownloadSize) });
				item.Checked = true;
				item.Tag = u;
				updatelist.Items.Add(item);
			}
			updatelist.EndUpdate();
			// With nothing to offer, Install is hidden and Close becomes OK; items are rearranged
			// because the button width changed.
			if (updates.Length == 0)
			{
				logger.Info("No active updates for " + targetapp);
				SetStatus(ResourceManager.GetString("UP_TO_DATE_EXP_TEXT"));
				close.Text = ResourceManager.GetString("OK_TEXT");
				close.Size = Tools.GetLineSize(close);
				install.Visible = false;
				ArrangeItems();
			}
			else
			{
				// Called directly once to set the status line and the Install button for the full
				// list; the null args are never read.
				UpdateChecked(this, null);
				install.Focus();
			}
		}

		private Update[] SelectedUpdates
		{
			get
			{
				// Collects the checked rows in list order; no checked rows give an empty array.
				ArrayList selected = new ArrayList();
				foreach (ListViewItem item in updatelist.Items)
					if (item.Checked)
						selected.Add(item.Tag);
				return (Update[])selected.ToArray(typeof(Update));
			}
		}

		private void UpdateChecked(object sender, ItemCheckedEventArgs args)
		{
			Update[] selected = SelectedUpdates;
			// Summed as long; two updates of 1,000,000 and 500,000 bytes show as one total of
			// 1,500,000 through GetByteSize.
			long size = 0;
			foreach (Update u in selected)
				size += u.DownloadSize;
			SetStatus(ResourceManager.GetString("SELECTED_UPDATES_TEXT", selected.Length.ToString(), Tools.GetByteSize(size)));
			install.Enabled = selected.Length > 0;
		}
		#endregion

		#region Install
		/// <summary>
		/// Installs the selected updates the user accepts the licenses of.
		/// </summary>
		private void InstallUpdates(object sender, EventArgs args)
		{
			EnvironmentManager env = EnvironmentManager.Instance;
			if (Tools.ParseTrueFalse(env.DisplayLicenseNotice))
			{
				// Decline stops before anything is downloaded; "do not show" stores "NO" in the
				// setting tested above.
				LicenseNotice.Choice choice = LicenseNotice.ShowLicenseNotice(true, this);
				if (choice.Equals(LicenseNotice.Choice.DECLINE))
				{
					logger.Info("License Notice declined: nothing will be installed.");
					return;
				}
				if (choice.Equals(LicenseNotice.Choice.DONOTSHOW))
					env.DisplayLicenseNotice = "NO";
			}

			ArrayList accepted = new ArrayList();
			foreach (Update u in SelectedUpdates)
			{
				// Only updates with a license get a dialog; anything but Accept drops just that
				// update and the others continue.
				if (u.LicenseAvailable && !TextDialog.ShowTextDialog(sdk.GetLicense(u), u.Title, true, this).Equals(TextDialog.Choice.ACCEPT))
				{
					logger.Info("License declined for " + u.Title);
					continue;
				}
				accepted.Add(u);
			}
			if (accepted.Count == 0)
				return;

			// Processes are closed after the licenses and before the controls are disabled, so a
			// refusal leaves the window fully usable.
			if (!CloseProcesses())
				return;

			install.Enabled = false;
			close.Enabled = false;
			updatelist.Enabled = false;
			progressballs.ProgressValue = 0;
			heading.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT");
			Thread installthread = new Thread(new ParameterizedThreadStart(Install));
			installthread.Name = "ActiveUpdateInstall";
			installthread.IsBackground = true;
			// ParameterizedThreadStart passes the array as object; Install casts it back to
			// Update[].
			installthread.Start(accepted.ToArray(typeof(Update)));
		}

		/// <summary>
		/// Asks to close the running processes of the application, then closes them.
		/// </summary>
		/// <returns>false if the user wants them left running.</returns>
		private bool CloseProcesses()
		{
			if (processlist == null)
				return true;
			ArrayList running = new ArrayList();
			foreach (string name in processlist)
			{
				string processname = name.Trim();
				// GetProcessesByName takes names without the extension, so "App.EXE" becomes
				// "App"; the lowercase copy only makes the suffix check case-insensitive.
				if (processname.ToLower().EndsWith(".exe"))
					processname = processname.Substring(0, processname.Length - 4);
				// A name that is blank after trimming, such as ".exe", is skipped.
				if (processname.Length > 0)
					running.AddRange(Process.GetProcessesByName(processname));
			}
			if (running.Count == 0)
				return true;

			Messages.MessageChoice choice = new Messages().ShowMessage(ResourceManager.GetString("AU_CLOSE_PROCESSES_MESSAGE"),
				ResourceManager.ActiveUpdateName, ResourceManager.GetString("AU_MESSAGE_HEAD_TEXT"), Messages.MessageType.QUESTION, false, this);
			if (!choice.Equals(Messages.MessageChoice.ACCEPT))
				return false;
			foreach (Process p in running)
			{
				try
				{
					logger.Info("Closing " + p.ProcessName);
					// If CloseMainWindow returns false, the wait is skipped and the process is
					// killed; otherwise the process gets 10 seconds to exit before Kill.
					if (!p.CloseMainWindow() || !p.WaitForExit(10000))
						p.Kill();
					processesclosed = true;
				}
				catch (Exception e)
				{
					logger.Info("Process " + p.ProcessName + " could not be closed", e);
				}
			}
			// Returns true even when some processes could not be closed.
			return true;
		}

		/// <summary>
		/// Downloads, then installs what was downloaded (worker thread).
		/// </summary>
		private void Install(object selected)
		{
			// Stays null when an exception occurs, and ShowResults is still called so the window
			// leaves its locked state.
			Update[] result = null;
			try
			{
				SetStatus(ResourceManager.GetString("DOWNLOADING_STEP_TEXT"));
				Update[] downloaded = sdk.DownloadActiveUpdates((Update[])selected, new downloadingDelegate(OnDownload));
				ArrayList toinstall = new ArrayList();
				ArrayList failed = new ArrayList();
				if (downloaded != null)
					foreach (Update u in downloaded)
					{
						// Updates whose download failed skip installation but are still reported
						// in the results.
						if (u.Status.Equals(UpdateStatus.DOWNLOAD_FAILED))
							failed.Add(u);
						else
							toinstall.Add(u);
					}
				SetProgress(50);
				SetStatus(ResourceManager.GetString("INSTALLING_HEADING_TEXT"));
				// InstallActiveUpdates is not called when every download failed.
				Update[] installed = toinstall.Count == 0 ? new Update[0]
					: sdk.InstallActiveUpdates((Update[])toinstall.ToArray(typeof(Update)));
				SetProgress(100);
				// The result joins the installed updates with the failed downloads so the results
				// screen covers all the selected updates.
				result = Tools.JoinLists(installed, (Update[])failed.ToArray(typeof(Update)));
			}
			catch (Exception e)
			{
				logger.Severe("The installation of active updates failed", e);
			}
			try
			{
				BeginInvoke(new UpdatesHandler(ShowResults), new object[] { result });
			}
			catch (InvalidOperationException ex)
			{
				logger.Info("The window was closed before the installation ended", ex);
			}
		}

		private void OnDownload(long bytes)
		{
			// Zero or negative byte counts leave the status unchanged.
			if (bytes > 0)
				SetStatus(ResourceManager.GetString("DOWNLOADING_STEP_TEXT") + " " + Tools.GetByteSize(bytes));
		}

		private void ShowResults(Update[] result)
		{
			ResultsInfo info = Tools.ParseResults(result, 0);
			Results results = new Results(info);
			results.Dock = DockStyle.Fill;
			resultspanel.Controls.Add(results);
			resultspanel.Visible = true;
			resultspanel.BringToFront();
			masthead.Text = ResourceManager.GetString(ScreenNames.RESULTS);
			install.Visible = false;
			close.Text = ResourceManager.GetString("OK_TEXT");
			close.Size = Tools.GetLineSize(close);
			close.Enabled = true;
			ArrangeItems();
			close.Focus();

			// Accepting shuts down the SDK application before the system restart is requested.
			if (info.RebootNeeded)
			{
				Messages.MessageChoice choice = new Messages().ShowMessage(ResourceManager.GetString("REBOOT_AFTER_INSTALL_MESSAGE"),
					ResourceManager.ActiveUpdateName, ResourceManager.GetString(ScreenNames.RESULTS), Messages.MessageType.QUESTION, false, this);
				if (choice.Equals(Messages.MessageChoice.ACCEPT))
				{
					sdk.ShutDownApplication();
					ExitWindows.RestartSystem();
				}
			}
		}
		#endregion

		private void SetStatus(string text)
		{
			// Calls from worker threads are queued to the UI thread and return at once.
			if (InvokeRequired)
			{
				BeginInvoke(new TextHandler(SetStatus), new object[] { text });
				return;
			}
			status.Text = text;
		}

		private void SetProgress(int value)
		{
			if (InvokeRequired)
			{
				// The anonymous method captures value so the queued call sets the same number.
				BeginInvoke(new MethodInvoker(delegate { SetProgress(value); }));
				return;
			}
			progressballs.ProgressValue = value;
		}

		private void CloseWindow(object sender, EventArgs args)
		{
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Cancels any SDK task still running on a worker thread when the window closes.
			if (sdk != null)
				sdk.CancelCurrentTask();
			// the application was closed for the installation: start it again
			if (processesclosed && pathoftelrevex != null && pathoftelrevex.Length > 0)
			{
				try
				{
					logger.Info("Starting again " + pathoftelrevex);
					Process.Start(pathoftelrevex);
				}
				catch (Exception ex)
				{
					logger.Info("The application could not be started again", ex);
				}
			}
		}
	}
}
