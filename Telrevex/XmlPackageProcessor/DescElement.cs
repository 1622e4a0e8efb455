/*
 * Holds a description string and its language, which defaults to English. Two instances are equal
 * when both the text and the language match, and ToString renders the element as XML through
 * XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class DescElement : IElement
	{
		private string desc;
		private Language id = Language.EN;
		public string Value { get { return desc; } set { desc = value; } }
		public Language Id 
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{
			DescElement rule = obj as DescElement;
			if (rule != null)
				return object.Equals(Value, rule.Value) && Id == rule.Id;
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
				return "Desc";
			}
		}

	}
}
