/*
 * Downloads a list of FileToDownloadBean entries from a remote path into their local paths and
 * keeps byte counters that Progress turns into a percentage. StartDownLoader drives the run: it
 * sorts the list, sums the sizes and checks free disk space, then handles each file in turn. For
 * each file, CacheFiles keeps or deletes an existing local copy. The file is then fetched either
 * through the static UNC connector into a temp path and copied into place, or by a block-by-block
 * stream copy, and CacheAfterFiles deletes a result whose CRC does not match. The finished flag,
 * set only by Cancel, is checked between these steps so a cancel stops at the next check. Logger
 * and Authenticator are used without null checks in the download path, so they must be set before
 * StartDownLoader runs.
 */
#region
using System;
using System.Collections;
using System.IO;
#endregion

namespace Telrevex.FileDownloader
{
    public class IndexRepositoryDownloader : DownloadReporter
    {
        /// <summary>
        /// Prefix that marks a UNC path; local paths starting with it get no disk space check in
        /// SetTotalSize.
        /// </summary>
        private const string DOUBLE_SLASHES = @"\\";
        private IList filetodownloadbeanlist = null;
        private long downloadedbytes = 0;

        private long totalbytes = 0;
        /// <summary>
        /// Default number of bytes read and written per iteration in Download.
        /// </summary>
        private int blockSize = 8192; // this value is used to read by block the file to download
        /// <summary>
        /// Set only by Cancel and cleared only by Reset; every long-running method checks it and
        /// returns early when it is set.
        /// </summary>
        private bool finished = false;
        private Telrevex.UNC_Authenticator.IUncAuthenticator unc = null;
        private Telrevex.Util.Log.ILogger logger = null;
        /// <summary>
        /// When false, CRC checks before and after download still run for server paths starting
        /// with HTTPS, compared case-insensitively after trimming.
        /// </summary>
        private bool needCheckCRC = true;


