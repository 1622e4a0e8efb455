/*
 * Describes an INF-based command: the INF file, the MFG value, a list of device descriptions, and
 * a language that defaults to English. Two instances are equal only when all four match, and
 * ToString serializes the element through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class INFCmdElement : IElement
	{
		private string infFile;
		private string mfg;
		private string[] deviceDesc;

		private Language id = Language.EN;
		public string INFfile 
		{ 
			get { return infFile; }
			set { infFile = value; }
		}
		public string MFG 
		{ 
			get { return mfg; }
			set { mfg = value; }
		}
		public string[] DeviceDesc 
		{ 
			get { return deviceDesc; }
			set { deviceDesc = value; }
		}
		public Language Id 
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{
			INFCmdElement rule = obj as INFCmdElement;
			bool result = false;
			if (rule != null)
				result = Id == rule.Id && object.Equals(INFfile, rule.INFfile) && object.Equals(MFG, rule.MFG) && Misc.CompareArrays(DeviceDesc, rule.DeviceDesc, false);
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
				return "INFCmd";
			}
		}

	}
}
