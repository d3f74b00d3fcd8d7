// Replacement for the studio's EB framework: EB.Sequence.Component, a MonoBehaviour that runs one sequence graph file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EB.Sequence.Runtime;
using UnityEngine;

namespace EB.Sequence
{
    // Gives every sequence component a member named Component, so the game's `Sequence.Component.Activate(..)`
    // (Sequence being its own subclass) reaches the same call as `EB.Sequence.Component.Activate(..)`.
    public abstract class ComponentBase : MonoBehaviour
    {
        public static class Component
        {
            public static void Activate(GameObject instigator, object target, Type eventType)
            {
                global::EB.Sequence.Component.Activate(instigator, target, eventType);
            }
        }
    }

    public class Component : ComponentBase
    {
        static readonly List<global::EB.Sequence.Component> _running = new List<global::EB.Sequence.Component>();

        // Resources path of the graph file (JSON text asset), set from the view.
        public string Graph = string.Empty;

        readonly List<Node> _nodes = new List<Node>();
        readonly List<Runtime.Action> _active = new List<Runtime.Action>();

        public static void Activate(GameObject instigator, object target, Type eventType)
        {
            _running.RemoveAll(s => s == null);
            foreach (var sequence in _running.ToArray())
            {
                foreach (Node node in sequence._nodes.ToArray())
                {
                    if (eventType.IsInstanceOfType(node) && node is Runtime.Event e && e.CheckActivate(instigator, target))
                    {
                        e.Out.Invoke();
                    }
                }
            }
        }

        public void StartSequence()
        {
            if (_running.Contains(this))
            {
                return;
            }
            var asset = Resources.Load(Graph, typeof(TextAsset)) as TextAsset;
            if (asset == null || !(JSON.Parse(asset.text) is Hashtable graph))
            {
                EB.Debug.LogError("Sequence " + name + ": no graph at " + Graph);
                return;
            }
            var byId = new Dictionary<string, Node>();
            foreach (Hashtable spec in Dot.Array("nodes", graph, new ArrayList()))
            {
                Node node = Utils.Create(Dot.String("type", spec, ""));
                node.Parent = this;
                node.Id = Dot.String("id", spec, "");
                Utils.SetProperties(node, Dot.Object("properties", spec, new Hashtable()));
                byId[node.Id] = node;
                _nodes.Add(node);
            }
            foreach (Hashtable link in Dot.Array("links", graph, new ArrayList()))
            {
                Utils.Link(byId, Dot.String("from", link, ""), Dot.String("to", link, ""));
            }
            foreach (Node node in _nodes)
            {
                (node as Runtime.Variable)?.Init();
            }
            _running.Add(this);
        }

        internal void Run(Runtime.Action action)
        {
            if (!_active.Contains(action))
            {
                _active.Add(action);
            }
        }

        protected void Update()
        {
            foreach (Runtime.Action action in _active.ToArray())
            {
                if (!action.Update())
                {
                    _active.Remove(action);
                }
            }
        }

        protected void OnDestroy()
        {
            if (_running.Remove(this))
            {
                foreach (Node node in _nodes)
                {
                    (node as Runtime.Variable)?.Dispose();
                }
            }
        }
    }
}
