/*
 * An ordered, enumerable list of elements backed by an ArrayList, with the typed subclasses
 * RuleList and FileList. The subclasses reach it only through the protected GetItem, SetItem and
 * AddItem and expose them as typed indexers and Add. Two lists are equal when their runtime types
 * match and their items are equal pair by pair in order; FileList also compares its kind and
 * default language.
 */
using System;
using System.Collections;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Ordered list of elements of the descriptor. Setting the item at
	/// index Count appends it, so the lists can be filled by index.
	/// </summary>
	[Serializable]
	public class ElementList : IEnumerable
	{
		private ArrayList items = new ArrayList();

		public int Count
		{
			get { return items.Count; }
		}

		protected object GetItem(int index)
		{
			return items[index];
		}

		protected void SetItem(int index, object value)
		{
			// Index equal to Count appends, so list[0], list[1] and so on fill an empty list. An
			// index above Count or below zero goes to ArrayList, which throws
			// ArgumentOutOfRangeException.
			if (index == items.Count)
				items.Add(value);
			else
				items[index] = value;
		}

		protected void AddItem(object value)
		{
			items.Add(value);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
			ElementList t = obj as ElementList;
			bool ret = false;
			// The GetType check keeps a RuleList from equaling another ElementList subclass that
			// holds the same items. object.Equals counts two null items as equal.
			if (t != null && t.GetType() == GetType() && t.Count == Count)
			{
				ret = true;
				for (int i = 0; i < Count && ret; i++)
					ret = object.Equals(items[i], t.items[i]);
			}
			return ret;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}

	/// <summary>
	/// Rules enclosed by a logical enclosure.
	/// </summary>
	[Serializable]
	public class RuleList : ElementList
	{
		public RuleList()
		{
		}

		public RuleList(IRule[] rules)
		{
			// A null array leaves the list empty instead of throwing.
			if (rules != null)
				foreach (IRule rule in rules)
					AddItem(rule);
		}

		public IRule this[int index]
		{
			get { return (IRule)GetItem(index); }
			set { SetItem(index, value); }
		}

		public void Add(IRule rule)
		{
			AddItem(rule);
		}
	}

	/// <summary>
	/// Files of one kind (installers, readmes, licenses, externals, extras images).
	/// </summary>
	[Serializable]
	public class FileList : ElementList
	{
		private FileListType type;
		private Language def = Language.EN;

		public FileList(FileListType type)
		{
			this.type = type;
		}

		public FileListType Type
		{
			get { return type; }
		}

		public Language Default
		{
			get { return def; }
			set { def = value; }
		}

		public FileElement this[int index]
		{
			get { return (FileElement)GetItem(index); }
			set { SetItem(index, value); }
		}

		public override bool Equals(object obj)
		{
			FileList t = obj as FileList;
			return t != null && t.Type == Type && t.Default == Default && base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}
}
