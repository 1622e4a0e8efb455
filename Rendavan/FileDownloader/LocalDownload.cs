/*
 * Copies one repository file into a local temp file in fixed-size blocks, resuming at
 * fileInfo.DownloadSize and reporting the running byte count through downDelegate, or hands a UNC
 * download to a remoting Connector. StartDownload takes the Connector route only when the
 * repository is a \\ share that UNCAuthenticator.ConnectStatusTable marks as connected, and takes
 * GeneralDownload otherwise. Before the block copy, CacheFiles checks any existing local copy
 * against the expected CRC and either reuses or deletes it. Cancel sets a flag that both routes
 * poll between steps; each route clears that flag on entry, so a Cancel issued before a download
 * starts has no effect.
 */
using System;
using System.IO;

using Rendavan.Environment;
using Rendavan.Util.Log;
using Telrevex.Util.Log;

using Telrevex.UNC_Authenticator;
using UNCRemoting;
using Telrevex.FileDownloader;
using Telrevex.Util;


namespace Rendavan.FileDownloader
{
    /// <summary>
    /// FileDownloader for local and UNC repositories
    /// </summary>
    /// 

    public class LocalDownload : IFileDownloadBase
    {


        /// <summary>
        /// Set by Cancel and polled between every step; both download methods clear it when they
        /// start.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Cancel acts only while this is DOWNLOADING; the download methods set it on entry and
        /// return it to IDLE in their finally blocks.
        /// </summary>
        private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;

        private RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Static, so every instance shares the handler passed to the most recently constructed
        /// LocalDownload.
        /// </summary>
        private static IUncAuthenticator unc = null;
        protected static EnvironmentManager em = EnvironmentManager.Instance;

        public RendavanLogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        /// <summary>
        /// Default read size in bytes; Init replaces it with em.LocalRepositoryBlockSize when that
        /// parses to a positive number.
        /// </summary>
        private int blockSize = 8192;
        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        public LocalDownload(IUncAuthenticator uncHandler)
        {
            downloadingstates = DOWNLOADING_STATES.IDLE;
            unc = uncHandler;
        }

        public void Cancel()
        {
            if (downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
            {
                lock (this)
                {
                    cancel = true;
                }
            }
        }

        /// <summary>
        /// Returns early when a cached copy already matches. Otherwise it makes sure the repository
        /// folder is reachable and the server file exists, marks the transfer begun and applies the
        /// configured block size. Failures are logged and rethrown, and the not-found cases leave
        /// DlStatus at NotFoundAlready.
        /// </summary>
        private void Init(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            try
            {

                if (IsAlreadyDownload(fileInfo))
                    return;

                // Default repository is two directory levels above the file: \\srv\repo\pkg\a.exe
                // gives \\srv\repo\pkg and then \\srv\repo; a non-empty RepositoryLocation
                // replaces it.
                string repositoryLocation = Path.GetDirectoryName(fileInfo.Bean.ServerPath);
                repositoryLocation = Path.GetDirectoryName(repositoryLocation);

                if (fileInfo.Bean.RepositoryLocation != string.Empty)
                    repositoryLocation = fileInfo.Bean.RepositoryLocation;

                //Connect to Local Repository.
                if (!Directory.Exists(repositoryLocation))
                {
                    // Only an unreachable folder triggers a reconnect, which first drops any
                    // existing connection; without a handler nothing is attempted and the
                    // server-file check below decides.
                    try
                    {
                        if (unc != null)
                        {
                            unc.Disconnect();
                            logger.Info("Starting to connect to: " + repositoryLocation);
                            unc.Connect(repositoryLocation);
                        }
                    }
                    catch
                    {
                        logger.Info("Failed to connect to Repository: " + repositoryLocation);
                        // NotFoundAlready survives the catch in GeneralDownload, which otherwise
                        // marks failures Failed; the callback still receives the current size
                        // first.
                        fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                        if (downDelegate != null && !cancel)
                            downDelegate(fileInfo.DownloadSize);
                        throw new ConnectException("Failed to connect to Local Repository.");
                    }
                }

                //Make sure the server file exists.
                if (!File.Exists(fileInfo.Bean.ServerPath))
                {
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    if (downDelegate != null && !cancel)
                        downDelegate(fileInfo.DownloadSize);
                    logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
                    throw new Exception("the file does not exist int the server path");
                }

                // Begin is reached only once the source file is confirmed to exist.
                fileInfo.Begin();

                if (IsCancel(fileInfo)) return;

                //Overwrites the default BlockSize.
                if (em.LocalRepositoryBlockSize != null && em.LocalRepositoryBlockSize != string.Empty)
                {
                    // A non-numeric setting makes Int32.Parse throw, which fails the download
                    // through the catch below; zero or negative values keep the current size.
                    int size = Int32.Parse(em.LocalRepositoryBlockSize);
                    if (size > 0)
                        BlockSize = size;
                }
            }
            catch (Exception exc)
            {
                logger.Info("some error were found in LocalDownload.Init function", exc);
                throw exc;
            }

        }

        private bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (cancel)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            else
                return false;
        }

