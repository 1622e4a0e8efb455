using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using Telrevex.ConnectionSettings;
using Telrevex.Util;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader {
	
	/// <summary>
	///  Class used to download files using a direct Http/Https connection
	/// 
	/// This class does implement all the
	/// functionality a download manager needs to perform downloads. Using
	/// this class, it is possible to download data and
	/// to perform POST and GET requests.
	/// You can use this class to implement the IFileDownloader interface
	/// using a direct connection to download a file.
	/// </summary>
	public class DirectFileDownloader : DownloadReporter, IFileDownloader {

		private const string HEAD_METHOD = "HEAD";

		private const string ACCEPT = "Accept";
		private const string CONTENT_TYPE = "Content-Type";
		private const string CONTENT_LENGTH = "Content-Length";
		private const string USER_AGENT = "User-Agent";
			
		/// <summary>
		/// The logger for this class instances, if no logger is provided, nothing is logged.
		/// </summary>
		private ILogger logger = new NullLogger();
		/// <summary>
		/// Flag to indicate if the response erro stream will be written
		/// in the local destination file, default is true
		/// </summary>
		private bool writeErrorStream = true;
		/// <summary>
		/// The response http status code, if a file is downloaded
		/// </summary>
		private int responseStatus = 0;
		/// <summary>
		/// The total size of the file to download
		/// </summary>
		private long totalBytes = 0;
		/// <summary>
		/// The downloaded size of the file
		/// </summary>
		private long downloadedBytes = 0;
		/// <summary>
		/// flag to indicate whether the download should be cancelled
		/// </summary>
		private bool cancel = false;
		/// <summary>
		/// The Default block size for this download
		/// </summary>
		private int blockSize = 4096;
		/// <summary>
		/// A ConnectionSettingsBean instance holding all the data
		/// required to connect through a user proxy settings, if required
		/// </summary>
		private ConnectionSettingsBean connectionBean = null;
		/// <summary>
		/// A bean instance holding all the values required by this class
		/// to handle the file downloads. It contains all the parameters.
		/// </summary>
		private FileToDownloadBean fileBean = null;
		/// <summary>
		/// The request to set as content if needed (POST or GET)
		/// </summary>
		private string request = null;
		/// <summary>
		/// The Http Method to use in this request (GET,POST,HEAD)
		/// </summary>
		private string method = null;
		/// <summary>
		/// Flag to indicate whether requests with status code 300 (moved)
		/// should be retried the the url specified in the headers, if no
		/// location header is found this setting will be ignored
		/// </summary>
		private bool allowAutoRedirect = true;
		/// <summary>
		/// The max number of redirect the request will try (status code 300)
		/// </summary>
		private int maxRedirects = 6;
		/// <summary>
		/// The .Net class HttpWebRequest that will be used to
		/// perform the request to the server, when the file is downloaded
		/// using Http or Https
		/// </summary>
		private HttpWebRequest webRequest = null;
		/// <summary>
		/// The .Net class HttpWebResponse that holds all the data from
		/// the server reponse to the Web request
		/// </summary>
		private HttpWebResponse webResponse = null;
		/// <summary>
		/// Used to keep all the headers that will be send with the request
		/// </summary>
		private Hashtable requestHeaders = null;
		/// <summary>
		/// A set of digital certification to validate the certificate
		/// if the connection is Https
		/// </summary>
		private string[] certificates = null;
		
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public DirectFileDownloader():base() {}

		/// <summary>
		/// Starts the file donwload using the settings provided.
		/// 
		/// The connectionSettingsBean and FileToDownloadBean instances needs
		/// to be assigned before calling this method.
		/// 
		/// If no proxy configuration is provided the code will try
		/// to download the file using a direct conenction
		/// </summary>
		/// <exception cref="DownloadException">
		/// Throw this exception when an error occurr, e.g: File does not exist in the 
		/// remote location.
		/// </exception>
		/// <exception cref="ConnectException">
		/// When attempting to connect to the server but fails for diferent reasons
		/// (bad settings, invalid host, authentication required, etc..)
		/// </exception>
		/// <exception cref="System.NullReferenceException">
		/// If the properties that holds the information of the file to download
		/// are not set yet. You need to set them up before trying to download
		/// the file so the code knows where to find the file and how much bytes
		/// expect to receive.
		/// </exception>
		public void StartDownload() {
			FileStream stream = null;
			try {
				if(fileBean == null || fileBean.ServerPath == null) {
					Logger.Log(Level.Severe, "The FileToDownloadBean instance is null or does not contains a Server Path");
					throw new NullReferenceException("No server path specified for: " + fileBean.LocalPath);
				}
				if(fileBean.LocalPath == null) {
					Logger.Log(Level.Severe, "No directory set in the target(local) system.");
					throw new NullReferenceException("No local path specified for: " + fileBean.ServerPath);
				}

				if((cancel)) {//Check to determine if this operation
					return;
				}
				if(Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info, "Uri to download-> " + fileBean.ServerPath);

				//Set the desired file lenght to download
				TotalBytes = fileBean.Size;

				//Set up the digital certificates if any
				SetCertificates();

				//Setting de file up to be downloaded
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
				if((cancel)) {//Check to determine if this operation
					return;
				}
				//Setting the Web request to start the operations
				webRequest = (HttpWebRequest)WebRequest.Create(fileBean.ServerPath);
				WebProxy proxy = GetProxy(connectionBean);
				if((cancel)) {//Check to determine if this operation
					return;
				}
				if(proxy != null)
					webRequest.Proxy = proxy;
				else
					webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();

				//Before setting related needs to know what other headers
				//we will have
				SetRequestHeaders();
				if((cancel)) {//Check to determine if this operation
					return;
				}
				webRequest.AllowAutoRedirect = AllowRedirect;
				if(method != null)
					webRequest.Method = Method;
				if(Request != null) {
					try {
						//Set the Request to send in this request
						char[] requestChars = Request.ToCharArray();
						int COUNTChars = requestChars.Length;
						int BYTEsCOUNT = Encoding.UTF8.GetByteCount(requestChars, 0, COUNTChars);
						webRequest.ContentLength = BYTEsCOUNT;
						if((cancel)) {//Check to determine if this operation
							return;
						}
						Stream writeStream = webRequest.GetRequestStream();
						if(writeStream.CanWrite) {
							byte[] postBuffer = Encoding.UTF8.GetBytes(Request);
							writeStream.Write(postBuffer, 0, postBuffer.Length);
						}
						else {
							Logger.Log(Level.Severe, "Was not possible to write in the stream for the current request.");
							throw new DownloadException("Was not possible to write in the stream for the current request.");
						}
						if(writeStream != null)
							writeStream.Close();
					}
					catch (IOException ioe) {
						Logger.Log(Level.Severe, "IO Exception seting the request: " + request, ioe);
						throw new DownloadException("An error happened while writing the POST content", ioe);
					}
					catch(NotSupportedException nse) {
						Logger.Log(Level.Severe, "Not supported operation exception", nse);
						throw new DownloadException("Not supported operation exception", nse);
					}
					catch(Exception e) {
						if(e is DownloadException)
							throw e;
						Logger.Log(Level.Severe, "Unexpected exception setting the request-> " + request, e);
						throw new DownloadException("Exception setting the request content");
					}
				}

				if (Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Fine, "The current download will start in " + DownloadedBytes + " bytes.");
				//If the download was stopped, we need to request the file
				//going from the last known mark
				if((cancel)) {//Check to determine if this operation
					return;
				}
				webRequest.AddRange((int)DownloadedBytes);
				
				webResponse = (HttpWebResponse)webRequest.GetResponse();
				if((cancel)) {//Check to determine if this operation
					return;
				}
				//Read the stream for the web request
				Stream responseStream = webResponse.GetResponseStream();
				if((cancel)) {//Check to determine if this operation
					return;
				}
				//HEAD is not going to send any data
				if(webRequest.Method != HEAD_METHOD) {
					string pathLocation = fileBean.LocalPath.Replace("\\","/");//To fix the Unix problem
					Logger.Log(Level.Info, "Local path set to: " + pathLocation);
					FileInfo fileInfo = new FileInfo(pathLocation);
					if (Logger.IsLoggeable(Level.Info))
						Logger.Log(Level.Info, "The folder structure for the current download is: " + fileInfo.Directory);
					if(!fileInfo.Directory.Exists) {
						if (Logger.IsLoggeable(Level.Info))
							Logger.Log(Level.Fine, "The directory structure: " + fileInfo.DirectoryName + ", does not exist, it will be created");
						if((cancel)) {//Check to determine if this operation
							return;
						}
						//The folder struture specified does not exist, it will be created
						//inclugin sub-folders
						Directory.CreateDirectory(fileInfo.DirectoryName);
						if (Logger.IsLoggeable(Level.Info))
							Logger.Log(Level.Fine, "The directory structure: " + fileInfo.DirectoryName + " created successfully");
					}
					if(DownloadedBytes == 0 || !File.Exists(pathLocation) || webResponse.StatusCode != HttpStatusCode.PartialContent) {
						//Get the file stream ready to write the data downloaded
						downloadedBytes = 0;
						stream = new FileStream(pathLocation,FileMode.Create);
					} 
					else {
						stream = new FileStream(pathLocation,FileMode.Open);
						//In case the user pause or stops the download...We begin writing at
						//the end of the file
						stream.Seek(downloadedBytes, SeekOrigin.Begin);
					}
				}
				//Checking whether the download needs to be cancelled
				if((cancel)) {//Check to determine if this operation
					return;
				}
				//Downloading the file
				long startBytes = downloadedBytes;
				DownloadFile(responseStream, stream);
				//Checking whether the download needs to be cancelled
				if((cancel)) {//Check to determine if this operation
					return;
				}
				//Storing the last status code of the web response
				responseStatus = (int)webResponse.StatusCode;
				//A connection closed before the end of the body (Mono ends the stream without an error):
				//not a success, the retry resumes from the bytes already written
				if(stream != null && webResponse.ContentLength > 0 && downloadedBytes - startBytes < webResponse.ContentLength)
					responseStatus = 0;
				if (Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info, "Download for: " + fileBean.ServerPath + " finished with status code: " + responseStatus);
				//Closing the streams for the reponse and local destination file
				if(stream != null)
					stream.Close();
				responseStream.Close();
				webResponse.Close();
				if((cancel)) {//Check to determine if this operation
					return;
				}
			}
			catch(WebException webe) {
				if (Logger.IsLoggeable(Level.Info))
					Logger.Log(Level.Info, "Error for-> " + fileBean.ServerPath + "\n" + webe.Message, webe);
				//Check what kind of exception happened to throw an especific exception
				if(webe.Status == WebExceptionStatus.SecureChannelFailure) {
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
				}

				if(webe.Response != null) {
					//Getting the response from the server that had the error
					responseStatus = (int)((HttpWebResponse)webe.Response).StatusCode;
					if(writeErrorStream) {
						//Write in the local destination the response stream
						Stream respStream	= null;
						Stream writeStream = null;
						try {
							respStream	= webe.Response.GetResponseStream();
							writeStream = new FileStream(fileBean.LocalPath,FileMode.Create);
							if((cancel)) {//Check to determine if this operation
								return;
							}
							//Writing the response stream in the local destination
							DownloadFile(respStream, (FileStream)writeStream);											
						}
						catch{
							Logger.Log(Level.Fine, "Can't read/write the error response stream");
						}
						finally {
							//Closing steams and reosurces used for this process
							if(respStream != null)
								respStream.Close();
							if(writeStream != null)
								writeStream.Close();
							if(webe.Response != null)
								webe.Response.Close();
						}
					}
				}
			}		
			catch(ProtocolViolationException pe){
				Logger.Log(Level.Severe, "Protocol Error: " + pe.Message, pe);
				throw pe;
			} 
			catch(UriFormatException uriprob) {
				Logger.Log(Level.Severe, "URI Format Error: " + uriprob.Message, uriprob);
				throw uriprob;
			}
			catch(NotSupportedException uriprob) {
				Logger.Log(Level.Severe, "Unknown Protocol: " + uriprob.Message, uriprob);
				throw uriprob;
			}
			catch(IOException iop){
				Logger.Log(Level.Severe, "I/O Error: " + iop.Message, iop);
				throw iop;
			}	
			catch(ProxyAuthenticationCanceledException pace) {
				Logger.Log(Level.Severe, "The user canceled when autenticating with the proxy.");
				throw pace;
			}
			finally {
				if(webResponse != null)
					webResponse.Close();
				if(stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Call this method to cancel a download operation.
		/// Setting this to true will cause the download to be
		/// cancelled before the download was complete. When true
		/// all methods in this class will return as soon as they
		/// check whether download should be cancelled. 
		/// </summary>
		public void CancelDownload() {
			this.cancel = true;
		}
		
		/// <summary>
		/// Use this method to add a header to be set with this request.
		/// The headers are added before the headers are written to the socket
		/// in the connect - so this method must be called before connect()
		/// is called.
		/// 
		/// The headers will be added after the protocol specific headers
		/// have been generated so the method is allowed to override
		/// protocol type specific headers such as "Host" or "Content-Type".
		/// </summary>
		/// <param name="header">
		/// The name of the header to set
		/// </param>
		/// <param name="val">
		/// The value to set in the header
		/// </param>
		public void AddHeader(String header,String val) {
			if(this.requestHeaders == null)
				this.requestHeaders = new Hashtable();
			this.requestHeaders.Add(header,val);
		}

		/// <summary>
		/// Used to get any header set by the server response using its name
		/// </summary>
		/// <param name="header">
		/// The name of the header, e.g: Date
		/// </param>
		/// <returns>
		/// The value of the header or null if the header does not exist or
		/// the sever does not respond.
		/// </returns>
		public string GetHeader(string header) {
			if(webResponse != null)
				return webResponse.Headers[header];
			else
				return null;
		}
		
		#region properties

		/// <summary>
		/// A flag used to indicate whether the requests will be redirected (submitted again)
		/// using the response http status 300.
		/// </summary>
		/// <value>true or false</value>
		public bool AllowRedirect {
			get { return allowAutoRedirect; }
			set { allowAutoRedirect = value; }
		}

		/// <summary>
		/// Contains the last code returned by the server when downloading a file
		/// </summary>
		/// <value>
		/// Usually values between 100-505
		/// </value>
		public int ResponseStatus {
			get { return responseStatus; }
		}
		
		/// <summary>
		/// Gets or set the ConnectionSettingsBean instance to use for this connection,
		/// this bean contains the proxy settings.
		/// </summary>
		public ConnectionSettingsBean connectionSettingsBean {
			set { this.connectionBean = value;}
		}

		/// <summary>
		/// Stores the information about the file to download, it also contains the details
		/// about the page (url) where we want to POST data.
		/// </summary>
		public FileToDownloadBean fileToDownloadBean {
			set { this.fileBean = value; }
		}

		/// <summary>
		/// Get or set the request to append this Uri
		/// </summary>
		public string Request {
			get { return request; }
			set { request = value; }
		}

		/// <summary>
		///  Get or set the method if you do not
		/// want the downloader to select GET method automatically if
		/// this file is not to be appended with data, else the library
		/// will pick POST.
		/// 
		/// To specify the method GET or POST you need to use the respective
		/// String constants as parameter.
		/// 
		/// </summary>
		/// <value><see cref="FileToDownloadBean.GET" /> or <see cref="FileToDownloadBean.POST" /></value>
		public string Method {
			get { return method; }
			set { method = value; }
		}

		/// <summary>
		/// Get or set the total bytes expected to be downloaded in the download process.
		/// You should always set this method before setting the file UrlToDownload.
		/// </summary>
		public long TotalBytes {
			get { return totalBytes; }
			set { totalBytes = value; }
		}

		/// <summary>
		/// Gets the bytes downloaded so far.
		/// </summary>
		public long DownloadedBytes {
			get { return downloadedBytes; }
		}

		/// <summary>
		/// Gets or set digital certificates to validate in a secure connection
		/// </summary>
		public string[] Certificates {
			get { return this.certificates; }
			set { this.certificates = value;	}
		}

		/// <summary>
		/// Gets or set the max redirections allowed to download a file, by default is set
		/// to 6, which should be enough.
		/// See AllowRedirect property.
		/// </summary>
		public int MaxRedirects {
			get { return maxRedirects; }
			set { maxRedirects = value; }
		}

		/// <summary>
		/// Gets or set the block size used when reading the download stream.
		/// </summary>
		public int BlockSize {
			get { return blockSize; }
			set { blockSize = value; }
		}

		/// <summary>
		/// Gets or set the implentation of ILogger interface to use if you like to receive
		/// the log events
		/// </summary>
		public ILogger Logger {
			get { return logger; }
			set { logger = value; }
		}

		/// <summary>
		/// Set if the response stream should be writen in the local destination
		/// when the http status code is diferent from 200 OK
		/// </summary>
		public bool WriteResponseErrorStream {
			set { writeErrorStream = value; }
		}

		#endregion

		#region "Private methods"

		/// <summary>
		/// Method called to perform the actual download operation
		/// </summary>
		/// <param name="stream">
		/// The stream where the file is being downloaded
		/// </param>
		/// <param name="fstream">
		/// The local file stream to write in, represents the file
		/// on disk
		/// </param>
		private void DownloadFile(Stream stream, FileStream fstream) {
			try {
				long acumLength = 0;
				byte[] downBuffer = new byte[BlockSize];
				int read = stream.Read(downBuffer, 0, BlockSize) ;
				while(read > 0 && !cancel) {
					downloadedBytes += read;
					//We flush the contents to the local destination
					fstream.Write(downBuffer,0, read);
					acumLength = acumLength + (long)read;
					this.ReturnDownloadedSize(acumLength);
					read = stream.Read(downBuffer, 0, BlockSize);
				}
			}
			catch(Exception fe) {
				if(fstream != null)
					fstream.Close();
				Logger.Log(Level.Severe, "Exception while reading from the response stream", fe);
				throw fe;
			}
		}

		/// <summary>
		/// Creates the WebProxy instance to use in the request
		/// using the proxy settings provided in the ConnectionSettingsBean
		/// instance
		/// </summary>
		/// <param name="connBean">
		/// The ConnectionSettingsBean instance. It will be used to get the
		/// proxy configuration and authenticate with it, if required
		/// </param>
		/// <returns>
		/// null if a direct connection is expected, else it returns
		/// a WebProxy instance used for this download
		/// </returns>
		/// <exception cref="ConnectException">
		/// If a exception happens while creating the instance of the proxy
		/// using the information in the ConnectionSettingsBean instance
		/// </exception>
		private WebProxy GetProxy(ConnectionSettingsBean connBean) {
			//Holds the instance of the Web proxy to use
			WebProxy proxy		 = null;
			//used to store the authentication parameters
			NetworkCredential auth = null;
			//If the connection is direct no configuration is needed to be done
			if(connBean.ConnectionType == CONNECTION_TYPE.DIRECT) {
				logger.Log(Level.Fine, "Connection type set to DIRECT in ConnectionSettingsBean");
				return null;
			}
			if(connBean.ConnectionType == CONNECTION_TYPE.SOCK) {
				Logger.Log(Level.Severe, "Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}
			
			//At this point the connection type is using a proxy server
			if(connBean.HostAddress != null) {
				logger.Log(Level.Fine, "The proxy server is-> " + connBean.HostAddress);
				//If we have a Port for the proxy we set it with the proxy host address
				if(connBean.HostPort != 0) {
					logger.Log(Level.Fine, "The host port is-> " + connBean.HostPort);
					proxy = new WebProxy(connBean.HostAddress,connBean.HostPort);
				}
				else
					proxy = new WebProxy(connBean.HostAddress);
				//If both the user and the password for accessing the network are set
				//then attempt to authenticate with the proxy server
				if(connBean.NeedsAuthentication) {
					logger.Log(Level.Fine, "The proxy server requires authentication");
					if(connBean.User != null) {
						if(connBean.Password != null) {
							logger.Log(Level.Finer, "Password set to connect to the proxy server");
							//If we have a username and password to use with
							//this proxy server then we add the proxy authentication cache
							//so in case the server demand for authentication we are 
							//going to be able to authenticate with its
							auth = connBean.NetworkCredential(connBean.User,connBean.Password);
						}
						else {
							logger.Log(Level.Finer, "No password set to connect to the proxy server");
							auth = connBean.NetworkCredential(connBean.User,"");
						}
						proxy.Credentials = auth;
					}
					else {
						logger.Log(Level.Finest, "Authentication required but not User was provided");
						throw new ConnectException("Authentication required but not User was provided");
					}
				}
			}
				//No host provided but the connection is told to be using a proxy
			else {
				logger.Log(Level.Finest, "The connection type was to a proxy server but not HostAddress was provided");
				throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
			}
			return proxy;
		}
			
		/// <summary>
		/// Sets the connection to make a POST request instead
		/// of a normal one (GET).
		/// </summary>
		private void SetRequest() {
			Stream os = webRequest.GetRequestStream();
			byte[] b = Encoding.ASCII.GetBytes(request);
			os.Write(b,0,b.Length);
			os.Close();
		}

		/// <summary>
		/// Sets all the headers passed with the AddHeader method
		/// </summary>
		private void SetRequestHeaders() {
			//If the headers have been setted
			if(this.requestHeaders != null) {
				//Getting an enumeration tor retrieve the header and its Value
				IDictionaryEnumerator enume = requestHeaders.GetEnumerator();
				while(enume.MoveNext()) {
					string key = (string)enume.Entry.Key;
					string val = (string)enume.Entry.Value;
					try {
						//This headers cannot be set in the normal way, they
						//are treated by the framework in with properties
						switch(String.IsInterned(key)) {
							case ACCEPT:
								webRequest.Accept = val;								
								break;
							case CONTENT_TYPE:
								webRequest.ContentType = val;
								break;
							case CONTENT_LENGTH:
								webRequest.ContentLength = (long)Int32.Parse(val);
								break;
							case USER_AGENT:
								webRequest.UserAgent = val;
								break;
							default:
								webRequest.Headers.Add((string)enume.Entry.Key,(string)enume.Entry.Value);
								break;
						}
					} 
					catch(Exception e) {
						logger.Log(Level.Severe, "An error ocurred while setting the header: " + key, e);
					}
				}
			}
		}
		
		/// <summary>
		/// Set the digital certificates to use to validate the certificate
		/// when negotiating a SSL connection
		/// </summary>
		private void SetCertificates() {
			bool same = true;
			if(this.Certificates != null) {
				try {
					same = CertificateValidator.Equals(this.Certificates);
					//If we are going to connect with a site that needs a digital
					//certificate to connect we need to specified the certificate
					//object that we want to use to validate it, else a new one
					//will be created for every url, not required for the same site
					if(!same) {
						Logger.Log(Level.Fine, "Setting certificates...");
						CertificateValidator.certificates = this.Certificates;
						ServicePointManager.CertificatePolicy = new CertificateValidator();
					}
				}
				catch(Exception e) {
					Logger.Log(Level.Severe, "An error ocurred while setting the digital certificates for this download", e);
				}
			}
		}

		#endregion

		public void SetDownloadDelegate(downloadingDelegate downDelegate) {
			this.downDelegate = downDelegate;
		}
	}
}
