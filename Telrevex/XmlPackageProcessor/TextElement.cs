/*
 * Holds a text string, exposed as Desc, together with a language that defaults to English.
 * Equality needs both to match, and ToString renders the element as XML.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class TextElement : IElement
	{
		private string text;
		private Language id = Language.EN;
		public string Desc { get { return text; } set { text = value; } }
		public Language Id 
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{
			TextElement rule = obj as TextElement;
			// Any argument that is not a TextElement, including null, gives false. Two null texts
			// with the same language are equal.
			if (rule != null)
				return object.Equals(Desc, rule.Desc) && Id == rule.Id;
			else
				return false;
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
				return "TEXT";
			}
		}

	}
}
