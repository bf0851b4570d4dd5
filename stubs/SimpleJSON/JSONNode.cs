// Stand-in for SimpleJSON's JSONNode: the node base, scalar values and the "missing" node a lookup gives.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON node. Reading a key or index that is absent gives a "missing" node: it compares equal
	/// to null, converts to a null string, has Value "" and AsInt 0, and its AsObject/AsArray give a
	/// new empty container that is not attached to anything (reads never insert into the parent).
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string aKey]
		{
			get { return new JSONMissing(); }
			set { }
		}

		/// <summary>The scalar text: the string itself, or a number/literal as written. "" for containers.</summary>
		public virtual string Value
		{
			get { return string.Empty; }
		}

		public virtual IEnumerable<string> Keys
		{
			get { return new string[0]; }
		}

		public virtual void Add(string aKey, JSONNode aItem) { }

		public virtual JSONNode Remove(string aKey)
		{
			return null;
		}

		/// <summary>Integer text reads as its value, anything else as 0.</summary>
		public int AsInt
		{
			get
			{
				int n;
				return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
			}
		}

		/// <summary>True for "true" and for integer text other than 0; false otherwise.</summary>
		public bool AsBool
		{
			get { return Value == "true" || AsInt != 0; }
		}

		public virtual JSONClass AsObject
		{
			get { return null; }
		}

		public virtual JSONArray AsArray
		{
			get { return null; }
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal abstract void Write(StringBuilder sb);

		internal static JSONNode OrMissing(JSONNode node)
		{
			return (object)node == null ? new JSONMissing() : node;
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s)
		{
			return s == null ? null : new JSONValue(s, true);
		}

		public static implicit operator JSONNode(int n)
		{
			return new JSONValue(n.ToString(CultureInfo.InvariantCulture), false);
		}

		/// <summary>Also used by the stand-in server for gold and ms timestamps.</summary>
		public static implicit operator JSONNode(long n)
		{
			return new JSONValue(n.ToString(CultureInfo.InvariantCulture), false);
		}

		public static implicit operator JSONNode(float n)
		{
			return new JSONValue(n.ToString(CultureInfo.InvariantCulture), false);
		}

		public static implicit operator JSONNode(bool b)
		{
			return new JSONValue(b ? "true" : "false", false);
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null) return (object)a == null || a is JSONMissing;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}
	}

	/// <summary>A string, number or literal (true, false, null), kept as its text.</summary>
	internal sealed class JSONValue : JSONNode
	{
		private readonly string text;
		private readonly bool quoted;

		internal JSONValue(string text, bool quoted)
		{
			this.text = text;
			this.quoted = quoted;
		}

		public override string Value
		{
			get { return text; }
		}

		internal override void Write(StringBuilder sb)
		{
			if (quoted) WriteString(sb, text);
			else sb.Append(text);
		}
	}

	/// <summary>An absent key or index, or the placeholder stored by Add(null).</summary>
	internal sealed class JSONMissing : JSONNode
	{
		public override JSONClass AsObject
		{
			get { return new JSONClass(); }
		}

		public override JSONArray AsArray
		{
			get { return new JSONArray(); }
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append("null");
		}
	}
}
