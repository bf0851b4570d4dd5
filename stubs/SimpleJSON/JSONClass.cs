// Stand-in for SimpleJSON's JSONClass: a JSON object whose keys keep their insertion order.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONClass : JSONNode
	{
		private readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				return items.TryGetValue(aKey, out node) ? node : new JSONMissing();
			}
			set { Add(aKey, value); }
		}

		/// <summary>A copy, so the object may be changed while the keys are enumerated.</summary>
		public override IEnumerable<string> Keys
		{
			get { return new List<string>(items.Keys); }
		}

		/// <summary>Replaces an existing key in place; a null item is stored as a placeholder that compares equal to null.</summary>
		public override void Add(string aKey, JSONNode aItem)
		{
			items[aKey] = OrMissing(aItem);
		}

		public override JSONNode Remove(string aKey)
		{
			JSONNode node;
			return items.Remove(aKey, out node) ? node : null;
		}

		public override JSONClass AsObject
		{
			get { return this; }
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (var pair in items)
			{
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, pair.Key);
				sb.Append(':');
				pair.Value.Write(sb);
			}
			sb.Append('}');
		}
	}
}
