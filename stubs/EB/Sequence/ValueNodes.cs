// Replacement for the studio's EB framework: sequence nodes that carry values through a graph: game values read
// along a member chain ("Type.Member.Member..."), calls on the game's classes or on a component of a GameObject
// held in a variable, prefabs spawned under a named object, a countdown and a wait for a game value to reach another.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace EB.Sequence.Nodes
{
    static class GameValues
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
            return null;
        }

        // The owner of a member of type: the component of that type on target when target is a GameObject,
        // nobody for a static member, else the type's static Instance.
        static object Owner(Type type, MemberInfo m, object target)
        {
            if (target is GameObject go)
            {
                return go.GetComponent(type);
            }
            bool isStatic = m is FieldInfo f ? f.IsStatic : m is PropertyInfo p ? p.GetMethod.IsStatic : ((MethodInfo)m).IsStatic;
            return isStatic ? null : type.GetProperty("Instance", Any | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        static object Get(object owner, MemberInfo m)
        {
            return m is FieldInfo f ? f.GetValue(owner) : m is PropertyInfo p ? p.GetValue(owner) : ((MethodInfo)m).Invoke(owner, null);
        }

        static Type Split(string path, out string[] parts, out int first)
        {
            parts = path.Split('.');
            for (first = parts.Length - 1; first > 0; first--)
            {
                Type type = FindType(string.Join(".", parts, 0, first));
                if (type != null)
                {
                    return type;
                }
            }
            throw new ArgumentException("Sequence: no class in " + path);
        }

        // The longest leading name that is a class, then each member in turn; the first on target (see Owner).
        internal static object Read(string path, object target = null)
        {
            Type type = Split(path, out string[] parts, out int first);
            MemberInfo m = type.GetMember(parts[first], Any)[0];
            object value = Get(Owner(type, m, target), m);
            for (int i = first + 1; i < parts.Length; i++)
            {
                value = Get(value, value.GetType().GetMember(parts[i], Any)[0]);
            }
            return value;
        }

        // The member Type.Member (with an arity, the method taking that many parameters) and the object holding it.
        internal static MemberInfo Member(string path, int arity, object target, out object owner)
        {
            Type type = Split(path, out string[] parts, out int first);
            MemberInfo[] found = type.GetMember(parts[first], Any);
            MemberInfo m = arity < 0 ? found[0] : Array.Find(found, x => x is MethodInfo mi && mi.GetParameters().Length == arity);
            owner = Owner(type, m, target);
            return m;
        }

        // Calls method with arguments (comma-separated, read as Value reads them) on target, as Member finds it.
        internal static object Invoke(string method, string arguments, object target, Runtime.Variable variable)
        {
            string[] texts = arguments.Length > 0 ? arguments.Split(',') : new string[0];
            var m = (MethodInfo)Member(method, texts.Length, target, out object owner);
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                args[i] = Value(texts[i].Trim(), ps[i].ParameterType, variable);
            }
            return m.Invoke(owner, args);
        }

        // "$" for the linked variable's value, "@Type.Member..." for a game value (optionally "+N"), else a literal
        // of the wanted type.
        internal static object Value(string text, Type type, Runtime.Variable variable)
        {
            int plus = text.IndexOf('+');
            object value = text == "$" ? variable.Value : !text.StartsWith("@") ? text : plus < 0 ? Read(text.Substring(1))
                : Convert.ToInt32(Read(text.Substring(1, plus - 1))) + int.Parse(text.Substring(plus + 1), CultureInfo.InvariantCulture);
            if (value is string s && type != typeof(string) && type != typeof(object))
            {
                return type.IsEnum ? Enum.Parse(type, s, true) : Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            }
            return value is IConvertible && type.IsPrimitive ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : value;
        }
    }

    // Calls Method with Arguments (comma-separated, as GameValues.Value reads them) on Target's component of the
    // method's class when Target holds a GameObject; the returned value goes to Result.
    [MenuItem(Path = "Actions/Call")]
    public class Call : Runtime.Action
    {
        [Property]
        public string Method = string.Empty;

        [Property]
        public string Arguments = string.Empty;

        [Variable]
        public Runtime.Variable Target = Runtime.Variable.Null;

        [Variable]
        public Runtime.Variable Argument = Runtime.Variable.Null;

        [Variable]
        public Runtime.Variable Result = Runtime.Variable.Null;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Run()
        {
            Result.Value = GameValues.Invoke(Method, Arguments, Target.Value, Argument);
            Out.Invoke();
        }
    }

    // Instantiates the Resources prefab Prefab (a path, or "@..." for a game value) under the active object named
    // Parent, at its place; the new object goes to Result.
    [MenuItem(Path = "Actions/Spawn")]
    public class Spawn : Runtime.Action
    {
        [Property]
        public string Prefab = string.Empty;

        [Property]
        public string Parent = string.Empty;

        [Variable]
        public Runtime.Variable Result = Runtime.Variable.Null;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Create()
        {
            Transform parent = GameObject.Find(Parent).transform;
            string path = (string)GameValues.Value(Prefab, typeof(string), Runtime.Variable.Null);
            var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path), parent.position, parent.rotation);
            go.transform.parent = parent;
            Result.Value = go;
            Out.Invoke();
        }
    }

    // Counts Seconds down to zero over the frames, keeping the time left in Left; fires Out at zero. A Begin while it
    // counts is ignored.
    [MenuItem(Path = "Actions/Countdown")]
    public class Countdown : Runtime.Action
    {
        [Property]
        public float Seconds;

        [Variable]
        public Runtime.Variable Left = Runtime.Variable.Null;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        float _left;
        bool _counting;

        [Entry]
        public void Begin()
        {
            if (!_counting)
            {
                _counting = true;
                Left.Value = _left = Seconds;
                Activate();
            }
        }

        public override bool Update()
        {
            Left.Value = _left = Mathf.Max(0f, _left - UnityEngine.Time.deltaTime);
            if (_left > 0f)
            {
                return true;
            }
            _counting = false;
            Out.Invoke();
            return false;
        }
    }

    // Fires Out once the game value Member (read on Target as Call does) is at least AtLeast (a number or "@...").
    [MenuItem(Path = "Actions/Wait Until")]
    public class WaitUntil : Runtime.Action
    {
        [Property]
        public string Member = string.Empty;

        [Property]
        public string AtLeast = string.Empty;

        [Variable]
        public Runtime.Variable Target = Runtime.Variable.Null;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Begin()
        {
            Activate();
        }

        public override bool Update()
        {
            double value = Convert.ToDouble(GameValues.Read(Member, Target.Value), CultureInfo.InvariantCulture);
            if (value < (double)GameValues.Value(AtLeast, typeof(double), Runtime.Variable.Null))
            {
                return true;
            }
            Out.Invoke();
            return false;
        }
    }
}
