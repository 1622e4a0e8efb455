/*
 * Registry value kinds with fixed numeric codes; UNKNOWN uses 1000, well apart from the others.
 */
namespace Rendavan.Gur
{
	public enum RegType
	{
		STRING = 1,
		BYTEARRAY = 3,
		INT32 = 4,
		STRINGARRAY = 7,
		UNKNOWN = 1000,
	}
}
