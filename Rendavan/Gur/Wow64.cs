using System;
using System.Runtime.InteropServices;
using System.Text;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Util.Log;

namespace Rendavan.Gur
{
    /// <summary>
    /// Wow64相關API聲明.
    /// </summary>
    public class Wow64
    {
        /// <summary>
        /// Set only through the property; nothing in this class reads it.
        /// </summary>
        private static bool isOldDescriptorOnOS64 = false;
        private static bool isWow64RedirectionEnabled = true;
        private static RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Holds the value Wow64DisableWow64FsRedirection hands back, which Revert must receive. It
        /// is one shared field, so a second Disable before Enable overwrites it. Calls must pair
        /// Disable, then Enable.
        /// </summary>
        private static IntPtr Ptr = IntPtr.Zero;
        // Kernel32 and Advapi32 are there only on Windows; elsewhere nothing is redirected
        public static readonly bool IsWindowsHost = System.Environment.OSVersion.Platform != PlatformID.Unix && System.Environment.OSVersion.Platform != PlatformID.MacOSX;
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetSystemWow64Directory([MarshalAs(UnmanagedType.LPTStr)]string path, uint size);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "GetSystemWow64Directory")]
        private static extern uint GetSystemWow64DirectoryBuffer(StringBuilder path, uint size);

        private const string SYSTEM32 = "system32";
        private const string SYSWOW64 = "syswow64";
        private const string PROGRAMFILES = "program files";
        private const string PROGRAMFILESX86 = "program files (x86)";

        public Wow64()
        {
        }

        public static bool IsOldDescriptorOnOS64
        {
            get
            {
                return isOldDescriptorOnOS64;
            }
            set
            {
                isOldDescriptorOnOS64 = value;
            }
        }

        private static string cpuAddressWidth = null;

        public static bool Is64bitOS {
            get
            {
                // Detected once and cached. Only the exact string "64" counts as a 64-bit OS.
                if (cpuAddressWidth == null)
                    cpuAddressWidth = Wow6432.detect3264();

                return "64" == cpuAddressWidth;
            }
        }

        public static bool IsWow64RedirectionEnabled
        {
            get
            {
                return isWow64RedirectionEnabled;
            }
            set
            {
                isWow64RedirectionEnabled = value;
            }
        }

        /// <summary>
        /// Does nothing on a 32-bit OS or a non-Windows host. The flag turns false only when the
        /// API reports success, and the registry reads use that flag to pick the 64-bit view.
        /// </summary>
        public static void DisableRedirection()
        {
            try
            {
                if (Is64bitOS && IsWindowsHost)
                    isWow64RedirectionEnabled = !Wow64DisableWow64FsRedirection(ref Ptr);
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.WARNING, "Disable Wow64Redirection failed!", e);
            }
        }

        /// <summary>
        /// Stores the result of the revert call as the new flag value.
        /// </summary>
        public static void EnableRedirection()
        {
            try
            {
                if (Is64bitOS && IsWindowsHost)
                    isWow64RedirectionEnabled = Wow64RevertWow64FsRedirection(Ptr);
            }
            catch(Exception e)
            {
                logger.Logger.Log(Level.WARNING, "Disable Wow64Redirection failed!", e);
            }
        }

        /// <summary>
        /// The result is lower case. For example, with the system folder at c:\windows\system32,
        /// "C:\Windows\System32\a.dll" becomes "c:\windows\syswow64\a.dll". The system folder is
        /// checked first, and Replace swaps every occurrence. A path under neither folder returns
        /// "", not the input.
        /// </summary>
        public static string ConvertPathOnOS64(string path)
        {
            path = path.ToLower();
            string tmpPath = "";
            string tmpSystem32Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System).ToLower();
            string tmpProgramFilesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles).ToLower();

            if (path.IndexOf(tmpSystem32Path) >= 0)
                tmpPath = path.Replace(SYSTEM32, SYSWOW64);
            else if (path.IndexOf(tmpProgramFilesPath) >= 0)
                tmpPath = path.Replace(PROGRAMFILES, PROGRAMFILESX86);
            return tmpPath;
        }

        /// <summary>
        /// Prints the WOW64 system directory using a 500-character buffer. It waits for a line of
        /// input before and after.
        /// </summary>
        public static void Main()
        {
            string str = Console.ReadLine();
            StringBuilder buffer = new StringBuilder(500);
            uint tmp = Wow64.GetSystemWow64DirectoryBuffer(buffer, (uint)buffer.Capacity);
            Console.WriteLine(buffer.ToString());
            Console.ReadLine();
        }
    }
}
