/*
 * Checks the program's shipped resources against its sources and drives pick-list rows with
 * simulated clicks. String keys are collected from the source tree with regular expressions and
 * resolved through the resource manager, and every public Image or Icon property is read under
 * both skins. The pick-list tests load two package descriptors, publish them in
 * GUR2.CandidateUpdates before loading coreqs, show a PickList in a form, and reach rows and check
 * boxes by walking the control tree. The constructor sets the skin and language resources and
 * records ActiveLanguage; Dispose disposes the shown forms, clears the candidates and puts that
 * registry value back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gur;
using Rendavan.Nls;
using Xunit;
using ResourceManager = Rendavan.Gui.Util.ResourceManager;
using Tools = Rendavan.Gui.Util.Tools;

namespace Rendavan.Tests
{
	/// <summary>
	/// The strings, images and texts shipped with the program, and the pick-list row
	/// (UpdatePanel) as PickList and Tab drive it. The pick-list tests need a display
	/// (xvfb-run).
	/// </summary>
	[Collection("Settings")]
	public class GuiControlsTests : IDisposable
	{
		/// <summary>
		/// Holds ActiveLanguage, which the tests may change; Dispose restores or deletes it.
		/// </summary>
		private const string RUNTIME_KEY = @"Software\Evritra\System Update\Preferences\UCSettings\RunTime";
		private readonly object savedLanguage;
		private readonly List<Form> forms = new List<Form>();

		public GuiControlsTests()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RUNTIME_KEY))
				savedLanguage = key == null ? null : key.GetValue("ActiveLanguage");
			ResourceManager.Skin = ResourceManager.DualSkins.THINK;
			ResourceManager.Nls = NlsResources.Instance;
		}

		public void Dispose()
		{
			foreach (Form f in forms)
				f.Dispose();
			// Cleared so later tests do not inherit the candidates that LoadUpdates published.
			GUR2.CandidateUpdates = null;
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RUNTIME_KEY))
			{
				if (savedLanguage == null)
					key.DeleteValue("ActiveLanguage", false);
				else
					key.SetValue("ActiveLanguage", savedLanguage);
			}
		}

		internal static string RepositoryRoot()
		{
			// Walks up from the output directory until a folder holds the project file; the assert
			// fails with the start folder named if none does.
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Rendavan.csproj")))
				dir = dir.Parent;
			Assert.True(dir != null, "the sources are not above " + AppDomain.CurrentDomain.BaseDirectory);
			return dir.FullName;
		}

		[Fact]
		public void StringFilesResolveEveryKeyTheCodeUses()
		{
			// Three alternatives, each with its own capture group: GetString("KEY"),
			// Strings["KEY"], or any quoted upper-case literal ending in _TEXT or _MESSAGE. Only
			// one group matches at a time and the others are empty, so concatenating all three
			// gives the key.
			Regex used = new Regex("GetString\\s*\\(\\s*\"([A-Za-z0-9_]+)\"|Strings\\s*\\[\\s*\"([A-Za-z0-9_]+)\"\\s*\\]|\"([A-Z][A-Z0-9_]*_(?:TEXT|MESSAGE))\"");
			// Keys read from the untranslated table, which must be resolved there and not through
			// ResourceManager.
			Regex notTranslated = new Regex("(?:NoTranslatedStrings\\s*\\.\\s*GetString\\s*\\(|NoTranslatedStrings\\s*\\[|GetNTString\\s*\\()\\s*\"([A-Za-z0-9_]+)\"");
			SortedDictionary<string, string> keys = new SortedDictionary<string, string>();
			List<string> ntKeys = new List<string>();
			string root = RepositoryRoot();
			foreach (string folder in new string[] { "Rendavan", "Telrevex", "UNCRemoting", "SetFront" })
				foreach (string file in Directory.GetFiles(Path.Combine(root, folder), "*.cs", SearchOption.AllDirectories))
				{
					string text = File.ReadAllText(file);
					foreach (Match m in used.Matches(text))
						keys[m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value] = file;
					foreach (Match m in notTranslated.Matches(text))
						ntKeys.Add(m.Groups[1].Value);
				}
			// A floor on the count, so a pattern that finds nothing cannot make the check below
			// pass with an empty list.
			Assert.True(keys.Count > 150, "only " + keys.Count + " keys found");

			List<string> missing = new List<string>();
			foreach (string key in keys.Keys)
			{
				string value = ntKeys.Contains(key)
					? NlsResources.Instance.NoTranslatedStrings.GetString(key)
					: ResourceManager.GetString(key, "1", "2", "3");
				if (value.Contains("?????"))
					missing.Add(key + " (" + Path.GetFileName(keys[key]) + ")");
			}
			Assert.Empty(missing);

			// the licence notice gets the product name; the other texts are where the GUI reads them
			Assert.Contains(ResourceManager.ProductName, ResourceManager.LicenseNotice);
			Assert.DoesNotContain("{", ResourceManager.LicenseNotice);
			// Backslash paths are converted to the platform separator before the existence check.
			Assert.True(File.Exists(ResourceManager.WelcomeText.Replace('\\', Path.DirectorySeparatorChar)));
			Assert.True(File.Exists(ResourceManager.WelcomeTextNoScheduler.Replace('\\', Path.DirectorySeparatorChar)));
			Assert.True(File.Exists(ResourceManager.HelpOnline.Replace('\\', Path.DirectorySeparatorChar)));
		}

		[Fact]
		public void ImagesResourceHoldsEveryImageOfBothSkins()
		{
			List<string> missing = new List<string>();
			foreach (ResourceManager.DualSkins skin in new ResourceManager.DualSkins[] { ResourceManager.DualSkins.THINK, ResourceManager.DualSkins.EVRITRA })
			{
				ResourceManager.Skin = skin;
				// Every public static Image or Icon property is read under the current skin; a
				// null value is reported as skin.property.
				foreach (PropertyInfo p in typeof(ResourceManager).GetProperties(BindingFlags.Public | BindingFlags.Static))
					if ((p.PropertyType == typeof(Image) || p.PropertyType == typeof(Icon)) && p.GetValue(null, null) == null)
						missing.Add(skin + "." + p.Name);
			}
			// Reset before asserting, so a failure does not leave the other skin for later tests.
			ResourceManager.Skin = ResourceManager.DualSkins.THINK;
			Assert.Empty(missing);
		}

		// srv01 and srv03 of the update server stand-in: srv03 needs srv01 (coreq).
		private Update[] LoadUpdates()
		{
			string pkgs = Path.Combine(RepositoryRoot(), "stubs", "updateserver", "pkgs");
			Update[] updates = {
				new Update(Path.Combine(pkgs, "srv01", "srv01.xml")),
				new Update(Path.Combine(pkgs, "srv03", "srv03.xml")) };
			foreach (Update u in updates)
				u.Status = UpdateStatus.PICK_LIST;
			// Published before LoadUpdateCoreqs runs on each update; the tests rely on srv03's
			// coreq srv01 being among the candidates.
			GUR2.CandidateUpdates = updates;
			foreach (Update u in updates)
				u.LoadUpdateCoreqs();
			return updates;
		}

		private PickList ShowPickList(object updates, EventHandler hide, EventHandler empty)
		{
			EventHandler none = delegate { };
			// Only the third navigation slot (hide) and the third action (list emptied) are
			// observed; every other slot gets a no-op.
			EventHandler[] events = { none, none, hide, none, none };
			PickList pl = updates is Update[]
				? new PickList((Update[]) updates, events, PickList.PickListMode.NORMAL)
				: new PickList((UpdateDetails[]) updates, events, PickList.PickListMode.NORMAL);
			pl.SetActions(new EventHandler[] { none, none, empty });
			Form f = new Form();
			forms.Add(f);
			pl.Dock = DockStyle.Fill;
			f.Controls.Add(pl);
			// The form is kept in forms for disposal, and DoEvents lets it lay out before rows are
			// searched.
			f.Show();
			Application.DoEvents();
			return pl;
		}

		internal static List<T> Find<T>(Control c) where T : Control
		{
			// Depth-first over all descendants, so controls nested inside rows are found too.
			List<T> found = new List<T>();
			foreach (Control child in c.Controls)
			{
				if (child is T)
					found.Add((T) child);
				found.AddRange(Find<T>(child));
			}
			return found;
		}

		private static UpdatePanel Row(PickList pl, Update u)
		{
			// Returns null when no row shows that update.
			return Find<UpdatePanel>(pl).Find(delegate(UpdatePanel up) { return up.Update == u; });
		}

		// A click of the user: the control changes its state, then raises Click.
		private static void UserClick(Control c)
		{
			// OnClick is protected, so it is reached by reflection. Unlike setting Checked, it
			// goes through the control's own click handling.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void PickListRowsSelectDeferAndCheckCoreqs()
		{
			Update[] updates = LoadUpdates();
			PickList pl = ShowPickList(updates, delegate { }, delegate { });
			UpdatePanel srv01 = Row(pl, updates[0]), srv03 = Row(pl, updates[1]);
			Assert.Equal(UpdateDetails.ReviewType.PICKLIST, pl.OptionalDetails[0].Type);

			// selecting srv03 selects srv01, which can no longer be deferred alone
			UserClick(Find<SUCheckBox>(srv03)[0]);
			Assert.True(srv01.Checked);
			// srv01 is now required by a selected update, so it cannot be deferred on its own.
			Assert.Equal(DeferStatus.CANNOTDEFFER, srv01.UpdateDeferStatus);
			Assert.Equal(UpdateDetails.ReviewType.REVIEW, pl.RecommendedDetails[0].Type);
			Assert.Equal(UpdateDetails.ReviewType.REVIEW, pl.OptionalDetails[0].Type);

			// deferring srv03 marks it to be downloaded only
			Find<SUCheckBox>(srv03)[1].Checked = true;
			Assert.Equal(UpdateDetails.ReviewType.TODEFER, pl.OptionalDetails[0].Type);

			// back from the review, the choices come back as they were
			PickList back = ShowPickList(Tools.JoinLists(pl.RecommendedDetails, pl.OptionalDetails), delegate { }, delegate { });
			Assert.True(Row(back, updates[1]).Checked);
			Assert.Equal(DeferStatus.CHECKED, Row(back, updates[1]).UpdateDeferStatus);
			Assert.True(Row(back, updates[0]).Checked);

			// clearing srv03 clears its deferral
			UserClick(Find<SUCheckBox>(Row(back, updates[1]))[0]);
			Assert.Equal(UpdateDetails.ReviewType.PICKLIST, back.OptionalDetails[0].Type);
			Assert.Equal(DeferStatus.UNCHECKED, Row(back, updates[1]).UpdateDeferStatus);

			// a review row made with no update is empty
			using (ReviewUpdate empty = new ReviewUpdate())
				Assert.Null(empty.UpdateDetails);
		}

		[Fact]
		public void HidingTheLastRowEmptiesThePickList()
		{
			Update[] updates = LoadUpdates();
			List<Update> hidden = new List<Update>();
			bool emptied = false;
			// The hide handler gets the link label as sender, and its grandparent is the row.
			PickList pl = ShowPickList(new Update[] { updates[0] },
				delegate(object sender, EventArgs e) { hidden.Add(((UpdatePanel) ((SULinkLabel) sender).Parent.Parent).Update); },
				delegate { emptied = true; });

			// The row's hide link is found by its control name.
			UserClick(Find<SULinkLabel>(Row(pl, updates[0])).Find(delegate(SULinkLabel l) { return l.Name == "hide"; }));
			Assert.Equal(new Update[] { updates[0] }, hidden.ToArray());
			// Hiding the only row leaves no rows and raises the empty-list action.
			Assert.Empty(Find<UpdatePanel>(pl));
			Assert.True(emptied);
		}
	}
}
