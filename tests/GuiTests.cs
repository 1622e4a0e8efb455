using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Nls;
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
		/// Closes every dialog but the main window, as a user closing them without a choice.
		/// </summary>
		private Timer CloseDialogs()
		{
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f != frame && f.Visible)
						f.Close();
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
		public void TextDialogClosedWithoutChoiceIsDecline()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "licence");
			Timer timer = CloseDialogs();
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
			Timer timer = CloseDialogs();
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
}
