// Stand-in for SimpleJSON's JSONArray: a JSON array with the list operations the code uses.
using System;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> items = new List<JSONNode>();

		/// <summary>Out of range reads give a missing node; a write past the end appends.</summary>
		public JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONMissing(); }
			set
			{
				if (aIndex >= 0 && aIndex < items.Count) items[aIndex] = OrMissing(value);
				else Add(value);
			}
		}

		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>A null item is stored as a placeholder that compares equal to null.</summary>
		public void Add(JSONNode aItem)
		{
			items.Add(OrMissing(aItem));
		}

		public JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= items.Count) return null;
			JSONNode node = items[aIndex];
			items.RemoveAt(aIndex);
			return node;
		}

		public void Clear()
		{
			items.Clear();
		}

		public void InsertAt(int index, JSONNode aItem)
		{
			items.Insert(index, OrMissing(aItem));
		}

		public void RemoveRange(int index, int count)
		{
			items.RemoveRange(index, count);
		}

		public void Sort(Comparison<JSONNode> comparison)
		{
			items.Sort(comparison);
		}

		public override JSONArray AsArray
		{
			get { return this; }
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				items[i].Write(sb);
			}
			sb.Append(']');
		}
	}
}
