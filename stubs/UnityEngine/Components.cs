// Stand-in for Unity's engine (UnityEngine): the built-in components (camera, renderers, colliders, physics, particles, animation, audio); they draw, simulate and play nothing but keep their values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClip = 0.3f;
        [SerializeField] float m_FarClip = 1000f;
        [SerializeField] int m_CullingMask = -1;

        public float fov
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClip; }
            set { m_NearClip = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClip; }
            set { m_FarClip = value; }
        }

        public float far
        {
            get { return m_FarClip; }
            set { m_FarClip = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        [SerializeField] public float orthographicSize = 5f;
        [SerializeField] public bool isOrthoGraphic;
        [SerializeField] public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        [SerializeField] public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// This is always the screen width over the screen height in this stub. Unity takes a
        /// camera's aspect from its viewport rectangle and render target.
        /// </summary>
        internal float aspect => Screen.width / (float)Screen.height;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.AllObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera mainCamera => main;

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    list.Add((Camera)o);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Unity's CopyFrom also gives this camera the other camera's layer. This stub copies only
        /// these settings and the world position and rotation.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView;
            m_NearClip = other.m_NearClip;
            m_FarClip = other.m_FarClip;
            m_CullingMask = other.m_CullingMask;
            orthographicSize = other.orthographicSize;
            isOrthoGraphic = other.isOrthoGraphic;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            depthTextureMode = other.depthTextureMode;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public float GetScreenHeight()
        {
            return Screen.height;
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which renders the camera's view at once.
        /// </summary>
        public void Render()
        {
        }

        Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (isOrthoGraphic)
            {
                return new Vector3(0.5f + l.x / (2f * orthographicSize * aspect), 0.5f + l.y / (2f * orthographicSize), l.z);
            }
            float h = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
            return h == 0f ? new Vector3(0.5f, 0.5f, l.z) : new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float hy = isOrthoGraphic ? orthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            var l = new Vector3((p.x - 0.5f) * 2f * hy * aspect, (p.y - 0.5f) * 2f * hy, p.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (isOrthoGraphic)
            {
                return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, m_NearClip)), transform.forward);
            }
            // Perspective rays start at the camera position in this stub, while Unity starts them
            // on the near clip plane. The direction through the screen point is the same.
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(p.x, p.y, 1f)) - transform.position);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Nothing = 4
    }

    public enum DepthTextureMode
    {
        None = 0
    }

    public partial class Skybox : Behaviour
    {
        [SerializeField] public Material material;
    }

    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool useLightProbes { get; set; }
        public Transform lightProbeAnchor { get; set; }
        /// <summary>
        /// A zero-size box at the object's position in this stub, whereas Unity gives the world
        /// bounds of what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        bool _instanced;

        void Instance()
        {
            if (_instanced)
            {
                return;
            }
            _instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
            }
        }
    }

    public partial class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return Bounds.InWorld(transform, f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero));
            }
        }
    }

    public partial class MeshFilter : Component
    {
        [SerializeField] public Mesh sharedMesh;
    }

    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] public bool isTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField] public Vector3 center;
        [SerializeField] public Vector3 size = Vector3.one;

        internal bool Intersect(Ray ray, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Abs(size[i]) * 0.5f;
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -half || o[i] > half)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            distance = Math.Max(tMin, 0f);
            return tMax >= Math.Max(tMin, 0f);
        }
    }

    public partial class SphereCollider : Collider
    {
    }

    public partial class Rigidbody : Component
    {
        [SerializeField] public bool isKinematic;
        [SerializeField] public bool useGravity = true;
        [SerializeField] public float mass = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        /// <summary>
        /// Changes velocity at once by force times falloff over mass, like an impulse, whereas
        /// Unity's default mode applies the force over a physics step. For example, force 10, mass
        /// 2, half the radius away adds 2.5 to the velocity, pointing away from the centre.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 dir = transform.position - explosionPosition;
            float falloff = explosionRadius > 0f ? Mathf.Clamp01(1f - dir.magnitude / explosionRadius) : 1f;
            if (!isKinematic)
            {
                velocity += dir.normalized * (explosionForce * falloff / mass);
            }
        }

        /// <summary>
        /// Adds torque over mass straight to the angular velocity, while Unity's default mode
        /// scales torque by the inertia tensor and the time step.
        /// </summary>
        public void AddTorque(Vector3 torque)
        {
            if (!isKinematic)
            {
                angularVelocity += torque / mass;
            }
        }
    }

    public partial class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public partial class ParticleSystem : Component
    {
        [SerializeField] public Color startColor = Color.white;
        bool _playing, _paused;

        /// <summary>
        /// Stays true until Stop or Pause in this stub, since nothing is simulated. In Unity, a
        /// non-looping system stops playing once it has finished.
        /// </summary>
        public bool isPlaying => _playing && !_paused;

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p._playing = true;
                p._paused = false;
            }
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p._paused = p._playing;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p._playing = p._paused = false;
            }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    public partial class AnimationClip : Object
    {
        [SerializeField] public float length;
    }

    public partial class AnimationState
    {
        internal float _startTime;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public bool enabled { get; set; }
        public float length => clip != null ? clip.length : 0f;

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : speed; }
            set { speed = length > 0f ? value * length : value; }
        }

        public float time
        {
            get { return enabled ? (Time.time - _startTime) * speed : 0f; }
            set { _startTime = Time.time - (speed != 0f ? value / speed : 0f); }
        }

        /// <summary>
        /// Ends once time passes the clip length (or 0 when running backwards) in this stub, so
        /// looping clips stop counting as playing. Unity keeps a looping animation playing.
        /// </summary>
        internal bool Running => enabled && (speed >= 0f ? time < length : time > 0f);
    }

    public partial class Animation : Behaviour, IEnumerable
    {
        [SerializeField] public AnimationClip clip;
        [SerializeField] public AnimationClip[] m_Animations = new AnimationClip[0];
        Dictionary<string, AnimationState> _states;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new Dictionary<string, AnimationState>();
                    foreach (AnimationClip c in m_Animations)
                    {
                        if (c != null)
                        {
                            AddClip(c, StateName(c));
                        }
                    }
                    if (clip != null && !_states.ContainsKey(StateName(clip)))
                    {
                        AddClip(clip, StateName(clip));
                    }
                }
                return _states;
            }
        }

        public AnimationState this[string name] => States.TryGetValue(name, out AnimationState s) ? s : null;

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States.Values)
                {
                    if (s.Running)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        static string StateName(AnimationClip c)
        {
            return c.name.Substring(c.name.LastIndexOf('/') + 1);
        }

        void AddClip(AnimationClip c, string newName)
        {
            _states[newName] = new AnimationState { name = newName, clip = c };
        }

        public AnimationClip GetClip(string name)
        {
            return this[name]?.clip;
        }

        public bool Play()
        {
            return clip != null && Play(StateName(clip));
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState s in States.Values)
            {
                s.enabled = false;
            }
            state.enabled = true;
            // Rewinds an animation that is already playing in this stub. Unity leaves its time as
            // it is and only stops the others.
            state.time = state.speed < 0f ? state.length : 0f;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States.Values)
            {
                s.enabled = false;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(States.Values).GetEnumerator();
        }
    }

    public partial class AudioSource : Behaviour
    {
    }
}
