/*
 * Maps a drive letter such as z: to the network path it is connected to, using WNetGetConnection
 * from mpr.dll. Any result other than success or ERROR_MORE_DATA gives an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Telrevex.Util
{
    /// <summary>
    /// Summary description for UNCUtilities.
    /// </summary>
    public class UNCUtilities
    {

        #region Constructor

        public UNCUtilities()
        {}

        #endregion

        #region External methods

        [DllImport("mpr.dll")]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int WNetGetUniversalName(
            string lpLocalPath,
            [MarshalAs(UnmanagedType.U4)] int dwInfoLevel,
            IntPtr lpBuffer,
            [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize);

        /// <summary>
        /// The third argument carries the buffer size in characters, and on ERROR_MORE_DATA the API
        /// writes the needed size back into it.
        /// </summary>
        [DllImport ( "mpr.dll", CharSet = CharSet.Auto)]
		[return : MarshalAs(UnmanagedType.U4)]
		static extern int WNetGetConnection (
			[MarshalAs ( UnmanagedType.LPTStr )]string localName,
			[MarshalAs ( UnmanagedType.LPTStr )]System.Text.StringBuilder remoteName,
			ref int dwInfoLevel );

        #endregion

        #region Static methods

		public static string GetVolumeUNC ( string volumeLetter )
		{
			int BUFFER_LENGTH = 260;
			System.Text.StringBuilder sb = new System.Text.StringBuilder ( BUFFER_LENGTH );
			// A result of 0 means sb holds the remote name. ERROR_MORE_DATA leads to one more
			// call, and the builder's text is returned after it.
			int result = WNetGetConnection ( volumeLetter, sb, ref BUFFER_LENGTH );
			
			if ( result == 0 )
				return sb.ToString ();
			else if ( result == ERROR_MORE_DATA )
			{
				BUFFER_LENGTH = result;
				result = WNetGetConnection ( volumeLetter, sb, ref BUFFER_LENGTH );
				return sb.ToString ();
			}
			else if ( result != NOERROR )
				return "";
			
			return "";
		}
        #endregion
		
		
        #region Others

        const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        const int REMOTE_NAME_INFO_LEVEL = 0x00000002;
		
        /// <summary>
        /// Win32 error code returned when the supplied buffer is too small.
        /// </summary>
        const int ERROR_MORE_DATA = 234;
        const int NOERROR = 0;
        #endregion

        #region Main Method

        /// <summary>
        /// Runs the same lookup for drive z:, prints a message on a nonzero result, and reports
        /// whether z:\shared exists.
        /// </summary>
        public static void Main()
        {
			int BUFFER_LENGTH = 260;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(BUFFER_LENGTH);
			int result = WNetGetConnection("z:", sb, ref BUFFER_LENGTH );

			if ( result == ERROR_MORE_DATA )
			{
				BUFFER_LENGTH = result;
				result = WNetGetConnection("z:", sb, ref BUFFER_LENGTH );
			}

			if ( result != NOERROR )
				Console.WriteLine ( "Some error happened!!" );

			if ( Directory.Exists ( "z:\\shared" ) )
				Console.WriteLine ( "Exists!!" );
			
			
        }

        #endregion
    }
}
