/*
 * Drives one file download through a SocksSSLConnector.SocksConnector, using a SOCKS proxy address
 * taken from the connection settings. Callers first set properties: the file bean, connection
 * settings, headers, certificates, method and flags. They then call StartDownload. StartDownload
 * checks the paths, creates the local directory, passes every setting to the connector and
 * connects. It then sends the queued request headers, checks the server subject against the
 * accepted certificate strings and can also check the status. Download reads the response and
 * parses its headers into the table that GetHeader reads. DownloadedBytes and CancelDownload query
 * or stop the same connector.
 */
namespace Telrevex.FileDownloader
{
    /// <summary> FileDownloader that uses a Http socks connection</summary>
    public class SocksFileDownloader : DownloadReporter, FileDownloader.IFileDownloader
    {
        private const string METHOD = null;
        /// <summary>
        /// Static, so a list set through Certificates on any instance is used by every instance in
        /// the process.
        /// </summary>
        private static string[] certificates;
        private SocksSSLConnector.SocksConnector socksConnector = null;
        private int responseStatus = 0;
        private long totalBytes = 0;
        /// <summary>
        /// Passed to the connector as its block size in StartDownload; a later change only affects
        /// downloads started after it.
        /// </summary>
        private int blockSize = 4096;
        private Telrevex.Util.Log.ILogger logger = new Telrevex.Util.Log.NullLogger();
        private Telrevex.ConnectionSettings.ConnectionSettingsBean connectionBean = null;
        private FileToDownloadBean fileBean = null;
        private string request = null;
        private string method = null;
        private bool allowAutoRedirect = true;
        private int maxRedirects = 6;
        private System.Collections.Hashtable requestHeaders = null;
        private System.Collections.Hashtable webResponse = null;
        /// <summary>
        /// When true, StartDownload skips the status check and downloads whatever the server
        /// returns, error statuses included.
        /// </summary>
        private bool writeErrorStream = true;

        public SocksFileDownloader()
        {
            socksConnector = new SocksSSLConnector.SocksConnector();
        }

        private string ProxyName
        {
            get {
                return $"socks={connectionBean.HostAddress}:{connectionBean.HostPort}";
            }
        }

        /// <summary>
        /// System.Uri throws UriFormatException for a relative ServerPath, which StartDownload logs
        /// and rethrows.
        /// </summary>
        private string ServerName
        {
            get {
                return new System.Uri(this.fileBean.ServerPath).Host;
            }
        }

        /// <summary>
        /// Only the path part is kept; a server path ending in /a/b.zip gives "/a/b.zip", and any
        /// query string is dropped.
        /// </summary>
        private string ObjectName
        {
            get {
                return new System.Uri(this.fileBean.ServerPath).AbsolutePath;
            }
        }

        /// <summary>
        /// The long is cast to uint before it reaches the connector, which only holds 32-bit range
        /// offsets.
        /// </summary>
        public long AddRange
        {
            set {
                socksConnector.AddRange((uint)value);
            }
        }

        /// <summary>
        /// Headers are only queued here and sent during StartDownload, so they must be added before
        /// it; Hashtable.Add throws ArgumentException for a key already added.
        /// </summary>
        public void AddHeader(string header, string val)
        {
            if (this.requestHeaders == null) {
                requestHeaders = new System.Collections.Hashtable();
            }
            requestHeaders.Add(header, val);
        }

        /// <summary>
        /// Returns null until a download has parsed response headers, and for absent keys; lookups
        /// use the exact key case.
        /// </summary>
        public string GetHeader(string headerKey)
        {
            if (webResponse != null) {
                return (string)webResponse[headerKey];
            }
            return null;
        }