        public IndexRepositoryDownloader()
        {
        }
        public IndexRepositoryDownloader(bool checkCRC)
        {
            this.needCheckCRC = checkCRC;
        }
        public Telrevex.Util.Log.ILogger Logger
        {
            set { this.logger = value; }
            get { return this.logger; }
        }
        public bool Finished
        {
            get { return this.finished; }
        }
        public IList FileToDownloadBeanList
        {
            set { this.filetodownloadbeanlist = value; }
            get { return this.filetodownloadbeanlist; }
        }
        /// <summary>
        /// Integer percentage of DownloadedBytes over TotalBytes, truncated; for example 2048 of
        /// 8192 bytes gives 204800 / 8192 = 25. It returns 0 until SetTotalSize has produced a
        /// non-zero total.
        /// </summary>
        public int Progress
        {
            get
            {
                if (this.totalbytes != 0)
                    return (int)((this.DownloadedBytes * 100) / this.TotalBytes);
                else
                    return 0;
            }
        }
        public long TotalBytes
        {
            set { this.totalbytes = value; }
            get { return this.totalbytes; }
        }
        public long DownloadedBytes
        {
            set { this.downloadedbytes = value; }
            get { return this.downloadedbytes; }
        }
        public long RemainingBytes
        {
            get { return this.TotalBytes - this.downloadedbytes; }
        }
        public int BlockSize
        {
            set { this.blockSize = value; }
            get { return this.blockSize; }
        }
        public Telrevex.UNC_Authenticator.IUncAuthenticator Authenticator
        {
            set { this.unc = value; }
        }
        /// <summary>
        /// Adds every bean's Size onto TotalBytes without clearing it first, so a second call
        /// without Reset doubles the total. The disk check uses the root of the last bean's
        /// LocalPath, for example "C:\data\a.txt" gives "C:\" and then "C:". An empty list leaves
        /// bean null and skips the check. A cancel during the loop returns before the check and the
        /// final log.
        /// </summary>
        public void SetTotalSize()
        {
            FileToDownloadBean bean = null;
            for (int i = 0; i < this.filetodownloadbeanlist.Count; i++) {
                if (!this.Finished) {
                    bean = (FileToDownloadBean)this.filetodownloadbeanlist[i];
                    this.TotalBytes += bean.Size;
                } else {
                    return;
                }
            }
            // not possible to calculate this value if is going to be downloaded from server
            if (bean != null && this.TotalBytes >= Telrevex.Util.DiskUtilities.AvailableDiskSpace(Path.GetPathRoot(bean.LocalPath).TrimEnd('\\'))) {
                // Free space cannot be measured for a UNC target, so the shortfall is only logged
                // and the run continues.
                if (bean.LocalPath.StartsWith(DOUBLE_SLASHES)) {
                    this.logger.Log(Telrevex.Util.Log.Level.Info, "The disk space not enough exception was not thrown because the diskspace can not be calculated");
                } else {
                    this.logger.Log(Telrevex.Util.Log.Level.Severe, "The disk space is not enough");
                    throw new NotEnoughDiskSpace();
                }
            }
            this.logger.Log(Telrevex.Util.Log.Level.Info, "TotalBytes was calculated without any problems");
        }
        /// <summary>
        /// Decides whether a local file may stay before downloading. Download opens LocalPath with
        /// FileMode.CreateNew, which throws if the file exists, so every path here except the
        /// verified-match case leaves no file behind.
        /// </summary>
        public void CacheFiles(FileToDownloadBean bean)
        {
            if (this.Finished) {
                return;
            }
            // The CRC is only for savings representation
            if (bean.CRC == null) {
                // In this case there is no way to validate if the file as right , in this case would restart the 
                // Download
                if (File.Exists(bean.LocalPath)) {
                    File.Delete(bean.LocalPath);
                }
            } else if (File.Exists(bean.LocalPath)) {
                // File Download validation
                if (needCheckCRC || bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")) {
                    string myCRC = Util.CrcGenerator.GetCrc(bean.LocalPath);
                    if (Util.StringUtilities.Compare(bean.CRC, myCRC, true)) {
                        this.logger.Log(Telrevex.Util.Log.Level.Fine, "the File " + bean.LocalPath + " already Exist in the local path");
                        // A verified file counts as already transferred, so Progress can reach 100
                        // even though these bytes are never copied.
                        this.DownloadedBytes += bean.Size;
                        // Download sees this status and returns immediately.
                        bean.Status = DownloadStatus.AlreadyDownloaded;
                        return;
                    }
                }
                File.Delete(bean.LocalPath);
            }
        }
        /// <summary>
        /// Runs after the transfer and deletes the local file when its CRC differs from bean.CRC.
        /// It applies the same HTTPS-or-needCheckCRC condition as CacheFiles and does nothing when
        /// bean.CRC is null or the file is missing. The bean's status is not changed here.
        /// </summary>
        public void CacheAfterFiles(FileToDownloadBean bean)
        {
            if (!needCheckCRC && !bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")) {
                return;
            }
            if (this.Finished) {
                return;
            }
            if (bean.CRC != null && File.Exists(bean.LocalPath)) {
                string myCRC = Util.CrcGenerator.GetCrc(bean.LocalPath);
                if (!Util.StringUtilities.Compare(bean.CRC, myCRC, true)) {
                    File.Delete(bean.LocalPath);
                    this.logger.Log(Telrevex.Util.Log.Level.Info, "the File " + bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from the local repository");
                }
            }
        }
        //this method is used to check through the connector if the file exists before of copying it
        private bool IsFileExist(string filePath)
        {
            // Returns false when no connector is available, which makes DownloadViaConnector fail
            // the bean.
            bool existFile = false;
            UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
            if (connector != null) {
                connector.DoEvent(UNCRemoting.UNCAction.CheckFile, filePath);
                UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)connector.Current;
                existFile = status.IsSuccess;
                this.logger.Log(Telrevex.Util.Log.Level.Info, "check file: " + filePath + "from connector is: " + existFile.ToString());
            }
            return existFile;
        }

