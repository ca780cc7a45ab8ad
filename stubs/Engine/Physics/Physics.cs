// Stand-in for Unity's UnityEngine.Physics queries (Raycast, RaycastAll, BoxCast), RaycastHit, LayerMask and QueryTriggerInteraction: exact ray tests against the scene's colliders, no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every query here takes one path: Candidates picks the scene's colliders that are enabled, on
    /// an active object, on a layer in the mask and allowed by the trigger setting, and each
    /// collider then runs its own ray test; Raycast keeps the nearest hit and RaycastAll keeps them
    /// all.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        // As Unity: the Transform of the Rigidbody the hit collider belongs to, else of the collider.
        public Transform transform => m_Collider == null ? null : m_Collider.attachedRigidbody != null ? m_Collider.attachedRigidbody.transform : m_Collider.transform;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        // Unity's built-in layers; the project's own layers (its TagManager is not part of src) are
        // given the first free user layer (6 up) the first time a name is asked for.
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        private static readonly string[] s_Layers = CreateLayers();

        private static string[] CreateLayers()
        {
            var layers = new string[32];
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = i < s_Names.Length ? s_Names[i] : "";
            }
            return layers;
        }

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? s_Layers[layer] : "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (s_Layers)
            {
                for (int i = 0; i < 32; i++)
                {
                    if (s_Layers[i] == layerName)
                    {
                        return i;
                    }
                }
                // Unity gives -1 for any name the project has not defined. Here an unknown name, a
                // misspelt one included, takes the next empty slot from layer 6 up, so the first
                // two new names get 6 and 7. Only once all 26 slots from 6 to 31 are taken does it
                // give -1; layer 3 is never handed out.
                for (int i = 6; i < 32; i++)
                {
                    if (s_Layers[i].Length == 0)
                    {
                        s_Layers[i] = layerName;
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                // Since NameToLayer gives a new layer to an unknown name, such a name adds a bit
                // to the mask here, where Unity leaves it out.
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers = true;
        public static bool queriesHitBackfaces = false;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out _);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude > 0f && !float.IsNaN(maxDistance) && maxDistance >= 0f)
            {
                Vector3 dir = direction.normalized;
                foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
                {
                    if (collider.RaycastInternal(origin, dir, maxDistance, out RaycastHit hit))
                    {
                        hits.Add(hit);
                    }
                }
            }
            // The hits come nearest first here, while Unity returns RaycastAll results in no set
            // order, so code that reads the first hit as the nearest works here but not reliably
            // in Unity.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Sweeps the box as a ray through each collider's world bounds grown by the box's extents:
        // exact for axis-aligned boxes, an outer estimate for other shapes.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            if (direction.sqrMagnitude <= 0f)
            {
                return false;
            }
            Vector3 dir = direction.normalized;
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f);
            Vector3 ay = orientation * new Vector3(0f, halfExtents.y, 0f);
            Vector3 az = orientation * new Vector3(0f, 0f, halfExtents.z);
            Vector3 grow = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            bool found = false;
            foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
            {
                Bounds b = collider.bounds;
                Vector3 min = b.min - grow;
                Vector3 max = b.max + grow;
                if (RayBox(center, dir, min, max, out float t, out Vector3 n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    Vector3 p = center + dir * t;
                    hitInfo = new RaycastHit
                    {
                        m_Collider = collider,
                        distance = t,
                        normal = n,
                        point = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z)),
                    };
                    found = true;
                }
            }
            return found;
        }

        private static bool Closest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (direction.sqrMagnitude <= 0f || float.IsNaN(maxDistance) || maxDistance < 0f)
            {
                return false;
            }
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider collider in Candidates(layerMask, query))
            {
                float limit = found ? hitInfo.distance : maxDistance;
                if (collider.RaycastInternal(origin, dir, limit, out RaycastHit hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID))
            {
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && !triggers))
                {
                    continue;
                }
                yield return collider;
            }
        }

        // Slab test of a ray against an axis-aligned box; false when the origin is inside (as PhysX).
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tHit, out Vector3 normal)
        {
            tHit = 0f;
            normal = Vector3.zero;
            double tNear = double.NegativeInfinity;
            double tFar = double.PositiveInfinity;
            int nearAxis = -1;
            double nearSign = 0;
            bool inside = true;
            for (int axis = 0; axis < 3; axis++)
            {
                double oa = o[axis], da = d[axis], lo = min[axis], hi = max[axis];
                if (oa < lo || oa > hi)
                {
                    inside = false;
                }
                if (Math.Abs(da) < 1e-12)
                {
                    if (oa < lo || oa > hi)
                    {
                        return false;
                    }
                    continue;
                }
                double t1 = (lo - oa) / da;
                double t2 = (hi - oa) / da;
                double sign = -1;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    nearAxis = axis;
                    nearSign = sign;
                }
                if (t2 < tFar)
                {
                    tFar = t2;
                }
                if (tNear > tFar)
                {
                    return false;
                }
            }
            if (inside || nearAxis < 0 || tNear < 0 || tFar < 0)
            {
                return false;
            }
            tHit = (float)tNear;
            Vector3 n = Vector3.zero;
            n[nearAxis] = (float)nearSign;
            normal = n;
            return true;
        }

        // Ray against a sphere; false when the origin is inside.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            double ox = o.x - c.x, oy = o.y - c.y, oz = o.z - c.z;
            double b = ox * d.x + oy * d.y + oz * d.z;
            double cc = ox * ox + oy * oy + oz * oz - (double)r * r;
            if (cc <= 0)
            {
                return false;
            }
            double disc = b * b - cc;
            if (disc < 0)
            {
                return false;
            }
            double tt = -b - Math.Sqrt(disc);
            if (tt < 0)
            {
                return false;
            }
            t = (float)tt;
            return true;
        }
    }
}