        public void StartDownload()
        {
            this.logger.Log(Telrevex.Util.Log.Level.Info, "Starting the download process");
            try {
                if (fileBean == null || fileBean.ServerPath == null) {
                    Logger.Log(Telrevex.Util.Log.Level.Severe, "The FileToDownloadBean instance is null or does not contains a Server Path");
                    throw new System.NullReferenceException($"No server path specified for: {fileBean.LocalPath}");
                }
                if (fileBean.LocalPath == null) {
                    Logger.Log(Telrevex.Util.Log.Level.Severe, "No directory set in the target(local) system.");
                    throw new System.NullReferenceException("No local path specified for: " + fileBean.ServerPath);
                }
                // Starts from the size stored in the file bean; callers can override it through
                // TotalBytes.
                totalBytes = fileBean.Size;
                socksConnector.AllowAutoRedirect(allowAutoRedirect);
                // An empty local path skips directory creation; a failed creation is only logged,
                // so the error appears later when the connector writes the file.
                if (fileBean.LocalPath.Length > 0) {
                    string directory = System.IO.Path.GetDirectoryName(fileBean.LocalPath);
                    if (directory != null && directory.Length > 0 && !System.IO.Directory.Exists(directory)) {
                        try {
                            System.IO.Directory.CreateDirectory(directory);
                        } catch (System.Exception ex) {
                            logger.Log(Telrevex.Util.Log.Level.Warning, "The directory " + directory + " specified in the local path " + fileBean.LocalPath + " could not be created", ex);
                        }
                    }
                }
                // Backslashes become forward slashes for the connector, e.g. C:\dl\a.zip becomes
                // C:/dl/a.zip; the logged path keeps the original form.
                socksConnector.LocalPath(fileBean.LocalPath.Replace("\\", "/"));
                logger.Log(Telrevex.Util.Log.Level.Info, string.Format("Local path = {0}", fileBean.LocalPath));
                // No method is passed unless Method was set.
                if (method != null) {
                    socksConnector.Method(method);
                }
                socksConnector.url = fileBean.ServerPath;
                logger.Log(Telrevex.Util.Log.Level.Info, "File to download = " + fileBean.ServerPath);
                socksConnector.ProxyName(ProxyName);
                logger.Log(Telrevex.Util.Log.Level.Info, "Proxy name = " + ProxyName);
                socksConnector.ServerName(ServerName);
                socksConnector.ObjectName(ObjectName);
                socksConnector.BlockSize(blockSize);
                socksConnector.Certificates(certificates);
                socksConnector.Request(request);
                logger.Log(Telrevex.Util.Log.Level.Info, "Requested headers = " + request);
                // The order matters: all settings are set first, then the connection is opened,
                // then the request headers are added, and only then is the request sent.
                socksConnector.SocksWebConnect();
                SetRequestHeaders();

                // If SocksWebRequest returns false, the certificate and status checks are skipped
                // and Download still runs.
                if (socksConnector.SocksWebRequest()) {
                    logger.Log(Telrevex.Util.Log.Level.Info, $"Subject info {socksConnector.SubjectInfo}");
                    // The subject string must contain at least one configured certificate string,
                    // otherwise the handles are closed and the download is aborted.
                    if (!CertificateValidation(socksConnector.SubjectInfo)) {
                        logger.Log(Telrevex.Util.Log.Level.Severe, "Invalidate Certificates recieved from the server");
                        socksConnector.CloseInternetHandles();
                        throw new CertificateValidationException("Invalidate Certificates recieved from the server");
                    }
                    if (!writeErrorStream) {
                        try {
                            // A status that does not parse leaves responseStatus at its previous
                            // value, 0 on a fresh instance, which the range check below then
                            // rejects.
                            responseStatus = int.Parse(socksConnector.ResponseStatus());
                        } catch (System.Exception) {
                        }
                        // Statuses from 200 to 399 continue; for example 302 proceeds, while 404
                        // or 0 closes the handles and returns without throwing or downloading.
                        if (responseStatus < 200 || responseStatus >= 400) {
                            socksConnector.CloseInternetHandles();
                            logger.Log(Telrevex.Util.Log.Level.Warning, $"WebResonse error. Response status: {responseStatus}");
                            return;
                        }
                    }
                }
                Download();
            } catch (System.Exception e) {
                logger.Log(Telrevex.Util.Log.Level.Severe, "An Error ocurred while downoading the file " + ObjectName + " Error message = " + 
                                                      socksConnector.GetError() + " error code = " + socksConnector.GetErorCode());
                throw e;//	indexdownloader codecatcher this is the throws over main function
            }
        }
        /// <summary>
        /// Errors raised while cancelling are only logged, never thrown.
        /// </summary>
        public void CancelDownload()
        {
            try {
                if (socksConnector != null) {
                    logger.Log(Telrevex.Util.Log.Level.Info, "Canceling the download " + ObjectName);
                    socksConnector.Cancel();
                }
            } catch (System.Exception e) {
                logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
            }
        }
        public int ResponseStatus
        {
            get { return responseStatus; }
        }
        public bool AllowRedirect
        {
            set { allowAutoRedirect = value; }
        }
        public Telrevex.ConnectionSettings.ConnectionSettingsBean connectionSettingsBean
        {
            set { this.connectionBean = value; }
        }
        public FileToDownloadBean fileToDownloadBean
        {
            set { this.fileBean = value; }
        }

        public string Request
        {
            set { this.request = value; }
        }
        public string Method
        {
            set { this.method = value; }
        }
        public long TotalBytes
        {
            set { this.totalBytes = value; }
            get { return this.totalBytes; }
        }

