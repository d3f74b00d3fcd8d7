// Replacement for the studio's EB framework: EB.Dot, typed reads from parsed JSON by key path "a.b.c".
using System;
using System.Collections;
using System.Globalization;

namespace EB
{
    public static partial class Dot
    {
        static object Find(string path, object obj)
        {
            foreach (string key in path.Split('.'))
            {
                if (obj is IDictionary dict)
                {
                    obj = dict.Contains(key) ? dict[key] : null;
                }
                else if (obj is IList list && int.TryParse(key, out int index) && index >= 0 && index < list.Count)
                {
                    obj = list[index];
                }
                else
                {
                    return null;
                }
            }
            return obj;
        }

        public static string String(string path, object obj, string defaultValue)
        {
            object value = Find(path, obj);
            return value == null || value is IEnumerable && !(value is string) ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int Integer(string path, object obj, int defaultValue)
        {
            return (int)Number(Find(path, obj), defaultValue);
        }

        public static long Long(string path, object obj, long defaultValue)
        {
            object value = Find(path, obj);
            return value is long l ? l : (long)Number(value, defaultValue);
        }

        public static bool Bool(string path, object obj, bool defaultValue)
        {
            object value = Find(path, obj);
            if (value is bool b)
            {
                return b;
            }
            if (value is string s && bool.TryParse(s, out bool parsed))
            {
                return parsed;
            }
            return value is IConvertible && !(value is string) ? Convert.ToDouble(value) != 0 : defaultValue;
        }

        public static ArrayList Array(string path, object obj, ArrayList defaultValue)
        {
            return Find(path, obj) as ArrayList ?? defaultValue;
        }

        public static Hashtable Object(string path, object obj, Hashtable defaultValue)
        {
            return Find(path, obj) as Hashtable ?? defaultValue;
        }

        static double Number(object value, double defaultValue)
        {
            switch (value)
            {
                case null:
                    return defaultValue;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
                case bool b:
                    return b ? 1 : 0;
                case IConvertible c:
                    return c.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return defaultValue;
            }
        }
    }
}
