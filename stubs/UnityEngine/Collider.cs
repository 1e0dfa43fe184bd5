// Stand-in for the Unity engine's Collider, BoxCollider and SphereCollider: shapes in the local space of their
// transform (scaled, rotated) that Physics.Raycast tests; no rigid bodies, triggers or collision messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public abstract Bounds bounds { get; }

        // Enabled colliders of active scene objects, in hierarchy order.
        internal static List<Collider> Live()
        {
            return new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c._enabled);
        }

        // Distance along the (normalized) ray direction to the first surface point, or a negative value for a miss.
        internal abstract float Intersect(Vector3 origin, Vector3 direction, out Vector3 normal);

        internal Vector3 WorldPoint(Vector3 local)
        {
            Vector3 scale = transform.lossyScale;
            return transform.position + SceneQuery.Rotate(transform.rotation,
                new Vector3(local.x * scale.x, local.y * scale.y, local.z * scale.z));
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 _center = new Vector3(0f, 0f, 0f);
        private Vector3 _size = new Vector3(1f, 1f, 1f);

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        private Vector3 HalfExtents()
        {
            Vector3 scale = transform.lossyScale;
            return new Vector3(System.MathF.Abs(_size.x * scale.x) * 0.5f, System.MathF.Abs(_size.y * scale.y) * 0.5f,
                System.MathF.Abs(_size.z * scale.z) * 0.5f);
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 h = HalfExtents();
                Quaternion r = transform.rotation;
                Vector3 ax = SceneQuery.Rotate(r, new Vector3(h.x, 0f, 0f));
                Vector3 ay = SceneQuery.Rotate(r, new Vector3(0f, h.y, 0f));
                Vector3 az = SceneQuery.Rotate(r, new Vector3(0f, 0f, h.z));
                Vector3 extents = new Vector3(System.MathF.Abs(ax.x) + System.MathF.Abs(ay.x) + System.MathF.Abs(az.x),
                    System.MathF.Abs(ax.y) + System.MathF.Abs(ay.y) + System.MathF.Abs(az.y), System.MathF.Abs(ax.z) + System.MathF.Abs(ay.z) + System.MathF.Abs(az.z));
                return new Bounds(WorldPoint(_center), extents * 2f);
            }
        }

        // Oriented box: the ray goes into the box frame (rotation only, so distances stay world distances).
        internal override float Intersect(Vector3 origin, Vector3 direction, out Vector3 normal)
        {
            Quaternion inverse = SceneQuery.Inverse(transform.rotation);
            Vector3 o = SceneQuery.Rotate(inverse, origin - WorldPoint(_center));
            Vector3 d = SceneQuery.Rotate(inverse, direction);
            Vector3 h = HalfExtents();
            float[] os = { o.x, o.y, o.z };
            float[] ds = { d.x, d.y, d.z };
            float[] hs = { h.x, h.y, h.z };
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = 0;
            float sign = 1f;
            normal = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < 3; i++)
            {
                if (System.MathF.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < -hs[i] || os[i] > hs[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i];
                float t2 = (hs[i] - os[i]) / ds[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = System.MathF.Min(tMax, t2);
            }
            if (tMin > tMax || tMax < 0f)
            {
                return -1f;
            }
            if (tMin < 0f)
            {
                // The origin is inside the box: Unity reports no hit for such colliders.
                return -1f;
            }
            Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = SceneQuery.Rotate(transform.rotation, n);
            return tMin;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 _center = new Vector3(0f, 0f, 0f);
        private float _radius = 0.5f;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        private float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return _radius * System.MathF.Max(System.MathF.Abs(s.x), System.MathF.Max(System.MathF.Abs(s.y), System.MathF.Abs(s.z)));
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius() * 2f;
                return new Bounds(WorldPoint(_center), new Vector3(r, r, r));
            }
        }

        internal override float Intersect(Vector3 origin, Vector3 direction, out Vector3 normal)
        {
            Vector3 c = WorldPoint(_center);
            float r = WorldRadius();
            Vector3 oc = origin - c;
            float b = SceneQuery.Dot(oc, direction);
            float q = SceneQuery.Dot(oc, oc) - r * r;
            float disc = b * b - q;
            normal = new Vector3(0f, 0f, 0f);
            if (disc < 0f || q < 0f)
            {
                return -1f;
            }
            float t = -b - System.MathF.Sqrt(disc);
            if (t < 0f)
            {
                return -1f;
            }
            normal = (origin + direction * t - c) * (r > 0f ? 1f / r : 0f);
            return t;
        }
    }
}
