using System;
using Microsoft.Win32;
using Rendavan.Util.Log;

namespace Rendavan.Util
{
	/// <summary>
	/// Registry operations written as the command line of the registry tool:
	/// /add|/delete /path ROOT\key /key NAME /value TEXT /type sz
	/// The parts are not quoted: a path or a value may hold spaces, and the value may be empty.
	/// </summary>
	public class RegistryUtil
	{
		private const string ADD = "/add";
		private const string DELETE = "/delete";
		private const string PATH = " /path ";
		private const string KEY = " /key ";
		private const string VALUE = " /value ";
		private const string TYPE = " /type ";

		// results of ExecuteRegistryOperation
		public const int SUCCESS = 0;
		public const int FAILED = 1;
		public const int BAD_SYNTAX = 2;

		private static RendavanLogger logger = RendavanLogger.Instance;

		private RegistryUtil()
		{
		}

		/// <summary>
		/// Adds or deletes a registry value.
		/// </summary>
		/// <param name="operation">/add|/delete /path ROOT\key /key NAME [/value TEXT] [/type sz|expand_sz|dword]</param>
		/// <returns>SUCCESS, FAILED or BAD_SYNTAX</returns>
		public static int ExecuteRegistryOperation(string operation)
		{
			if (operation == null)
				return BAD_SYNTAX;
			// The appended space lets a marker that ends the text match, e.g. "/add" alone or an
			// empty "/value ".
			string command = operation.Trim() + " ";
			bool add = command.StartsWith(ADD + " ", StringComparison.OrdinalIgnoreCase);
			bool delete = command.StartsWith(DELETE + " ", StringComparison.OrdinalIgnoreCase);

			int path = command.IndexOf(PATH, StringComparison.OrdinalIgnoreCase);
			// Each marker is searched only after the one before it, so the order must be /path,
			// /key, /value.
			int key = path < 0 ? -1 : command.IndexOf(KEY, path, StringComparison.OrdinalIgnoreCase);
			if ((!add && !delete) || path < 0 || key < 0)
				return BAD_SYNTAX;
			int value = command.IndexOf(VALUE, key, StringComparison.OrdinalIgnoreCase);
			// The last " /type " is taken as the marker, so the value text may itself contain "
			// /type ". A /type before /key is ignored.
			int type = command.LastIndexOf(TYPE, StringComparison.OrdinalIgnoreCase);
			if (type < key)
				type = -1;
			if (value >= 0 && type >= 0 && type < value)
				return BAD_SYNTAX;

			// Example: "/add /path HKCU\Software\App /key Ver /value 1 2 /type sz" gives root
			// HKCU, subkey Software\App, name Ver, text "1 2", kind sz.
			int nameEnd = value >= 0 ? value : (type >= 0 ? type : command.Length);
			string fullPath = command.Substring(path + PATH.Length, key - path - PATH.Length).Trim();
			string name = Part(command, key + KEY.Length, nameEnd);
			string text = value < 0 ? "" : Part(command, value + VALUE.Length, type >= 0 ? type : command.Length);
			string kind = type < 0 ? "sz" : command.Substring(type + TYPE.Length).Trim().ToLower();

			int separator = fullPath.IndexOf('\\');
			RegistryKey root = RootKey(separator < 0 ? fullPath : fullPath.Substring(0, separator));
			// A path without a backslash addresses the root key itself.
			string subKey = separator < 0 ? "" : fullPath.Substring(separator + 1).Trim('\\');
			if (root == null || name.Length == 0)
				return BAD_SYNTAX;

			try
			{
				if (add)
				{
					// This opens the subkey when it exists and creates it otherwise.
					RegistryKey reg = root.CreateSubKey(subKey);
					if (kind == "dword")
						reg.SetValue(name, int.Parse(text), RegistryValueKind.DWord);
					else if (kind == "expand_sz")
						reg.SetValue(name, text, RegistryValueKind.ExpandString);
					else if (kind == "sz")
						reg.SetValue(name, text, RegistryValueKind.String);
					else
					{
						reg.Close();
						return BAD_SYNTAX;
					}
					reg.Flush();
					reg.Close();
				}
				else
				{
					RegistryKey reg = root.OpenSubKey(subKey, true);
					// Deleting a value that is not there reports FAILED, not SUCCESS.
					if (reg == null || reg.GetValue(name) == null)
					{
						if (reg != null)
							reg.Close();
						return FAILED;
					}
					reg.DeleteValue(name);
					reg.Flush();
					reg.Close();
				}
				return SUCCESS;
			}
			catch (Exception e)
			{
				// Registry errors and a dword text that is not a number end here as FAILED.
				logger.Warning("Registry operation failed: " + operation, e);
				return FAILED;
			}
		}

		/// <summary>
		/// The logged on user, as "\user": it is appended to registry key paths.
		/// </summary>
		public static string GetLogonUserName()
		{
			return "\\" + System.Environment.UserName;
		}

		private static string Part(string command, int start, int end)
		{
			return start >= end ? "" : command.Substring(start, end - start).Trim();
		}

		private static RegistryKey RootKey(string root)
		{
			switch (root.ToUpper())
			{
				case "HKEY_CLASSES_ROOT": case "HKCR": return Registry.ClassesRoot;
				case "HKEY_CURRENT_USER": case "HKCU": return Registry.CurrentUser;
				case "HKEY_LOCAL_MACHINE": case "HKLM": return Registry.LocalMachine;
				case "HKEY_USERS": case "HKU": return Registry.Users;
				case "HKEY_CURRENT_CONFIG": case "HKCC": return Registry.CurrentConfig;
			}
			return null;
		}
	}
}