        private bool IsFolderExist(string filePath)
        {
            bool existFolder = false;
            UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
            if (connector != null) {
                connector.DoEvent(UNCRemoting.UNCAction.CheckFolder, filePath);
                UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)connector.Current;
                existFolder = status.IsSuccess;
                this.logger.Log(Telrevex.Util.Log.Level.Info, "check folder: " + filePath + "from connector is: " + existFolder.ToString());
            }
            return existFolder;
        }

        /// <summary>
        /// Asks the connector to check the server folder, then the file, and then download the bean
        /// into TempLocalPath. Only the byte count reported by the connector is passed on through
        /// ReturnDownloadedSize; the instance's DownloadedBytes is not changed. Any exception,
        /// including the existence checks, is logged and turns into DownloadStatus.Failed instead
        /// of propagating.
        /// </summary>
        public void DownloadViaConnector(FileToDownloadBean bean)
        {
            long downloadedBytes = 0;

            try {
                if (!this.IsFolderExist(System.IO.Path.GetDirectoryName(bean.ServerPath))) {
                    this.logger.Log(Telrevex.Util.Log.Level.Info, "Starting to connect to: " + bean.ServerPath);
                    throw new Exception("the folder does not exist int the server path");
                }
                if (!this.IsFileExist(bean.ServerPath)) {
                    throw new Exception("the file does not exist int the server path");
                }
                // The temp directory must exist before the connector writes TempLocalPath.
                if (!Directory.Exists(Path.GetDirectoryName(bean.TempLocalPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(bean.TempLocalPath));
                }
                if (this.Finished) {
                    return;
                }

                UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
                if (connector != null) {
                    connector.DoEvent(UNCRemoting.UNCAction.DownloadFile, bean);
                    UNCRemoting.DownloadStatus downStatus = (UNCRemoting.DownloadStatus)connector.Current;
                    downloadedBytes = downStatus.DownloadSize;
                }
                this.ReturnDownloadedSize(downloadedBytes);
                this.logger.Log(Telrevex.Util.Log.Level.Info, "the File to download is completed: " + bean.ServerPath);
            } catch (Exception e) {
                this.logger.Log(Telrevex.Util.Log.Level.Severe, "the file did not download, some error were found", e);
                bean.Status = DownloadStatus.Failed;
            }
        }
        /// <summary>
        /// Copies ServerPath to LocalPath in BlockSize chunks, adding each chunk to DownloadedBytes
        /// and reporting the per-file running total. Beans that CacheFiles marked AlreadyDownloaded
        /// are skipped.
        /// </summary>
        public void Download(FileToDownloadBean bean)
        {
            long downloadedBytes = 0;
            FileStream writer = null;
            FileStream reader = null;
            BinaryWriter fWrite = null;
            BinaryReader fRead = null;
            if (bean.Status == DownloadStatus.AlreadyDownloaded) {
                return;
            }
            try {
                // Connect or reconnect 
                if (!Directory.Exists(Path.GetDirectoryName(bean.ServerPath))) {
                    this.unc.Disconnect();
                    this.logger.Log(Telrevex.Util.Log.Level.Info, "Starting to connect to: " + bean.ServerPath);
                    this.unc.Connect(Path.GetDirectoryName(bean.ServerPath));
                }
                if (!File.Exists(bean.ServerPath)) {
                    throw new Exception("the file does not exist int the server path");
                }
                if (!Directory.Exists(Path.GetDirectoryName(bean.LocalPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
                }

                writer = new FileStream(bean.LocalPath, FileMode.CreateNew);
                fWrite = new BinaryWriter(writer);

                reader = new FileStream(bean.ServerPath, FileMode.Open, FileAccess.Read);
                fRead = new BinaryReader(reader);

                // ReadBytes returns fewer bytes near the end and an empty array at end of stream,
                // which ends the loop. For example, a 20000-byte file with 8192-byte blocks reads
                // 8192, 8192, 3616 and then 0.
                byte[] buf = fRead.ReadBytes(this.BlockSize);
                if (this.Finished) {
                    return;
                }
                while (buf.Length != 0) {
                    fWrite.Write(buf);
                    this.DownloadedBytes += buf.Length;
                    downloadedBytes += buf.Length;
                    this.ReturnDownloadedSize(downloadedBytes);
                    buf = fRead.ReadBytes(this.BlockSize);
                    // A cancel here returns with a partial LocalPath; the finally block still
                    // closes the streams, and a later run's CacheFiles deletes or re-verifies that
                    // file.
                    if (this.Finished) {
                        return;
                    }
                }
                this.logger.Log(Telrevex.Util.Log.Level.Info, "the File to download is completed: " + bean.ServerPath);
            } catch (Exception e) {
                this.logger.Log(Telrevex.Util.Log.Level.Severe, "the file did not download, some error were found", e);
                bean.Status = DownloadStatus.Failed;
                // This one connection failure is rethrown so StartDownLoader can abort the whole
                // run. Every other error only fails this bean.
                if (e is Telrevex.UNC_Authenticator.ConnectionFailureException && e.Message == "Unable to access local repository") {
                    throw e;
                }
            } finally {
                // Closing the BinaryWriter first flushes any buffered bytes into the file stream
                // before that stream is closed.
                if (fWrite != null) {
                    fWrite.Close();
                }
                if (reader != null) {
                    reader.Close();
                }
                if (writer != null) {
                    writer.Close();
                }
                if (fRead != null) {
                    fRead.Close();
                }
            }
        }

        /// <summary> if the user cancels the conection the download process is cancelled </summary>
        public new void Cancel()
        {
            // Only raises the flag; running loops stop at their next Finished check, and
            // StartDownLoader's finally block still disconnects.
            this.finished = true;
            if (this.Logger != null) {
                this.Logger.Log(Telrevex.Util.Log.Level.Info, "the downloader process was cancelled for the user");
            }
        }
        public void SortList()
        {
            // Lists of zero or one entry are left as they are, so Logger is not needed in that
            // case.
            if (this.FileToDownloadBeanList.Count <= 1) {
                return;
            }
            // Sorts a copy with myReverserClass and then replaces the list property with the
            // sorted ArrayList.
            ArrayList auxList = new ArrayList(this.FileToDownloadBeanList);
            IComparer myComparer = new myReverserClass();
            auxList.Sort(myComparer);
            this.FileToDownloadBeanList = auxList;
            this.Logger.Log(Telrevex.Util.Log.Level.Info, "the list was satisfactorily ordered");
        }
        /// <summary>
        /// Runs a full StartDownLoader pass for a single bean and does nothing when bean is null.
        /// The delegate is stored before starting so progress reports from ReturnDownloadedSize can
        /// use it.
        /// </summary>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean != null) {
                this.FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;
                // Clears the cancel flag and both counters so this run starts from zero. Without
                // it, SetTotalSize would add onto a previous total, and a cancelled instance would
                // return at once.
                Reset();
                this.StartDownLoader();
            }
        }

        private void Reset()
        {
            this.finished = false;
            this.totalbytes = 0;
            this.downloadedbytes = 0;
        }

        /// <summary>
        /// we can notify the total downloaded bytes and total size of the package using the method Notify(downloaded,
        /// packagesize),
        /// and like the package include the amount of files into it we also need to notify the package downloaded and the
        /// amount of packages
        /// the method is Notify(Downloaded,Total).
        /// </summary>
        public void StartDownLoader()
        {
            FileToDownloadBean currentFile = null;
            try {
                this.SortList();
                this.SetTotalSize();
                if (this.Finished) {
                    return;
                }
                // Failures inside the loop are caught per file, so the remaining files are still
                // attempted unless the run is cancelled or the specific connection failure occurs.
                for (int i = 0; i < this.filetodownloadbeanlist.Count; i++) {
                    try {
                        currentFile = (FileToDownloadBean)this.filetodownloadbeanlist[i];
                        this.CacheFiles(currentFile);
                        if (this.Finished) {
                            return;
                        }
                        // The connector route is taken only when ConnectFromConnector is set and
                        // ConnectFromMapDrv is not; otherwise the file goes through the
                        // stream-copy Download.
                        if (Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector && !Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv) {
                            this.DownloadViaConnector(currentFile);
                            if (!Directory.Exists(System.IO.Path.GetDirectoryName(currentFile.LocalPath))) {
                                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(currentFile.LocalPath));
                            }
                            // Runs even when DownloadViaConnector marked the bean Failed; if
                            // TempLocalPath is absent, File.Copy throws and the per-file catch
                            // fails the bean.
                            System.IO.File.Copy(currentFile.TempLocalPath, currentFile.LocalPath, true);
                            if (System.IO.File.Exists(currentFile.TempLocalPath)) {
                                System.IO.File.Delete(currentFile.TempLocalPath);
                            }
                        } else {
                            this.Download(currentFile);
                        }
                        this.logger.Log(Telrevex.Util.Log.Level.Info, "download file from: " + currentFile.ServerPath + "\n\r" +
                            "connectFromConnector = " + Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector.ToString() + "\n\r" +
                            "connectFromMapDrv = " + Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv.ToString());

                        if (this.Finished) {
                            return;
                        }
                        this.CacheAfterFiles(currentFile);
                        if (this.Finished) {
                            return;
                        }
                    } catch (Exception e) {
                        this.Logger.Log(Telrevex.Util.Log.Level.Severe, "Some errors were found in this package " + currentFile.ServerPath + " " + e);
                        currentFile.Status = DownloadStatus.Failed;
                        // Propagates to the outer catch, which logs and rethrows, ending the run
                        // for all remaining files.
                        if (e is Telrevex.UNC_Authenticator.ConnectionFailureException && e.Message == "Unable to access local repository") {
                            throw e;
                        }
                    }
                }
            } catch (Exception e) {
                this.Logger.Log(Telrevex.Util.Log.Level.Severe, "Some errors were found during the downloader process and it was cancelled " + e, e);
                throw e;
            } finally {
                // Runs on normal completion, on each cancel return and on exceptions, so
                // Authenticator must be set whenever StartDownLoader is called.
                this.unc.Disconnect();
            }
            this.Logger.Log(Telrevex.Util.Log.Level.Info, "the Downloader process was finished without problems");
        }

