using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Sdk;
using Xunit;
using ResourceManager = Rendavan.Gui.Util.ResourceManager;

namespace Rendavan.Tests
{
	/// <summary>
	/// The main window as GUIController drives it, and the licence dialogs' decline paths.
	/// They need a display (xvfb-run).
	/// </summary>
	[Collection("Settings")]
	public class GuiTests : IDisposable
	{
		private readonly GUIModel model;
		private readonly GUIController controller;
		private readonly MainFrame frame;

		public GuiTests()
		{
			ResourceManager.Skin = ResourceManager.DualSkins.THINK;
			ResourceManager.Nls = NlsResources.Instance;
			model = new GUIModel(ScreenNames.WELCOME);
			controller = new GUIController(null, model);
			frame = new MainFrame();
			frame.SetController(controller);
			// as GUIController.StartGUI joins them
			typeof(GUIController).GetField("mainframe", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, frame);
		}

		public void Dispose()
		{
			frame.Dispose();
		}

		/// <summary>
		/// Answers every dialog but the main window as a user would: its accepting button, or
		/// closing it without a choice (also when the accepting button is not available).
		/// The dialogs answered are added to answered when it is given.
		/// </summary>
		internal static Timer AnswerDialogs(Form frame, bool accept, IList answered = null)
		{
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f != frame && f.Visible && f.Enabled)
					{
						if (answered != null)
							answered.Add(f);
						if (accept && f.AcceptButton != null && ((Control)f.AcceptButton).Enabled)
							f.AcceptButton.PerformClick();
						else
							f.Close();
					}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void SetScreenCreatesEachScreenFromTheController()
		{
			model.DeferredUpdates = new Update[0];
			model.HistoryUpdates = new Update[0];
			model.HiddenUpdates = new Update[0];
			model.InstallationSummary = new ResultsInfo();
			EventHandler[] eh = new EventHandler[6];
			for (int i = 0; i < eh.Length; i++)
				eh[i] = delegate { };

			object[,] screens = {
				{ ScreenNames.WELCOME, typeof(Welcome) },
				{ ScreenNames.DEFERRED, typeof(PickList) },
				{ ScreenNames.REVIEW_UPDATES, typeof(ReviewUpdates) },
				{ ScreenNames.PICK_LIST, typeof(PickList) },
				{ ScreenNames.RESULTS, typeof(Results) },
				{ ScreenNames.UP_TO_DATE, typeof(UpToDate) },
				{ ScreenNames.SCHEDULE_UPDATES, typeof(ScheduleUpdates) },
				{ ScreenNames.HISTORY, typeof(History) },
				{ ScreenNames.HIDDEN, typeof(HiddenUpdates) } };
			for (int i = 0; i < screens.GetLength(0); i++)
			{
				frame.SetScreen((string)screens[i, 0], eh);
				Assert.IsType((Type)screens[i, 1], frame.CurrentControl);
				Assert.Same(frame.CurrentControl, Assert.Single(frame.CurrentControl.Parent.Controls.Cast<Control>()));
			}
			// the review keeps the deferred mode, and going back to the pick list keeps it too
			frame.SetScreen(ScreenNames.DEFERRED, eh);
			frame.SetScreen(ScreenNames.REVIEW_UPDATES, eh);
			Assert.Equal(PickList.PickListMode.DEFER, ((ReviewUpdates)frame.CurrentControl).Mode);
			frame.SetScreen(ScreenNames.PICK_LIST, eh);
			Assert.Equal(PickList.PickListMode.DEFER, ((PickList)frame.CurrentControl).Mode);
		}

		[Fact]
		public void MainWindowTakesInputAgainAfterTheUserInformationDialog()
		{
			frame.Show();
			model.SystemProperties = new SystemProperties();
			Timer timer = AnswerDialogs(frame, true);
			try
			{
				Assert.True(controller.DisplayUserInformation());
			}
			finally
			{
				timer.Dispose();
			}
			// the dialog disabled the main window while it was shown
			Assert.True(frame.Enabled);

			// the dialog shows the title that it is given
			ArrayList answered = new ArrayList();
			timer = AnswerDialogs(frame, true, answered);
			try
			{
				UserInformation.ShowUserInformation(model.SystemProperties, "Your computer", frame);
			}
			finally
			{
				timer.Dispose();
			}
			Assert.Equal("Your computer", ((Control)typeof(UserInformation).GetField("masthead", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(answered[0])).Text);
		}

		[Fact]
		public void TextDialogClosedWithoutChoiceIsDecline()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "licence");
			Timer timer = AnswerDialogs(frame, false);
			try
			{
				Assert.Equal(TextDialog.Choice.DECLINE, TextDialog.ShowTextDialog(file, "licence", true, null));
			}
			finally
			{
				timer.Dispose();
				File.Delete(file);
			}
		}

