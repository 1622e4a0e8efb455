/*
 * Holds progress records for long-running work. AbstractEvent keeps a progress value, a process
 * name and a group name. Each subclass adds the details of one phase: download byte counts,
 * position in a local repository search, or install counts and a description. ProcessEvent keeps
 * the same three shared values as its own fields and has one slot for each phase event, and
 * TaskEvent pairs a ProcessEvent with a separate task-level progress. Every member is plain
 * get/set storage with no checks, so nothing keeps the values consistent with each other.
 */
using System;

namespace Rendavan.Sdk.Event
{
    /// <remarks>
    /// AbstractEvent
    /// </remarks>
    public abstract class AbstractEvent : IEvent
    {
        /// <summary>
        /// No range is enforced on progress; it is stored exactly as given.
        /// </summary>
        private int progress;
        private string processName;
        private string groupProcessName;

        #region Properties
        public int Progress
        {
            get { return this.progress; }
            set { this.progress = value; }
        }

        public string ProcessName
        {
            get { return this.processName; }
            set { this.processName = value; }
        }

        public string GroupProcessName
        {
            get { return this.groupProcessName; }
            set { this.groupProcessName = value; }
        }

        #endregion

        protected AbstractEvent() { }
    }

    /// <summary>
    /// Carries only the three base values.
    /// </summary>
    public class CommonProcessEvent : AbstractEvent
	{
		#region Constructors

		public CommonProcessEvent() {}

		#endregion
	}

	/// <remarks>
	/// DownloadProcessEvent
	/// </remarks>
	public class DownloadProcessEvent : AbstractEvent
	{
		#region Properties

		/// <summary>
		/// The three counters are set independently; nothing derives the remaining bytes from the
		/// other two.
		/// </summary>
		private long bytesDownloaded = 0;
		private long bytesRemaining = 0;
		private long totalBytesToDownload = 0;

		public DownloadProcessEvent() { }

		public long BytesDownloaded
		{
			get { return this.bytesDownloaded; }
			set { this.bytesDownloaded = value; }
		}

		public long BytesRemainig
		{
			get { return this.bytesRemaining; }
			set { this.bytesRemaining = value; }
		}

		public long TotalBytesToDownload
		{
			get { return this.totalBytesToDownload; }
			set { this.totalBytesToDownload = value; }
		}

		#endregion
	}

    /// <remarks>
    /// SearchLocalProcessEvent
    /// </remarks>
    public class SearchLocalProcessEvent : AbstractEvent
    {
        private string currentLocalRepository;
        private string currentSearchingFolder;
        /// <summary>
        /// Both are public fields starting at -1, so DisplayText shows "(-1 of -1)" until a caller
        /// sets them.
        /// </summary>
        public int indexRep = -1;
        public int totalReps = -1;

        #region Properties

        public string DisplayText
        {
            // For example, repository "Local" with indexRep 2 and totalReps 5 gives "Local (2 of
            // 5)".
            get { return string.Format("{0} ({1} of {2})", CurrentLocalRepository, indexRep, totalReps); }
        }

        public string CurrentLocalRepository
        {
            get { return this.currentLocalRepository; }
            set { this.currentLocalRepository = value; }
        }

        public string CurrentSearchingFolder
        {
            get { return this.currentSearchingFolder; }
            set { this.currentSearchingFolder = value; }
        }

        #endregion

        public SearchLocalProcessEvent() { }
    }

	/// <remarks>
	/// InstallProcessEvent
	/// </remarks>
	public class InstallProcessEvent : AbstractEvent
	{
		#region Properties

		/// <summary>
		/// The count and the total are independent, and nothing keeps the current count within the
		/// total.
		/// </summary>
		private int currentUpdateInstalled;
		private int totalUpdatesToInstall;
		private string currentDescriptionInstalling;

        public InstallProcessEvent() { }

		public int CurrentUpdateInstalled
		{
			get { return this.currentUpdateInstalled; }
			set { this.currentUpdateInstalled = value; }
		}

		public int TotalUpdatesToInstall
		{
			get { return this.totalUpdatesToInstall; }
			set { this.totalUpdatesToInstall = value; }
		}

		public string CurrentDescriptionInstalling
		{
			get { return this.currentDescriptionInstalling; }
			set { this.currentDescriptionInstalling = value; }
		}

		#endregion
	}

    /// <remarks>
    /// ProcessEvent
    /// </remarks>
    public class ProcessEvent
    {
        /// <summary>
        /// Each slot starts null, so a reader must check the slot for the phase it expects before
        /// using it.
        /// </summary>
        private DownloadProcessEvent dpe;
        private InstallProcessEvent ipe;
        private SearchLocalProcessEvent spe = null;
        private CommonProcessEvent cpe;

        /// <summary>
        /// These are separate from the same-named properties on the nested events; setting one does
        /// not update the other.
        /// </summary>
        private int progress;
        private string groupProcessName;
        private string processName;

        public string ProcessName
        {
            get{ return processName;}
            set{ processName = value;}
        }

        public int Progress
        {
            get{ return progress;}
            set{ progress = value;}
        }

        public string GroupProcessName
        {
            get{ return groupProcessName;}
            set{ groupProcessName = value;}
        }

        #region Properties

        public SearchLocalProcessEvent SearchingEvent
        {
            get { return this.spe; }
            set { this.spe = value; }
        }

        public CommonProcessEvent CommonEvent
        {
            get { return this.cpe; }
            set { this.cpe = value; }
        }

        public DownloadProcessEvent DownloadEvent
        {
            get { return this.dpe; }
            set { this.dpe = value; }
        }

        public InstallProcessEvent InstallEvent
        {
            get { return this.ipe; }
            set { this.ipe = value; }
        }

        #endregion

        public ProcessEvent() { }
    }

    /// <remarks>
    /// TaskEvent
    /// </remarks>
    public class TaskEvent
    {
        private ProcessEvent oEvent;
        /// <summary>
        /// Task-level progress, kept apart from the Progress of the wrapped ProcessEvent.
        /// </summary>
        private int taskProgress = 0;

        #region Properties

        public ProcessEvent Event
        {
            get { return this.oEvent; }
            set { this.oEvent = value; }
        }

        public int Progress
        {
            get { return this.taskProgress; }
            set { this.taskProgress = value; }
        }

        #endregion

        public TaskEvent() { }
    }
}
