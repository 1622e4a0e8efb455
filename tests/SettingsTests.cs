/*
 * Checks that settings stored in the machine registry through EnvironmentManager fall back to
 * defaults, read back what was written and defer to a policy key; that RegistryUtil parses its
 * command syntax; and that a second start is stopped by the single-instance check. Every test that
 * touches an existing value first calls Save, which remembers the value from before the test.
 * Dispose writes those values back, or deletes them where none existed, and then removes the
 * policy and scratch subtrees. Because all of this edits shared machine state, the class sits in
 * the "Settings" collection.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.Util;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Settings kept in the registry through EnvironmentManager, the registry tool syntax of
	/// RegistryUtil and the single instance check of the start-up.
	/// </summary>
	[Collection("Settings")]
	public class SettingsTests : IDisposable
	{
		private const string PRODUCT = @"Software\Evritra\System Update";
		private const string GENERAL = PRODUCT + @"\Preferences\UCSettings\General";
		private const string HELLO = PRODUCT + @"\Preferences\UCSettings\HTTPSHelloSettings";
		/// <summary>
		/// The policy tree is separate from the product tree, and Dispose deletes the vendor's
		/// whole Policies subtree.
		/// </summary>
		private const string POLICY = @"Software\Policies\Evritra\System Update\UCSettings\General";
		private const string TEST_KEY = @"Software\RendavanSettingsTest";

		// values changed by the tests, restored by Dispose: key -> (name -> value or null)
		private readonly System.Collections.Hashtable saved = new System.Collections.Hashtable();

		/// <summary>
		/// Only the first call for a key and name pair is kept, so calling it again after a change
		/// still restores the value from before the test; a missing key or value is stored as null.
		/// </summary>
		private void Save(string key, string name)
		{
			// The pair is joined with '|' and split on '|' again in Dispose, so key paths must not
			// contain that character.
			if (!saved.ContainsKey(key + "|" + name))
				using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key))
					saved[key + "|" + name] = reg == null ? null : reg.GetValue(name);
		}

		/// <summary>
		/// Does nothing when the key or the value is absent, so it is safe to call on a machine
		/// that has neither.
		/// </summary>
		private static void Delete(string key, string name)
		{
			using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key, true))
				if (reg != null && reg.GetValue(name) != null)
					reg.DeleteValue(name);
		}

		private static object Value(string key, string name)
		{
			using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(key))
				return reg == null ? null : reg.GetValue(name);
		}

		public void Dispose()
		{
			foreach (System.Collections.DictionaryEntry entry in saved)
			{
				// A null saved value means nothing was there before, so the value is deleted
				// rather than set.
				string[] place = ((string)entry.Key).Split('|');
				if (entry.Value == null)
					Delete(place[0], place[1]);
				else
					using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(place[0]))
						reg.SetValue(place[1], entry.Value);
			}
			// The false argument makes a missing subtree a no-op instead of an exception.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Policies\Evritra", false);
			Registry.LocalMachine.DeleteSubKeyTree(TEST_KEY, false);
		}

		[Fact]
		public void SettingIsDefaultWhenAbsentAndReadBackAfterItIsSet()
		{
			EnvironmentManager em = EnvironmentManager.Instance;
			// Each value is saved before it is deleted, so Dispose puts back whatever the machine
			// had.
			Save(GENERAL, "Valid_TimeSpan");
			Save(HELLO, "Domains");
			Delete(GENERAL, "Valid_TimeSpan");
			Delete(HELLO, "Domains");

			// With both values absent, the getters return defaults: "30" and a one-element domain
			// list.
			Assert.Equal("30", em.Valid_TimeSpan);
			Assert.Equal(new string[] { ".evritra.example" }, em.HTTPSHelloDomains);

			em.Valid_TimeSpan = "12";
			// as the server's level file sets it: by name, a "Domains" name with a string[]
			typeof(EnvironmentManager).GetProperty("HTTPSHelloDomains").SetValue(em, new string[] { "localhost", ".vendor example" }, null);

			// The setters write to the General and HTTPSHelloSettings keys, checked here by
			// reading the registry directly.
			Assert.Equal("12", Value(GENERAL, "Valid_TimeSpan"));
			Assert.Equal(new string[] { "localhost", ".vendor example" }, (string[])Value(HELLO, "Domains"));
			Assert.Equal("12", em.Valid_TimeSpan);
			Assert.Equal(new string[] { "localhost", ".vendor example" }, em.HTTPSHelloDomains);
		}

		[Fact]
		public void PolicyValueWinsAndIsNotOverwritten()
		{
			EnvironmentManager em = EnvironmentManager.Instance;
			Save(GENERAL, "ContactQuest");
			using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(GENERAL))
				reg.SetValue("ContactQuest", "YES");
			using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(POLICY))
				reg.SetValue("ContactQuest", "NO");

			// The policy "NO" wins over the General "YES".
			Assert.Equal("NO", em.ContactQuest);
			// Setting the value while a policy exists leaves the General key at "YES", and the
			// getter keeps returning the policy value.
			em.ContactQuest = "MAYBE";
			Assert.Equal("YES", Value(GENERAL, "ContactQuest"));
			Assert.Equal("NO", em.ContactQuest);
		}

		[Fact]
		public void RegistryOperationAddsAndDeletesValues()
		{
			// as Startup writes LastLaunchedArgs: unquoted path and value with spaces, or an empty value
			Assert.Equal(RegistryUtil.SUCCESS, RegistryUtil.ExecuteRegistryOperation(
				@"/add /path HKEY_LOCAL_MACHINE\" + TEST_KEY + @"\Run Time /key Args /value /CM -search A -action LIST /type sz"));
			// Everything between /value and /type is the value, spaces included, and the path may
			// itself contain a space.
			Assert.Equal("/CM -search A -action LIST", Value(TEST_KEY + @"\Run Time", "Args"));
			Assert.Equal(RegistryUtil.SUCCESS, RegistryUtil.ExecuteRegistryOperation(
				@"/add /path HKEY_LOCAL_MACHINE\" + TEST_KEY + @"\Run Time /key Empty /value  /type sz"));
			Assert.Equal("", Value(TEST_KEY + @"\Run Time", "Empty"));

			// The delete removes Args although the given /value differs from the stored one.
			Assert.Equal(RegistryUtil.SUCCESS, RegistryUtil.ExecuteRegistryOperation(
				@"/delete /path HKEY_LOCAL_MACHINE\" + TEST_KEY + @"\Run Time /key Args /value /opt/x/rendavan.exe /type sz"));
			Assert.Null(Value(TEST_KEY + @"\Run Time", "Args"));
			// Deleting a value that is already gone gives FAILED, which is distinct from
			// BAD_SYNTAX.
			Assert.Equal(RegistryUtil.FAILED, RegistryUtil.ExecuteRegistryOperation(
				@"/delete /path HKEY_LOCAL_MACHINE\" + TEST_KEY + @"\Run Time /key Args /value x /type sz"));
			// An unknown root hive and an unknown verb are both rejected as bad syntax.
			Assert.Equal(RegistryUtil.BAD_SYNTAX, RegistryUtil.ExecuteRegistryOperation(
				@"/add /path NOWHERE\" + TEST_KEY + " /key Args /value x /type sz"));
			Assert.Equal(RegistryUtil.BAD_SYNTAX, RegistryUtil.ExecuteRegistryOperation(
				@"/rename /path HKEY_LOCAL_MACHINE\" + TEST_KEY + " /key Args /value x /type sz"));
		}

		[Fact]
		public void SecondInstanceEndsWithoutStarting()
		{
			Save(PRODUCT, "LastLaunchedArgs");
			using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(PRODUCT))
				reg.SetValue("LastLaunchedArgs", "FIRST INSTANCE");
			// The test releases the singleton in finally only if this call actually took it.
			bool first = Telrevex.Singleton.AmIFirst("Rendavan");
			try
			{
				// the same process asks again: refused
				Assert.False(Telrevex.Singleton.AmIFirst("Rendavan"));

				// another process: Startup.Main ends at the check, before it records its arguments
				ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Rendavan.Startup).Assembly.Location + "\" /CM -search A -action LIST");
				// Shell execute must be off for EnvironmentVariables to reach the child process.
				info.UseShellExecute = false;
				info.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process second = Process.Start(info))
				{
					// Waits at most a minute and kills a process that hangs, so the assertion
					// fails without leaving it running.
					bool ended = second.WaitForExit(60000);
					if (!ended)
						second.Kill();
					Assert.True(ended);
				}
				// The unchanged value shows that the second process exited before it recorded its
				// arguments.
				Assert.Equal("FIRST INSTANCE", Value(PRODUCT, "LastLaunchedArgs"));
			}
			finally
			{
				if (first)
					Telrevex.Singleton.Dispose();
			}
		}
	}
}
