/*
 * Serves as a static, process-wide lookup for the GUI. Localized strings come from an NlsResources
 * object that must be assigned through Nls before any string property is read. Images and icons
 * come from the "Images" resource set embedded in the executing assembly. The Skin value switches
 * several images, the product name and two colors between an EVRITRA variant and a default. The
 * default billboard alone may come from disk, and reading it also sets IsBillBoardClickable.
 */
using System;
using Rendavan.Nls;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Telrevex.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.Util
{
	public class ResourceManager    
	{
		/// <summary>
		/// Null until Nls is set; every string getter dereferences it, so reading one earlier
		/// throws NullReferenceException.
		/// </summary>
		private static NlsResources nls;
		/// <summary>
		/// Starts as THINK; only EVRITRA changes any result, so THINK and OTHER yield the same
		/// strings, images and colors.
		/// </summary>
		private static ResourceManager.DualSkins dualskins = ResourceManager.DualSkins.THINK;
		/// <summary>
		/// Each image getter looks its key up here on every read rather than keeping the result in
		/// a field.
		/// </summary>
		private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Images", Assembly.GetExecutingAssembly());
		private static IWin32Window mainframe;

		/// <summary>
		/// Written only by DetermineDefaultBillboard, so it describes the last DefaultBillboard
		/// read and stays false until the first one.
		/// </summary>
		private static bool isBillBoardClickable;
		public static bool IsBillBoardClickable { get { return isBillBoardClickable; } }

		#region "Setting Property Members"

		public static NlsResources Nls { set { nls = value; } }

		public static ResourceManager.DualSkins Skin { set { dualskins = value; } }

		public static IWin32Window MainFrame
		{
			get { return mainframe; }
			set { mainframe = value; }
		}

		#endregion
		#region "Nls Strings"
	
		public static string WelcomeText { get { return nls.WelcomeText; } }

		public static string WelcomeTextNoScheduler { get { return nls.WelcomeTextNoScheduler; } }

		public static string LicenseNotice { get {return nls.License;} }
	
		public static string HelpOnline { get { return nls.Help; } }

		public static string ProductName
		{
			get
			{
				// The EVRITRA skin shows the SYSTEM_UPDATE_TEXT entry as the product name, while
				// other skins use PRODUCT_NAME_TEXT; both come from the untranslated table.
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return nls.NoTranslatedStrings.GetString("SYSTEM_UPDATE_TEXT");
				else return nls.NoTranslatedStrings.GetString("PRODUCT_NAME_TEXT");
			}
		}

		public static string ActiveUpdateName { get { return nls.NoTranslatedStrings.GetString("ACTIVE_UPDATE_TEXT"); } }
	
		#endregion
		#region "Status Images"

		public static Image ProcessingStatus { get { return (Image) rm.GetObject("PROCESSINGSTATUS"); } }

		public static Image DoneStatus { get { return (Image) rm.GetObject("DONESTATUS"); } }

		public static Image FailedStatus { get { return (Image) rm.GetObject("FAILEDSTATUS"); } }

		public static Image CancelingStatus { get { return (Image) rm.GetObject("CANCELINGSTATUS"); } }

		public static Image ClosingStatus { get { return (Image) rm.GetObject("CLOSINGSTATUS"); } }
		
		#endregion
		#region "Skin Images"

		public static Image About 
		{
			get 
			{
				// The EVRITRA skin uses the same resource key with an L prefix, e.g. ABOUT becomes
				// LABOUT; Splash, Background, Icon and Masthead follow the same pattern.
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return (Image) rm.GetObject("LABOUT");
				else return (Image) rm.GetObject("ABOUT");
			}
		}

		public static Image Splash 
		{
			get 
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return (Image) rm.GetObject("LSPLASH");
				else return (Image) rm.GetObject("SPLASH");
			}
		}
		
		public static Image Background 
		{
			get
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return (Image) rm.GetObject("LBACKGROUND");
				else return (Image) rm.GetObject("BACKGROUND");
			}
		}

		public static Icon Icon
		{
			get
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return (Icon) rm.GetObject("LICON");
				else return (Icon) rm.GetObject("ICON");
			}
		}
		
		public static Image Masthead 
		{
			get 
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return (Image) rm.GetObject("LMASTHEAD");
				else return (Image) rm.GetObject("MASTHEAD");
			}
		}

		public static Image Bullet { get { return (Image) rm.GetObject("BULLET"); } }

		public static Image Help { get { return (Image) rm.GetObject("HELP"); } }

		public static Image Expand { get { return (Image) rm.GetObject("EXPAND"); } }

		public static Image Collapse { get { return (Image) rm.GetObject("COLLAPSE"); } }

		public static Image Processing { get { return (Image) rm.GetObject("PROCESSING"); } }

		public static Image Sending { get { return (Image) rm.GetObject("SENDING"); } }

		public static Image Downloading { get { return (Image) rm.GetObject("DOWNLOADING"); } }

		public static Image Installing { get { return (Image) rm.GetObject("INSTALLING"); } }

		public static Image Minus { get { return (Image) rm.GetObject("MINUS"); } }

		public static Image Plus { get { return (Image) rm.GetObject("PLUS"); } }

		public static Image ExtraPadded { get { return (Image) rm.GetObject("EXTRAPADDED"); } }

		public static Image Extra { get { return (Image) rm.GetObject("EXTRA"); } }
		
		public static Image HorizontalBackground { get { return (Image) rm.GetObject("HORIZONTALBACKGROUND"); } }

		public static Image VerticalBackground	{ get { return (Image) rm.GetObject("VERTICALBACKGROUND"); } }
		
		public static Image DefaultExtrasImage { get { return (Image) rm.GetObject("DEFAULTEXTRASIMAGE"); } }

		/// <summary>
		/// Unlike the other images, this one is rebuilt on each read and may be loaded from disk,
		/// updating IsBillBoardClickable as a side effect.
		/// </summary>
		public static Image DefaultBillboard { get { return DetermineDefaultBillboard(); } }

		#endregion
		#region "Skin Colors"

		public static Color MastheadForeColor { get { return Color.White; } }

		public static Color MastheadBackColor
		{
			get
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return Color.FromArgb( 88, 89, 91 );
				else return Color.Black;
			}
		}

		public static Color ProgressBallsFillColor
		{
			get
			{
				if ( dualskins.Equals( ResourceManager.DualSkins.EVRITRA ) ) return Color.DarkOrange;
				else return Color.Red;
			}
		}

		public static Color ProgressBallsEmptyColor { get { return Color.White; } }

		public static Color ProgressBallsBorderColor { get { return Color.Gray; } }

		#endregion

		/// <summary>
		/// Maps a vendor string to a skin ignoring case, so "evritra" gives EVRITRA, and numeric
		/// text such as "2" gives OTHER. A null, empty or unknown name makes Enum.Parse throw,
		/// which is logged at Info level and yields THINK.
		/// </summary>
		private static ResourceManager.DualSkins ParseRegistryVendor( string vendor )
		{
			ResourceManager.DualSkins result;
			try 
			{
				result = (ResourceManager.DualSkins) Enum.Parse( typeof( ResourceManager.DualSkins ), vendor, true );
			}
			catch ( Exception e )
			{
				RendavanLogger.Instance.Info( "Error parsing DualSkins property. Will use a Think skin.", e );
				result = Util.ResourceManager.DualSkins.THINK;
			}

			return result;
		}

		/// <summary>
		/// Looks str up in the translated table and hands the wildcards on to it; GetNTString uses
		/// the untranslated table instead.
		/// </summary>
		public static string GetString( string str, params string[] wildcards ) { return nls.TranslatedStrings.GetString( str, wildcards ); }
		public static string GetNTString( string str ) { return nls.NoTranslatedStrings.GetString( str ); }

		public enum DualSkins { EVRITRA, THINK, OTHER };

		/// <summary>
		/// Attempts to
		/// 1) determine the language.
		/// 2) determine the install location.
		/// 3) load either usdefaultbillboard.gif, jpdefaultbillboard.gif, or otherdefaultbillboard.gif
		/// If the process fails, the embedded DEFBILLBOARD image from the Images resources
		/// is returned.
		/// </summary>
		private static Image DetermineDefaultBillboard()
		{
			Image result = null;
			try
			{
				// The embedded image is loaded and clickability cleared first, so any failure
				// later in the try returns this image with the flag false; if this call itself
				// throws, the result is null.
				result = (Image) rm.GetObject("DEFBILLBOARD");
				isBillBoardClickable = false;
				// If either registry read comes back null, ToUpper or Path.Combine throws and the
				// embedded image is kept.
				string language = RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER, "Control Panel\\International", "sLanguage" );
				string installLocation = RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\Evritra\\System Update", "InstallationDir");

				language = language.ToUpper();
				string basepath = Path.Combine( installLocation, "resources\\defaultbillboard" );
				string imagelocation = null;

				// Determine the language of the system, load the proper image, and
				// set a switch if image is loaded so that the image can be clickable.
				// This does not apply if we attempted to load the Images.resx embedded image.
				if ( language == "ENU" || language == "ENA" )
				{
					imagelocation = Path.Combine( basepath, "usdefaultbillboard.gif" );
					// The file is loaded only when it exists, otherwise the embedded image and a
					// false flag remain; if Image.FromFile throws, the flag is not set either.
					if ( File.Exists( imagelocation ) )
					{
						result = Image.FromFile( imagelocation );
						isBillBoardClickable = true;
					}
				}
				else if ( language == "JPN" )
				{
					imagelocation = Path.Combine( basepath, "jpdefaultbillboard.gif" );
					if ( File.Exists( imagelocation ) )
					{
						result = Image.FromFile( imagelocation );
						isBillBoardClickable = true;
					}
				}
				else
				{
					imagelocation = Path.Combine( basepath, "otherdefaultbillboard.gif" );
					if ( File.Exists( imagelocation ) )
					{
						result = Image.FromFile( imagelocation );
						isBillBoardClickable = true;
					}
				}
			}
			catch 
			{ 
			}
			return result;
		}
	}
}
