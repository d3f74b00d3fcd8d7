// Replacement for the studio's EB framework: EB.Sequence.Utils, the node class registry and graph wiring.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using EB.Sequence.Runtime;
using UnityEngine;

namespace EB.Sequence
{
    public static partial class Utils
    {
        static readonly Dictionary<string, Type> _nodeTypes = new Dictionary<string, Type>();

        public static void Initialize(Assembly[] assemblies)
        {
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (typeof(Node).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        _nodeTypes[type.Name] = type;
                        _nodeTypes[type.FullName] = type;
                    }
                }
            }
        }

        internal static Node Create(string typeName)
        {
            if (!_nodeTypes.TryGetValue(typeName, out Type type))
            {
                throw new ArgumentException("Sequence node class not registered: " + typeName);
            }
            return (Node)Activator.CreateInstance(type);
        }

        internal static void SetProperties(Node node, Hashtable properties)
        {
            foreach (DictionaryEntry entry in properties)
            {
                FieldInfo field = node.GetType().GetField((string)entry.Key);
                var property = field?.GetCustomAttribute<PropertyAttribute>();
                if (property == null)
                {
                    throw new ArgumentException(node.GetType().Name + " has no [Property] " + entry.Key);
                }
                field.SetValue(node, Convert(entry.Value, field.FieldType, property.MapTo));
            }
        }

        // "node.Trigger" -> "node.Entry" links a trigger to an entry method; "variableNode" -> "node.Field" sets a [Variable] field.
        internal static void Link(Dictionary<string, Node> nodes, string from, string to)
        {
            string[] target = to.Split('.');
            Node toNode = nodes[target[0]];
            string[] source = from.Split('.');
            Node fromNode = nodes[source[0]];
            if (source.Length == 1)
            {
                FieldInfo field = toNode.GetType().GetField(target[1]);
                if (!(fromNode is Variable) || field == null || !field.IsDefined(typeof(VariableAttribute)))
                {
                    throw new ArgumentException("Bad variable link " + from + " -> " + to);
                }
                field.SetValue(toNode, fromNode);
                return;
            }
            var trigger = fromNode.GetType().GetField(source[1])?.GetValue(fromNode) as Trigger;
            MethodInfo entry = toNode.GetType().GetMethod(target[1], Type.EmptyTypes);
            if (trigger == null || entry == null || !entry.IsDefined(typeof(EntryAttribute)))
            {
                throw new ArgumentException("Bad trigger link " + from + " -> " + to);
            }
            trigger.Link(toNode, entry);
        }

        static object Convert(object value, Type type, Type mapTo)
        {
            if (mapTo != null && value is string name)
            {
                return System.Convert.ChangeType(Enum.Parse(mapTo, name), type);
            }
            if (type.IsEnum)
            {
                return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            }
            if (value is ArrayList list)
            {
                float[] f = new float[4];
                for (int i = 0; i < list.Count; i++)
                {
                    f[i] = System.Convert.ToSingle(list[i], CultureInfo.InvariantCulture);
                }
                if (type == typeof(Color))
                {
                    return new Color(f[0], f[1], f[2], list.Count > 3 ? f[3] : 1f);
                }
                return type == typeof(Vector2) ? new Vector2(f[0], f[1]) : (object)new Vector3(f[0], f[1], f[2]);
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
