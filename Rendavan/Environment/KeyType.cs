/*
 * Says whether a key's value is a single string or a string array.
 */
using System;

namespace Rendavan.Environment
{
	public enum KeyType
	{
		str, strArray,
	}
}
