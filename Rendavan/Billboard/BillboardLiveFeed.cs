/*
 * Downloads an XML live feed that describes remote billboard images and click-through links, then
 * answers lookups for each billboard step by XPath. GetLiveFeed must run first. It fetches the
 * feed into the local session file and loads it into the shared XmlDocument, which GetRemoteImage
 * and GetUrlCmd then read through GetNodeText. Each lookup picks the child whose id matches the OS
 * language. If there is none, it uses the language named by the container's default attribute.
 * Link lookups also accept only absolute http or https addresses.
 */
using System;
using System.IO;
using System.Xml;
using Rendavan.Util.Log;
namespace Rendavan.Billboard
{
	public class BillboardLiveFeed
	{
		private const string RootTag = @"Settings";
		private const string RegistrationTag = @"Settings/Registration";
		private const string ImagesTag = @"/Images";
		private const string ImageTag = @"Image";
		private const string SearchingBillboardTypeTag = @"Settings/Billboards/Billboard[@type=""SEARCHING""]";
		private const string DownloadingBillboardTypeTag = @"Settings/Billboards/Billboard[@type=""DOWNLOADING""]";
		private const string UrlTag = @"/URL";
		private const string LinkTag = @"Link";
		/// <summary>
		/// The download target and the file ParseLiveFeed reads; Main replaces it so it can read an
		/// existing copy.
		/// </summary>
		private string localLiveFeed = Rendavan.Environment.EnvironmentManager.InstallDirectory + @"session\billboard\livefeed.xml";
		/// <summary>
		/// Starts as an empty document, so lookups return null until a feed is loaded. GetLiveFeed
		/// sets it to null after any failure, and GetNodeText treats that as no data too.
		/// </summary>
		private XmlDocument doc = new XmlDocument();
		public BillboardLiveFeed()
		{
			
		}
		private string GetOSLang()
		{
			return Rendavan.Nls.NlsResources.Instance.OsLanguage;
		}
		private void ParseLiveFeed()
		{
			doc.Load(localLiveFeed);
		}
		
		private string GetInnerWithLang(XmlNode imagesNode, string lang, string subTag)
		{
			XmlNode selectedNode = imagesNode.SelectSingleNode(subTag + @"[@id=""" + lang + @"""]");
			if (selectedNode != null)
				return selectedNode.InnerText.Trim();
			return null;
		}
		private string GetNodeText(string typeTag, string subTag)
		{
			if (doc != null)
			{
				XmlNode imagesNode = doc.SelectSingleNode(typeTag); 
				if (imagesNode != null)
				{
					string text = GetInnerWithLang(imagesNode, GetOSLang(), subTag);
					// There is no entry for the OS language, so retry with the language that the
					// container's default attribute names.
					if (text == null)
					{
						string defaultLang =imagesNode.Attributes["default"].InnerText;
						return GetInnerWithLang(imagesNode, defaultLang , subTag);
					}
					return text;
				}
			}
			return null;
		}
		public void GetLiveFeed()
		{
			try
			{
                bool bdown = false;
                // Reads the current user's regional language code. The feed is downloaded only
                // when that code is ENU in any letter case; otherwise bdown stays false and the
                // document is left as it was.
                string OSLang = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Control Panel").OpenSubKey("International").GetValue("sLanguage") as string;
                if (OSLang != null && OSLang.ToUpper() == @"ENU")
                {                
				Rendavan.FileDownloader.GeneralDownloader.Download(
					Rendavan.Environment.EnvironmentManager.Instance.LiveFeed,localLiveFeed, out bdown);
                }
				if (bdown)
				{
					RendavanLogger.Instance.Severe("Debug Log: download livefeed successfully:" + File.Exists(localLiveFeed));
					ParseLiveFeed();
				}
			}
			catch (Exception ex)
			{
			    // Null marks the feed as unusable, so GetNodeText returns null for every step.
			    doc = null;
				RendavanLogger.Instance.Severe("error in parse billboard live feed: \n"+ex.Message);
			}
		}

		/// <summary>
		/// Maps a step to its Images container; DEFAULT has no case and returns null.
		/// </summary>
		public string GetRemoteImage(BillBoardStep step)
		{
			switch (step)
			{
				case BillBoardStep.REGISTERING:
					return GetNodeText(RegistrationTag + ImagesTag, ImageTag);
				case BillBoardStep.DOWNLOADING:
					return GetNodeText(DownloadingBillboardTypeTag + ImagesTag, ImageTag);
				case BillBoardStep.SEARCHING:
					return GetNodeText(SearchingBillboardTypeTag + ImagesTag, ImageTag);
			}
			return null;
		}

		/// <summary>
		/// Only SEARCHING and DOWNLOADING have links; REGISTERING and DEFAULT return null.
		/// </summary>
		public string GetUrlCmd(BillBoardStep step)
		{
			switch (step)
			{
				case BillBoardStep.DOWNLOADING:
					return AsWebLink(GetNodeText(DownloadingBillboardTypeTag + UrlTag, LinkTag));
				case BillBoardStep.SEARCHING:
					return AsWebLink(GetNodeText(SearchingBillboardTypeTag + UrlTag, LinkTag));
			}
			return null;
		}

		/// <summary>
		/// Returns the link unchanged only when it parses as an absolute http or https URI. A
		/// relative path or an ftp address returns null.
		/// </summary>
		private static string AsWebLink(string link)
		{
			Uri uri;
			if (link != null && Uri.TryCreate(link, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				return link;
			return null;
		}


		/// <summary>
		/// Console check that parses an existing feed file and prints each lookup; a null result
		/// prints as an empty line.
		/// </summary>
		public static void Main(string[] args)
		{

			BillboardLiveFeed liveFeed = new BillboardLiveFeed();
			liveFeed.localLiveFeed = @"d:\billboard\livefeed.xml";
			liveFeed.ParseLiveFeed();

			Console.WriteLine(liveFeed.GetRemoteImage(BillBoardStep.REGISTERING));
			Console.WriteLine(liveFeed.GetRemoteImage(BillBoardStep.SEARCHING));
			Console.WriteLine(liveFeed.GetRemoteImage(BillBoardStep.DOWNLOADING));
			Console.WriteLine(liveFeed.GetUrlCmd(BillBoardStep.REGISTERING));
			Console.WriteLine(liveFeed.GetUrlCmd(BillBoardStep.SEARCHING));
			Console.WriteLine(liveFeed.GetUrlCmd(BillBoardStep.DOWNLOADING));

			return;
		}
	}

}
