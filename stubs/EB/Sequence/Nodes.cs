// Replacement for the studio's EB framework: EB.Sequence.Runtime nodes (Action, Event, Variable) and Trigger.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EB.Sequence.Runtime
{
    public abstract class Node
    {
        public Component Parent { get; internal set; }
        public string Id { get; internal set; }
    }

    public class Trigger
    {
        readonly List<KeyValuePair<Node, MethodInfo>> _targets = new List<KeyValuePair<Node, MethodInfo>>();

        internal void Link(Node node, MethodInfo entry)
        {
            _targets.Add(new KeyValuePair<Node, MethodInfo>(node, entry));
        }

        public void Invoke()
        {
            foreach (var target in _targets.ToArray())
            {
                target.Value.Invoke(target.Key, null);
            }
        }
    }

    // A node that runs over frames: Activate() makes its sequence call Update() each frame until it returns false.
    public abstract class Action : Node
    {
        public void Activate()
        {
            Parent.Run(this);
        }

        public virtual bool Update()
        {
            return false;
        }
    }

    // A node fired when its event type is raised and CheckActivate accepts the raise; it then fires Out.
    public abstract class Event : Node
    {
        [Trigger]
        public Trigger Out = new Trigger();

        public abstract bool CheckActivate(GameObject instigator, object target);

        public static void Activate(GameObject instigator, object target, Type eventType)
        {
            Component.Activate(instigator, target, eventType);
        }
    }

    public class Variable : Node
    {
        class NullVariable : Variable
        {
            public override object Value
            {
                get { return null; }
                set { }
            }
        }

        public static readonly Variable Null = new NullVariable();

        object _value;

        [Trigger]
        public Trigger Changed = new Trigger();

        public virtual object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ValueChanged();
            }
        }

        public T GetValue<T>()
        {
            object value = Value;
            if (value == null)
            {
                return default(T);
            }
            return value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
        }

        public virtual void Init()
        {
        }

        public virtual void Dispose()
        {
        }

        protected internal void ValueChanged()
        {
            Changed.Invoke();
        }
    }
}
