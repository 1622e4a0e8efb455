/*
 * Builds the process chain for checking updates from the active updates dialog. The repository
 * list takes the dialog's repositories first, then any configured local repositories that are not
 * already listed. Each repository gets an indexer from FactoryHelpCenter, a downloader from
 * FactoryFileDownloader, a descriptor loader and one SessionStorageProcess shared by all
 * repositories. After that come one discriminator and one cleanup, a second downloader per
 * repository, and finally the recognizer. IsContinued lets the run go on until failures equal the
 * repository count or the recognizer fails.
 */
using System;
using System.Collections;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Telrevex.Helpcenter;
using LocalRepository = Telrevex.Helpcenter.LocalRepository;
using Rendavan.Gui;

namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The applicable active updates task from the active updates dialog. 
	/// 
	/// </summary>
	public class ApplicableActiveUpdatesTask : Rendavan.Engine.Task.Task
	{
		private const string NAME = "ApplicableActiveUpdatesTask";
		private SessionStorageProcess psProc = null;

		private int nRepositories = 0;
		private int nErrorRepositories = 0;

		private string[] repositorylist = null;

		public ApplicableActiveUpdatesTask()
		{
			ProcessList = new ArrayList();
		}
		
		public string[] RepositoryList
		{
			get
			{
				return repositorylist;
			}

			set
			{
				repositorylist = value;
			}
		}
		
		public override string Name
		{
			get
			{
				return NAME;
			}
		}
		public override void PreTask()
		{	
			EnvironmentManager em = EnvironmentManager.Instance;
			string[] datard = ActiveUpdateMain.RepositoryList;			
			string[] localr = em.AryStrLocalRepositories;
			int nr = 0;
			int nrr = 0;
			ArrayList al = new ArrayList();

			// With no dialog list, the else branch uses only the configured repositories, just
			// like ApplicableUpdatesTask.
			if(datard != null)
			{
				foreach(string s in datard)
					al.Add(s);

				if (localr != null)
				{
					// Each local repository is appended unless it equals a dialog entry; nrr
					// reaches datard.Length only when there is no match. For example, dialog {A,B}
					// and local {B,C} give {A,B,C}.
					for(int i = 0; i<localr.Length; i++)
					{
						nrr = 0;
						
						for(; nrr<datard.Length; nrr++)
						{
							if(localr[i] == datard[nrr])
								break;
						}
						if(nrr == datard.Length)
						{
							al.Add(localr[i]);
						}
					}
				}

				nr = al.Count;
				string[] ary = new string[nr];
				int count;
				for(count=0; count<nr; count++)
					ary[count] = al[count].ToString();


				this.nRepositories = nr;
				// This single instance is built with the total count and added after every
				// repository's loader, so it appears nr times in ProcessList.
				psProc = new SessionStorageProcess(nr);
				for (int j = 0; j < nr; j++)
				{		
					// The index j+1 and the total nr give each indexer its 1-based position among
					// the repositories.
					ProcessList.Add(new FactoryHelpCenter().GetHelpCenter(j+1, nr, ary[j], new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(ary[j]));
					ProcessList.Add(new DescriptorLoaderProcess(new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					ProcessList.Add(psProc);
				}
				// The check time is recorded when the chain is built, before any process has run.
				em.LastCheckForUpdatesDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				
				ProcessList.Add(new PackageDescriminatorProcess());
				ProcessList.Add(new CleanUpProcess());
				for(int j = 0; j <nr; j++)
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(ary[j]));
	
				ProcessList.Add(new PackageRecognizerProcess());
			}
			
			else if(em.AryStrLocalRepositories != null)
			{
				nr = em.AryStrLocalRepositories.Length;
				this.nRepositories = nr;
				
				string[] lr = em.AryStrLocalRepositories;
				psProc = new SessionStorageProcess(nr);
				for (int j = 0; j < nr; j++)
				{		
					ProcessList.Add(new FactoryHelpCenter().GetHelpCenter(j+1, nr, lr[j], new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(lr[j]));
					ProcessList.Add(new DescriptorLoaderProcess(new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					ProcessList.Add(psProc);
				}
				em.LastCheckForUpdatesDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				
				ProcessList.Add(new PackageDescriminatorProcess());
				ProcessList.Add(new CleanUpProcess());
				for(int j = 0; j <nr; j++)
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(lr[j]));

				ProcessList.Add(new PackageRecognizerProcess());
			}
			
		}

		// there is not state in this task after execution
		public override void PostTask()
		{
		}


		// If a process failed because of not being able to connect with one repository
		// then continue with the next process
		protected override bool IsContinued(IProcess iprocess)
		{
			// Each call counts one failure. With nr = 3, the third call stops the task whatever
			// failed, and a recognizer failure stops it at once.
			nErrorRepositories++;
			if (nErrorRepositories == nRepositories || iprocess is PackageRecognizerProcess)
				return false;
			else 
				return true;
		}
		
		/// <summary>
		/// Folder names are forwarded to the inherited spDelegate only when a listener is set.
		/// </summary>
		private void OnUpdateSearchingFolder(string folderName)
		{
			if(spDelegate != null)
				spDelegate(folderName);
		}

	}
}
