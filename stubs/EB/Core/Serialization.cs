// Replacement for the studio's EB framework: EB.Serialization, filling objects from parsed JSON by each field's Tag.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace EB
{
    public class SerializableAttribute : Attribute
    {
        public string Tag { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NoSerializeAttribute : Attribute
    {
    }

    public static partial class Serialization
    {
        public static bool Deserialize<T>(object json, ref T result)
        {
            if (json == null)
            {
                return false;
            }
            try
            {
                result = (T)Read(json, typeof(T), result);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                Debug.LogError("Deserialize " + typeof(T).Name + ": " + e.Message);
                return false;
            }
        }

        // An existing object (or array element) given by ref is filled in place, keeping what the data doesn't name.
        static object Read(object value, Type type, object existing = null)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value) && !(value is IList) && !(value is IDictionary))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (value is IList items)
            {
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                IList old = existing as IList;
                foreach (object item in items)
                {
                    list.Add(Read(item, element, old != null && list.Count < old.Count ? old[list.Count] : null));
                }
                if (!type.IsArray)
                {
                    return list;
                }
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (value is IDictionary table)
            {
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    return value;
                }
                object target = existing != null && type.IsInstanceOfType(existing) && !type.IsValueType ? existing : Activator.CreateInstance(type, true);
                Fill(target, table);
                return target;
            }
            throw new InvalidCastException(value.GetType().Name + " to " + type.Name);
        }

        static void Fill(object target, IDictionary table)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var tag = field.GetCustomAttribute<SerializableAttribute>();
                if (field.IsDefined(typeof(NoSerializeAttribute)) || (tag == null && !field.IsPublic))
                {
                    continue;
                }
                string key = tag != null && tag.Tag != null ? tag.Tag : field.Name;
                if (table.Contains(key))
                {
                    field.SetValue(target, Read(table[key], field.FieldType, field.GetValue(target)));
                }
            }
        }
    }
}
