using System;
using System.Reflection;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Text of an enum value that has several names. ToString() returns any of
	/// the names of such a value; the descriptors and the command line use the
	/// name declared first.
	/// </summary>
	internal class EnumText
	{
		public static string Name(Enum value)
		{
			// Returns the first public static field whose value equals the given one. This relies
			// on GetFields listing fields in declaration order.
			foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (object.Equals(field.GetValue(null), value))
					return field.Name;
			}
			// Reached for values no field names, such as an undefined number.
			return value.ToString();
		}
	}
}
