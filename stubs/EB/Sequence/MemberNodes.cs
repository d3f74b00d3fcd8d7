// Replacement for the studio's EB framework: sequence nodes that compare, set or call the game's members by name
// (read as GameValues does).
using System;
using System.Globalization;
using System.Reflection;

namespace EB.Sequence.Nodes
{
    // Fires True when the game value Member (with Arguments, the method called with them as Call does) reads as Value
    // (a literal or "@..." game value, compared as text), else False.
    [MenuItem(Path = "Conditions/Compare")]
    public class Compare : Runtime.Action
    {
        [Property]
        public string Member = string.Empty;

        [Property]
        public string Arguments = string.Empty;

        [Property]
        public string Value = string.Empty;

        [Trigger]
        public Runtime.Trigger True = new Runtime.Trigger();

        [Trigger]
        public Runtime.Trigger False = new Runtime.Trigger();

        [Entry]
        public void Check()
        {
            object read = Arguments.Length > 0 ? GameValues.Invoke(Member, Arguments, null, Runtime.Variable.Null) : GameValues.Read(Member);
            string value = Convert.ToString(GameValues.Value(Value, typeof(string), Runtime.Variable.Null), CultureInfo.InvariantCulture);
            bool equal = string.Equals(Convert.ToString(read, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase);
            (equal ? True : False).Invoke();
        }
    }

    // Sets the game field Member to Value (as GameValues.Value reads it), on Target's component of the field's class
    // when Target holds a GameObject.
    [MenuItem(Path = "Actions/Set Member")]
    public class SetMember : Runtime.Action
    {
        [Property]
        public string Member = string.Empty;

        [Property]
        public string Value = string.Empty;

        [Variable]
        public Runtime.Variable Target = Runtime.Variable.Null;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Set()
        {
            var field = (FieldInfo)GameValues.Member(Member, -1, Target.Value, out object owner);
            field.SetValue(owner, GameValues.Value(Value, field.FieldType, Runtime.Variable.Null));
            Out.Invoke();
        }
    }
}
