/*
 * Turns JSON text into plain .NET values by recursive descent over one shared position. ReadValue
 * looks at the next non-space character and hands off to the object, array, string, keyword or
 * number reader. Each reader moves pos past what it consumed and throws FormatException on
 * anything it cannot accept. Parse catches that exception and returns null, as it does for the
 * literal null, so a caller cannot tell malformed text from a document that is just null. The Get
 * helpers then read typed fields out of a parsed object.
 */
namespace Brimevel.TabSecret.Core;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Minimal JSON reader: objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
/// numbers double, plus strings, true/false and null. Parse answers null for malformed text.
/// </summary>
internal static class JsonLite
{
        public static object Parse(string json)
        {
            if (json == null)
                return null;
            try
            {
                int pos = 0;
                object value = ReadValue(json, ref pos);
                SkipSpace(json, ref pos);
                // Text left after the value makes the whole parse fail: for "[1] x" the value ends
                // at 3, SkipSpace stops at the x at 4, and 4 differs from the length 5, so null
                // comes back.
                return pos == json.Length ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static double GetNumber(Dictionary<string, object> obj, string key, double fallback)
        {
            // A key whose value is a string, null or anything but a double gives the fallback, so
            // "3" stored as a string does not count as the number 3.
            return obj != null && obj.TryGetValue(key, out object v) && v is double d ? d : fallback;
        }

        public static string GetString(Dictionary<string, object> obj, string key, string fallback)
        {
            return obj != null && obj.TryGetValue(key, out object v) && v is string s ? s : fallback;
        }

        public static List<object> GetList(Dictionary<string, object> obj, string key)
        {
            // Null both when the key is missing and when its value is not an array; unlike the
            // scalar getters there is no fallback to pass.
            return obj != null && obj.TryGetValue(key, out object v) ? v as List<object> : null;
        }

        public static Dictionary<string, object> GetObject(Dictionary<string, object> obj, string key)
        {
            return obj != null && obj.TryGetValue(key, out object v) ? v as Dictionary<string, object> : null;
        }

        private static object ReadValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length)
                throw new FormatException("Unexpected end");
            char c = s[pos];
            if (c == '{')
                return ReadObject(s, ref pos);
            if (c == '[')
                return ReadArray(s, ref pos);
            if (c == '"')
                return ReadString(s, ref pos);
            // Word checks only the letters, not what follows, so "nulls" reads null and leaves the
            // s for the caller, which then fails on it.
            if (Word(s, ref pos, "true"))
                return true;
            if (Word(s, ref pos, "false"))
                return false;
            if (Word(s, ref pos, "null"))
                return null;
            return ReadNumber(s, ref pos);
        }

        private static Dictionary<string, object> ReadObject(string s, ref int pos)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length || s[pos] != '"')
                    throw new FormatException("Key expected");
                string key = ReadString(s, ref pos);
                SkipSpace(s, ref pos);
                Expect(s, ref pos, ':');
                // A repeated key keeps the last value.
                obj[key] = ReadValue(s, ref pos);
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                Expect(s, ref pos, '}');
                return obj;
            }
        }

        private static List<object> ReadArray(string s, ref int pos)
        {
            List<object> list = new List<object>();
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == ']')
            {
                pos++;
                return list;
            }
            while (true)
            {
                // After a trailing comma, as in [1,], ReadValue meets ] and fails through
                // ReadNumber, so trailing commas are rejected here and in objects.
                list.Add(ReadValue(s, ref pos));
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                Expect(s, ref pos, ']');
                return list;
            }
        }

        private static string ReadString(string s, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            pos++;
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                // A backslash as the last character ends the loop and falls through to the
                // Unterminated string error.
                if (pos >= s.Length)
                    break;
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > s.Length)
                            throw new FormatException("Bad escape");
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    case '"':
                    case '\\':
                    case '/':
                        sb.Append(e);
                        break;
                    default: throw new FormatException("Bad escape");
                }
            }
            throw new FormatException("Unterminated string");
        }

        private static double ReadNumber(string s, ref int pos)
        {
            int start = pos;
            // Collects every character that can appear in a number and leaves their order to
            // double.TryParse: 1.5e3 gives 1500, while a lone - or 1-2 fails.
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
                pos++;
            if (!double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                throw new FormatException("Bad value");
            return d;
        }

        private static bool Word(string s, ref int pos, string word)
        {
            // CompareOrdinal looks at no more than word.Length characters from pos; when fewer are
            // left the shorter text differs, so a cut-off "tru" at the end gives false instead of
            // throwing.
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
                return false;
            pos += word.Length;
            return true;
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
                throw new FormatException("'" + c + "' expected");
            pos++;
        }

        private static void SkipSpace(string s, ref int pos)
        {
            // char.IsWhiteSpace accepts more than JSON's space, tab, CR and LF, for example a
            // non-breaking space.
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }
}