        #region static void Main(string[] args)
        /// <summary>
        /// Builds ten beans whose server paths alternate between two folders by even and odd index.
        /// Only the first three get sizes 60, 61 and 62; the rest keep the default. The sample then
        /// runs a CRC-checking download over them.
        /// </summary>
        public static void Main(string[] args)
        {
            FileToDownloadBean[] list = new FileToDownloadBean[10];
            for (int i = 0; i < 10; i++) {
                FileToDownloadBean bean = new FileToDownloadBean();
                if (i % 2 == 0) {
                    bean.ServerPath = @"\\203.0.113.10\shared\userone\doc" + i + ".txt";
                } else {
                    bean.ServerPath = @"\\203.0.113.10\shared\usertwo\doc" + i + ".txt";
                }
                bean.LocalPath = @"C:\Documents and Settings\user\My Documents\localRepository\doc" + i + ".txt";
                if (i < 3) {
                    bean.Size = 60 + i;
                }
                bean.CRC = "123456789" + i;
                bean.Status = DownloadStatus.Downloaded;
                list[i] = bean;
            }
            IndexRepositoryDownloader downloader = new IndexRepositoryDownloader(true);
            downloader.FileToDownloadBeanList = list;
            downloader.StartDownLoader();
        }
        #endregion
    }
}
