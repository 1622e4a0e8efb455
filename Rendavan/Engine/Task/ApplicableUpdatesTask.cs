/*
 * Builds the process chain for checking updates from the main UI, using only the configured local
 * repositories. For each repository it queues an indexer, a downloader, a descriptor loader and
 * one shared SessionStorageProcess. It then adds a discriminator, a cleanup, a second downloader
 * per repository and the recognizer.
 */
using System;
using System.Collections;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Telrevex.Helpcenter;
using LocalRepository = Telrevex.Helpcenter.LocalRepository;


namespace Rendavan.Engine.Task
{
	/// <summary>
	/// The applicable update task from the main UI, check updates. 
	/// 
	/// </summary>
	public class ApplicableUpdatesTask : Rendavan.Engine.Task.Task
	{
		private const string NAME = "ApplicableUpdatesTask";
		private SessionStorageProcess psProc = null;

		private int nRepositories = 0;
		private int nErrorRepositories = 0;

		public ApplicableUpdatesTask()
		{
			ProcessList = new ArrayList();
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
			string[] lr = em.AryStrLocalRepositories;
			
			// With no configured repositories, ProcessList stays empty and nRepositories stays 0.
			if( lr != null)
			{
				int nr = em.AryStrLocalRepositories.Length;
				this.nRepositories = nr;
				psProc = new SessionStorageProcess(nr);
				for (int j = 0; j < nr; j++)
				{		
					ProcessList.Add(new FactoryHelpCenter().GetHelpCenter(j+1, nr, lr[j], new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(lr[j]));
					ProcessList.Add(new DescriptorLoaderProcess(new LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
					// The same storage instance is added once per repository, after that
					// repository's descriptor loader.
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
			// Failures are counted across all processes. With two repositories, the second call
			// stops the task, and a recognizer failure always stops it.
			nErrorRepositories++;
			if (nErrorRepositories == nRepositories || iprocess is PackageRecognizerProcess)
				return false;
			else 
				return true;
		}
		
		private void OnUpdateSearchingFolder(string folderName)
		{
			if(spDelegate != null)
				spDelegate(folderName);
		}

	}
}
