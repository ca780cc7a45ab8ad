using System;
using System.Collections.Generic;
using UnityEngine;
using Clipper2Lib;
using UIOverhaul.GroundArea;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Singleton that manages catalog product safezones.
    ///
    /// Geometry source priority:
    /// 1. Bundled per-product polygon (Resources/Safezones/{code}.json)
    /// 2. Per-model file polygon, aligned to the model's bounds
    /// 3. Bounding-box rectangle fallback
    ///
    /// Safezone line color:
    ///   Green  (#4CC759)  — clear, no overlaps
    ///   Blue   (#66B3FF)  — hovered
    ///   Orange (#FF9900)  — selected
    ///   Red    (#FF2626)  — colliding with another safezone or not fully on ground
    ///
    /// Visibility is persisted in PlayerPrefs.
    /// </summary>
    public class SafezoneManager : MonoBehaviour
    {
        private static SafezoneManager _instance;
        public static SafezoneManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SafezoneManager]");
                    _instance = go.AddComponent<SafezoneManager>();
                }
                return _instance;
            }
        }

        // ================================================================
        //  DATA
        // ================================================================
        private class Entry
        {
            public SceneObject          Object;
            public string               ProductCode;
            /// <summary>Local-space polygon vertices (X, Y) relative to object origin.</summary>
            public List<Vector2>        LocalPolygon;
            public SafezoneOutline      Outline;
            /// <summary>True if the safezone polygon has been mirrored.</summary>
            public bool IsFlipped;
        }

        private readonly Dictionary<SceneObject, Entry> _entries = new();

        /// <summary>Objects whose safezone collides with another.</summary>
        private readonly HashSet<SceneObject> _colliding = new();

        private bool _areSafezonesVisible = true;

        // ================================================================
        //  EVENTS
        // ================================================================

        /// <summary>Fired when safezone visibility changes.</summary>
        public event Action<bool> OnVisibilityChanged;

        /// <summary>Fired when a safezone collision state changes.</summary>
        public event Action OnCollisionStateChanged;

        public bool AreSafezonesVisible => _areSafezonesVisible;

        // ================================================================
        //  LIFECYCLE
        // ================================================================
        private const string VisibilityPrefKey = "Safezone.Visible";

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            _areSafezonesVisible = PlayerPrefs.GetInt(VisibilityPrefKey, 1) != 0;
        }

        /// <summary>
        /// Show or hide all safezone outlines. Persists the setting.
        /// </summary>
        public void SetAllVisible(bool visible)
        {
            if (_areSafezonesVisible == visible) return;

            _areSafezonesVisible = visible;
            PlayerPrefs.SetInt(VisibilityPrefKey, visible ? 1 : 0);

            foreach (var entry in _entries.Values)
            {
                if (entry.Outline != null)
                    entry.Outline.SetVisible(visible);
            }

            OnVisibilityChanged?.Invoke(visible);
        }

        // ================================================================
        //  REGISTRATION
        // ================================================================

        /// <summary>
        /// Register an object's safezone. Call after the prefab is fully loaded.
        /// Generates a bounding-box fallback polygon if no catalog polygon exists.
        /// </summary>
        public void Register(SceneObject obj, string productCode)
        {
            if (obj == null || _entries.ContainsKey(obj)) return;

            // Look up precise polygon (static or model-specific)
            List<Vector2> polygon = SafezonePolygonDatabase.GetPolygon(
                productCode, obj.Bounds, obj.transform.position);

            bool usingCatalogPolygon = polygon != null;
            if (polygon == null)
            {
                polygon = GenerateBoundsPolygon(obj);
            }

            var outline = obj.GetComponent<SafezoneOutline>();
            if (outline == null)
                outline = obj.gameObject.AddComponent<SafezoneOutline>();

            outline.Init(polygon);
            outline.SetVisible(_areSafezonesVisible);

            _entries[obj] = new Entry
            {
                Object       = obj,
                ProductCode  = productCode,
                LocalPolygon = polygon,
                Outline      = outline
            };

            Debug.Log($"[SafezoneManager] Registered '{productCode}' " +
                      $"({polygon.Count} vertices, {(usingCatalogPolygon ? "custom/aligned" : "bbox")})");

            // Apply persisted flip state (after entry exists in dictionary)
            if (SafezoneFlipPreferences.Get(productCode))
                FlipSafezone(obj);

            EnsureGroundSubscribed();
            RecheckCollisions();
            RecheckGroundCoverage();
        }

        /// <summary>
        /// Remove a previously registered object's safezone.
        /// </summary>
        public void Unregister(SceneObject obj)
        {
            if (obj == null || !_entries.Remove(obj)) return;

            // Clear collision state
            if (_colliding.Remove(obj))
                obj.IsColliding = false;

            RecheckCollisions();
        }

        // ================================================================
        //  COLLISION DETECTION
        // ================================================================

        /// <summary>
        /// Check all safezone pairs for overlap using polygon clipping.
        /// Updates IsColliding on all objects and refreshes outline colors.
        /// </summary>
        public void RecheckCollisions()
        {
            // Pass 1 — work out which entries actually overlap. Done without
            // mutating obj state so IsColliding stays the single source of
            // truth for notifications.
            var newlyColliding = new HashSet<SceneObject>();
            var worldPolygons  = new List<(SceneObject obj, PathD poly)>();

            foreach (var kvp in _entries)
            {
                var entry   = kvp.Value;
                if (entry.Object == null || !entry.Object.gameObject.activeInHierarchy)
                    continue;

                var worldPoly = TransformToWorld(entry.LocalPolygon, entry.Object.transform);
                worldPolygons.Add((entry.Object, worldPoly));
            }

            for (int i = 0; i < worldPolygons.Count; i++)
            {
                for (int j = i + 1; j < worldPolygons.Count; j++)
                {
                    var subj = new PathsD();
                    subj.Add(worldPolygons[i].poly);
                    var clip = new PathsD();
                    clip.Add(worldPolygons[j].poly);

                    var intersection = Clipper.Intersect(subj, clip, FillRule.NonZero);

                    if (intersection != null && intersection.Count > 0
                        && intersection[0].Count >= 3)
                    {
                        newlyColliding.Add(worldPolygons[i].obj);
                        newlyColliding.Add(worldPolygons[j].obj);
                    }
                }
            }

            // Pass 2 — diff against the current state, apply changes and
            // refresh the outlines.
            bool anyChanged = false;
            foreach (var kvp in _entries)
            {
                var entry = kvp.Value;
                if (entry.Object == null) continue;

                bool wasColliding = _colliding.Contains(entry.Object);
                bool isColliding  = newlyColliding.Contains(entry.Object);

                if (wasColliding != isColliding)
                {
                    entry.Object.IsColliding = isColliding;
                    anyChanged = true;
                }

                if (entry.Outline != null)
                {
                    entry.Outline.UpdatePositions();
                    entry.Outline.UpdateColor();
                }
            }

            _colliding.Clear();
            foreach (var obj in newlyColliding)
                _colliding.Add(obj);

            if (anyChanged)
            {
                Debug.Log($"[SafezoneManager] Collision state changed. " +
                          $"{_colliding.Count} objects colliding.");
                OnCollisionStateChanged?.Invoke();
            }

            RecheckGroundCoverage();
        }

        /// <summary>
        /// Flag every active registered object whose safezone is not fully
        /// covered by the closed ground areas.
        /// </summary>
        public void RecheckGroundCoverage()
        {
            var grounds = CollectGroundPaths();
            foreach (var kvp in _entries)
            {
                var entry = kvp.Value;
                if (entry.Object == null || !entry.Object.gameObject.activeInHierarchy)
                    continue;

                var worldPoly = TransformToWorld(entry.LocalPolygon, entry.Object.transform);
                entry.Object.IsMissingGround = !IsFullyCovered(worldPoly, grounds);
            }
        }

        /// <summary>Get the world-space polygon for a registered object.</summary>
        public PathD GetWorldPolygon(SceneObject obj)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry))
                return null;
            return TransformToWorld(entry.LocalPolygon, obj.transform);
        }

        /// <summary>True if any registered safezone is currently colliding.</summary>
        public bool HasCollisions => _colliding.Count > 0;

        // ================================================================
        //  FLIP
        // ================================================================

        /// <summary>Mirror the safezone polygon across its center point.</summary>
        public void FlipSafezone(SceneObject obj)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry))
                return;

            // Mirror center: the box collider's center in local space
            var collider = obj.GetComponent<BoxCollider>();
            Vector2 localCenter = collider != null
                ? new Vector2(collider.center.x, collider.center.z)
                : Vector2.zero;

            var flipped = new List<Vector2>(entry.LocalPolygon.Count);
            foreach (var pt in entry.LocalPolygon)
                flipped.Add(new Vector2(2f * localCenter.x - pt.x, 2f * localCenter.y - pt.y));

            entry.LocalPolygon = flipped;
            entry.IsFlipped    = !entry.IsFlipped;
            if (entry.Outline != null)
                entry.Outline.SetPolygon(flipped);

            Debug.Log($"[SafezoneManager] Flipped safezone for '{entry.ProductCode}' (flipped={entry.IsFlipped})");
            RecheckCollisions();
        }

        /// <summary>True if the object's safezone has been flipped from its default orientation.</summary>
        public bool IsFlipped(SceneObject obj)
        {
            return obj != null && _entries.TryGetValue(obj, out var entry) && entry.IsFlipped;
        }

        /// <summary>
        /// Test whether a world-space ground point lies inside this object's
        /// current safezone polygon. Returns false if the object isn't
        /// registered; a point exactly on the edge is treated as inside.
        /// </summary>
        public bool ContainsWorldPoint(SceneObject obj, Vector3 worldPoint)
        {
            if (obj == null || !_entries.TryGetValue(obj, out var entry))
                return false;

            var polyWorld = TransformToWorld(entry.LocalPolygon, obj.transform);
            var pt = new PointD(worldPoint.x, worldPoint.z);
            var result = Clipper.PointInPolygon(pt, polyWorld);
            return result != PointInPolygonResult.IsOutside;
        }

        // ================================================================
        //  HELPERS
        // ================================================================

        /// <summary>
        /// Transform a local-space polygon to a world-space Clipper PathD,
        /// projecting onto the XZ ground plane.
        /// </summary>
        private static PathD TransformToWorld(List<Vector2> localPoly, Transform transform)
        {
            var path = new PathD(localPoly.Count);
            // Compute final ground position from the same values the outline uses:
            // localPos + transform.position, then squash Y
            float posX = transform.position.x;
            float posZ = transform.position.z;

            // Only Y rotation affects ground-plane safezone shape
            float angleRad = transform.eulerAngles.y * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angleRad);
            float sin = Mathf.Sin(angleRad);

            foreach (var pt in localPoly)
            {
                double wx = pt.x * cos + pt.y * sin + posX;
                double wz = -pt.x * sin + pt.y * cos + posZ;
                path.Add(new PointD(wx, wz));
            }
            return path;
        }

        /// <summary>
        /// Fallback: generate a rectangle polygon from the SceneObject's bounds.
        /// Returns polygon in local space (XZ relative to object origin).
        /// </summary>
        private static List<Vector2> GenerateBoundsPolygon(SceneObject obj)
        {
            var bounds = obj.Bounds;
            var pos    = obj.transform.position;

            float minX = bounds.min.x - pos.x;
            float maxX = bounds.max.x - pos.x;
            float minZ = bounds.min.z - pos.z;
            float maxZ = bounds.max.z - pos.z;

            // Bounds are world-aligned; undo the Y rotation that TransformToWorld re-applies
            float angleRad = obj.transform.eulerAngles.y * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angleRad);
            float sin = Mathf.Sin(angleRad);

            return new List<Vector2>
            {
                UnrotateY(minX, minZ, cos, sin),
                UnrotateY(maxX, minZ, cos, sin),
                UnrotateY(maxX, maxZ, cos, sin),
                UnrotateY(minX, maxZ, cos, sin)
            };
        }

        private static Vector2 UnrotateY(float dx, float dz, float cos, float sin)
        {
            return new Vector2(dx * cos - dz * sin, dx * sin + dz * cos);
        }
        private const double UncoveredAreaTolerance = 1e-3;

        // ---- Coverage helpers --------------------------------------------

        private static PathsD CollectGroundPaths()
        {
            var paths = new PathsD();
            if (!GroundAreaManager.Exists) return paths;
            var areas = GroundAreaManager.Instance.Areas;
            if (areas == null) return paths;
            foreach (var ga in areas)
            {
                if (ga == null || ga.IsOpen) continue;
                var pts = ga.SampledPoints;
                if (pts == null || pts.Count < 3) continue;
                var path = new PathD(pts.Count);
                foreach (var p in pts) path.Add(new PointD(p.x, p.y));
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// True when (poly \ grounds) has near-zero area — i.e. every part of
        /// `poly` lies inside the union of `grounds`. The 0.001 m² tolerance
        /// absorbs small clipping and simplification error along the seams.
        /// </summary>
        private static bool IsFullyCovered(PathD worldPoly, PathsD grounds)
        {
            if (grounds == null || grounds.Count == 0) return false;

            var subject = new PathsD();
            subject.Add(worldPoly);
            var diff = Clipper.Difference(subject, grounds, FillRule.NonZero);

            if (diff == null || diff.Count == 0) return true;

            double uncoveredArea = 0.0;
            foreach (var p in diff)
                uncoveredArea += Math.Abs(Clipper.Area(p));
            return uncoveredArea < UncoveredAreaTolerance;
        }

        // ---- Live GroundArea subscriptions -------------------------------
        private bool _groundSubscribed;

        private void EnsureGroundSubscribed()
        {
            if (_groundSubscribed) return;
            var mgr = GroundAreaManager.Instance;
            mgr.OnAreasChanged  += RecheckGroundCoverage;
            mgr.OnAreaModified  += RecheckGroundCoverage;
            _groundSubscribed = true;
        }

        void OnDestroy()
        {
            if (_groundSubscribed && GroundAreaManager.Exists)
            {
                var mgr = GroundAreaManager.Instance;
                mgr.OnAreasChanged -= RecheckGroundCoverage;
                mgr.OnAreaModified -= RecheckGroundCoverage;
            }
        }
    }
}
