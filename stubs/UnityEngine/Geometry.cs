// Stand-in for Unity's engine (UnityEngine): Rect, Bounds, Ray, RaycastHit, Plane, GeometryUtility, Physics.
using System;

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
                    hitInfo = new RaycastHit { collider = box, distance = d };
                }
            }
            return hit;
        }
    }
}
