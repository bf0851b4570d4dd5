// Stand-in for SimpleJSON's JSON.Parse: reads JSON text into nodes, keeping each scalar's text.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Parses JSON by recursive descent: Parse starts ParseValue at position 0, and one shared
	/// position, passed by ref, moves forward through every helper. ParseValue looks at the first
	/// non-space character and reads an object, an array, a quoted string or a bare run of letters,
	/// digits, signs and dots, calling itself for each member and element. A bare run is kept as
	/// text only when it is true, false, null or a number. Any other character, or text left over
	/// after the value, throws a FormatException that gives the position.
	/// </summary>
	public static class JSON
	{
		/// <summary>Numbers, true, false and null keep their text (null reads as the text "null"). Malformed text throws FormatException.</summary>
		public static JSONNode Parse(string aJSON)
		{
			int pos = 0;
			JSONNode node = ParseValue(aJSON, ref pos);
			SkipSpace(aJSON, ref pos);
			if (pos != aJSON.Length) throw Error(pos);
			return node;
		}

		private static JSONNode ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length) throw Error(pos);
			char c = s[pos];
			if (c == '{')
			{
				var obj = new JSONClass();
				pos++;
				SkipSpace(s, ref pos);
				if (Peek(s, pos) == '}') { pos++; return obj; }
				while (true)
				{
					SkipSpace(s, ref pos);
					if (Peek(s, pos) != '"') throw Error(pos);
					string key = ParseString(s, ref pos);
					SkipSpace(s, ref pos);
					if (Peek(s, pos) != ':') throw Error(pos);
					pos++;
					obj.Add(key, ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					char next = Peek(s, pos++);
					if (next == '}') return obj;
					if (next != ',') throw Error(pos - 1);
				}
			}
			if (c == '[')
			{
				var arr = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (Peek(s, pos) == ']') { pos++; return arr; }
				while (true)
				{
					arr.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					char next = Peek(s, pos++);
					if (next == ']') return arr;
					if (next != ',') throw Error(pos - 1);
				}
			}
			if (c == '"') return new JSONValue(ParseString(s, ref pos), true);

			int start = pos;
			while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '-' || s[pos] == '+' || s[pos] == '.')) pos++;
			string text = s.Substring(start, pos - start);
			double number;
			if (text == "true" || text == "false" || text == "null"
				|| (text.Length > 0 && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)))
			{
				return new JSONValue(text, false);
			}
			throw Error(start);
		}

		private static string ParseString(string s, ref int pos)
		{
			var sb = new StringBuilder();
			pos++;
			while (true)
			{
				if (pos >= s.Length) throw Error(pos);
				char c = s[pos++];
				if (c == '"') return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				char e = Peek(s, pos++);
				switch (e)
				{
					case '"': case '\\': case '/': sb.Append(e); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (pos + 4 > s.Length) throw Error(pos);
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						pos += 4;
						break;
					default: throw Error(pos - 1);
				}
			}
		}

		private static char Peek(string s, int pos)
		{
			return pos < s.Length ? s[pos] : '\0';
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
		}

		private static Exception Error(int pos)
		{
			return new FormatException("Bad JSON at " + pos);
		}
	}
}
