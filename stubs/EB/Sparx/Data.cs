// Stand-in for the EB.Sparx client/game server: server tuning values and the saved data of the game's save/load clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EB.Sparx
{
    // Tuning is a flat table of keys ("tuning.<field>", "race.<id>", "pi.<car>_e_0.h", ...) served from
    // Resources/ServerTuning.json.
    public partial class TuningManager : SubSystem
    {
        private Hashtable _values = new Hashtable();

        public override void Connect()
        {
            Call("/tuning", null, response =>
            {
                _values = response.hashtable ?? new Hashtable();
                State = SubSystemState.Connected;
            });
        }

        public float GetFloat(string key, float value)
        {
            return _values.ContainsKey(key) ? Convert.ToSingle(_values[key]) : value;
        }

        // The object's fields from the table at key, each by its EB.Serializable tag or its name.
        public void Apply(object target, string key)
        {
            Hashtable values = _values[key] as Hashtable;
            if (values == null)
            {
                return;
            }
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                EB.SerializableAttribute tag = field.GetCustomAttribute<EB.SerializableAttribute>();
                if ((tag != null || field.IsPublic) && !field.IsDefined(typeof(EB.NoSerializeAttribute)))
                {
                    Set(target, field, values[tag != null && tag.Tag != null ? tag.Tag : field.Name]);
                }
            }
        }

        public void Apply(object target, FieldInfo field, string key)
        {
            Set(target, field, _values[key]);
        }

        private static void Set(object target, FieldInfo field, object value)
        {
            object[] args = { value, field.GetValue(target) };
            if (value != null && (bool)typeof(EB.Serialization).GetMethod("Deserialize").MakeGenericMethod(field.FieldType).Invoke(null, args))
            {
                field.SetValue(target, args[1]);
            }
        }
    }

    public interface ISaveLoadInterface
    {
        string Key { get; }
        bool PostLoadSaveRequired { get; }
        IEnumerator Save(Id userId, Hashtable data);
        IEnumerator Load(Id userId, Hashtable data);
        IEnumerator PostLoad(Id userId);
    }

    // Each client's data is kept by the server under the client's key; once all are loaded each gets its PostLoad,
    // and is saved again if it asks to be.
    public partial class SaveLoadManager : SubSystem
    {
        private readonly List<ISaveLoadInterface> _clients = new List<ISaveLoadInterface>();
        private Hashtable _saves;
        private int _delay;

        public override void Initialize(Config config)
        {
            _delay = config.SaveLoadConfig.SaveDelay;
        }

        public override void Connect()
        {
            Call("/saves", null, response =>
            {
                _saves = response.hashtable ?? new Hashtable();
                EB.Coroutines.Run(LoadAll());
            });
        }

        public override void Disconnect(bool isLogout)
        {
            _saves = null;
        }

        public void Register(ISaveLoadInterface client)
        {
            _clients.Add(client);
            if (State == SubSystemState.Completed)
            {
                EB.Coroutines.Run(Load(client));
            }
        }

        public Coroutine Save(ISaveLoadInterface client)
        {
            return EB.Coroutines.Run(SaveLater(client));
        }

        private IEnumerator LoadAll()
        {
            foreach (ISaveLoadInterface client in _clients.ToArray())
            {
                IEnumerator loading = Load(client);
                while (loading.MoveNext())
                {
                    yield return loading.Current;
                }
            }
            foreach (ISaveLoadInterface client in _clients.ToArray())
            {
                IEnumerator postLoading = client.PostLoad(Hub.LoginManager.LocalUserId);
                while (postLoading.MoveNext())
                {
                    yield return postLoading.Current;
                }
                if (client.PostLoadSaveRequired)
                {
                    Save(client);
                }
            }
            State = SubSystemState.Completed;
        }

        private IEnumerator Load(ISaveLoadInterface client)
        {
            IEnumerator loading = client.Load(Hub.LoginManager.LocalUserId, EB.Dot.Object(client.Key, _saves, new Hashtable()));
            while (loading.MoveNext())
            {
                yield return loading.Current;
            }
        }

        private IEnumerator SaveLater(ISaveLoadInterface client)
        {
            yield return new WaitForSeconds(_delay);
            Hashtable data = new Hashtable();
            IEnumerator saving = client.Save(Hub.LoginManager.LocalUserId, data);
            while (saving.MoveNext())
            {
                yield return saving.Current;
            }
            if (_saves != null)
            {
                _saves[client.Key] = data;
            }
            Call("/saves/save", new Hashtable { { "name", client.Key }, { "data", data } }, null);
        }
    }
}
