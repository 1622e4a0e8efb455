/*
 * Holds URL text, exposed as Desc, plus a language that defaults to English. Two instances are
 * equal when both the text and the language match, and ToString returns the element's XML from
 * XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class UrlTextElement : IElement
	{
		// Values
		private string urlText;
		private Language id = Language.EN;

		public string Desc { get { return urlText; } set { urlText = value; } }
		public Language Id 
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Object's Implementation
		/// </summary>
		public override bool Equals(object obj)
		{
			UrlTextElement rule = obj as UrlTextElement;
			// object.Equals handles a null Desc on either side, so two unset texts with the same
			// language match.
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
				return "URL";
			}
		}

	}
}
