/*
 * Finds XML package files under a repository folder and turns each into a Descriptor holding its
 * size, file name and path. GetPackagesFromFolder hands each immediate subfolder to FindFile,
 * which walks downward and gathers matches in the shared static FileList. The listing helpers use
 * the UNC connector when ConnectFromConnector is set and ConnectFromMapDrv is not, and System.IO
 * otherwise. GetPackages lists with System.IO only, covering either one folder or its whole tree.
 * Logger starts null and the connector-aware methods call it directly, so it has to be assigned
 * before they run.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;

using UNCRemoting;

namespace Telrevex.Helpcenter.LocalRepository
{
	public class RepositoryFolderSearch
	{
		private const string XML_EXTENSION = ".xml";
		private static ILogger logger = null;
		/// <summary>
		/// Collects descriptors across the recursive FindFile calls; GetPackagesFromFolder replaces
		/// it with a new list at the start of each search and returns its contents.
		/// </summary>
		private static ArrayList FileList;
		public static string CurrentSearchingFolder = null;
		/// <summary>
		/// When set, FindFile calls it with each folder path just before listing that folder.
		/// </summary>
		public static searchingFolderDelegate sfolderDelegate = null;
		#region java_logger
		public static ILogger Logger
		{
			get{return logger;}
			set{logger = value;}
		}
		#endregion
		

		/// <summary>
		/// Returns the immediate subfolders of folderName. On the connector branch the result is
		/// read from Current right after DoEvent, so those two calls stay together.
		/// </summary>
		private static string [] GetDirectoryFromShareFolder(string folderName)
		{
            string[] folder = new string[0];

			if(UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
			{
				Connector connector = UNCAuthenticator.UNCConnector;
				connector.DoEvent(UNCAction.Folders, folderName);
				FileOrFolderStatus currFOS = (FileOrFolderStatus)connector.Current;
				folder = currFOS.Folders;
			}
			else
            {
                folder = Directory.GetDirectories(folderName);
            }
            logger.Log(Level.Fine, "get sub folder of share folder: " + folderName +
                        "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString() +
                        "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv.ToString());
			return folder;
		}

		/// <summary>
		/// Only subfolders of shareName are searched, so XML files lying directly in shareName are
		/// not examined. Returns null when shareName has no subfolders, otherwise an array that may
		/// be empty.
		/// </summary>
		public static Descriptor[] GetPackagesFromFolder(string shareName)
		{
            
			string [] fullPathDirectoryArray =  GetDirectoryFromShareFolder(shareName);				
			FileList = new ArrayList();
			if (fullPathDirectoryArray.Length == 0)
			{
				logger.Log(Level.Severe, "The local repository folder is empty, an exception is going to be thrown");				
				return null;
			}
			else
			{								
				for (int i = 0; i < fullPathDirectoryArray.Length; i++)
				{
					// A failure in one subfolder is logged and the loop moves on; descriptors that
					// subfolder added before failing stay in FileList.
					try
                    {
						FindFile(fullPathDirectoryArray[i], shareName);
					}
					catch (Exception ex)
                    {
						logger.Log(Level.Severe,"An error ocurred while accesing a directory under "+shareName + " for the directory "+fullPathDirectoryArray[i]);
						Console.WriteLine("An error ocurred while accesing the repository contents. Message->" + ex.Message);                        
                    }                    
				}
                
				return FileList.ToArray(typeof(Descriptor)) as Descriptor [];
			}			
		}

		private static string [] FilesInFolder (string folder)
		{
            string[] files = new string[0];

			if(UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
			{
				Connector connector = UNCAuthenticator.UNCConnector;
				connector.DoEvent(UNCAction.Files, folder);
				FileOrFolderStatus currFFO = (FileOrFolderStatus)connector.Current;
				files = currFFO.Files;
			}
			else
            {
                files = Directory.GetFiles (folder);
            }
            logger.Log(Level.Fine, "get files from a folder: " + folder +
                        "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString() +
                        "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv.ToString());
            return files;
		}

		private static string [] ChildFoldersInFolder (string folder)
		{
            string[] folders = new string[0];

			if(UNCAuthenticator.ConnectFromConnector  && !UNCAuthenticator.ConnectFromMapDrv)
			{
				Connector connector = UNCAuthenticator.UNCConnector;
				connector.DoEvent(UNCAction.Folders, folder);
				FileOrFolderStatus currFFO = (FileOrFolderStatus)connector.Current;
				folders = currFFO.Folders;
			}
			else
            {
                folders = Directory.GetDirectories(folder);
            }
            logger.Log(Level.Fine, "get child folders from a folder: " + folder +
                        "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString() +
                        "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv.ToString());
            return folders;
		}

		/// <summary>
		/// Adds each XML file in folder whose name starts, case-insensitively, with the folder's
		/// last path segment, and descends only when none matched. Example: a folder ending in Pkg1
		/// that holds pkg1_en.xml adds it and skips its subfolders, while a folder holding only
		/// readme.xml adds nothing and is searched deeper.
		/// </summary>
		private static void FindFile (string folder, string shareName)
		{
			if(sfolderDelegate != null)
            {
				sfolderDelegate(folder);
            }
            
			ArrayList files = new ArrayList(FilesInFolder (folder));
			bool toComplete = false;
			Descriptor nextDescriptor = new Descriptor();
            
			foreach (String next in files)
			{				
                string currentExtension = string.Empty;

				nextDescriptor = new Descriptor();				
				string currFileFullName = string.Empty;
                string currFileShortName = string.Empty;
				int currFileSize = 0;

				if(UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
				{
					Connector connector = UNCAuthenticator.UNCConnector;
					connector.DoEvent(UNCAction.FileStatus, next);
					FileStatus currFS = (FileStatus)connector.Current;

					currentExtension = currFS.Extension;
					currFileSize = (int)currFS.FileSize;
					currFileFullName = currFS.FullName;
                    currFileShortName = currFS.FileShortName;	
				}
				else
				{
					System.IO.FileInfo file = new FileInfo(next);

					currentExtension = file.Extension;
					// Size is kept as int; in the default unchecked context a length above
					// int.MaxValue wraps to a negative value.
					currFileSize = (int)file.Length;
                    currFileShortName = file.Name;
					currFileFullName = file.FullName;
				}

				if (currentExtension.ToLower(CultureInfo.InvariantCulture) == XML_EXTENSION)
				{
					// If folder ends with a separator, the last segment is empty and StartsWith
					// then accepts every XML file.
					string [] arrayOfDirectoryInShare = folder.Split(Path.DirectorySeparatorChar);
					string lastDirectoryInShare = arrayOfDirectoryInShare[arrayOfDirectoryInShare.Length-1];
					if(currFileShortName.ToLower(CultureInfo.InvariantCulture).StartsWith(lastDirectoryInShare.ToLower(CultureInfo.InvariantCulture)))
					{						
						if (logger.IsLoggeable(Level.Fine))
							logger.Log(Level.Fine,"Adding to candidate list->" + currFileFullName);

						nextDescriptor = new Descriptor();
						
						string fullnameLower = currFileFullName.ToLower(CultureInfo.InvariantCulture);
						string shareNameLower = shareName.ToLower(CultureInfo.InvariantCulture);
						
						// Set Descriptor properties
						nextDescriptor.Size = currFileSize;
						nextDescriptor.FileName = currFileShortName;						
						// The lowercased full name loses its first shareName.Length characters, so
						// the full name must begin with the share path. Example: share \\srv\Repo\
						// and file \\srv\Repo\Pkg1\Pkg1.xml give pkg1\pkg1.xml, and the next line
						// turns that into \pkg1\pkg1.xml.
						nextDescriptor.Url = fullnameLower.Substring(shareNameLower.Length).Replace('/', '\\');
						nextDescriptor.Url = nextDescriptor.Url.StartsWith("\\")?nextDescriptor.Url:"\\" + nextDescriptor.Url;

						FileList.Add(nextDescriptor);
						// Marks this folder as holding a package, so the child-folder search below
						// is skipped.
						toComplete = true;

							
					}
					
				}
				
			}
			
		
			if (toComplete == false)
			{
				
				
				string [] currFolders = ChildFoldersInFolder(folder);
			
				foreach (string currFolder in currFolders)
				{
					FindFile (currFolder, shareName);
				}
			}
		}

		/// <summary>
		/// Lists only shareName itself through System.IO, ignoring the connector flags and the
		/// name-prefix rule; Url is the full lowercased path, not a share-relative one.
		/// </summary>
		private static ArrayList GetFiles(string shareName)
		{
			ArrayList ret = new ArrayList();
			Descriptor nextDescriptor = new Descriptor();
			System.IO.DirectoryInfo root = new System.IO.DirectoryInfo (shareName);
			ArrayList files = new ArrayList(root.GetFiles());

            foreach (System.IO.FileInfo file in files)
			{

				if (string.Compare(file.Extension,XML_EXTENSION,true,CultureInfo.InvariantCulture)==0)
				{
					nextDescriptor = new Descriptor();
					nextDescriptor.Url = file.FullName.ToLower();
					nextDescriptor.Size = (int)file.Length;
					nextDescriptor.FileName = file.Name.ToLower();
					ret.Add(nextDescriptor);

				}
			}
			return ret;
		}

		/// <summary>
		/// Depth-first: appends shareName's own XML descriptors, then recurses into each subfolder,
		/// returning the same list object it was given.
		/// </summary>
		public static ArrayList GetPackagesFromSubfolder (string shareName, ArrayList descriptorList)
		{			
			string [] currFolders = Directory.GetDirectories(shareName);
            
            descriptorList.AddRange(GetFiles(shareName));
			
			foreach (string currFolder in currFolders)
			{
				descriptorList = GetPackagesFromSubfolder (currFolder, descriptorList);
			}
			
			return descriptorList;
		}		

		/// <summary>
		/// Returns an empty array, never null, when nothing is found.
		/// </summary>
		public static Descriptor[] GetPackages(string shareName, bool searchPackageInSubfolder)
		{			
			ArrayList list = new ArrayList();
			if (searchPackageInSubfolder == false)
            {
				list = GetFiles(shareName);
            }
            else
            {
				list = GetPackagesFromSubfolder(shareName, new ArrayList());
            }
            
			return list.ToArray(typeof(Descriptor)) as Descriptor [];
		}

	}
}
