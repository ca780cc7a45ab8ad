// Stand-in for the trigger part of Unity's physics step: after each FixedUpdate, overlapping collider pairs of which
// one is a trigger and one belongs to a Rigidbody get OnTriggerEnter, OnTriggerStay and OnTriggerExit (the other
// Collider as argument), sent as Unity documents: to the trigger collider and the Rigidbody it belongs to, and to the
// Rigidbody (or the collider if none) that touches it; disabled MonoBehaviours too. Overlap is exact for the convex
// shapes (GJK on boxes, spheres, capsules and convex hulls of meshes). A collider that is disabled, deactivated or
// destroyed while overlapping gets no exit, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Step collects the live colliders in instance-ID order and keys each overlapping pair by the
    /// two IDs, so the same pair gets the same key from one call to the next. It checks these keys
    /// against s_overlaps, kept from the previous call, to split the pairs into enters, stays and
    /// exits. It then swaps in the new set and sends the three messages in that order. Overlap
    /// decides contact by running GJK on each collider's ConvexPoints, after a cheap bounds test.
    /// </summary>
    internal static class PhysicsMessages
    {
        private static readonly Dictionary<(int, int), (Collider A, Collider B)> s_overlaps = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void Step()
        {
            var colliders = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID))
            {
                if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                {
                    colliders.Add(c);
                }
            }
            var now = new Dictionary<(int, int), (Collider A, Collider B)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger)
                    {
                        continue;
                    }
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // A pair is dropped here only by each collider's excludeLayers. Unity also
                    // skips pairs whose layers the layer collision matrix keeps apart, so such
                    // pairs get trigger messages here that Unity would not send.
                    if ((ra == null && rb == null) || (ra != null && ra == rb) || Excludes(a, b) || Excludes(b, a))
                    {
                        continue;
                    }
                    Bounds ba = a.bounds, bb = b.bounds;
                    ba.Expand(1e-4f);
                    if (ba.Intersects(bb) && Overlap(a, b))
                    {
                        now[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                    }
                }
            }
            var enters = new List<(Collider, Collider)>();
            var stays = new List<(Collider, Collider)>();
            foreach (var kv in now)
            {
                (s_overlaps.ContainsKey(kv.Key) ? stays : enters).Add(kv.Value);
            }
            var exits = new List<(Collider, Collider)>();
            foreach (var kv in s_overlaps)
            {
                if (!now.ContainsKey(kv.Key) && Alive(kv.Value.A) && Alive(kv.Value.B))
                {
                    exits.Add(kv.Value);
                }
            }
            s_overlaps.Clear();
            foreach (var kv in now)
            {
                s_overlaps[kv.Key] = kv.Value;
            }
            Send("OnTriggerEnter", enters);
            Send("OnTriggerStay", stays);
            Send("OnTriggerExit", exits);
        }

        private static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        private static bool Excludes(Collider c, Collider other) => (c.excludeLayers.value & (1 << other.gameObject.layer)) != 0;

        private static void Send(string message, List<(Collider A, Collider B)> pairs)
        {
            foreach (var (a, b) in pairs)
            {
                SendTo(Recipients(a), message, b);
                SendTo(Recipients(b), message, a);
            }
        }

        // A trigger collider's own object and its Rigidbody's; a plain collider's Rigidbody (or itself).
        private static List<GameObject> Recipients(Collider c)
        {
            var list = new List<GameObject>();
            Rigidbody rb = c.attachedRigidbody;
            if (c.isTrigger || rb == null)
            {
                list.Add(c.gameObject);
            }
            if (rb != null && !list.Contains(rb.gameObject))
            {
                list.Add(rb.gameObject);
            }
            return list;
        }

        private static void SendTo(List<GameObject> targets, string message, Collider other)
        {
            foreach (GameObject go in targets)
            {
                if (go == null || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                {
                    MethodInfo m = mb == null ? null : CoreLoop.FindMethod(mb.GetType(), message, true);
                    if (m == null)
                    {
                        continue;
                    }
                    try
                    {
                        m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { other } : null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }

        // GJK: do the two convex shapes (hulls of points swept by spheres) share a point?
        private static bool Overlap(Collider a, Collider b)
        {
            Vector3[] pa = a.ConvexPoints(out float ra), pb = b.ConvexPoints(out float rb);
            Vector3 Support(Vector3 d)
            {
                Vector3 n = d.normalized;
                return Farthest(pa, d) + n * ra - Farthest(pb, -d) + n * rb;
            }
            Vector3 dir = Centre(pa) - Centre(pb);
            if (dir.sqrMagnitude < 1e-12f)
            {
                dir = Vector3.right;
            }
            var simplex = new List<Vector3> { Support(dir) };
            dir = -simplex[0];
            for (int iteration = 0; iteration < 64; iteration++)
            {
                if (dir.sqrMagnitude < 1e-14f)
                {
                    return true;
                }
                Vector3 p = Support(dir);
                if (Vector3.Dot(p, dir) < 0f)
                {
                    return false;
                }
                simplex.Add(p);
                if (Contains(simplex, ref dir))
                {
                    return true;
                }
            }
            return false;
        }

        private static Vector3 Farthest(Vector3[] points, Vector3 d)
        {
            Vector3 best = points[0];
            float bestDot = Vector3.Dot(best, d);
            for (int i = 1; i < points.Length; i++)
            {
                float dot = Vector3.Dot(points[i], d);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = points[i];
                }
            }
            return best;
        }

        private static Vector3 Centre(Vector3[] points)
        {
            Vector3 sum = Vector3.zero;
            foreach (Vector3 p in points)
            {
                sum += p;
            }
            return sum / points.Length;
        }

        // The simplex's newest point is last. Reduces the simplex to the feature nearest the origin and points dir at
        // the origin from it; true when the simplex holds the origin.
        private static bool Contains(List<Vector3> s, ref Vector3 dir)
        {
            if (s.Count == 2)
            {
                return Line(s, ref dir);
            }
            if (s.Count == 3)
            {
                return Triangle(s, ref dir);
            }
            Vector3 a = s[3], b = s[2], c = s[1], d = s[0];
            if (Outside(a, b, c, d))
            {
                Set(s, c, b, a);
                return Triangle(s, ref dir);
            }
            if (Outside(a, c, d, b))
            {
                Set(s, d, c, a);
                return Triangle(s, ref dir);
            }
            if (Outside(a, d, b, c))
            {
                Set(s, b, d, a);
                return Triangle(s, ref dir);
            }
            return true;
        }

        // Is the origin beyond face abc, on the side away from the opposite vertex?
        private static bool Outside(Vector3 a, Vector3 b, Vector3 c, Vector3 opposite)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            if (Vector3.Dot(n, opposite - a) > 0f)
            {
                n = -n;
            }
            return Vector3.Dot(n, -a) > 0f;
        }

        private static void Set(List<Vector3> s, params Vector3[] points)
        {
            s.Clear();
            s.AddRange(points);
        }

        private static bool Line(List<Vector3> s, ref Vector3 dir)
        {
            Vector3 a = s[1], b = s[0], ab = b - a, ao = -a;
            if (Vector3.Dot(ab, ao) > 0f)
            {
                dir = Vector3.Cross(Vector3.Cross(ab, ao), ab);
                return dir.sqrMagnitude < 1e-14f;
            }
            Set(s, a);
            dir = ao;
            return false;
        }

        private static bool Triangle(List<Vector3> s, ref Vector3 dir)
        {
            Vector3 a = s[2], b = s[1], c = s[0];
            Vector3 ab = b - a, ac = c - a, ao = -a, abc = Vector3.Cross(ab, ac);
            if (Vector3.Dot(Vector3.Cross(abc, ac), ao) > 0f)
            {
                if (Vector3.Dot(ac, ao) > 0f)
                {
                    Set(s, c, a);
                    dir = Vector3.Cross(Vector3.Cross(ac, ao), ac);
                    return dir.sqrMagnitude < 1e-14f;
                }
                Set(s, b, a);
                return Line(s, ref dir);
            }
            if (Vector3.Dot(Vector3.Cross(ab, abc), ao) > 0f)
            {
                Set(s, b, a);
                return Line(s, ref dir);
            }
            float side = Vector3.Dot(abc, ao);
            if (Mathf.Abs(side) < 1e-12f)
            {
                return true;
            }
            dir = side > 0f ? abc : -abc;
            return false;
        }
    }
}
