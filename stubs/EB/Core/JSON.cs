// Replacement for the studio's EB framework: EB.JSON, JSON text to Hashtable/ArrayList/numbers/strings/bools and back.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace EB
{
    public static partial class JSON
    {
        public static object Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            int pos = 0;
            try
            {
                object value = ReadValue(text, ref pos);
                SkipSpace(text, ref pos);
                return pos == text.Length ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        public static string Stringify(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }

        static object ReadValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            char c = s[pos];
            if (c == '{')
            {
                var table = new Hashtable();
                pos++;
                SkipSpace(s, ref pos);
                if (s[pos] == '}')
                {
                    pos++;
                    return table;
                }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    string key = ReadString(s, ref pos);
                    SkipSpace(s, ref pos);
                    Expect(s, ref pos, ':');
                    table[key] = ReadValue(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (s[pos++] == '}')
                    {
                        return table;
                    }
                    if (s[pos - 1] != ',')
                    {
                        throw new FormatException();
                    }
                }
            }
            if (c == '[')
            {
                var list = new ArrayList();
                pos++;
                SkipSpace(s, ref pos);
                if (s[pos] == ']')
                {
                    pos++;
                    return list;
                }
                while (true)
                {
                    list.Add(ReadValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (s[pos++] == ']')
                    {
                        return list;
                    }
                    if (s[pos - 1] != ',')
                    {
                        throw new FormatException();
                    }
                }
            }
            if (c == '"')
            {
                return ReadString(s, ref pos);
            }
            if (Word(s, ref pos, "true"))
            {
                return true;
            }
            if (Word(s, ref pos, "false"))
            {
                return false;
            }
            if (Word(s, ref pos, "null"))
            {
                return null;
            }
            return ReadNumber(s, ref pos);
        }

        static void Expect(string s, ref int pos, char c)
        {
            if (s[pos++] != c)
            {
                throw new FormatException();
            }
        }

        static bool Word(string s, ref int pos, string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
            {
                return false;
            }
            pos += word.Length;
            return true;
        }

        static object ReadNumber(string s, ref int pos)
        {
            int start = pos;
            bool real = false;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
            {
                real |= s[pos] == '.' || s[pos] == 'e' || s[pos] == 'E';
                pos++;
            }
            string n = s.Substring(start, pos - start);
            if (!real && long.TryParse(n, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
            {
                return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
            }
            return double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static string ReadString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (true)
            {
                char c = s[pos++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                c = s[pos++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    default: sb.Append(c); break;
                }
            }
        }

        static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                case string str:
                    WriteString(sb, str);
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case Enum e:
                    WriteString(sb, e.ToString());
                    break;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!first)
                        {
                            sb.Append(',');
                        }
                        first = false;
                        WriteString(sb, entry.Key.ToString());
                        sb.Append(':');
                        Write(sb, entry.Value);
                    }
                    sb.Append('}');
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        if (!firstItem)
                        {
                            sb.Append(',');
                        }
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                case IFormattable number:
                    sb.Append(number.ToString(null, CultureInfo.InvariantCulture));
                    break;
                default:
                    WriteString(sb, value.ToString());
                    break;
            }
        }

        static void WriteString(StringBuilder sb, string s)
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
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