        private void CacheFiles(FileDownloadInfo info)
        {
            string crc;
            string path = "";

            // Without an expected CRC no copy can be verified, so nothing is reused or deleted.
            if (
                    (info.Bean.CRC == null) ||
                    (info.Bean.CRC == "")
               )
            {
                return;
            }



            // The copy outside the temp folder is checked first: C:\dl\tvsutemp\a.exe becomes
            // C:\dl\a.exe; without tvsutemp in LocalPath only LocalPath is checked.
            if (info.Bean.LocalPath.IndexOf("tvsutemp") >= 0)
                path = info.Bean.LocalPath.Replace(@"\tvsutemp", "");

            if (File.Exists(path))
            {
                crc = CrcGenerator.GetCrc(path);

                // On a match LocalPath is redirected to that file and checking stops; on a
                // mismatch the file is deleted and LocalPath is checked next.
                if (StringUtilities.Compare(info.Bean.CRC, crc, true))
                {
                    info.Bean.Status = Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded;
                    info.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                    info.Bean.LocalPath = path;
                    return;
                }
                else
                    File.Delete(path);
            }


            if (File.Exists(info.Bean.LocalPath))
            {
                crc = CrcGenerator.GetCrc(info.Bean.LocalPath);

                // LocalPath itself is marked AlreadyDownloaded when its CRC matches and deleted
                // otherwise.
                if (StringUtilities.Compare(info.Bean.CRC, crc, true))
                {
                    info.Bean.Status = Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded;
                    info.DlStatus = FileDownloadStatus.AlreadyDownloaded;
                }
                else
                    File.Delete(info.Bean.LocalPath);
            }
        }

