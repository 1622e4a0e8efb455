/*
 * Shows the splash form on its own background STA thread with its own message loop, so the
 * caller's thread keeps running while the splash starts. The form and thread live in static
 * fields; Close marshals the form's Close onto the splash thread and then clears both, letting
 * Show start a new splash.
 */
using System;
using System.Threading;

namespace Rendavan.Gui.Util
{
	public class Splasher
	{
		static Rendavan.Gui.FlowScreens.Splash MySplashForm = null;
		static Thread MySplashThread = null;
		static TimeSpan tShowTime;
		static DateTime tStartTime;

		public static bool CanClose
		{
			// True once the time since the form was created reaches tShowTime.
			get { return ( DateTime.Now - tStartTime >= tShowTime ); }
		}

		private delegate void SplashTextChangedHandle(string NewSplashText);

		public static string CopyrightText
		{
			set
			{
				// Show returns before the splash thread has built the form, so a value set right
				// after Show may find the form null and be dropped.
				if (MySplashThread != null && MySplashForm != null)
					MySplashForm.Invoke( new SplashTextChangedHandle( MySplashForm.SetSpalshText ), new object[] { value } );
			}
		}

		static void ShowThread()
		{
			MySplashForm = new  Rendavan.Gui.FlowScreens.Splash();
			tStartTime = DateTime.Now;
			System.Windows.Forms.Application.Run(MySplashForm);
		}
	
		public static void Show()
		{
			if (MySplashThread != null) 
				return;
			MySplashThread = new Thread(new ThreadStart(Splasher.ShowThread));
			MySplashThread.IsBackground = true;
			MySplashThread.ApartmentState = ApartmentState.STA;
			MySplashThread.Start();
		}
	
		public static void Close()
		{
			if (MySplashThread == null)
			{
				return;
			}
			if (MySplashForm == null)
			{
				return;
			}

			// The splash form may not be fully loaded yet when this
			// method is called, in which case invoking on it throws.
			try
			{
				MySplashForm.Invoke( new System.Windows.Forms.MethodInvoker( MySplashForm.Close ) );
			}
			catch ( Exception e )
			{
				Rendavan.Util.Log.RendavanLogger.Instance.Severe("Error!!!", e);
			}
			MySplashThread = null;
			MySplashForm = null;
		}
	}
}
