// Replacement for the studio's EB framework: EB.Sequence attributes that mark node classes and their members.
using System;

namespace EB.Sequence
{
    public enum Direction
    {
        In,
        Output
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MenuItemAttribute : Attribute
    {
        public string Path { get; set; }
        public Type VariableType { get; set; }
    }

    // A value set from the graph file's "properties"; MapTo names an enum whose value names the file may use.
    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute
    {
        public Type MapTo { get; set; }
    }

    // A Variable field that a graph link points at a variable node.
    [AttributeUsage(AttributeTargets.Field)]
    public class VariableAttribute : Attribute
    {
        public Direction Direction { get; set; }
        public Type ExpectedType { get; set; }
    }

    // A method a trigger can be linked to.
    [AttributeUsage(AttributeTargets.Method)]
    public class EntryAttribute : Attribute
    {
    }

    // A Trigger field whose links fire when it is invoked.
    [AttributeUsage(AttributeTargets.Field)]
    public class TriggerAttribute : Attribute
    {
        public string EditorName { get; set; }
    }
}
