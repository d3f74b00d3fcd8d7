// Stand-in for Unity's engine (UnityEngine): WWW and WWWForm; nothing goes over the network, local files are read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class WWW : IDisposable
    {
        byte[] _bytes;

        public WWW(string url)
        {
            this.url = url;
            string local = url.StartsWith("file://") ? url.Substring(7) : null;
            if (local != null && File.Exists(local))
            {
                _bytes = File.ReadAllBytes(local);
            }
            else
            {
                error = "Could not resolve host: no network in this player (" + url + ")";
            }
        }

        public WWW(string url, WWWForm form) : this(url)
        {
        }

        public string url { get; }
        public string error { get; }
        public float progress => 1f;
        public byte[] bytes => _bytes ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        public Texture2D texture => error == null ? new Texture2D { name = url } : null;
        public Texture2D textureNonReadable => texture;

        public void Dispose()
        {
        }
    }

    public partial class WWWForm
    {
        readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        public void AddField(string fieldName, string value)
        {
            _fields[fieldName] = value;
        }

        public void AddField(string fieldName, int i)
        {
            _fields[fieldName] = i.ToString();
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            _fields[fieldName] = contents;
        }

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields.Keys));
    }
}
