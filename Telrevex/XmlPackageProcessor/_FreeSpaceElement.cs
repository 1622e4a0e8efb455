using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for _FreeSpaceElement.
	/// </summary>
	[Serializable]
	public class _FreeSpaceElement : IRule
	{
		/// <summary>
		/// Kept as text; no numeric parsing happens here.
		/// </summary>
		private string diskSpace;
		private string[] comment;

#region New V2.5.0 for bcm68500: MultiOp Detect
		/// <summary>
		/// With no explicit operator, the rule compares with GT. The value is stored as given and
		/// not checked against the listed operators.
		/// </summary>
		private string operatorFS = "GT";
		/// <summary>
		/// To support multiOp
		/// <para> Sample Data: EQ, LT, GT, LE, GE, NE. </para>
		/// <para>Default Op is GT </para>
		/// </summary>
		public string OperatorFS { get { return operatorFS; } set { operatorFS = value; } }
#endregion
		
		public string DiskSpace 
		{ 
			get { return diskSpace; }
			set { diskSpace = value; }
		}
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}

		/// <summary>
		/// Only disk space and operator decide equality. Comment is ignored, so rules that differ
		/// only in comments compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			_FreeSpaceElement rule = obj as _FreeSpaceElement;
			bool result = false;
			if (rule != null)
				result = object.Equals(DiskSpace, rule.DiskSpace) && object.Equals(OperatorFS, rule.OperatorFS);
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
				return "_FreeSpace";
			}
		}

	
}
}
