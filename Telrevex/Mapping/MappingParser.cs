/*
 * Parses a mapping XML file once at construction into two lookup tables. OS elements are keyed by
 * an OSeGatherer wrapping their OSTVIA text, and Language elements are keyed by TLA, with the
 * first occurrence of a key kept. OSs and Languages wrap these tables and throw
 * NullReferenceException for an absent key; LanguageLoader uppercases codes before lookup and
 * catches that exception to fall back.
 */
using System.Collections;
using System.Xml;
using System.Xml.XPath;


namespace Telrevex.Mapping
{	
	/// <summary>
	/// Class to parse the infor contained in the MappingInterface.xml file.
	/// </summary>
	public class MappingParser
	{
		private string file;
		private OSs oss;
		private Languages languages;

		/// <summary>
		/// Parsing happens here, so file-read and XML errors from Load surface from the
		/// constructor.
		/// </summary>
		public MappingParser(string file)
		{
			if(file == null)
			{
				throw new System.NullReferenceException("The mapping interface path file is null");
			}
			this.file = file;
			parse();
		}			
		
		public OSs OSs
		{
			get{return oss;}
		}

		public Languages Languages
		{
			get{return languages;}
		}
		
		private void parse()
		{
			XmlTextReader reader = new XmlTextReader(file);
			XmlDataDocument doc = new XmlDataDocument();
			// With no resolver, Load does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			doc.Load(file);

			// GetElementsByTagName matches at any depth and returns an empty list when nothing
			// matches, so each table is always built, possibly empty.
			loadOSs(doc.GetElementsByTagName("OS"));
			loadLanguages(doc.GetElementsByTagName("Language"));
		}
		
		private void loadOSs(XmlNodeList list)
		{
			if(list != null)
			{
				Hashtable ht = new Hashtable();
				foreach(XmlNode node in list)
				{
					OS os = new OS();
					XPathNavigator nav = node.CreateNavigator();
					string osTvtia = getChildValue(nav, "OSTVIA");
					OSeGatherer key = new OSeGatherer(osTvtia);
					os.OSeGatherer = key;
					os.OSPCDPackSpec = getChildValue(nav, "OSPCDPackSpec");
					os.OSQuest = getChildValue(nav, "OSQuest");

					if(!ht.ContainsKey(key))
					{
						ht.Add(os.OSeGatherer, os);
					}
				}
				oss = new OSs(ht);
			}
		}

		private void loadLanguages(XmlNodeList list)
		{
			if(list != null)
			{
				Hashtable ht = new Hashtable();
				foreach(XmlNode node in list)
				{
					Language language = new Language();
					XPathNavigator nav = node.CreateNavigator();
					language.TLA = getChildValue(nav, "TLA");
					language.StrippedTLa = getChildValue(nav, "StrippedTLA");
					language.ModTLA = getChildValue(nav, "ModTLA");
					language.Quest = getChildValue(nav, "QuestLang");
					language.NLS = getChildValue(nav, "NLS");
					language.LPS = getChildValue(nav, "LPS");

					// A Language element without a TLA child gives a null key, which Hashtable
					// rejects with ArgumentNullException, ending the parse.
					if(!ht.ContainsKey(language.TLA))
					{
						ht.Add(language.TLA, language);
					}
				}
				languages = new Languages(ht);
			}
		}

		private XPathNavigator getChild(XPathNavigator nav, string tag)
		{
			XPathNavigator result = null;
			if(nav != null && tag != null)
			{
				// The empty namespace URI means child elements in a default namespace are not
				// matched.
				XPathNodeIterator it =nav.SelectChildren(tag, "");				
				if(it.MoveNext())
				{
					result = it.Current;
				}
			}
			return result;
		}

		private string getChildValue(XPathNavigator nav, string tag)
		{
			XPathNavigator child = getChild(nav, tag); 
			string result = null;
			if(child != null)
			{
				result = child.Value;
			}
			return result;					
		}
	}

	public class OSs
	{
		private IDictionary table;
		public OSs(IDictionary table)
		{
			this.table = table; 
		}
	
		public OS this[OSeGatherer k]
		{
			get
			{
				if(table.Contains(k))
				{
					return (OS) table[k];
				}
				else
				{
					throw new System.NullReferenceException("There is not entry for key " + k);
				}
			}
		}
	}
	public class Languages
	{
		private IDictionary table;
		public Languages(IDictionary table)
		{
			this.table = table; 
		}
	
		/// <summary>
		/// Keys compare case-sensitively, so "ENU" and "enu" are distinct.
		/// </summary>
		public Language this[string tla]
		{
			get
			{
				if(table.Contains(tla))
				{
					return (Language) table[tla];
				}
				else
				{
					throw new System.NullReferenceException("There is not entry for the key " + tla);
				}
			}
		}
	}
	

	public struct OS
	{			
		OSeGatherer oseg;
		string ospcds;
		string osq;
	
		public string OSPCDPackSpec
		{
			get{return ospcds;}
			set{ospcds = value;}
		}
		public string OSQuest
		{
			get{return osq;}
			set{osq = value;}
		}
		
		public OSeGatherer OSeGatherer
		{
			get{return oseg;}
			set{oseg = value;}
		}
	}	
	/// <summary>
	/// As a struct key it uses value equality over its string, so a new OSeGatherer with the same
	/// text finds the stored entry.
	/// </summary>
	public struct OSeGatherer
	{
		string osTvtia;
        		
		public OSeGatherer(string osTvtia)
		{				
			this.osTvtia = osTvtia;
		}
		
		public string OSTvtia
		{
			get{return osTvtia;}
			set{osTvtia = value;}
		}
	}
	public struct Language
	{
		string tla;
		string stla;
		string mtla;
		string quest;
		string nls;
		string lps;
		
		public string TLA
		{
			get{return tla;}
			set{tla = value;}
		}
		public string StrippedTLa
		{
			get{return stla;}
			set{stla = value;}
		}
		public string ModTLA
		{
			get{return mtla;}
			set{mtla = value;}
		}
		public string Quest
		{
			get{return quest;}
			set{quest = value;}
		}
		public string NLS
		{
			get{return nls;}
			set{nls = value;}
		}
		public string LPS
		{
			get{return lps;}
			set{lps = value;}
		}
	}
}
