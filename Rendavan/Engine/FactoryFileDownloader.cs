using Rendavan.Engine.Process;
using Rendavan.Environment;

namespace Rendavan.Engine
{
	/// <summary>
	/// This class helps with the process dependency of the FileDownloaderProcess depending on the repository type.
	/// </summary>
	public class FactoryFileDownloader
	{
		private const string STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const string LOCAL = "LOCAL";
		private const string SUPPORTCENTER = "SUPPORTCENTER";
		private EnvironmentManager env = EnvironmentManager.Instance;


		public FactoryFileDownloader()
		{
	
		}

		/// <summary>
		/// "SUPPORTCENTER" selects the HTTPS downloader. Any other value, null included, is passed
		/// to IndexRepositoryDownloaderProcess as the repository.
		/// </summary>
		public IProcess GetFileDownloader(string strLocalRepository) 
		{
			IProcess process = null;

			switch (strLocalRepository) 
			{
					//If repository is the supportCenter define its dependent process
				case SUPPORTCENTER:
					process = new HttpsFileDownloaderProcess();
					break;
					//Else create the old way HF downloader but without add information to the LocalRepository vector
				default:
					process = new IndexRepositoryDownloaderProcess(strLocalRepository);
					break;
			}
			return process;
		}
	}
}
