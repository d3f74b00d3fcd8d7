// Stand-in for Unity's engine (UnityEngine): Rect, Bounds, Ray, RaycastHit, Plane, GeometryUtility, Physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

    }

    [Serializable]
    public partial struct Bounds
    {
        Vector3 _center;
        Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _extents * 2f; }
            set { _extents = value * 0.5f; }
        }

        internal Vector3 extents => _extents;

        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;

        void SetMinMax(Vector3 min, Vector3 max)
        {
            _extents = (max - min) * 0.5f;
            _center = min + _extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        // Local bounds of an object carried into the world: the box around their corners through its transform.
        internal static Bounds InWorld(Transform t, Bounds local)
        {
            var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            Vector3 e = local.extents;
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }

    public partial struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; set; }
    }

    public partial struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 normal, float d)
        {
            this.normal = normal.normalized;
            distance = d;
        }

        internal float GetDistanceToPoint(Vector3 p)
        {
            return Vector3.Dot(normal, p) + distance;
        }
    }

    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 pos = t.position, f = t.forward, r = t.right, u = t.up;
            float halfV = camera.fov * 0.5f * Mathf.Deg2Rad;
            float halfH = (float)Math.Atan(Math.Tan(halfV) * camera.aspect);
            Plane Side(Vector3 n) => new Plane(n, -Vector3.Dot(n.normalized, pos));
            return new[]
            {
                Side(Quaternion.AngleAxis(90f - halfH * Mathf.Rad2Deg, u) * f),
                Side(Quaternion.AngleAxis(halfH * Mathf.Rad2Deg - 90f, u) * f),
                Side(Quaternion.AngleAxis(90f - halfV * Mathf.Rad2Deg, r) * f),
                Side(Quaternion.AngleAxis(halfV * Mathf.Rad2Deg - 90f, r) * f),
                new Plane(f, -Vector3.Dot(f, pos + f * camera.nearClipPlane)),
                new Plane(-f, Vector3.Dot(f, pos + f * camera.farClipPlane))
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 e = bounds.extents;
                float r = e.x * Math.Abs(p.normal.x) + e.y * Math.Abs(p.normal.y) + e.z * Math.Abs(p.normal.z);
                if (p.GetDistanceToPoint(bounds.center) + r < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static partial class Physics
    {
        static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();

        // The contacts that begin in a physics step, as Unity reports them after FixedUpdate: a box collider that
        // belongs to a rigidbody (on its object or above) comes to overlap another box collider by their world
        // bounds. With a trigger on either side both objects get OnTriggerEnter(the other collider); two solid
        // colliders, one of them moved by physics (not kinematic), get OnCollisionEnter(the contact). Nothing is
        // pushed or falls.
        internal static void Step()
        {
            var boxes = new List<(BoxCollider box, Bounds bounds, Rigidbody body)>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (go.activeInHierarchy && go.GetComponent<BoxCollider>() is BoxCollider box && box.enabled)
                {
                    Transform t = go.transform;
                    while (t != null && t.GetComponent<Rigidbody>() == null)
                    {
                        t = t.parent;
                    }
                    boxes.Add((box, Bounds.InWorld(go.transform, new Bounds(box.center, box.size)), t != null ? t.GetComponent<Rigidbody>() : null));
                }
            }
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = 0; j < boxes.Count; j++)
                {
                    var (a, b) = (boxes[i], boxes[j]);
                    bool trigger = a.box.isTrigger || b.box.isTrigger;
                    if (a.body == null || a.body == b.body || b.body != null && j < i || !Overlap(a.bounds, b.bounds)
                        || !trigger && a.body.isKinematic && (b.body == null || b.body.isKinematic))
                    {
                        continue;
                    }
                    touching.Add((a.box, b.box));
                    if (!_contacts.Contains((a.box, b.box)))
                    {
                        a.box.gameObject.SendMessage(trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)b.box : new Collision { collider = b.box }, SendMessageOptions.DontRequireReceiver);
                        b.box.gameObject.SendMessage(trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)a.box : new Collision { collider = a.box }, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            _contacts = touching;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            float best = distance;
            bool hit = false;
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (go.activeInHierarchy && go.GetComponent<BoxCollider>() is BoxCollider box && box.enabled
                    && box.Intersect(ray, out float d) && d <= best)
                {
                    best = d;
                    hit = true;
                    // Only the collider and the distance are filled in, and point keeps its
                    // default value. Unity also gives the world point where the ray hit.
                    hitInfo = new RaycastHit { collider = box, distance = d };
                }
            }
            return hit;
        }
    }
}
