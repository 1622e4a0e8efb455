using System;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// Raised for each package entry read from the repository database.
	/// </summary>
	public delegate void DatabaseEvent(int total, int current);
}
