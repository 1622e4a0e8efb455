/*
 * Base class for download-stage processes. It places every subclass in one shared process group
 * and builds, from the session, the flat list of files to fetch. GetUpdatesList merges the
 * session's requested and deferred updates, then picks by the session's current state which kind
 * of file each update contributes. The inherited session must be set before that call, or reading
 * it throws.
 */
using System.Collections;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Rendavan.Environment;
using System.Diagnostics;


namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This Process is the abstract class to abstract all kind of Downloader process.
    /// </summary>
    public abstract class AbstractDownloaderProcess : AbstractProcess
    {
        /// <summary>
        /// Every downloader subclass reports this same group name through GroupProcessName unless
        /// it overrides it.
        /// </summary>
        protected const string GROUP_PROCESS_NAME = "DownloaderGroup";
        protected static RendavanLogger logger = RendavanLogger.Instance;
        protected static EnvironmentManager em = EnvironmentManager.Instance;

        /// <summary>
        /// This method is the contructor of AbstractDownloaderProcess class
        /// </summary>
        protected AbstractDownloaderProcess()
        {
        }


        /// <summary>
        /// This method is used to set GroupProcessName
        /// </summary>
        public override string GroupProcessName
        {
            get { return GROUP_PROCESS_NAME; }
        }

        /// <summary>
        /// This method is used to get UpdatesList
        /// </summary>
        protected IList GetUpdatesList()
        {
            // The list starts with room for 25 entries and is trimmed before return. With no
            // update request it comes back empty.
            ArrayList updatesList = new ArrayList(25);
            if (this.session.UpdateRequest != null)
            {
                // Work on a copy so that appending deferred updates never changes the session's
                // request list.
                ArrayList temporaryList = new ArrayList(this.session.UpdateRequest);
                if (this.session.DeferredUpdates != null)
                    temporaryList.AddRange(this.session.DeferredUpdates);
                logger.Logger.Log(Level.INFO, "The current session state is-> " + this.session.SessionState);
                switch (this.session.SessionState)
                {
                    case Session.State.APPLICABILITY:
                        {
                            // Each element must be an Update or the foreach cast throws. Each
                            // update can add several files through AddRange.
                            foreach (Update update in temporaryList)
                                updatesList.AddRange(update.GetExternalFiles());
                            break;
                        }
                    case Session.State.CANDIDATE:
                        {
                            foreach (Update update in temporaryList)
                                updatesList.AddRange(update.GetXmlDescriptorFile());
                            break;
                        }
                    // Installation and downloading both fetch the installer files, so they share
                    // one branch.
                    case Session.State.INSTALLATION:
                    case Session.State.DOWNLOADING:
                        {
                            foreach (Update update in temporaryList)
                                updatesList.AddRange(update.GetInstallerFiles());
                            break;
                        }
                    case Session.State.VIEW_LICENSE:
                        {
                            foreach (Update update in temporaryList)
                                updatesList.AddRange(update.GetLicenseFiles());
                            break;
                        }
                    case Session.State.VIEW_README:
                        {
                            foreach (Update update in temporaryList)
                                updatesList.AddRange(update.GetReadmeFiles());
                            break;
                        }
                    // An unhandled state only logs, and the caller gets an empty list rather than
                    // an exception.
                    default:
                        {
                            logger.Logger.Log(Level.ERROR, "Not a valid status was received");
                            break;
                        }
                }
                
            }
            updatesList.TrimToSize();
            return updatesList;
        }
    }
}
