using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for _MemDetectElement.
	/// </summary>
	[Serializable]
	public class _MemDetectElement : IRule
	{
		private string memory;
		private string[] comment;

#region New V2.5.0 for bcm68500: MultiOp Detect
		/// <summary>
		/// With no explicit operator, the rule compares with GT. The value is stored as given and
		/// not checked against the listed operators.
		/// </summary>
		private string operatorMD = "GT";
		/// <summary>
		/// To support multiOp
		/// <para> Sample Data: EQ, LT, GT, LE, GE, NE. </para>
		/// <para>Default Op is GT </para>
		/// </summary>
		public string OperatorMD { get { return operatorMD; } set { operatorMD = value; } }
#endregion
		
		public string Memory 
		{ 
			get { return memory; }
			set { memory = value; }
		}
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}

		
		/// <summary>
		/// Only memory and operator decide equality. Comment is ignored, so rules that differ only
		/// in comments compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			_MemDetectElement rule = obj as _MemDetectElement;
			bool result = false;
			if (rule != null)
				result = object.Equals(Memory, rule.Memory) && object.Equals(OperatorMD, rule.OperatorMD);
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

		// IRule's Implementation
		public RuleType RuleType
		{
			get
			{
				return RuleType.Method; 
			}
		}

		// ISential's implementation
		public string ElementName 
		{
			get
			{
				return "_MemDetect";
			}
		}
	}
}
