/*
 * Brings a Windows Installer (msiexec) window to the foreground. It polls the running msiexec
 * processes every 300 ms. The first one with a non-blank main window title, other than the two
 * excluded titles, gets its main window handle passed to SetForegroundWindow. The loop has no time
 * limit, so the program keeps polling until such a window appears.
 */
namespace SetFront
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;

    public class SetFront
    {
        // Activate an application window.
        [DllImport("User32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public SetFront()
        {
        }

        /// <summary>
        /// The process exits as soon as GetWindow returns, which happens only after one window has
        /// been brought to the front.
        /// </summary>
        public static void Main()
        {
            SetFront ActiveWindow = new SetFront();

            ActiveWindow.GetWindow();
        }

        private void GetWindow()
        {
            Process[] processRunning = new Process[128];
            bool notFound = true;

            processRunning = Process.GetProcessesByName("msiexec");
            while(notFound)
            {
                // The process list is read again on each pass, so msiexec instances started after
                // this program are still found.
                processRunning = Process.GetProcessesByName("msiexec");
                for (int i = 0; i<processRunning.Length; i++)
                {
                    // make sure we do not bring Windows Installer to the front.
                    if (processRunning[i].MainWindowTitle.Trim() != "" &&
                        processRunning[i].MainWindowTitle.ToLower().Trim() != "system update" &&
                        // also skip the dummy window
                        processRunning[i].MainWindowTitle.ToLower().Trim() != 
                                                            "thinkvantage update retriever")
                    {
                        // bring the app to front
                        IntPtr rrr = processRunning[i].MainWindowHandle;
                        // The return value is ignored, so the search stops even if Windows refuses
                        // to change the foreground window.
                        SetForegroundWindow(rrr);
                        notFound=false;
                        break;
                    }
                }
                // This sleep also runs once after a window is found, just before the loop exits.
                Thread.Sleep(300);
            }
        }
    }
}