        /// <summary>
        /// Reports the connector's live byte count, or 0 when the connector is null or the call
        /// throws.
        /// </summary>
        public long DownloadedBytes
        {
            get {
                try {
                    if (socksConnector != null) {
                        return socksConnector.Progress();
                    }
                } catch (System.Exception e) {
                    logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }
                return 0;
            }
        }

        public string[] Certificates
        {
            set { certificates = value; }
        }

        public int MaxRedirects
        {
            set { this.maxRedirects = value; }
        }

        public int BlockSize
        {
            set { this.blockSize = value; }
        }

        public Telrevex.Util.Log.ILogger Logger
        {
            set { this.logger = value; }
            get { return this.logger; }
        }

        public bool WriteResponseErrorStream
        {
            set { writeErrorStream = value; }
        }

        /// <summary>
        /// Matches by substring, e.g. subject "CN=h, O=Org" passes with the entry "O=Org"; an empty
        /// list returns false, and a null list or subject raises an exception that is caught, so
        /// the result is also false.
        /// </summary>
        private bool CertificateValidation(string certificate)
        {
            try {
                foreach (string currentCertificate in certificates) {
                    if (certificate.IndexOf(currentCertificate) >= 0) {
                        return true;
                    }
                }
            } catch {
                System.Console.WriteLine("Exception in the CertificateValidator class");
            }
            return false;
        }
        /// <summary>
        /// Reads the response body first and then parses the headers; errors are logged and
        /// rethrown to StartDownload's handler.
        /// </summary>
        private void Download()
        {
            try {
                logger.Log(Telrevex.Util.Log.Level.Info, "Download started");
                socksConnector.SocksWebResponse();
                SetResponseHeaders();
            } catch (System.Exception e) {
                logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends each header on its own as "Key: Value" followed by "\n\r", in Hashtable order,
        /// which is unspecified; a failure is only logged, so the request still goes out.
        /// </summary>
        private void SetRequestHeaders()
        {
            string headers = "";
            try {
                if (requestHeaders != null) {
                    System.Collections.IDictionaryEnumerator enumerator = requestHeaders.GetEnumerator();
                    while (enumerator.MoveNext()) {
                        headers = enumerator.Key + ": " + enumerator.Value + "\n\r";
                        socksConnector.AddRequestHeaders(headers);
                    }

                }
            } catch (System.Exception ex) {
                this.logger.Log(Telrevex.Util.Log.Level.Warning, "Error ocurred formating the header for the WebRequest", ex);
            }
        }

        /// <summary>
        /// Replaces webResponse with a new table built only from the parsed raw header lines.
        /// </summary>
        private void SetResponseHeaders()
        {
            try {
                webResponse = new System.Collections.Hashtable(); // this is for createring the new instance... flush all data there
                string webHeaders = socksConnector.responseHeaders;
                webResponse.Add("Content-Length", socksConnector.ContentLength);
                webResponse = new System.Collections.Hashtable(); // this is for createring the new instance... flush all data there
                char[] splitter = { '\n' };
                // Splitting on '\n' alone leaves a trailing '\r' on each line, which Trim removes
                // from the values.
                string[] webHeadersArray = webHeaders.Split(splitter);
                foreach (string header in webHeadersArray) {
                    int pos = header.IndexOf(":");
                    // Lines with no colon or a colon at position 0, such as the status line, are
                    // skipped.
                    if (pos > 0) {
                        string key = header.Substring(0, pos).Trim();
                        string val = header.Substring(pos + 1).Trim();
                        // Repeated headers are joined, e.g. two Set-Cookie lines a and b give "a,
                        // b".
                        webResponse[key] = webResponse.ContainsKey(key) ? webResponse[key] + ", " + val : val;
                    }
                }
            } catch (System.Exception e) {
                System.Console.WriteLine(e.Message);
                logger.Log(Telrevex.Util.Log.Level.Warning, "An error ocurred quering server for headers");
            }
        }

        private void SetCertificates()
        {
            try {
                if (!Telrevex.Util.CertificateValidator.Equals(certificates)) {
                    Logger.Log(Telrevex.Util.Log.Level.Info, "Setting certificates...");
                }
            } catch (System.Exception ex) {
                Logger.Log(Telrevex.Util.Log.Level.Severe, "An error ocurred while setting the digital certificates for this download", ex);
            }

        }
        /// <summary>
        /// Stores the delegate on this instance.
        /// </summary>
        public void SetDownloadDelegate(downloadingDelegate downDelegate)
        {
            this.downDelegate = downDelegate;
        }
    } // ENDS THE CLASS DEFINITION
} // ENDS THE NAMESPACE DEFINITION
