using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Safezone
{
    /// <summary>
    /// Attached to the same GameObject as SceneObject.
    /// Draws the safezone polygon outline using a LineRenderer on the ground plane.
    ///
    /// The local XZ polygon is handed over in Init.
    /// UpdatePositions() transforms the local polygon to world space when called.
    /// </summary>
    [RequireComponent(typeof(SceneObject))]
    public class SafezoneOutline : MonoBehaviour
    {
        private LineRenderer        _lineRenderer;
        private SceneObject         _sceneObject;
        private List<Vector2>       _localPolygon;

        // Outline colors:
        //   clear       — green
        //   hovered     — blue
        //   selected    — orange
        //   colliding   — red (also when not fully on ground, overrides selection)
        private static readonly Color ClearColor
            = new Color(0.3f, 0.78f, 0.35f, 0.8f);
        private static readonly Color HoverColor
            = new Color(0.4f, 0.7f, 1f, 0.9f);
        private static readonly Color SelectedColor
            = new Color(1f, 0.6f, 0f, 1f);
        private static readonly Color SelectedHoverColor
            = new Color(1f, 0.75f, 0.2f, 1f);
        private static readonly Color CollidingColor
            = new Color(1f, 0.15f, 0.15f, 0.9f);

        private const float LineWidth   = 0.08f;
        private const float GroundOffset = 0.01f;

        private static Material _lineMaterial;

        // ================================================================
        //  INIT
        // ================================================================

        /// <summary>
        /// Initialize with a local-space polygon.
        /// Stores positions relative to the object's local origin,
        /// then transforms to world space.
        /// </summary>
        /// <param name="localPolygon">Points in local space (relative to object origin).</param>
        public void Init(List<Vector2> localPolygon)
        {
            _localPolygon = localPolygon;
            _sceneObject  = GetComponent<SceneObject>();
            CreateLineRenderer();
            UpdatePositions();
            UpdateColor();
        }

        /// <summary>Update the polygon after a flip without recreating the renderer.</summary>
        public void SetPolygon(List<Vector2> localPolygon)
        {
            _localPolygon = localPolygon;
            UpdatePositions();
        }

        // ================================================================
        //  UPDATES
        // ================================================================

        /// <summary>
        /// Transform the local polygon to world space and update the LineRenderer.
        /// Call this if the object moves or rotates.
        /// </summary>
        public void UpdatePositions()
        {
            if (_lineRenderer == null || _localPolygon == null || _localPolygon.Count < 2)
                return;

            // Position of the SafezoneOutline object (= polygon local origin in world space)
            float posX = transform.position.x;
            float posZ = transform.position.z;
            float angleRad = transform.eulerAngles.y * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angleRad);
            float sin = Mathf.Sin(angleRad);

            int n = _localPolygon.Count;
            _lineRenderer.positionCount = n + 1;

            for (int i = 0; i <= n; i++)
            {
                Vector2 pt  = _localPolygon[i % n];
                float   wx  = pt.x * cos + pt.y * sin + posX;
                float   wz  = -pt.x * sin + pt.y * cos + posZ;
                Vector3 pos = new Vector3(wx, GroundOffset, wz);
                _lineRenderer.SetPosition(i, pos);
            }
        }

        /// <summary>Toggle visibility of the safezone outline.</summary>
        public void SetVisible(bool visible)
        {
            if (_lineRenderer != null)
                _lineRenderer.enabled = visible;
        }

        /// <summary>Update line color based on object state.</summary>
        public void UpdateColor()
        {
            if (_lineRenderer == null || _sceneObject == null) return;

            Color color;
            if (_sceneObject.IsColliding || _sceneObject.IsMissingGround)
                color = CollidingColor;
            else if (_sceneObject.IsSelected && _sceneObject.IsHovered)
                color = SelectedHoverColor;
            else if (_sceneObject.IsSelected)
                color = SelectedColor;
            else if (_sceneObject.IsHovered)
                color = HoverColor;
            else
                color = ClearColor;

            _lineRenderer.startColor = color;
            _lineRenderer.endColor   = color;
        }

        // ================================================================
        //  INTERNALS
        // ================================================================

        private void CreateLineRenderer()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            if (_lineRenderer != null) return;

            _lineRenderer = gameObject.AddComponent<LineRenderer>();
            _lineRenderer.material = GetLineMaterial();
            _lineRenderer.startWidth = LineWidth;
            _lineRenderer.endWidth = LineWidth;
            _lineRenderer.useWorldSpace = true;
            _lineRenderer.loop = false;
            _lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _lineRenderer.receiveShadows = false;
            _lineRenderer.allowOcclusionWhenDynamic = false;
            _lineRenderer.startColor = ClearColor;
            _lineRenderer.endColor = ClearColor;
        }

        private static Material GetLineMaterial()
        {
            if (_lineMaterial != null) return _lineMaterial;
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
                shader = Shader.Find("Unlit/Color");
            _lineMaterial = new Material(shader);
            _lineMaterial.name = "SafezoneOutline";
            return _lineMaterial;
        }

        void OnDestroy()
        {
            if (_lineRenderer != null)
                Destroy(_lineRenderer);
        }
    }
}
