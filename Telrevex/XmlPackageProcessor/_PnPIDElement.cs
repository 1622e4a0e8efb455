/*
 * Rule keyed by a single PnPId string that carries two comment lists, Comment and OrComment. It
 * reports RuleType.Method and serializes itself through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for _PnPIDElement.
	/// </summary>
	[Serializable]
	public class _PnPIDElement : IRule
	{
		private string pnpId;
		private string[] comment;
		private string[] orComment;
		public string PnPId 
		{ 
			get { return pnpId; }
			set { pnpId = value; }
		}
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}
		public string[] OrComment 
		{ 
			get { return orComment; }
			set { orComment = value; }
		}
		

		public override bool Equals(object obj)
		{
			_PnPIDElement rule = obj as _PnPIDElement;
			bool result = false;
			if (rule != null)
				result = object.Equals(PnPId, rule.PnPId);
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
				return "_PnPID";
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
