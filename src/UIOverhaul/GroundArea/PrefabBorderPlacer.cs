/*
 * Keeps a set of prefab copies spread along a ground area's border. Every setter and every Rebuild
 * call first destroys the old copies. It then asks SplineSampler for evenly spaced points and
 * tangents and spawns one copy per point under a shared child container. The container is the
 * single switch for showing or hiding all copies, and the copies are destroyed again when the
 * component is.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.GroundArea
{
    /// <summary>
    /// Places instances of a prefab along the border path of a GroundArea.
    /// Instances face tangentially along the curve and can be visually
    /// hidden without destroying them (re-shows instantly on edit mode).
    /// </summary>
    public class PrefabBorderPlacer : MonoBehaviour
    {
        [Header("Border Prefab")]
        [Tooltip("The prefab to place along the border. Set via UI or code.")]
        [SerializeField] private GameObject _prefab;

        [Tooltip("World-space distance between prefab instances.")]
        [SerializeField] private float _spacing = 1.5f;

        [Tooltip("Y-axis rotation offset applied to each instance (degrees).")]
        [SerializeField] private float _rotationOffset = 0f;

        [Tooltip("Scale multiplier for each placed instance.")]
        [SerializeField] private float _scale = 1f;

        private readonly List<GameObject> _instances = new List<GameObject>();
        private Transform _container;

        #region Public API

        public GameObject Prefab
        {
            get => _prefab;
            set { _prefab = value; Rebuild(); }
        }

        public float Spacing
        {
            get => _spacing;
            // Setters clamp their value and rebuild at once from the attached GroundArea. A
            // spacing below 0.1 becomes 0.1, and a scale below 0.01 becomes 0.01.
            set { _spacing = Mathf.Max(0.1f, value); Rebuild(); }
        }

        public float RotationOffset
        {
            get => _rotationOffset;
            set { _rotationOffset = value; Rebuild(); }
        }

        public float Scale
        {
            get => _scale;
            set { _scale = Mathf.Max(0.01f, value); Rebuild(); }
        }

        public bool HasPrefab => _prefab != null;

        public int InstanceCount => _instances.Count;

        /// <summary>
        /// Rebuild instances along the given polyline.
        /// </summary>
        public void Rebuild(IReadOnlyList<Vector2> polyline = null, bool closed = true)
        {
            // Clearing comes first, so passing no usable polyline or prefab leaves the border
            // empty rather than stale.
            ClearInstances();

            if (_prefab == null || polyline == null || polyline.Count < 2)
                return;

            if (_spacing < 0.1f)
                return;

            EnsureContainer();

            SplineSampler.SampleEquidistant(polyline, closed, _spacing, out var positions, out var forwards);

            for (int i = 0; i < positions.Count; i++)
            {
                GameObject instance = Instantiate(_prefab, _container);
                // DontSave keeps generated copies out of saved scenes.
                instance.hideFlags = HideFlags.DontSave;

                // Path points are XY values laid onto the ground plane: x stays x, y becomes world
                // z, and height is 0.
                instance.transform.position = new Vector3(positions[i].x, 0f, positions[i].y);

                // Atan2(x, y) yields a yaw measured from world +Z. Example: tangent (1, 0) gives
                // 90°, facing +X, before the offset is added.
                float angle = Mathf.Atan2(forwards[i].x, forwards[i].y) * Mathf.Rad2Deg;
                instance.transform.rotation = Quaternion.Euler(0f, angle + _rotationOffset, 0f);

                instance.transform.localScale = Vector3.one * _scale;

                _instances.Add(instance);
            }
        }

        /// <summary>
        /// Rebuild from the parent GroundArea's SampledPoints.
        /// </summary>
        public void Rebuild()
        {
            // Under C# overload rules, a call with no arguments binds to this overload rather than
            // the one with optional parameters. An open area is sampled as an open polyline.
            GroundArea area = GetComponent<GroundArea>();
            if (area != null)
                Rebuild(area.SampledPoints, !area.IsOpen);
        }

        /// <summary>
        /// Show/hide instances without destroying them (used on edit-mode enter/exit).
        /// </summary>
        public void SetInstancesVisible(bool visible)
        {
            // Only the container is toggled, so the copies keep their placement and reappear
            // without rebuilding.
            if (_container != null)
                _container.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Permanently remove all instances.
        /// </summary>
        public void ClearInstances()
        {
            foreach (var go in _instances)
            {
                // DestroyImmediate removes the copies in the same frame, before new ones are
                // spawned.
                if (go != null)
                    DestroyImmediate(go);
            }
            _instances.Clear();
        }

        #endregion

        #region Private

        private void EnsureContainer()
        {
            if (_container != null)
                return;

            // Look for existing container child by name.
            var existing = transform.Find("__BorderPrefabs__");
            // An existing child with the container name is reused, so repeated setup does not
            // stack containers.
            if (existing != null)
            {
                _container = existing;
                return;
            }

            var go = new GameObject("__BorderPrefabs__");
            go.transform.SetParent(transform, false);
            go.hideFlags = HideFlags.DontSave;
            _container = go.transform;
        }

        private void OnDestroy()
        {
            ClearInstances();
        }

        #endregion
    }
}
