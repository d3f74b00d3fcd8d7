// Stand-in for Unity's engine (UnityEngine): assets (textures, materials, shaders, meshes, text, audio clips) and the render settings; nothing is drawn, values are kept.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        internal byte[] _bytes = new byte[0];

        public string text => Encoding.UTF8.GetString(_bytes);
    }

    public partial class Texture : Object
    {
        [SerializeField] internal int m_Width = 4;
        [SerializeField] internal int m_Height = 4;
        [SerializeField] public FilterMode filterMode = FilterMode.Bilinear;
        [SerializeField] public TextureWrapMode wrapMode;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public Vector2 texelSize => new Vector2(1f / m_Width, 1f / m_Height);
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
        }

        internal Texture2D()
        {
        }

        /// <summary>
        /// ReadPixels and Apply do nothing here; Unity copies pixels from the active render target
        /// and uploads them to the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            // Always empty here; Unity returns the texture's pixels encoded as PNG.
            return new byte[0];
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public enum FilterMode
    {
        Bilinear
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public partial class RenderTexture : Texture
    {
        static readonly List<RenderTexture> _pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture rt = _pool.Find(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
            if (rt != null)
            {
                _pool.Remove(rt);
                return rt;
            }
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_pool.Contains(temp))
            {
                _pool.Add(temp);
            }
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        ARGBHalf = 2,
        RGB565 = 4,
        ARGB4444 = 5,
        Default = 7
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        static readonly HashSet<string> _keywords = new HashSet<string>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static Shader Find(string name)
        {
            // Any name gives a shader here, made once and kept per name; Unity's Shader.Find
            // returns null for a shader it doesn't have.
            if (!_shaders.TryGetValue(name, out Shader s))
            {
                _shaders[name] = s = new Shader { name = name };
            }
            return s;
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            _globals[propertyName] = color;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
            _globals[propertyName] = vec;
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            _globals[propertyName] = value;
        }

        public static void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            _keywords.Remove(keyword);
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _props = new Dictionary<string, object>(source._props);
        }

        internal Material()
        {
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return _props.TryGetValue("_MainTex_ST.offset", out object v) ? (Vector2)v : Vector2.zero; }
            set { _props["_MainTex_ST.offset"] = value; }
        }

        /// <summary>
        /// _Color and _MainTex count as present on every material here; Unity asks the material's
        /// shader.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return _props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
        }

        public Color GetColor(string propertyName)
        {
            return _props.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white;
        }

        public void SetColor(string propertyName, Color color)
        {
            _props[propertyName] = color;
        }

        public void SetFloat(string propertyName, float value)
        {
            _props[propertyName] = value;
        }

        Texture GetTexture(string propertyName)
        {
            return _props.TryGetValue(propertyName, out object v) ? v as Texture : null;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _props[propertyName] = texture;
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            _props[propertyName + "_ST.scale"] = scale;
        }
    }

    public partial class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public partial class LightProbes : Object
    {
    }

    public static partial class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; }
    }

    public static partial class QualitySettings
    {
        // The game project's quality levels (its code names "Low" and "High").
        public static string[] names => new[] { "Low", "High" };
        public static int antiAliasing { get; set; }
        static int _level = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            _level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    public static partial class Graphics
    {
        /// <summary>
        /// Does nothing here; Unity copies the source into the destination through a shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }
}