		[Fact]
		public void LicenseNoticeClosedAfterSearchLeadsToNoPickList()
		{
			IntPtr handle = frame.Handle;
			Assert.True(model.SessionDisplayLicenseOnPickList);
			Timer timer = AnswerDialogs(frame, false);
			try
			{
				Assert.False(controller.DisplayLicenseNotice(true));
			}
			finally
			{
				timer.Dispose();
			}
			// asked again next time: the notice was not accepted
			Assert.True(model.SessionDisplayLicenseOnPickList);
		}
	}

	/// <summary>
	/// The main GUI job through GUIController and MainFrame as the program joins them, against
	/// the update server and local repository stand-ins (with the engine tests' settings).
	/// </summary>
	[Collection("Settings")]
	public class GuiJobTests : IClassFixture<UpdateServerFixture>, IDisposable
	{
		private readonly UpdateServerFixture server;
		// the machine the stand-ins' packages are for, as the egather agent reads it (stubs/run.sh)
		private readonly string dmi = EnvironmentManager.InstallDirectory + "egather/dmi/";
		private readonly bool written;

		public GuiJobTests(UpdateServerFixture server)
		{
			this.server = server;
			written = !Directory.Exists(dmi);
			if (written)
			{
				Directory.CreateDirectory(dmi);
				File.WriteAllText(dmi + "product_name", "2373MS1\n");
				File.WriteAllText(dmi + "sys_vendor", "EVRITRA\n");
			}
		}

		public void Dispose()
		{
			if (written)
				Directory.Delete(dmi, true);
		}

		private static void WaitFor(MainFrame frame, Type screen)
		{
			for (int i = 0; i < 1200 && !screen.IsInstanceOfType(frame.CurrentControl); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
			Assert.IsType(screen, frame.CurrentControl);
		}

		private static void ClickNext(Control screen)
		{
			((Button)screen.GetType().GetField("next", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen)).PerformClick();
		}

		[Fact]
		public void PackageStartDeclinedAtTheLicenceNoticeOpensNoPickList()
		{
			const string PRODUCT = @"SOFTWARE\Evritra\System Update";
			using (EngineTests settings = new EngineTests(server))
			{
				object lastLaunched = Registry.LocalMachine.OpenSubKey(PRODUCT).GetValue("LastLaunchedArgs", "");
				EnvironmentManager.Instance.DisplayLicenseNotice = "YES";
				ArrayList answered = new ArrayList();
				Timer timer = GuiTests.AnswerDialogs(null, false, answered);
				try
				{
					typeof(Startup).GetMethod("LaunchApplication", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(new Startup(), new object[] { new string[] { "/PACKAGE", "srv01" } });
				}
				finally
				{
					timer.Dispose();
					using (RegistryKey product = Registry.LocalMachine.OpenSubKey(PRODUCT, true))
						product.SetValue("LastLaunchedArgs", lastLaunched);
				}
				// the licence notice, closed without a choice: no pick list, nothing downloaded, asked again next time
				Assert.Single(answered);
				Assert.IsNotType<MainFrame>(answered[0]);
				Assert.False(File.Exists(EnvironmentManager.InstallDirectory + "session/tvsutemp/srv01/payload.bin"));
				Assert.Equal("YES", EnvironmentManager.Instance.DisplayLicenseNotice);
			}
		}

		[Fact]
		public void SearchPickReviewInstallResultsThenUpToDate()
		{
			using (EngineTests settings = new EngineTests(server))
			{
				EnvironmentManager.Instance.LiveFeed = server.Url + "/livefeed.xml";
				ResourceManager.Skin = ResourceManager.DualSkins.THINK;
				ResourceManager.Nls = NlsResources.Instance;
				GUIModel model = new GUIModel(ScreenNames.WELCOME);
				GUIController controller = new GUIController(SuSdk.Instance, model);
				MainFrame frame = new MainFrame();
				frame.SetController(controller);
				ResourceManager.MainFrame = frame;
				typeof(GUIController).GetField("mainframe", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, frame);
				frame.Show();
				controller.BackToMain();
				Timer timer = GuiTests.AnswerDialogs(frame, true);
				try
				{
					// Get new updates: user information and licence notice accepted
					controller.NavigationEvents[1](frame, EventArgs.Empty);
					WaitFor(frame, typeof(PickList));
					Assert.True(frame.Enabled);
					foreach (UpdatePanel panel in GuiControlsTests.Find<UpdatePanel>(frame.CurrentControl))
						panel.Checked = true;
					// the free space of the installation's drive is enough
					ClickNext(frame.CurrentControl);
					WaitFor(frame, typeof(ReviewUpdates));
					Assert.Equal(3, ((ReviewUpdates)frame.CurrentControl).UpdatesToInstall.Length);
					// the packages' licences accepted
					ClickNext(frame.CurrentControl);
					WaitFor(frame, typeof(Results));
					Assert.Equal(3, model.InstallationSummary.InstalledUpdates);
					foreach (string id in new string[] { "srv01", "srv03", "loc01" })
						Assert.True(File.Exists("/tmp/rendavan-pkgs/" + id + ".installed"));

					controller.NavigationEvents[1](frame, EventArgs.Empty);
					WaitFor(frame, typeof(UpToDate));
				}
				finally
				{
					timer.Dispose();
					frame.Dispose();
				}
			}
		}
	}
}
