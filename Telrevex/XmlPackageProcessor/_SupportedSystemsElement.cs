/*
 * Rule holding a list of system names with comments. Equality compares only the system list, and
 * ToString returns the rule's XML through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	
	/// <summary>
	/// Summary description for _SupportedSystemsElement.
	/// </summary>
	[Serializable]
	public class _SupportedSystemsElement : IRule
	{
		/// <summary>
		/// a list of systems
		/// </summary>
		private string[] system;
		private string[] comment;
		
		/// <summary>
		/// Inside this class the simple name System refers to this property rather than the System
		/// namespace.
		/// </summary>
		public string[] System 
		{ 
			get { return system; }
			set { system = value; }
		}

		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}
		
		public override bool Equals(object obj)
		{
			_SupportedSystemsElement rule = obj as _SupportedSystemsElement;
			bool result = false;
			if (rule != null)
				result = Misc.CompareArrays(this.System, rule.System, false);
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
				return "_SupportedSystems";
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
