/*
 * Reads an XML descriptor file and collects the name attribute of each _Coreq element found
 * anywhere in it. Loading happens in the constructor, so CoreqNames is ready once construction
 * completes.
 */
using System;
using System.Xml.XPath;
using System.IO;
using Rendavan.Util.Log;

namespace Rendavan.Gur
{
	public class CoreqLoader
	{
		private XPathDocument doc;
		private string file = null;
		private string[] coreqNames = null;

		private static RendavanLogger logger = RendavanLogger.Instance;

		public CoreqLoader(string decriptorPath)
		{
			file = decriptorPath;
			LoadDescriptorCoreqs();
		}
		
		public string[] CoreqNames
		{
			// Null when the descriptor file was not found. Empty when the file has no _Coreq
			// elements.
			get{ return this.coreqNames; }
		}

		private void LoadDescriptorCoreqs()
		{
			FileInfo f = new FileInfo(file);
			if(f.Exists)
			{
				doc = new XPathDocument(file);
				XPathNavigator[] descriptionNodes = GetMultipleValues("//_Coreq");
				//set up device descriptor's coreq properties
				this.coreqNames = new string[descriptionNodes.Length];
				for(int i = 0; i<descriptionNodes.Length; i++)
				{
					coreqNames[i] = descriptionNodes[i].GetAttribute("name",descriptionNodes[i].NamespaceURI);
				}
			}
			else
				logger.Severe("can not find descriptor!");
		}

		private XPathNavigator[] GetMultipleValues(string xPath)
		{
			XPathNavigator nav = doc.CreateNavigator();
			XPathExpression exp = nav.Compile(xPath);
			XPathNodeIterator iter = nav.Select(exp);
			XPathNavigator[] values = new XPathNavigator[iter.Count];
			// CurrentPosition is 0 before the first MoveNext and 1-based after it, so the loop
			// ends once the last node has been read.
			while(iter.CurrentPosition < iter.Count)
			{
				iter.MoveNext();
				int position = iter.CurrentPosition;
				// The node is cloned because the iterator reuses its Current navigator as it
				// advances.
				XPathNavigator TempCurrent = iter.Current.Clone();
				// Decrementing turns the 1-based position into an array index.
				values[--position] = TempCurrent;
			}
			return values;
		}

		public static void Main(string[] args)
		{
			string f = @"D:\coreq\pBE4B_Package A\pBE4B_Package A.xml";
			CoreqLoader loader = new CoreqLoader(f);
			string[] coreqs = loader.CoreqNames;
		}
	}
}
