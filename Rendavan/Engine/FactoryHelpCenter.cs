using Rendavan.Engine.Process;
using Rendavan.Environment;

namespace Rendavan.Engine
{
	/// <summary>
	/// This class helps with the selection of the right process that indexes the content of a repository depending on the type of the repository.
	/// </summary>
	public class FactoryHelpCenter
	{
		private const string STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const string LOCAL = "LOCAL";
		private const string SUPPORTCENTER = "SUPPORTCENTER";
		private EnvironmentManager env = EnvironmentManager.Instance;

		public FactoryHelpCenter()
		{
		}

		/// <summary>
		/// "SUPPORTCENTER" selects HelpCenterQuestProcess. Any other value, null included, is
		/// indexed as a repository path by HelpCenterIndexRepositoryProcess.
		/// </summary>
		public IProcess GetHelpCenter(int index, int total, string strLocalRepository, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate) 
		{
			IProcess process = null;

			switch (strLocalRepository) 
			{
				case SUPPORTCENTER:
					process = new HelpCenterQuestProcess(index, total, sfDelegate);
					break;
				default:
					process = new HelpCenterIndexRepositoryProcess(index, total, strLocalRepository, sfDelegate);
					break;
			}
			return process;
		}
	}
}
