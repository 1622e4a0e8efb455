/*
 * Holds the package summary as a default language, EN unless set, and an array of TextElement
 * descriptions that starts null. Equals requires the same default and passes both arrays to
 * Misc.CompareArrays with false as its third argument. ToString delegates to XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class SummaryElement : IElement
	{
		private Language def = Language.EN;
		private TextElement[] descs;

		public Language Default { get { return def; } set { def = value; } }
		public TextElement[] Descs { get { return descs; } set { descs = value; } }

		public override bool Equals(object obj)
		{
			SummaryElement t = obj as SummaryElement;
			bool ret = false;
			if (t != null)
				ret = Default == t.Default && Misc.CompareArrays(Descs, t.Descs, false);
			return ret;
		}
		public override string ToString()
		{
			return XmlEngine.GetXml(this);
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
				return "Summary";
			}
		}
	}
}
