// Stand-in for Unity's engine (UnityEngine): WWW and WWWForm; nothing goes over the network, only a local file is found.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class WWW
    {
        public WWW(string url)
        {
            this.url = url;
            string local = url.StartsWith("file://") ? url.Substring(7) : null;
            if (local == null || !File.Exists(local))
            {
                error = "Could not resolve host: no network in this player (" + url + ")";
            }
        }

        public string url { get; }
        public string error { get; }

        public Texture2D texture => error == null ? new Texture2D { name = url } : null;
        public Texture2D textureNonReadable => texture;
    }

    public partial class WWWForm
    {
        readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        // The fields as the service that receives the form reads them.
        public IReadOnlyDictionary<string, object> Fields => _fields;

        public void AddField(string fieldName, string value)
        {
            _fields[fieldName] = value;
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            _fields[fieldName] = contents;
        }
    }
}
