using System;

namespace Telrevex.Helpcenter.LocalRepository
{
	/// <summary>
	/// Raised with the name of the repository folder being searched (null when a new search starts).
	/// </summary>
	public delegate void searchingFolderDelegate(string folderName);
}
