/*
 * Rule matching optical drives by a list of drive types and a list of device names, with comments
 * attached. Both lists take part in equality and the comments do not. The rule reports
 * RuleType.Method and renders its XML through XmlEngine.GetXml.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for _OpticalDriveDetectionElement.
	/// </summary>
	[Serializable]
	public class _OpticalDriveDetectionElement : IRule
	{
		private string[] driveType;
		private string[] deviceName;
		private string[] comment;
		public string[] DriveType 
		{ 
			get { return driveType; }
			set { driveType = value; }
		}
		public string[] DeviceName 
		{ 
			get { return deviceName; }
			set { deviceName = value; }
		}

		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}

		#region Object's Implementation
		public override bool Equals(object obj)
		{
			_OpticalDriveDetectionElement rule = obj as _OpticalDriveDetectionElement;
			bool result = false;
			if (rule != null)
				result = Misc.CompareArrays(DriveType, rule.DriveType, false) && Misc.CompareArrays(DeviceName, rule.DeviceName, false);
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

		#endregion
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
				return "_OpticalDriveDetection";
			}
		}
	}
}
