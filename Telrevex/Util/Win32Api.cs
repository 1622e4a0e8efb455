using System;

namespace Telrevex.Util
{
    /// <summary>
    /// Calls to the window manager used by the GUI.
    /// </summary>
    public class Win32Api
    {
        /// <summary>
        /// Brings the window of another program to the front.
        /// </summary>
        /// <param name="hWnd">Main window handle of the program</param>
        /// <returns>true if the window was brought to the front</returns>
        public static bool SetFrontWindow(IntPtr hWnd)
        {
            // A zero handle means there is no main window to bring forward, so the API is not
            // called.
            if (hWnd == IntPtr.Zero)
                return false;
            try
            {
                return SetFront.SetFront.SetForegroundWindow(hWnd);
            }
            catch (DllNotFoundException)
            {
                // No User32 (Mono on Linux): the window manager places the window.
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                // The library loads but lacks the function; as with a missing library, false is
                // returned instead of an exception.
                return false;
            }
        }
    }
}
