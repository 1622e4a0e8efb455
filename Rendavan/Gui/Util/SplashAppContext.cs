/*
 * Runs the message loop with the splash form as the first main form and a UI-thread timer that
 * closes it after three seconds by default. The close handler then swaps in and shows the main
 * frame, and only a later close of that frame ends the loop.
 */
using System;
using System.Windows.Forms;
using Rendavan.Gui.FlowScreens;
using Rendavan.Util.Log;
using System.Threading;

namespace Rendavan.Gui.Util
{
	public class SplashAppContext : ApplicationContext
	{
		System.Windows.Forms.Timer splashtimer = new System.Windows.Forms.Timer();
		MainFrame mainframe = null;
		RendavanLogger logger = RendavanLogger.Instance;
		bool framedone = false;

		public SplashAppContext( MainFrame mainframe, Form splash ) : base( splash )
		{			
			this.mainframe = mainframe;
			splashtimer.Tick +=new EventHandler(SplashTimeUp);
			splashtimer.Interval = 3000;
			splashtimer.Enabled=true;
		}

		public int SecondsSplashShown
		{
			// Converts seconds to milliseconds, e.g. 5 becomes 5000.
			set { splashtimer.Interval = (value*1000); }
		}

		public MainFrame MainFrame
		{
			get
			{
				while( !framedone ) Thread.Sleep( 100 );

				return mainframe;
			}
		}

		private void SplashTimeUp( object sender, System.EventArgs e )
		{
			splashtimer.Enabled=false;
			this.MainForm.Close();
		}

		protected override void OnMainFormClosed( object sender, System.EventArgs e )
		{
			if ( sender is Rendavan.Gui.FlowScreens.Splash )
			{
				this.MainForm = mainframe;
				this.MainForm.Show();
				mainframe.SetFocusOnShowingScreen();
				framedone = true;
			}
			else if ( sender is MainFrame ) 
				base.OnMainFormClosed(sender, e);
		}

	}
}
