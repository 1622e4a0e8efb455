/*
 * Holds a package's severity as a SeverityType, Optional (3) until set, together with the comment
 * lines kept between Severity and SeverityOverride. Equality looks at Type alone, so the comments
 * never affect it. Critical and CRITICAL share value 1 and compare equal.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class SeverityElement : IElement
	{
		private SeverityType type = SeverityType.Optional;
		private string[] severityOverrideComment;

		public SeverityType Type { get { return type; } set { type = value; } }

		/// <summary>
		/// Comments written between the Severity and the SeverityOverride elements
		/// </summary>
		public string[] SeverityOverridecomment { get { return severityOverrideComment; } set { severityOverrideComment = value; } }

		public override bool Equals(object obj)
		{
			SeverityElement t = obj as SeverityElement;
			bool ret = false;
			if (t != null)
				ret = Type == t.Type;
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
				return "Severity";
			}
		}
	}
}
