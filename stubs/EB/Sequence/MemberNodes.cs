// Replacement for the studio's EB framework: sequence nodes that reach the game's members by name, "Type.Member"
// (a static member, else a member of the type's static Instance).
using System;
using System.Globalization;
using System.Reflection;

namespace EB.Sequence.Nodes
{
    static class GameMembers
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new ArgumentException("Sequence: no class " + name);
        }

        // With an arity, the overload taking that many parameters.
        internal static MemberInfo Find(string path, out object owner, int arity = -1)
        {
            int dot = path.LastIndexOf('.');
            Type type = FindType(path.Substring(0, dot));
            MemberInfo[] found = type.GetMember(path.Substring(dot + 1), Any);
            if (found.Length == 0)
            {
                throw new ArgumentException("Sequence: no member " + path);
            }
            MemberInfo m = Array.Find(found, x => x is MethodInfo mi && mi.GetParameters().Length == arity) ?? found[0];
            bool isStatic = m is FieldInfo f ? f.IsStatic : m is PropertyInfo p ? p.GetMethod.IsStatic : ((MethodInfo)m).IsStatic;
            owner = isStatic ? null : type.GetProperty("Instance", Any | BindingFlags.FlattenHierarchy).GetValue(null);
            return m;
        }

        internal static object Read(string path)
        {
            MemberInfo m = Find(path, out object owner);
            return m is FieldInfo f ? f.GetValue(owner) : m is PropertyInfo p ? p.GetValue(owner) : ((MethodInfo)m).Invoke(owner, null);
        }

        // A literal of the wanted type, or "@Type.Member" (optionally "+N") for a game value.
        internal static object Value(string text, Type type)
        {
            if (text.StartsWith("@"))
            {
                int plus = text.IndexOf('+');
                object value = Read(plus < 0 ? text.Substring(1) : text.Substring(1, plus - 1));
                return plus < 0 ? value : Convert.ToInt32(value) + int.Parse(text.Substring(plus + 1), CultureInfo.InvariantCulture);
            }
            return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    // Fires True when the game value Member reads as Value (compared as text), else False.
    [MenuItem(Path = "Conditions/Compare")]
    public class Compare : Runtime.Action
    {
        [Property]
        public string Member = string.Empty;

        [Property]
        public string Value = string.Empty;

        [Trigger]
        public Runtime.Trigger True = new Runtime.Trigger();

        [Trigger]
        public Runtime.Trigger False = new Runtime.Trigger();

        [Entry]
        public void Check()
        {
            bool equal = string.Equals(Convert.ToString(GameMembers.Read(Member), CultureInfo.InvariantCulture), Value, StringComparison.OrdinalIgnoreCase);
            (equal ? True : False).Invoke();
        }
    }

    // Sets the game field Member to Value.
    [MenuItem(Path = "Actions/Set Member")]
    public class SetMember : Runtime.Action
    {
        [Property]
        public string Member = string.Empty;

        [Property]
        public string Value = string.Empty;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Set()
        {
            FieldInfo field = (FieldInfo)GameMembers.Find(Member, out object owner);
            field.SetValue(owner, GameMembers.Value(Value, field.FieldType));
            Out.Invoke();
        }
    }

    // Calls Method with Arguments (comma-separated, one per parameter, each as GameMembers.Value reads it).
    [MenuItem(Path = "Actions/Invoke")]
    public class Invoke : Runtime.Action
    {
        [Property]
        public string Method = string.Empty;

        [Property]
        public string Arguments = string.Empty;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Call()
        {
            string[] texts = Arguments.Length > 0 ? Arguments.Split(',') : new string[0];
            MethodInfo m = (MethodInfo)GameMembers.Find(Method, out object owner, texts.Length);
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                args[i] = GameMembers.Value(texts[i].Trim(), ps[i].ParameterType);
            }
            m.Invoke(owner, args);
            Out.Invoke();
        }
    }
}