        /// <summary>
        /// Runs CacheFiles on every call, so it can delete files and change LocalPath;
        /// GeneralDownload reaches it through Init and then calls it again directly.
        /// </summary>
        private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            CacheFiles(fileInfo);
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Copies the server file into TempFilePath from offset DownloadSize onward. A cancel
        /// returns without throwing and leaves DlStatus at Cancel; other failures set Failed unless
        /// NotFoundAlready was set, and are rethrown.
        /// </summary>
        private void GeneralDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {

            FileStream outFile = null;
            FileStream inFile = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            byte[] data;

            lock (this)
            {
                cancel = false;
                downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {

                Init(fileInfo, downDelegate);
                // Init returns silently on a cached match, so the check is repeated here to report
                // the final size and stop before any stream is opened.
                if (IsAlreadyDownload(fileInfo))
                {
                    if (downDelegate != null && !cancel)
                        downDelegate(fileInfo.DownloadSize);
                    return;
                }
                if (IsCancel(fileInfo)) return;

                // When resuming, the callback first receives the byte count already on disk.
                if (downDelegate != null && fileInfo.DownloadSize > 0 && !cancel)
                    downDelegate(fileInfo.DownloadSize);

                inFile = new FileStream(fileInfo.Bean.ServerPath, FileMode.Open, FileAccess.Read);
                inFile.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                reader = new BinaryReader(inFile);

                if (IsCancel(fileInfo)) return;

                // Source and temp file sit at the same offset, and OpenOrCreate keeps earlier temp
                // content: with DownloadSize 16384 and BlockSize 8192 the next read covers bytes
                // 16384 to 24575 and is written at the same place.
                outFile = new FileStream(fileInfo.TempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                outFile.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                writer = new BinaryWriter(outFile);

                if (IsCancel(fileInfo)) return;

                data = reader.ReadBytes(BlockSize);

                if (IsCancel(fileInfo)) return;

                // ReadBytes returns an empty array only at end of file, which ends the loop; a
                // shorter last block is written as it is.
                while (data.Length != 0)
                {
                    if (IsCancel(fileInfo))
                        return;

                    writer.Write(data);
                    // The cumulative DownloadSize is what the callback receives and where a later
                    // resume starts.
                    fileInfo.DownloadSize += data.Length;

                    if (downDelegate != null && !cancel)
                        downDelegate(fileInfo.DownloadSize);
                    if (IsCancel(fileInfo))
                        return;

                    data = reader.ReadBytes(BlockSize);
                    if (IsCancel(fileInfo))
                        return;

                }

                // Reached only when the whole file was copied without a cancel.
                fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;

            }
            catch (Exception exc)
            {
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    logger.Info("the file did not download, some error were found", exc);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }
                throw exc;
            }
            finally
            {
                // Runs on every exit, including cancels and early returns: streams are closed, End
                // is called, and the state returns to IDLE so Cancel is ignored again.
                if (writer != null)
                    writer.Close();
                if (inFile != null)
                    inFile.Close();
                if (outFile != null)
                    outFile.Close();
                if (reader != null)
                    reader.Close();
                if (fileInfo != null)
                    fileInfo.End();

                lock (this)
                {
                    downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }

        /// <summary>
        /// The Connector performs the copy. This method then deletes the info and temp files used
        /// by the block copy, copies the Connector's TempLocalPath over LocalPath, removes
        /// TempLocalPath and reports the Connector's size once.
        /// </summary>
        private void UNCDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            FileStream outFile = null;
            FileStream inFile = null;
            BinaryWriter writer = null;
            BinaryReader reader = null;
            FileToDownloadBean _downloadbean;
            Connector download;
            UNCRemoting.DownloadStatus _download;


            lock (this)
            {
                cancel = false;
                downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }


            try
            {

                if (IsCancel(fileInfo)) return;

                if (IsCancel(fileInfo)) return;

                _downloadbean = new FileToDownloadBean();
                // The bean handed to the Connector is fileInfo.Bean itself, so its TempLocalPath
                // and LocalPath are the ones used below.
                _downloadbean = fileInfo.Bean;
                download = UNCAuthenticator.UNCConnector;
                download.DoEvent(UNCAction.UNCDOWNLOAD, _downloadbean);
                // Current is cast to UNCRemoting.DownloadStatus; any other type throws
                // InvalidCastException, which the catch turns into Failed.
                _download = (UNCRemoting.DownloadStatus)download.Current;

                File.Delete(fileInfo.InfoFilePath);
                File.Delete(fileInfo.TempFilePath);
                // Overwrites an existing LocalPath; a missing TempLocalPath makes Copy throw and
                // the download fail.
                File.Copy(fileInfo.Bean.TempLocalPath, fileInfo.Bean.LocalPath, true);

                if (File.Exists(fileInfo.Bean.TempLocalPath))
                    File.Delete(fileInfo.Bean.TempLocalPath);

                if (IsCancel(fileInfo)) return;

                if (downDelegate != null && !cancel)
                    downDelegate(_download.DownloadSize);

                if (IsCancel(fileInfo)) return;

                fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;

            }
            catch (Exception exc)
            {
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    logger.Info("the file did not download, some error were found", exc);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }

                throw exc;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                if (inFile != null)
                    inFile.Close();
                if (outFile != null)
                    outFile.Close();
                if (reader != null)
                    reader.Close();
                if (fileInfo != null)
                    fileInfo.End();

                lock (this)
                {
                    downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }




        /// <summary>
        /// ConnectFromMapDrv is false on every path, so the Connector route is taken exactly when
        /// RepositoryLocation starts with \\ and ConnectStatusTable reports true for it; a null or
        /// empty table means the block copy.
        /// </summary>
        public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
        {
            bool success;

            if (fileInfo.Bean.RepositoryLocation.StartsWith(@"\\"))
            {
                success = false;
                if (UNCAuthenticator.ConnectStatusTable != null && 0 < UNCAuthenticator.ConnectStatusTable.Count)
                    success = (bool)UNCAuthenticator.ConnectStatusTable[fileInfo.Bean.RepositoryLocation];

                if (success)
                {
                    UNCAuthenticator.ConnectFromConnector = true;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                }
                else
                {
                    UNCAuthenticator.ConnectFromConnector = false;
                    UNCAuthenticator.ConnectFromMapDrv = false;
                }
            }
            else
            {
                UNCAuthenticator.ConnectFromConnector = false;
                UNCAuthenticator.ConnectFromMapDrv = false;
            }

            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
                UNCDownload(fileInfo, downDelegate);
            else
                GeneralDownload(fileInfo, downDelegate);

            // Logged only after the chosen download returns; an exception from it skips this line.
            logger.Logger.Log(Level.FINEST,
                                          "download file: " + fileInfo.Bean.ServerPath +
                                          "connectFromConnector: " + UNCAuthenticator.ConnectFromConnector.ToString() +
                                          "connectFromMapDrv: " + UNCAuthenticator.ConnectFromMapDrv.ToString());

        }

    }
}
