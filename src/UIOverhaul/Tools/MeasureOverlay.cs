using UnityEngine;
using TMPro;
using UIOverhaul.Units;

namespace UIOverhaul.Tools
{
    /// <summary>
    /// 3D overlay for the measure tool: a cyan line between two endpoints, a
    /// diamond marker at each endpoint, and a TextMeshPro label offset from the
    /// line's midpoint showing the formatted distance.
    ///
    /// All geometry is placed at OverlayY (0.02) as a lightweight flat marker.
    /// </summary>
    public class MeasureOverlay : MonoBehaviour
    {
        private static readonly Color LineColor     = new Color(0f, 0.898f, 1f, 1f);   // #00E5FF
        private static readonly Color EndpointColor = Color.white;

        private const float LineHalfWidth = 0.03f;
        private const float EndpointSize  = 0.12f;
        private const float OverlayY      = 0.02f;
        /// <summary>Perpendicular offset of label from line midpoint (world units).</summary>
        private const float LabelOffset   = 1f;

        private MeshFilter _lineMF;
        private MeshRenderer _lineMR;

        private MeshFilter _endpointMF;
        private MeshRenderer _endpointMR;

        private TextMeshPro  _label;
        private Material _overlayMat;
        private MaterialPropertyBlock _linePB;
        private MaterialPropertyBlock _endpointPB;
        private bool _labelMatFixed;

        // — Mesh buffers —
        private readonly Vector3[] _lineVerts = new Vector3[4];
        private readonly int[] _lineTris    = { 0, 2, 1, 1, 2, 3 };
        private Mesh _lineMesh;

        private readonly Vector3[] _epVerts = new Vector3[8];
        private readonly int[] _epTris = { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 };
        private Mesh _epMesh;

        // — Unity lifecycle —

        private void Awake()
        {
            // Shared overlay material.
            var shader = Shader.Find("UIOverhaul/GizmoHandle");
            if (shader == null)
                shader = Shader.Find("Sprites/Default");
            _overlayMat = new Material(shader) { name = "MeasureOverlay" };
            _linePB     = new MaterialPropertyBlock();
            _endpointPB = new MaterialPropertyBlock();

            // Line
            var lineGO = new GameObject("Line");
            lineGO.transform.SetParent(transform, false);
            _lineMF = lineGO.AddComponent<MeshFilter>();
            _lineMR = lineGO.AddComponent<MeshRenderer>();
            _lineMR.sharedMaterial = _overlayMat;
            _lineMR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _lineMR.receiveShadows = false;
            _linePB.SetColor("_Color", LineColor);
            _lineMR.SetPropertyBlock(_linePB);

            _lineMesh = new Mesh { name = "MeasureLine" };
            _lineMesh.vertices  = _lineVerts;
            _lineMesh.triangles = _lineTris;
            _lineMF.sharedMesh  = _lineMesh;

            // Endpoints
            var epGO = new GameObject("Endpoints");
            epGO.transform.SetParent(transform, false);
            _endpointMF = epGO.AddComponent<MeshFilter>();
            _endpointMR = epGO.AddComponent<MeshRenderer>();
            _endpointMR.sharedMaterial = _overlayMat;
            _endpointMR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _endpointMR.receiveShadows = false;
            _endpointPB.SetColor("_Color", EndpointColor);
            _endpointMR.SetPropertyBlock(_endpointPB);

            _epMesh = new Mesh { name = "MeasureEndpoints" };
            _epMesh.vertices  = _epVerts;
            _epMesh.triangles = _epTris;
            _endpointMF.sharedMesh = _epMesh;

            // Label
            var labelGO = new GameObject("Label");
            labelGO.transform.SetParent(transform, false);
            _label = labelGO.AddComponent<TextMeshPro>();
            _label.fontSize  = 4f;
            _label.color     = Color.white;
            _label.alignment = TextAlignmentOptions.Center;
            _label.enableWordWrapping = false;
            _label.outlineWidth = 0.3f;
            _label.outlineColor = new Color32(0, 0, 0, 200);

            var labelMR = labelGO.GetComponent<MeshRenderer>();
            if (labelMR != null)
            {
                labelMR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                labelMR.receiveShadows = false;
            }

            Hide();
        }

        private void LateUpdate()
        {
            // TMP generates fontMaterial on first enable. One-time patch:
            // renderQueue 4000 and ZTest Always so the label draws IN FRONT
            // of all 3D geometry — critical for top-down view where the label
            // would otherwise be hidden behind depth-tested grid/room meshes.
            if (!_labelMatFixed && _label != null && _label.fontMaterial != null)
            {
                _label.fontMaterial.renderQueue = 4000;
                _label.fontMaterial.SetFloat("unity_GUIZTestMode", 8f); // Always
                _labelMatFixed = true;
            }
        }

