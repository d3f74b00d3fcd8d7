// Replacement for the studio's EB framework: EB.Sequence.VariableManager, named string variables shared across sequences.
using System.Collections.Generic;
using EB.Sequence.Runtime;

namespace EB.Sequence
{
    public partial class VariableManager
    {
        public static VariableManager Instance { get; } = new VariableManager();

        readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        readonly Dictionary<string, List<Variable>> _nodes = new Dictionary<string, List<Variable>>();

        public string GetString(string name, string defaultValue)
        {
            return _values.TryGetValue(name, out string value) ? value : defaultValue;
        }

        public void SetVariable(string name, string value)
        {
            _values[name] = value;
            if (_nodes.TryGetValue(name, out List<Variable> nodes))
            {
                foreach (Variable node in nodes.ToArray())
                {
                    node.ValueChanged();
                }
            }
        }

        public void AddNode(Variable node, string name)
        {
            if (!_nodes.TryGetValue(name, out List<Variable> nodes))
            {
                _nodes[name] = nodes = new List<Variable>();
            }
            nodes.Add(node);
        }

        public void RmvNode(Variable node, string name)
        {
            if (_nodes.TryGetValue(name, out List<Variable> nodes))
            {
                nodes.Remove(node);
            }
        }
    }
}
