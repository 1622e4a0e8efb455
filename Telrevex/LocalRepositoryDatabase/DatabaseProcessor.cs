/*
 * Reads a package database XML file and turns each matching Package element into a Descriptor.
 * getDescriptors loads the file and fills an XPath filter with the machine type, OS and OS
 * language. It evaluates the filter through a custom context that supplies telrevex:equals, then
 * passes each hit to GetDescriptor, which maps child elements onto fields. The static DataEvent
 * reports progress as the matches are processed.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.IO;

using Telrevex.Helpcenter.Quest;
using Telrevex.Util;

namespace Telrevex.LocalRepositoryDatabase
{
	public class DatabaseProcessor
	{
		const string DATABASE = "Database";

		const string PACKAGE = "Package";
		const string SYSTEM_COMPATIBILITY = "SystemCompatibility";
		const string VERSION = "Version";
		const string RELEASE_DATE = "ReleaseDate";
		const string SIZE = "Size";
		const string LOCAL_PATH = "LocalPath";
		const string TRANSFER_MODE = "TransferMode";
		const string SAVE_MODE = "Mode";
		const string SYSTEM = "System";
		const string FILE_NAME = "FileName";
		const string DISPLAY_LICENSE = "DisplayLicense";

		const string DESCRIPTION = "description";
		const string NAME = "name";
		const string MTM = "mtm";
		const string OS = "os";
		const string OSLANG ="oslang";

		const string EQUALS="=";
		const string AND ="and";

		/// <summary>
		/// Selects active packages that have a System entry whose mtm passes telrevex:equals and
		/// that have System entries with the given os and oslang. These are separate path tests, so
		/// they need not hold on the same System element. The three placeholders are filled by
		/// string.Format.
		/// </summary>
		const string queryCandidatePackages = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}' and SystemCompatibility/System/@oslang='{2}']";
		const string queryTestPackages = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}' and SystemCompatibility/System/@oslang='{2}']";

		internal static Descriptor[] getDescriptors(string xmlPath,string mtm, string os, string oslang, string agent)
		{
			StreamReader stream = null;
			XPathDocument doc = null;
			XPathNavigator navigator = null;
			ArrayList arr = new ArrayList(10);
			
			// The reader detects encoding from a byte order mark. XPathDocument reads the whole
			// file into memory, so the stream can be closed before querying.
			stream = new StreamReader(xmlPath,true);
			doc = new XPathDocument(stream);
			stream.Close();
			navigator = doc.CreateNavigator();

			DatabaseCustomContext ctx = new DatabaseCustomContext((NameTable)navigator.NameTable);
			ctx.AddNamespace("telrevex","http://telrevex.local/");

			string queryCompatibility;
			// The Test query is used when the environment's content mode compares equal to "Test";
			// any other mode selects active packages.
			if(StringUtilities.Compare("Test",EnvironmentUtilities.ContentMode,true))
				queryCompatibility = string.Format(queryTestPackages,mtm,os,oslang);
			else
				queryCompatibility = string.Format(queryCandidatePackages,mtm,os,oslang);

			XPathExpression compileExpression = navigator.Compile(queryCompatibility);
			compileExpression.SetContext(ctx);
			XPathNodeIterator nodeIterator = navigator.Select(compileExpression);

			while(nodeIterator.MoveNext())
			{
				// Reports Count as the total and the one-based CurrentPosition, so the last match
				// reports current equal to total.
				OnDataEvent(nodeIterator.Count,nodeIterator.CurrentPosition);
				// A clone is passed because GetDescriptor moves Current onto child elements, which
				// would otherwise disturb this loop's position.
				arr.Add(DatabaseProcessor.GetDescriptor(nodeIterator.Clone()));
			}
			return arr.ToArray(typeof(Descriptor)) as Descriptor[];
		}
		private static Descriptor GetDescriptor(XPathNodeIterator iterator)
		{
			Descriptor descriptor = new Descriptor();

			if(iterator.Current.HasAttributes)
				descriptor.FileDescription =  iterator.Current.GetAttribute(DESCRIPTION,"");

			if(iterator.Current.MoveToFirstChild())
			{
				do
				{
					#region Fill
					// Child elements are matched by local name, and unlisted ones such as Status
					// or SystemCompatibility are skipped. TransferMode and Mode both fill Mode, so
					// whichever appears later in the document wins.
					switch(iterator.Current.LocalName)
					{
						case VERSION:
							descriptor.Version =  iterator.Current.Value;
							break;
						case RELEASE_DATE:
							descriptor.ReleaseDate =  iterator.Current.Value;
							break;
						case SIZE:
						{
							// An empty Size element gives 0; other text is parsed as a long and
							// then narrowed to int.
							if(iterator.Current.Value != "")
								descriptor.Size =  (int)long.Parse(iterator.Current.Value);
							else
								descriptor.Size = 0;
							break;
						}
						case LOCAL_PATH:
							descriptor.Url =  iterator.Current.Value;
							break;
						case TRANSFER_MODE:
							descriptor.Mode =  iterator.Current.Value;
							break;
						case SAVE_MODE:
							descriptor.Mode =  iterator.Current.Value;
							break;
						case FILE_NAME:
							descriptor.FileName =  iterator.Current.Value;
							break;
						case DISPLAY_LICENSE:
							descriptor.DisplayLicense =  iterator.Current.Value;
							break;
						default:
							break;
					}
					#endregion
				}while(iterator.Current.MoveToNext());
			}
            
            return descriptor;
		}

		public static event DatabaseEvent DataEvent;
		private static void OnDataEvent(int total, int current)
		{
			if(DataEvent != null)
				DataEvent(total,current);
		}
	}
}
