/*
 * Rule listing Language values together with comments. Equality looks only at the language list,
 * and ToString gives the rule's XML.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class _OSLangElement : IRule
	{
		private Language[] langs;
		private string[] comment;
		public Language[] Langs 
		{ 
			get { return langs; }
			set { langs = value; }
		}
		
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}
		
		public override bool Equals(object obj)
		{
			_OSLangElement rule = obj as _OSLangElement;
			bool result = false;
			// Unlike Misc.CompareArrays, a null list on either side makes the rules unequal, even
			// when both are null. The lists must also match in length.
			if (rule != null && Langs != null && rule.Langs != null && Langs.Length == rule.Langs.Length)
			{
				result = true;
				// Compares slot by slot in order and stops at the first language that differs, so
				// the same languages in another order are unequal.
				for (int i = 0; i < Langs.Length && result != false ;i++)
					result = Langs[i] == rule.Langs[i];
			}
			return result;
		}
		public override string ToString()
		{
			string result = XmlEngine.GetXml(this);
			return result;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		// ISential's implementation
		public string ElementName 
		{
			get
			{
				return "_OSLang";
			}
		}

		// IRules' implemetation
		public RuleType RuleType
		{
			get
			{
				return RuleType.Method;
			}
		}
	}
}
