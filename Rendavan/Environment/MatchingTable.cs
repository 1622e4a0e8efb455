using System;
using System.Collections;
using Microsoft.Win32;

namespace Rendavan.Environment
{
	/// <summary>
	/// Remembers from which registry level (Rendavan.Gur.RegistryLevel) each setting was read,
	/// so that a value given by a policy is never written back as a preference.
	/// </summary>
	public class MatchingTable
	{
		/// <summary>
		/// "sub key|value name" (relative to its level) -> level it was read from
		/// </summary>
		private static Hashtable levels = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Only static members are used; no instance is ever made.
		/// </summary>
		private MatchingTable()
		{
		}

		/// <summary>
		/// Records the level of the key a value has just been read from.
		/// </summary>
		/// <param name="root">tree's name, e.g. HKEY_LOCAL_MACHINE</param>
		/// <param name="key">key</param>
		/// <param name="field">value name</param>
		public static void GetLevel(string root, string key, string field)
		{
			string relative;
			// Keys outside every known level are not recorded.
			int level = LevelOf(root, key, out relative);
			if (level != (int)Rendavan.Gur.RegistryLevel.InvalidLevel)
				levels[Entry(relative, field)] = level;
		}

		/// <summary>
		/// Tells whether the value may be written: false when it is given by a policy level.
		/// </summary>
		/// <param name="root">tree's name, e.g. HKEY_LOCAL_MACHINE</param>
		/// <param name="key">key</param>
		/// <param name="field">value name</param>
		public static bool WriteOrNot(string root, string key, string field)
		{
			string relative;
			int level = LevelOf(root, key, out relative);
			if (level == (int)Rendavan.Gur.RegistryLevel.InvalidLevel)
				return true;
			// A key lying under a policy level is never writable, whatever was read before.
			if (IsPolicy(level))
				return false;

			// Entries are keyed by the path relative to the level, so a value read from a policy
			// blocks writing the same path under a preference level.
			object read = levels[Entry(relative, field)];
			if (read != null)
				return !IsPolicy((int)read);

			// never read: look at the policy keys themselves
			Hashtable levelTable = EnvironmentManager.RegistryLevelTable;
			// Levels are numbered 1 to Count. Each policy prefix is joined with the relative key
			// and split at its first backslash into root and subkey.
			for (int i = 1; i <= levelTable.Count; i++)
			{
				if (!IsPolicy(i))
					continue;
				string policyKey = (string)levelTable[i] + (relative.Length > 0 ? "\\" + relative : "");
				int separator = policyKey.IndexOf('\\');
				// A policy key that cannot be opened counts as not giving the value.
				try
				{
					RegistryKey reg = Settings.getRegistryKey(policyKey.Substring(0, separator));
					RegistryKey sub = reg == null ? null : reg.OpenSubKey(policyKey.Substring(separator + 1));
					if (sub != null)
					{
						bool present = sub.GetValue(field) != null;
						sub.Close();
						if (present)
							return false;
					}
				}
				catch (Exception)
				{
				}
			}
			return true;
		}

		private static bool IsPolicy(int level)
		{
			return level == (int)Rendavan.Gur.RegistryLevel.ComputerPolicies
				|| level == (int)Rendavan.Gur.RegistryLevel.UserPolicies
				|| level == (int)Rendavan.Gur.RegistryLevel.DefaultUserPolicies;
		}

		/// <summary>
		/// The level whose key prefix starts root\key, and the rest of the key after that prefix.
		/// </summary>
		private static int LevelOf(string root, string key, out string relative)
		{
			string full = root + "\\" + key;
			Hashtable levelTable = EnvironmentManager.RegistryLevelTable;
			// The first prefix matching in level order wins.
			for (int i = 1; i <= levelTable.Count; i++)
			{
				string prefix = (string)levelTable[i];
				if (full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					// E.g. prefix HKEY_CURRENT_USER\Software\A and key Software\A\B give relative
					// "B".
					relative = full.Substring(prefix.Length).Trim('\\');
					return i;
				}
			}
			relative = full;
			return (int)Rendavan.Gur.RegistryLevel.InvalidLevel;
		}

		private static string Entry(string relative, string field)
		{
			// The key part is lowered because registry names ignore case; the value name is kept
			// as given.
			return relative.ToLower() + "|" + field;
		}
	}
}
