/*
 * Static helpers used by the element classes: array equality with null and length checks, copying
 * elements between arrays, and deep cloning through binary serialization.
 */
namespace Telrevex.XmlPackageProcessor.Util
{
	using System;

	internal class Misc
	{
		private static bool compareArrays(Object[] a1, Object[] a2)
		{
			// Assumes the two arrays have the same length, which CompareArrays checks before
			// calling. Elements are compared with object.Equals, so nulls in matching slots count
			// as equal.
			for (int i = 0; i < a1.Length; i ++)
			{
				if (object.Equals(a1[i], a2[i]) == false)
					return false;
			}
			return true;
		}

		private static bool compareArraysWithoutOrder(Object[] a1, Object[] a2)
		{
			System.Collections.Hashtable h = new System.Collections.Hashtable();
			foreach (object k in a1)
			{
				// Hashtable.Add throws on a duplicate or null entry in a1. The loop that follows
				// only checks that each item of a2 appears somewhere in a1.
				h.Add(k, k);
			}
			foreach(object k in a2)
			{
				if (h.ContainsKey(k) == false)
					return false;
			}
			return true;
		}
		public static bool CompareArrays(Object[] a1, Object[] a2, bool inOrder)
		{

			bool ret = false;
			if (a1 != null && a2 != null && a1.Length == a2.Length)
				ret = inOrder? compareArraysWithoutOrder(a1,a2) : compareArrays(a1, a2);
			else if (a1 == null && a2 == null)
				ret = true;
			return ret;
		}

		public static void CopyArray(Object [] o, Object [] d)
		{
			// Copies up to the shorter of the two lengths, and leaves any extra slots in d
			// untouched.
			for (int i = 0; i < d.Length && i < o.Length; i++)
				d[i] = o[i];
		}


		public static Object Clone(Object obj)
		{
			if (obj != null)
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		
				// Every type in the object graph must be marked [Serializable], or Serialize
				// throws.
				formatter.Serialize(ms, obj);
				
				// GetBuffer may include unused trailing bytes. Deserialize reads a single object,
				// so those bytes are ignored.
				System.IO.MemoryStream msO = new System.IO.MemoryStream(ms.GetBuffer());
				return formatter.Deserialize(msO);
			}
			return null;
		}


	}
}