        // — Public API —

        public void UpdateMeasurement(Vector3 start, Vector3 end)
        {
            start.y = OverlayY;
            end.y = OverlayY;
            RebuildLine(start, end);
            RebuildEndpoints(start, end);
            UpdateLabel(start, end);
        }

        public void Show()
        {
            _lineMR.enabled = true;
            _endpointMR.enabled = true;
            _label.enabled = true;
        }

        public void Hide()
        {
            _lineMR.enabled = false;
            _endpointMR.enabled = false;
            _label.enabled = false;
            _labelMatFixed = false; // re-patch after TMP regenerates fontMaterial
        }

        // — Building helpers —

        /// <summary>Cyan line quad.</summary>
        private void RebuildLine(Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x;
            float dz = b.z - a.z;
            float len = Mathf.Sqrt(dx * dx + dz * dz);
            if (len < 0.000001f)
            {
                _lineVerts[0] = _lineVerts[1] = _lineVerts[2] = _lineVerts[3] = a;
            }
            else
            {
                float px = -dz / len * LineHalfWidth;
                float pz =  dx / len * LineHalfWidth;

                _lineVerts[0] = new Vector3(a.x + px, OverlayY, a.z + pz);
                _lineVerts[1] = new Vector3(a.x - px, OverlayY, a.z - pz);
                _lineVerts[2] = new Vector3(b.x + px, OverlayY, b.z + pz);
                _lineVerts[3] = new Vector3(b.x - px, OverlayY, b.z - pz);
            }
            _lineMesh.vertices = _lineVerts;
            _lineMesh.RecalculateBounds();
        }

        /// <summary>Two diamond-shaped endpoint markers.</summary>
        private void RebuildEndpoints(Vector3 a, Vector3 b)
        {
            float s = EndpointSize;
            // endpoint A: diamond
            _epVerts[0] = new Vector3(a.x,   OverlayY, a.z + s);
            _epVerts[1] = new Vector3(a.x + s, OverlayY, a.z);
            _epVerts[2] = new Vector3(a.x,   OverlayY, a.z - s);
            _epVerts[3] = new Vector3(a.x - s, OverlayY, a.z);
            // endpoint B: diamond
            _epVerts[4] = new Vector3(b.x,   OverlayY, b.z + s);
            _epVerts[5] = new Vector3(b.x + s, OverlayY, b.z);
            _epVerts[6] = new Vector3(b.x,   OverlayY, b.z - s);
            _epVerts[7] = new Vector3(b.x - s, OverlayY, b.z);

            _epMesh.vertices = _epVerts;
            _epMesh.RecalculateBounds();
        }

        /// <summary>Label at midpoint, formatted distance, rotated to read flat on the ground.</summary>
        private void UpdateLabel(Vector3 a, Vector3 b)
        {
            float dist = Vector3.Distance(a, b);
            _label.text = UnitsManager.FormatLengthF2(dist);

            // Midpoint, offset perpendicular to line direction
            Vector3 mid = (a + b) * 0.5f;
            Vector3 dir = b - a;
            float dirLen = dir.magnitude;
            if (dirLen > 0.000001f)
            {
                dir /= dirLen;
                // Perpendicular in the XZ plane
                var perp = new Vector3(-dir.z, 0f, dir.x);
                mid += perp * LabelOffset;
            }

            // Label sits just above the ground plane
            mid.y = OverlayY + 0.001f;
            _label.transform.position = mid;

            // Rotate to lie flat on the ground, following line direction
            float angle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // Normalise into 0..360
            float angleClamped = ((angle % 360f) + 360f) % 360f;
            float readable = angle;
            // Flip if upside-down so text doesn't read mirrored
            if (angleClamped > 90f && angleClamped < 270f)
                readable += 180f;

            _label.transform.rotation = Quaternion.Euler(90f, readable, 0f);

            // Scale label size with zoom so it stays readable
            float scale = GetLabelScale();
            _label.transform.localScale = Vector3.one * scale;
        }

        private float GetLabelScale()
        {
            var cam = Camera.main;
            if (cam == null) return 1f;

            if (cam.orthographic)
                return cam.orthographicSize * 0.15f;

            return Vector3.Distance(cam.transform.position, _label.transform.position) * 0.08f;
        }

        // — Cleanup —

        private void OnDestroy()
        {
            if (_lineMesh != null) Destroy(_lineMesh);
            if (_epMesh != null)   Destroy(_epMesh);
            if (_overlayMat != null) Destroy(_overlayMat);
        }
    }
}
