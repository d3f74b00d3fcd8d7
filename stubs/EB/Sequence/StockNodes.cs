// Replacement for the studio's EB framework: the sequence runtime's own small nodes (wait, call, log, named object).
using UnityEngine;

namespace EB.Sequence.Nodes
{
    [MenuItem(Path = "Actions/Wait")]
    public class Wait : Runtime.Action
    {
        [Property]
        public float Seconds;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        float _left;

        [Entry]
        public void Begin()
        {
            _left = Seconds;
            Activate();
        }

        public override bool Update()
        {
            _left -= UnityEngine.Time.deltaTime;
            if (_left > 0f)
            {
                return true;
            }
            _left = 0f;
            Out.Invoke();
            // Begun again from its own Out: it waits once more.
            return _left > 0f;
        }
    }

    // Sends Method (with Argument when it is not empty) to the active GameObject named Object.
    [MenuItem(Path = "Actions/Call Method")]
    public class CallMethod : Runtime.Action
    {
        [Property]
        public string Object = string.Empty;

        [Property]
        public string Method = string.Empty;

        [Property]
        public string Argument = string.Empty;

        [Trigger]
        public Runtime.Trigger Out = new Runtime.Trigger();

        [Entry]
        public void Call()
        {
            GameObject go = GameObject.Find(Object);
            if (go == null)
            {
                EB.Debug.LogError("Sequence " + Parent.name + ": no object " + Object + " for " + Method);
            }
            else if (string.IsNullOrEmpty(Argument))
            {
                go.SendMessage(Method);
            }
            else
            {
                go.SendMessage(Method, Argument);
            }
            Out.Invoke();
        }
    }

    // Holds a GameObject: the one assigned, else the active object named Name.
    [MenuItem(Path = "Variables/Game Object", VariableType = typeof(GameObject))]
    public class GameObjectVariable : Runtime.Variable
    {
        [Property]
        public string Name = string.Empty;

        GameObject _object;

        public override object Value
        {
            get { return _object != null ? _object : GameObject.Find(Name); }
            set
            {
                _object = (GameObject)value;
                ValueChanged();
            }
        }
    }
}
