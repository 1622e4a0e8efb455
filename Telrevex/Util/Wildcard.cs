using System;
using System.Collections;

namespace Telrevex.Util
{
	/// <summary>
	/// Translates the operating system names of the compatible descriptors
	/// (PCD descriptor version 200 and 229, e.g. "XP.SP2" or "2K.*") into the
	/// operating system names reported by egather (e.g. "WXP-PRO.SP2").
	/// </summary>
	public class Wildcard
	{
		#region Constructor

		private Wildcard ()
		{}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the egather operating system names that are compatible with an
		/// operating system name of a compatible descriptor.
		/// </summary>
		/// <param name="os">The operating system name, e.g. "XP.SP1", "2K*".</param>
		/// <returns>The egather names; an empty array when the name is unknown.</returns>
		public static string[] TransToCompatibleOSs ( string os )
		{
			ArrayList osList = new ArrayList();

			if ( os == null )
				return new string[0];

			// Trimmed and upper-cased, so "xp*" is accepted. The bare "*" forms are normalized to
			// ".*" so the suffix carries the dot.
			os = os.Trim().ToUpper();

			if ( os == "2K.*" || os == "2K*" )
				os = "2K.*";
			else if ( os == "XP.*" || os == "XP*" )
				os = "XP.*";

			// The suffix is everything after the two-letter name: "2K.SP3" gives W2K-ADVSRV.SP3,
			// W2K-SRV.SP3 and W2K-PRO.SP3, and "2K" gives the bare names. 2K accepts SP1 to SP4,
			// XP accepts SP1 and SP2; anything else gives an empty array.
			if ( os == "2K" || os == "2K.*" || ( os.StartsWith( "2K.SP" ) && os.Length == 6 && os[5] >= '1' && os[5] <= '4' ) )
			{
				string suffix = os.Substring( 2 );
				osList.Add( "W2K-ADVSRV" + suffix );
				osList.Add( "W2K-SRV" + suffix );
				osList.Add( "W2K-PRO" + suffix );
			}
			else if ( os == "XP" || os == "XP.*" || os == "XP.SP1" || os == "XP.SP2" )
			{
				string suffix = os.Substring( 2 );
				osList.Add( "WXP-HOME" + suffix );
				osList.Add( "WXP-PRO" + suffix );
			}

			return (string[]) osList.ToArray( typeof( string ) );
		}

		#endregion
	}
}
