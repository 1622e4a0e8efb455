/*
 * Checks a help-center service for catalog updates and puts the matching packages on the session
 * as update entries. PreProcess refuses to run in scheduler mode, for an undefined vendor, or when
 * quest contact is not enabled, and it checks that both server settings carry a URL scheme. Start
 * runs the gather step and the catalog work on two threads but waits only for the catalog thread.
 * The catalog thread downloads a descriptor file, follows it to the catalog, verifies the
 * catalog's SHA-256, keeps the entries for the OS language and turns them into Update beans.
 * Failures are stored in gex and exFlag instead of being thrown across threads, and PostProcess
 * either rethrows them or marks the session as a candidate.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Threading;
using System.Net;
using Rendavan.Sdk.Event;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.FileDownloader;
using Telrevex.Helpcenter.Quest;

namespace Rendavan.Engine.Process {
	public class HelpCenterQuestProcess : AbstractProcess  {

		Rendavan.Environment.EnvironmentManager environment = Rendavan.Environment.EnvironmentManager.Instance;
		Rendavan.Util.Log.RendavanLogger  rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;
		/// <summary>
		/// Root folder for every package download path. GetSessionTempPath resolves paths against
		/// it and rejects any path that ends up outside it.
		/// </summary>
		String sessionTemp = EnvironmentManager.InstallDirectory+@"session\temp\";

		String mtm;
		String os;
		String oslanguage;
		String  clientLevel;
		String[] certificates;

		/// <summary>
		/// Kept as fields so Cancel can abort both worker threads.
		/// </summary>
		private Thread launchHCP = null;
		private Thread egathr = null;

		private readonly string ProcessName = "HelpCenterQuestProcess";
		private readonly string GROUPPROCESSNAME = "HelpCenterGroup";
		private readonly string EVRITRA_HELP_CENTER = "Evritra Help Center";

		/// <summary>
		/// Carries a failure from the worker thread to PostProcess: exFlag records that a failure
		/// happened, and gex is the exception PostProcess throws. Once a step has set gex, the
		/// outer catch in LaunchHelpCenterProcess keeps it instead of replacing it with a generic
		/// download error.
		/// </summary>
		private Exception gex = null;
		private bool exFlag = false;

		/// <summary>
		/// Filled in by DownloadCatalogDescriptorFile and GetCatalogFileLocation. crcOfCatalogFile
		/// holds the hex SHA-256 read from the descriptor's checksum element.
		/// </summary>
		private string urlOfCatalogDescritorFile = null;
		private string localCatalogDescritorFile = null;
		private string urlOfCatalogFile = null;
		private string localCatalogFile = null;
		private string crcOfCatalogFile = null;

		/// <summary>
		/// Keyed by each entry's position in the catalog. Filtered-out entries still use up a key,
		/// so keys can have gaps. SortedList keeps the keys in order, so SetUpdates sees the
		/// entries in catalog order.
		/// </summary>
		private SortedList descriptors;
		private Rendavan.Beans.Update[] updates;

		private Rendavan.Egather.EgatherParser parser;

		private int percentage;

		private Telrevex.ConnectionSettings.ConnectionSettingsBean connection = null;

		private int indexRep = -1;
		private int totalReps = -1;

		private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;

		public HelpCenterQuestProcess() : base()
		{
		}

		/// <summary>
		/// Stores the repository position and the callback that PreProcess uses to report which
		/// repository is being searched.
		/// </summary>
		public HelpCenterQuestProcess(int nIndex, int nTotal, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate) : base()
		{
			indexRep = nIndex;
			totalReps = nTotal;
			sfolderDelegate = sfDelegate;
		}


		public override void PreProcess() 
		{
			// Shows the position as "(n of m)". For example, index 2 and total 3 give "Evritra
			// Help Center (2 of 3)".
			sfolderDelegate(String.Format("{0} ({1} of {2})", EVRITRA_HELP_CENTER, indexRep, totalReps));

			// The arguments are upper-cased first, so arguments ending in "scheduler" in any
			// letter case also disable the quest.
			string lastLaunchedArgs=environment.LastLaunchedArgs.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (lastLaunchedArgs!=null && lastLaunchedArgs.EndsWith("SCHEDULER") ) 
			{
				rendavanLogger.Info("Quest to SUPPORTCENTER has been disabled with scheduler mode.");
				throw new HelpCenterServiceDisableException("Quest has been disable.");
			} 

			// The vendor must not be exactly "UNDEFINED" under an ordinal, case-sensitive
			// comparison.
			if (string.CompareOrdinal(environment.Vendor, "UNDEFINED") == 0) 
			{
				throw new HelpCenterServiceDisableException("Quest is denied for non-Evritra systems.");
			}

			// Only the exact, case-sensitive value "YES" lets the quest continue.
			if (!environment.ContactQuest.Equals("YES")) 
			{
				throw new HelpCenterServiceDisableException("Quest has been disabled.");
			}
			
			try 
			{
				// The scheme delimiter "://" must appear after position 0. If it does not, or if
				// Uri rejects the string, the setting is reported as an invalid server. For
				// example, "host/path" has no scheme and ends up as
				// HelpCenterInvalidServerException. The Uri object is built only to validate the
				// string.
				if (environment.SelectionServer.IndexOf(Uri.SchemeDelimiter) > 0)
				{
					Uri selectionServer = new Uri(environment.SelectionServer + "/");
				} 
				else 
				{
					throw new UriFormatException();
				}

			} 
			catch (UriFormatException e)
			{
				throw new HelpCenterInvalidServerException();
			}

			try 
			{
				// Runs the same check for the package server, but a failure here is reported as
				// PackageContentServerProtocolException.
				if (environment.HTTPSPackageServerName.IndexOf(Uri.SchemeDelimiter) > 0)
				{
					Uri httpsPackageServerName = new Uri(environment.HTTPSPackageServerName + "/");
				} 
				else 
				{
					throw new UriFormatException();
				}

			} 
			catch (UriFormatException e)
			{
				throw new PackageContentServerProtocolException();
			}
		}

		public override void Start() 
		{
			// The gather thread is started but never joined. Start returns as soon as the catalog
			// thread ends, so parser may not have been assigned yet at that point.
			egathr = new Thread(new ThreadStart(LaunchEgather));
			egathr.Start();

			launchHCP = new Thread(new ThreadStart(LaunchHelpCenterProcess));
			launchHCP.Start();
			// Polls every 300 ms until the catalog thread has finished.
			while (launchHCP.IsAlive)
				Thread.Sleep(300);
		}

		public override void Cancel()
		{	
			rendavanLogger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");
			if (launchHCP != null)
				launchHCP.Abort();
			if (egathr != null)
				egathr.Abort();
			rendavanLogger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");

			// Replaces any earlier recorded error, so PostProcess reports the cancellation.
			gex = new UserCancelException();
			exFlag = true;
		}
		
			
		public override void PostProcess() 
		{
			// Rethrows whatever the worker thread or Cancel recorded. The session becomes a
			// candidate only when nothing was recorded.
			if (exFlag) 
				throw gex;

			session.SessionState = Session.State.CANDIDATE;
		}

		public override Rendavan.Sdk.Event.IEvent  progress {
			get {
				CommonProcessEvent theEvent = new CommonProcessEvent();
				
				// Percentage stays 0 until GetDescriptors finishes parsing a non-empty catalog,
				// and then it becomes 100.
				theEvent.Progress = Percentage;
				theEvent.ProcessName = processName;
				theEvent.GroupProcessName = GROUPPROCESSNAME;
				
				return theEvent;
			}
		}

		private int Percentage 
		{
			get 
			{
				return percentage;
			}
			set
			{
				percentage = value;
			}
		}

		public override string processName 
		{
			get 
			{
				return ProcessName;
			}
		}

		public override string GroupProcessName 
		{
			get 
			{
				return GROUPPROCESSNAME;
			}
		}

		///////////////////////
		// Private Functions //
		///////////////////////

		private void LaunchHelpCenterProcess()
		{
			try 
			{	
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Launching HelpCenter");		
				// The steps must run in this order. The descriptor download fills the descriptor
				// path, the catalog download reads that file to fill localCatalogFile, and
				// GetDescriptors parses that catalog.
				DownloadCatalogDescriptorFile();
				DownloadCatalogFile();
				// DownloadCatalogFile throws on its own failures. This check catches the case
				// where it returned without leaving a catalog file on disk.
				if (localCatalogFile == null || !File.Exists(localCatalogFile)) 
				{
					exFlag = true;
					if (localCatalogFile == null)
						rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: localCatalogFile is null");
					else
						rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: localCatalogFile doesn't exist");

					gex = new Telrevex.Helpcenter.Quest.CatalogNotFoundException();
					throw new Exception("Failed to download Catalog file.");
				}
				try 
				{
					// oslanguage is set as a side effect of GetCatalogDescriptorFileName, so it
					// must not be read before the descriptor download has run.
					GetDescriptors(oslanguage);
				} 
				catch (Exception e) 
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Parse catalog file error: ", e);
					exFlag = true;
					gex = new Telrevex.Helpcenter.Quest.CatalogErrorException();
					throw new Exception("Parse catalog descritor file failed!");
				}

				// The response list is replaced even when nothing matches, so an empty list means
				// no catalog entry applied.
				session.UpdateResponse = new ArrayList();

				if (descriptors != null && descriptors.Count > 0) 
				{
					SetUpdates(descriptors);

					// Updates are added only if no failure has been recorded so far.
					if (!exFlag) 
					{
						foreach (Rendavan.Beans.Update item in updates) 
						{
							session.UpdateResponse.Add(item);
						}
					}
				} 
			} 
			catch (Exception e) 
			{
				rendavanLogger.Severe("An error ocurred while contacting the help center", e);
				// On a proxy failure, the repository is recorded in the shared failed-repository
				// table under "SUPPORTCENTER". The ContainsKey check means the key is added at
				// most once, and the proxy exception itself is kept as the error.
				if (e is Telrevex.ConnectionSettings.ProxyAuthenticationException || e is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException||e is Telrevex.ConnectionSettings.ProxyConnectionException)
				{
					if(!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
						Telrevex.Util.EnvironmentUtilities.FailedRepository.Add("SUPPORTCENTER","SUPPORTCENTER");
					exFlag = true;
					gex = e;
				}
				else if (gex == null) 
				{
					exFlag = true;
					gex = new Telrevex.FileDownloader.DownloadException();
				}
			}

		}

		private void LaunchEgather() 
		{
			rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Launching Egather");
			try
			{
			// Failures are only logged, and this thread never sets gex or exFlag.
			parser = EgatherManager.Egather;
			}
			catch (Exception e)
			{
				rendavanLogger.Severe("Egather failed, it is run again by the applicability rules", e);
			}
		}

		private void DownloadCatalogDescriptorFile()	
		{
			String fileName = GetCatalogDescriptorFileName();
			Uri fileSever = new Uri(environment.SelectionServer + @"/" + fileName);
			urlOfCatalogDescritorFile = fileSever.ToString();
			localCatalogDescritorFile = Path.Combine(EnvironmentManager.InstallDirectory, @"session\" + fileName);

			// MinValue means that any date the server reports counts as newer, which forces a
			// download.
			DateTime modDate = DateTime.MinValue;
			DateTime actualDate = DateTime.MinValue;
			
			String subKeyName = @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\Connection\";
			String valueName = "LastModifiedOfCatalog";
			
			// The server date of the last successful descriptor download is read back from the
			// registry.
			String lastModifiedDate = Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, subKeyName, valueName);
						
			if (lastModifiedDate != null && lastModifiedDate != String.Empty) 
			{
				try
				{
					// A date that cannot be parsed is ignored, so modDate stays MinValue and the
					// file is downloaded again.
					modDate = DateTime.Parse(lastModifiedDate);
				}
				catch (Exception){}	
			}

			// The file is downloaded when the server copy is newer or the local copy is missing.
			// IfModifiedSince also returns true when the HEAD request fails with anything other
			// than 304.
			if (IfModifiedSince(urlOfCatalogDescritorFile, modDate, ref actualDate) || !File.Exists(localCatalogDescritorFile)) 
			{
				Telrevex.FileDownloader.FileToDownloadBean fileBean = new Telrevex.FileDownloader.FileToDownloadBean();
				fileBean.ServerPath = urlOfCatalogDescritorFile;
				fileBean.LocalPath = localCatalogDescritorFile;

				GeneralDownloader downloader = new GeneralDownloader();
				
				if (!downloader.Download(fileBean) || fileBean.Status == Telrevex.FileDownloader.DownloadStatus.FAILED) 
				{
					// When DNS resolution failed, a fixed host name is resolved as a probe. If the
					// probe also fails, the machine is treated as offline and reports
					// UnknownException; otherwise it reports a download error.
					if (downloader.DnsResolveErrorFlag)
					{
						bool localSystemNoNetwork = false;
						try
						{
							System.Net.Dns.GetHostByName("updates.example");
						}
						catch (System.Net.Sockets.SocketException sex)
						{
							localSystemNoNetwork = true;
						}
						catch (System.Exception dgnex)
						{
							localSystemNoNetwork = true;
						}
						if (localSystemNoNetwork)
							gex = new Telrevex.Helpcenter.Quest.UnknownException("Seems it is disconnected from network.");
						else
							gex = new Telrevex.FileDownloader.DownloadException();
					}
					else
					{
						rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: failed to download catalog descriptor file");
						gex = new Telrevex.Helpcenter.Quest.CatalogNotFoundException();
					}
					exFlag = true;
					throw new Exception("Failed to download catalog descriptor file.");
				} 
				// The server date is saved only after a successful download. If the HEAD request
				// failed, actualDate is still MinValue and the registry is left alone.
				if (actualDate != DateTime.MinValue)
					Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, subKeyName, valueName, actualDate);
			}
		}
		
		/// <summary>
		/// Returns true or throws; no path through the method returns false.
		/// </summary>
		private bool DownloadCatalogFile() 
		{
			if (!GetCatalogFileLocation(localCatalogDescritorFile)) 
			{	
				exFlag = true;
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: failed to GetCatalogFileLocation");
				gex = new Telrevex.Helpcenter.Quest.CatalogNotFoundException();
				throw new Exception("Parse catalog descritor file failed!");
			}
			
			// Check whether Catalog file has been downloaded
			// if not, then to download it	

			if (File.Exists(localCatalogFile) && String.Compare(Telrevex.Util.CrcGenerator.GetSHA256Hash(localCatalogFile),
				crcOfCatalogFile, true) == 0)
				return true;
			// Reached when the local catalog is missing or its hash differs from the descriptor's
			// checksum. The hash comparison ignores case, so upper- and lower-case hex both match.
			Telrevex.FileDownloader.FileToDownloadBean fileBean = new Telrevex.FileDownloader.FileToDownloadBean();
			fileBean.ServerPath = urlOfCatalogFile;
			fileBean.LocalPath = localCatalogFile;

			GeneralDownloader downloader = new GeneralDownloader();

			if (!downloader.Download(fileBean) || fileBean.Status == Telrevex.FileDownloader.DownloadStatus.FAILED) 
			{
				exFlag = true;
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: failed to download catalog file, fileBean.Status:" + fileBean.Status);
				gex = new Telrevex.Helpcenter.Quest.CatalogNotFoundException();
				throw new Exception("Failed to download catalog file.");
			} 

			// The downloaded file is hashed again. A mismatch is reported as CatalogErrorException
			// rather than CatalogNotFoundException.
			if (String.Compare(Telrevex.Util.CrcGenerator.GetSHA256Hash(localCatalogFile),
				crcOfCatalogFile, true) == 0)
				return true;
			else 
			{
					exFlag = true;
					gex = new Telrevex.Helpcenter.Quest.CatalogErrorException();
					throw new Exception("The downloaded Catalog file did not pass checksum validation.");
			}
		}

		// Gets Catalog descriptor file name based on OS, mtm and language.
		private String GetCatalogDescriptorFileName() 
		{
			String os = null;

			// Any OS name other than the three listed maps to "Undefined".
			switch (environment.QOS) 
			{
				case "Windows XP" :
					os = "WinXP";
					break;
				case "Windows Vista" :
					os = "WinVista";
					break;
				case "Windows 7" :
					os = "Win7";
					break;
				default :
					os = "Undefined";
					break;
			};
			
			// These fields are cached here as a side effect, and GetDescriptors later relies on
			// oslanguage.
			mtm = environment.MTM;
			oslanguage = environment.QOSLang;
			clientLevel = environment.ClientLevel;
			certificates = environment.Domains;
		
			// A five-character MTM is used trimmed, and any other length is cut to its first four
			// characters. For example, "2341A" with Windows 7 gives "2341A_Win7_DESC.xml", and
			// "2341ABC" gives "2341_Win7_DESC.xml". A value shorter than four characters after
			// trimming makes Substring throw.
			if (mtm.Length == 5)
				return String.Format("{0}_{1}_DESC.xml", mtm.Trim(), os);
			else
				return String.Format("{0}_{1}_DESC.xml", mtm.Trim().Substring(0, 4), os);
		}

		/// <summary>
		/// Reads every element, so the last "location" and the last "checksum" win. Any exception
		/// clears all three catalog fields and returns false; a missing location element, for
		/// example, causes one when IndexOf is called on null.
		/// </summary>
		private bool GetCatalogFileLocation(String catalogDescritorFile) 
		{
			try 
			{
				String theLocation = null;
				String theCheckSum = null;
		
				XmlTextReader catalogDesc = new XmlTextReader(catalogDescritorFile);
				// With no resolver, the reader does not fetch external DTDs or entities.
				catalogDesc.XmlResolver = null;
				while (catalogDesc.Read()) 
				{
					if (catalogDesc.Name == "location") 
						theLocation = catalogDesc.ReadString().Trim();
					if (catalogDesc.Name == "checksum") 
						theCheckSum = catalogDesc.ReadString().Trim(); 
				}

				//SHA256 of catalog file
				crcOfCatalogFile = theCheckSum;



				// Splits into three cases: file URIs, other absolute URIs, and relative paths.
				if (theLocation.IndexOf(Uri.SchemeDelimiter) > -1) 
				{
					Uri uri = new Uri(theLocation);
					if (uri.Scheme == Uri.UriSchemeFile)
					{
						// For a file URI, the path after the scheme is resolved against the
						// selection server, and the local copy keeps only the file name.
						String lsTemp = theLocation.TrimStart("file://".ToCharArray());
						String fileName = Path.GetFileName(lsTemp.Replace(@"/", @"\"));
						urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + "/"), lsTemp).ToString();
						localCatalogFile = Path.Combine(EnvironmentManager.InstallDirectory, @"session\" + fileName); 
					}
					else
					{
						// Any other scheme is downloaded from the given URL as it stands.
						urlOfCatalogFile = theLocation;
						localCatalogFile = Path.Combine(EnvironmentManager.InstallDirectory, @"session\" + Path.GetFileName(theLocation)); 
					}
				} 
				else 
				{
					if (theLocation.StartsWith("/"))
					{
						theLocation = theLocation.TrimStart(new char[]{'/'});
					}
					urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + "/"), theLocation).ToString();
					localCatalogFile = Path.Combine(EnvironmentManager.InstallDirectory, @"session\" + Path.GetFileName(theLocation));
				}

				rendavanLogger.Info(String.Format("Catalog file server path = {0}, local path = {1}, CRC = {2}", urlOfCatalogFile, localCatalogFile, crcOfCatalogFile));
				return true;

			} 
			catch (Exception e) 
			{
				localCatalogFile = null;
				urlOfCatalogFile = null;
				crcOfCatalogFile = null;
				rendavanLogger.Severe("Failed to parse the Catalog Descriptor file.", e);
				return false;
			}	
		}

		/// <summary>
		/// Sends a HEAD request and returns true when the server's Last-Modified time, in UTC, is
		/// later than dtSince. It also returns true when the request fails with anything except 304
		/// Not Modified. dtActual receives the server time only when a response arrives.
		/// </summary>
		private bool IfModifiedSince(String url, DateTime dtSince, ref DateTime dtActual) 
		{
			bool result = true;
			
			WebRequest req = null;
			HttpWebResponse res = null;

			try 
			{
				req = WebRequest.Create(url);
				WebProxy proxy = WebProxy.GetDefaultProxy();
				// Proxy credentials are attached only when a proxy user name is set.
				if (Telrevex.ConnectionSettings.ProxyAuthenticator.Proxy_user!=string.Empty)
					proxy.Credentials =new NetworkCredential(Telrevex.ConnectionSettings.ProxyAuthenticator.Proxy_user,Telrevex.ConnectionSettings.ProxyAuthenticator.Proxy_password);
				
				req.Proxy = proxy;
				((HttpWebRequest)req).AllowAutoRedirect = true;
				((HttpWebRequest)req).UserAgent = environment.HTTPCustomHeader; 
				req.Method = "HEAD";
				((HttpWebRequest)req).KeepAlive = false;
				res = (HttpWebResponse)req.GetResponse();
				if (res != null) 
				{
					dtActual = res.LastModified.ToUniversalTime();
					result = (DateTime.Compare(res.LastModified.ToUniversalTime(),dtSince) > 0);
				}
			} 
			catch (WebException e) 
			{
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: exception in IfModifiedSince message:" + e.Message);
				if (e.StackTrace != null)
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: exception in IfModifiedSince:" + e.StackTrace + " exception:" + e.Message);

				if (e.InnerException != null)
				{
					if (e.InnerException.StackTrace != null)
						rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: exception in IfModifiedSince interexception stacktrace:" + e.InnerException.StackTrace);

					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Debug Log: exception in IfModifiedSince:" + e.InnerException);
				}
				
				// A 304 status arrives as a WebException, so the status is read from the
				// exception's response.
				HttpWebResponse response = (HttpWebResponse) e.Response;
				if (response != null && response.StatusCode == HttpStatusCode.NotModified) 
				{
					return false;
				}
			} 
			finally
			{
				if (res != null)
					res.Close();
			}

			return result;
		}

	
		/// <summary>
		/// Expects the root's first child to hold the package count in its first attribute, and the
		/// next sibling to hold the entries. Each entry must have the children location, category,
		/// oslangs and checksum in that order; otherwise it throws CatalogErrorException. A count
		/// of 0 leaves the list empty and Percentage unchanged.
		/// </summary>
		private void GetDescriptors(String osLang) 
		{
			descriptors = new SortedList();	
			XmlTextReader catalogReader = new XmlTextReader(localCatalogFile);
			catalogReader.XmlResolver = null;
			XPathDocument doc;
			try
			{
				doc = new XPathDocument(catalogReader);
			}
			finally
			{
				catalogReader.Close();
			}
			XPathNavigator root = doc.CreateNavigator();
			root.MoveToFirstChild();
			XPathNavigator packCount = root.Clone();
			packCount.MoveToFirstAttribute();
			// A count that is not a number makes int.Parse throw. LaunchHelpCenterProcess turns
			// that into CatalogErrorException.
			int packageCount = int.Parse(packCount.Value);
			rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Package count: " + packageCount.ToString());
			if (packageCount == 0)
				return;
			
			root.MoveToNext();
			root.MoveToFirstChild();
			// The key is increased before each entry, including skipped ones. If entries 0 and 2
			// match but entry 1 does not, the keys are 0 and 2.
			int key = -1;
			descriptors.Clear();
			do 
			{	
				key += 1;
				XPathNavigator attrib = root.Clone();		
				Telrevex.Helpcenter.Quest.Descriptor descriptor = new Telrevex.Helpcenter.Quest.Descriptor();
				attrib.MoveToFirstChild();
				
				if (attrib.Name != "location")
					throw new CatalogErrorException();
				
				descriptor.Url = attrib.Value.Trim();
				
				attrib.MoveToNext();
				if (attrib.Name != "category")
					throw new CatalogErrorException();
				
				attrib.MoveToNext();
				if (attrib.Name != "oslangs")
					throw new CatalogErrorException();
				
				// An entry is kept when any oslangs child matches osLang, ignoring case, and "JA"
				// also matches "JP". When oslangs has no children, the language filter is skipped.
				if (attrib.HasChildren) 
				{
					bool theFlag = false;
					
					if (attrib.MoveToFirstChild()) 
					{
						do 
						{
							if ((String.Compare(attrib.Value.Trim(), osLang, true) == 0) || ((attrib.Value.Trim().ToUpper()=="JA") && (osLang.ToUpper()=="JP")))
							{
								theFlag = true;
								// Moving back to oslangs lets the MoveToNext below reach checksum.
								attrib.MoveToParent();
								break;
							}
						} while (attrib.MoveToNext());
					}
					// In a do-while loop, continue jumps to the while condition, so the navigator
					// still moves on to the next entry.
					if (!theFlag) 
						continue;
				}
				
				attrib.MoveToNext();
				if (attrib.Name != "checksum")
					throw new CatalogErrorException();
				
				// Only Url and SHA256 come from the catalog; the other descriptor fields get fixed
				// values.
				descriptor.SHA256 = attrib.Value.Trim();
				descriptor.FileName = "PlaceHolder";
				descriptor.FileDescription = "PlaceHolder";
				descriptor.Version = "1.0.0.0";
				descriptor.ReleaseDate = "2011-1-1";
				descriptor.Size = 4096;
				descriptor.Mode = "ASCII";
				descriptors.Add(key, descriptor);
			} while (root.MoveToNext());
			// Set only after every entry has been parsed.
			Percentage = 100;
			rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Finish Processing the catalog file.");
		}

		/// <summary>
		/// Builds one Update per descriptor, in key order, into an array of the same length. Each
		/// update gets a local path under the session temp folder and a server folder URL ending in
		/// "/".
		/// </summary>
		private void SetUpdates(SortedList list) 
		{
			Rendavan.Beans.Update  update;
			Telrevex.Helpcenter.Quest.Descriptor item;
			String filePath;
			Uri uri;
			updates = new Rendavan.Beans.Update[list.Count];
			String repositoryServer = environment.HTTPSPackageServerName;
			for (int i = 0; i < list.Count; i++) 
			{	
				update = new Rendavan.Beans.Update();
				item = (Telrevex.Helpcenter.Quest.Descriptor)list.GetByIndex(i);
				try
				{
					if (item.Url.IndexOf(Uri.SchemeDelimiter) > -1)
					{
						uri = new Uri(item.Url);
						if (uri.Scheme == Uri.UriSchemeFile)
						{
							string originalPath, convertedPath;
							string relativeUrl = item.Url.Substring(item.Url.IndexOf(Uri.SchemeDelimiter) + Uri.SchemeDelimiter.Length).TrimStart('/');
							originalPath = relativeUrl.Replace("/", @"\");
							filePath = GetSessionTempPath(originalPath);
							
							update.FileName = Path.GetFileName(filePath);
							update.LocalPath = filePath.Substring(0, filePath.LastIndexOf(@"\")+1);
							
							convertedPath = new Uri(new Uri(repositoryServer + "/"), relativeUrl).ToString();
							update.ServerURL = convertedPath.Substring(0, convertedPath.LastIndexOf("/")+1);
						}
						else
						{
							// For other schemes, the URL path is mirrored under the session temp
							// folder, and the server URL is everything up to the last slash.
							filePath = GetSessionTempPath(uri.AbsolutePath.Replace(@"/", @"\"));
							update.FileName = Path.GetFileName(filePath);
							update.LocalPath = filePath.Substring(0, filePath.LastIndexOf(@"\")+1);
							update.ServerURL = uri.ToString().Substring(0, uri.ToString().LastIndexOf("/")+1);
						}
					}
					else 
					{
						// The leading slash is removed so the relative URL resolves under the
						// repository server's base path.
						if (item.Url.StartsWith("/"))
						{
							item.Url = item.Url.TrimStart(new char[]{'/'});
						}

						filePath = GetSessionTempPath(item.Url.Replace(@"/", @"\"));	
						update.FileName = Path.GetFileName(filePath);
						update.LocalPath = filePath.Substring(0, filePath.LastIndexOf(@"\")+1);
						update.ServerURL = new Uri(new Uri(repositoryServer + "/"), item.Url.Substring(0, item.Url.LastIndexOf("/")+1)).ToString();
					}
				}
				catch (Exception e) 
				{		
					// Any failure, including a path rejected by GetSessionTempPath, gives this
					// fixed entry. The entry is still added to the list.
					update.FileName = "NonExist.foo";
					update.LocalPath = sessionTemp + @"NonExist\";
					update.ServerURL = repositoryServer + @"/";
				}

				// Size and hash are copied from the descriptor whichever path-building branch ran.
				update.XMLFileSize = item.Size;
				update.RepositoryLocation = repositoryServer;
				update.XMLSHA256 = item.SHA256;

				updates[i] = update;

				rendavanLogger.Info(i + @".- " + updates[i].FileName +
					"Path: " + updates[i].LocalPath);
			}
		}

		// Builds a path below the session temp folder and rejects paths that leave it.
		private String GetSessionTempPath(String relativePath)
		{
			// The returned path is not normalized; only its full form is checked. For example,
			// "a\b.exe" passes, while "..\..\x.exe" resolves outside the folder and throws
			// ArgumentException.
			String filePath = sessionTemp + relativePath;
			String basePath = Path.GetFullPath(sessionTemp);
			// The trailing separator stops a sibling folder whose name begins with the same text,
			// such as "temp2", from passing the prefix check.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			String fullPath = Path.GetFullPath(filePath);
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Package path is outside the session folder: " + relativePath);
			return filePath;
		}

	}

	/// <summary>
	/// Thrown by PreProcess when the quest is turned off by scheduler mode, an undefined vendor or
	/// the contact setting.
	/// </summary>
	public class HelpCenterServiceDisableException : Exception 
	{
		public HelpCenterServiceDisableException() : base() 
		{}

		public HelpCenterServiceDisableException(String msg) : base(msg) 
		{}

		public HelpCenterServiceDisableException(String msg, Exception inner) : base(msg, inner) 
		{}
	}
}
