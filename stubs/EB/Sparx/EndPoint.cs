// Stand-in for the EB.Sparx client/game server: the API end point, its requests and responses.
using System;
using System.Collections;

namespace EB.Sparx
{
    public partial class EndPoint
    {
        private readonly Hashtable _data = new Hashtable();

        // The address is kept as configured and never contacted: the server answers in-process.
        public string Url { get; private set; }

        // The signed-in account's session, set by the LoginManager.
        internal string Session { get; set; }

        public EndPoint(string url)
        {
            Url = url;
        }

        public void AddData(string key, object value)
        {
            _data[key] = value;
        }

        public Request Get(string path)
        {
            return new Request(path, _data);
        }

        public Request Post(string path)
        {
            return new Request(path, _data);
        }

        // Answers on a later frame, as a server would.
        public void Service(Request request, EB.Action<Response> callback)
        {
            request.Session = Session;
            EB.Coroutines.Run(Deliver(request, callback));
        }

        private static IEnumerator Deliver(Request request, EB.Action<Response> callback)
        {
            yield return null;
            Response response = Server.Handle(request);
            // A session the server no longer knows disconnects the client once; that session's answers go no further.
            if (response.error == Server.LostSession)
            {
                if (request.Session == Hub.Instance.ApiEndPoint.Session)
                {
                    Hub.Instance.LoginManager.Disconnect(false, response.error);
                }
                yield break;
            }
            foreach (object[] push in response.Pushes)
            {
                SubSystem target = (string)push[0] == "wallet" ? (SubSystem)Hub.Instance.WalletManager : Hub.Instance.InventoryManager;
                target.Async((string)push[1], push[2]);
            }
            if (callback != null)
            {
                callback(response);
            }
        }
    }

    public partial class Request
    {
        public readonly string Path;
        public readonly Hashtable Data;
        internal string Session;

        public Request(string path, Hashtable common)
        {
            Path = path;
            Data = new Hashtable(common);
        }

        public void AddData(string key, object value)
        {
            Data[key] = value;
        }
    }

    public partial class Response
    {
        public bool sucessful { get; private set; }
        public object result { get; private set; }
        public string error { get; private set; }
        public string localizedError { get { return error; } }
        public Hashtable hashtable { get { return result as Hashtable; } }
        internal readonly System.Collections.Generic.List<object[]> Pushes = new System.Collections.Generic.List<object[]>();

        public double number { get { return result is IConvertible && !(result is string) ? Convert.ToDouble(result) : 0; } }

        public Response(object value, string err)
        {
            sucessful = err == null;
            result = value;
            error = err;
        }
    }
}
