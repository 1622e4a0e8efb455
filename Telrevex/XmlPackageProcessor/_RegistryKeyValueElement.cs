/*
 * Rule on a registry key and value name with a key type, plus at most one of three alternatives: a
 * value, a level or a version. The setters keep those three mutually exclusive, and equality
 * compares every field except the comments.
 */
using System;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class _RegistryKeyValueElement : IRule
	{

		private string key;
		private string keyName;
		private string keyValue;

		private KeyType type;

		private string level;
		

		private string version;

		private string[] comment;

		public string KeyName { get { return keyName; } set { keyName = value; } }
		public string Key { get { return key; } set { key = value; } }
		public string KeyValue 
		{ 
			get { return keyValue; }
			set 
			{
				keyValue = value;
				// A non-null value clears Level and Version. Assigning null clears only KeyValue
				// and leaves the other two as they were.
				if (value != null)
				{
					level = null;
					version = null;
				}
			}
		}
		public string Level 
		{
			get { return level; }
			set
			{
				level = value;
				// Follows the same rule as KeyValue: a non-null level clears Version and KeyValue.
				if (value != null)
				{
					version = null;
					keyValue = null;
				}
			}
		}
		public string Version 
		{
			get{ return version; }
			set
			{
				version = value;
				// A non-null version clears Level and KeyValue. For example, setting Level to "2"
				// and then Version to "5" leaves only Version set.
				if (value != null)
				{
					level = null;
					keyValue = null;
				}
			}
		}
		public KeyType Type 
		{ 
			get { return type; }
			set { type = value; }
		}
		public string[] Comment 
		{ 
			get { return comment; }
			set { comment = value; }
		}
		
		public override bool Equals(object obj)
		{
			_RegistryKeyValueElement rule = obj as _RegistryKeyValueElement;
			bool result = false;
			if (rule != null)
				result = object.Equals(Key, rule.Key) && object.Equals(KeyName, rule.KeyName) && object.Equals(KeyValue, rule.KeyValue) && object.Equals(Level, rule.Level) && object.Equals(Version, rule.Version) && Type == rule.Type;
			return result;
		}
		public override string ToString()
		{
			string ret = XmlEngine.GetXml(this);
			return ret;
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
				return "_RegistryKeyValue";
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
