// Stand-in for the Unity engine's Physics queries (Raycast, RaycastAll) with Ray, RaycastHit and Bounds:
// rays are tested against every enabled BoxCollider/SphereCollider of active scene objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = SceneQuery.Normalize(direction);
        }

        public Vector3 origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public Vector3 direction
        {
            get { return _direction; }
            set { _direction = SceneQuery.Normalize(value); }
        }

        public Vector3 GetPoint(float distance)
        {
            return _origin + _direction * distance;
        }

        public override string ToString()
        {
            return "Origin: " + _origin + ", Dir: " + _direction;
        }
    }

    public struct RaycastHit
    {
        internal Collider HitCollider;
        internal Vector3 HitPoint;
        internal Vector3 HitNormal;
        internal float HitDistance;

        public Collider collider
        {
            get { return HitCollider; }
        }

        public Transform transform
        {
            // This is always the collider's own transform; Unity gives the transform of the
            // attached Rigidbody when the hit collider has one.
            get { return HitCollider != null ? HitCollider.transform : null; }
        }

        public Vector3 point
        {
            get { return HitPoint; }
            set { HitPoint = value; }
        }

        public Vector3 normal
        {
            get { return HitNormal; }
            set { HitNormal = value; }
        }

        public float distance
        {
            get { return HitDistance; }
            set { HitDistance = value; }
        }
    }

    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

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

        public Vector3 extents
        {
            get { return _extents; }
            set { _extents = value; }
        }

        public Vector3 min
        {
            get { return _center - _extents; }
        }

        public Vector3 max
        {
            get { return _center + _extents; }
        }

        public bool Contains(Vector3 point)
        {
            Vector3 a = min;
            Vector3 b = max;
            return point.x >= a.x && point.x <= b.x && point.y >= a.y && point.y <= b.y && point.z >= a.z && point.z <= b.z;
        }

        public override string ToString()
        {
            return "Center: " + _center + ", Extents: " + _extents;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance);
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity);
        }

        // Hits sorted by distance (Unity leaves the order unspecified).
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Collider.Live())
            {
                Vector3 normal;
                float distance = collider.Intersect(ray.origin, ray.direction, out normal);
                if (distance >= 0f && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit
                    {
                        HitCollider = collider, HitDistance = distance, HitNormal = normal, HitPoint = ray.GetPoint(distance)
                    });
                }
            }
            hits.Sort((a, b) => a.HitDistance.CompareTo(b.HitDistance));
            return hits.ToArray();
        }
    }

    // Small math and scene helpers shared by the physics, camera and renderer stand-ins.
    internal static class SceneQuery
    {
        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        internal static Vector3 Normalize(Vector3 v)
        {
            float length = System.MathF.Sqrt(Dot(v, v));
            return length > 1e-8f ? new Vector3(v.x / length, v.y / length, v.z / length) : new Vector3(0f, 0f, 0f);
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Vector3((1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }
    }
}
