// Replacement for the studio's EB framework: EB.Memory, tamper check on data locked between edits.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace EB
{
    public static partial class Memory
    {
        static readonly ConditionalWeakTable<object, Tuple<int, int>> _locked = new ConditionalWeakTable<object, Tuple<int, int>>();

        public static void Lock(object data, bool deep = false)
        {
            int depth = deep ? 2 : 1;
            _locked.AddOrUpdate(data, Tuple.Create(depth, Fingerprint(data, depth)));
        }

        public static void Unlock(object data)
        {
            if (_locked.TryGetValue(data, out Tuple<int, int> locked))
            {
                _locked.Remove(data);
                if (locked.Item2 != Fingerprint(data, locked.Item1))
                {
                    Debug.LogError("Memory: " + data.GetType().Name + " was changed while locked");
                }
            }
        }

        // A hash of the public values reachable from data, depth levels down.
        static int Fingerprint(object data, int depth)
        {
            if (data == null || depth < 0)
            {
                return 0;
            }
            Type type = data.GetType();
            if (data is string || type.IsPrimitive || type.IsEnum)
            {
                return data.GetHashCode();
            }
            int hash = 17;
            if (data is IDictionary dict)
            {
                foreach (DictionaryEntry entry in dict)
                {
                    hash += Fingerprint(entry.Key, depth) * 31 ^ Fingerprint(entry.Value, depth - 1);
                }
                return hash;
            }
            if (data is IEnumerable items)
            {
                foreach (object item in items)
                {
                    hash = hash * 31 + Fingerprint(item, depth - 1);
                }
                return hash;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                hash = hash * 31 + Fingerprint(field.GetValue(data), depth - 1);
            }
            return hash;
        }
    }
}
