/*
 * Draws the active snap as a dashed line from the source to the target plus a small square around
 * the target. It lives in a single lazily created scene object that owns two line renderers and
 * their runtime-built materials. Show stores the latest snap and enables the lines. LateUpdate
 * then re-lays them every frame while visible, so the marker tracks camera zoom between Show
 * calls. Hide, or a Show with no snap, turns both lines off without destroying anything.
 */
using UnityEngine;

namespace UIOverhaul.Snapping
{
    // World-space connector overlay for the active snap. Two
    // LineRenderers — a dashed TETHER between the source and target snap
    // points, and a SQUARE MARKER around the target point — colored by
    // the kind of the TARGET geometry: ground = light blue, dwg = grey,
    // safezone = orange.
    //
    // The marker keeps a roughly constant on-screen size: its half-side
    // is converted from pixels to world units using the main camera.
    //
    // The overlay hides the instant the snap releases. Callers use
    // `SnapGuideOverlay.Instance.Show` while a snap is active and `Hide`
    // when it ends.
    public class SnapGuideOverlay : MonoBehaviour
    {
        /// <summary>
        /// This is half the side of the marker square; the full square spans about 20 px.
        /// </summary>
        private const float MarkerScreenPx = 10f;
        /// <summary>
        /// The line width is in world units and is shared by the tether and the marker outline.
        /// </summary>
        private const float TetherWidth    = 0.04f;
        // World-Y the overlay sits at. Tiny bias above the ground plane
        // so it doesn't z-fight the grid or DWG linework.
        private const float OverlayY = 0.02f;

        // Colors per kind of target geometry.
        private static readonly Color ColorGroundArea = new Color(0.300f, 0.780f, 1.000f, 1f); // #4cc7ff
        private static readonly Color ColorDwg = new Color(0.780f, 0.780f, 0.820f, 1f); // #c7c7d1
        private static readonly Color ColorSafezone = new Color(1.000f, 0.620f, 0.200f, 1f); // #ff9e33

        /// <summary>
        /// The static instance is cleared in OnDestroy, so the next Instance access builds a new
        /// overlay.
        /// </summary>
        private static SnapGuideOverlay _instance;

        public static SnapGuideOverlay Instance
        {
            get
            {
                // AddComponent runs Awake immediately on the new active GameObject, so _instance
                // is already set by Awake when it is assigned here.
                if (_instance == null)
                {
                    GameObject go = new GameObject("[SnapGuideOverlay]");
                    _instance = go.AddComponent<SnapGuideOverlay>();
                }
                return _instance;
            }
        }

        // LineRenderers built in Awake, both parented under this
        // GameObject so destroying the singleton tears them down.
        private LineRenderer _tether;
        private LineRenderer _marker;

        // Materials — the tether uses a dash texture, the marker is plain.
        private Material _tetherMaterial;
        private Material _markerMaterial;

        private Texture2D _dashTexture;

        private bool _isVisible;

        // Last positions (world, Y already lifted to OverlayY).
        private Vector3 _sourceWorld;
        private Vector3 _targetWorld;
        private Color   _color;

        private void Awake()
        {
            // Keep the singleton contract: a stray second instance
            // retires itself.
            if (_instance != null && _instance != this)
            {
                // Destroying the whole GameObject removes the duplicate before it builds any
                // renderers.
                Destroy(gameObject);
                return;
            }
            _instance = this;

            BuildRenderers();
            // The overlay starts hidden until the first Show with a snap.
            SetActive(false);
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            if (_tetherMaterial != null) Destroy(_tetherMaterial);
            if (_markerMaterial != null) Destroy(_markerMaterial);
            if (_dashTexture != null) Destroy(_dashTexture);
        }

        // Position update + visibility flip. Safe to call every frame.
        public void Show(in SnapResult result)
        {
            // A result without a snap hides the overlay, so callers can pass every solve result
            // straight through.
            if (!result.HasSnap) { Hide(); return; }

            _color = ColorFor(result.Kind);

            _sourceWorld = WithY(result.SourcePoint, OverlayY);
            _targetWorld = WithY(result.TargetPoint, OverlayY);

            // Enabling happens before the layout update, so the first visible frame already has
            // correct positions.
            if (!_isVisible) SetActive(true);
            UpdateRenderers();
        }

        public void Hide()
        {
            // Repeated Hide calls while hidden do nothing.
            if (!_isVisible) return;
            SetActive(false);
        }

        // Re-apply each frame so the marker size follows camera zoom.
        private void LateUpdate()
        {
            if (_isVisible) UpdateRenderers();
        }

        private void BuildRenderers()
        {
            // Only the tether carries the dash texture; the marker material has no texture, so it
            // draws solid.
            _dashTexture    = CreateDashTexture();
            _tetherMaterial = CreateLineMaterial(_dashTexture);
            _markerMaterial = CreateLineMaterial(null);

            GameObject tetherGo = new GameObject("Tether");
            // Passing false keeps the child at the parent's local origin; positions come from
            // world-space points anyway.
            tetherGo.transform.SetParent(transform, false);
            _tether = tetherGo.AddComponent<LineRenderer>();
            _tether.useWorldSpace     = true;
            _tether.positionCount     = 2;
            _tether.sharedMaterial    = _tetherMaterial;
            // Tile mode repeats the dash texture along the line's length instead of stretching it
            // once.
            _tether.textureMode       = LineTextureMode.Tile;
            _tether.startWidth        = TetherWidth;
            _tether.endWidth          = TetherWidth;
            _tether.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _tether.receiveShadows    = false;
            // View alignment turns the line width toward the camera.
            _tether.alignment         = LineAlignment.View;

            GameObject markerGo = new GameObject("Marker");
            markerGo.transform.SetParent(transform, false);
            _marker = markerGo.AddComponent<LineRenderer>();
            _marker.useWorldSpace     = true;
            // Five points draw four sides, with the last point repeating the first, so loop stays
            // off.
            _marker.positionCount     = 5;
            _marker.loop              = false;
            _marker.sharedMaterial    = _markerMaterial;
            _marker.startWidth        = TetherWidth;
            _marker.endWidth          = TetherWidth;
            _marker.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _marker.receiveShadows    = false;
            _marker.alignment         = LineAlignment.View;
        }

        private void UpdateRenderers()
        {
            _tether.startColor = _color;
            _tether.endColor   = _color;
            _tether.SetPosition(0, _sourceWorld);
            _tether.SetPosition(1, _targetWorld);

            // Square around the target, closed by repeating the first corner.
            float half = PixelToWorld(MarkerScreenPx);
            _marker.startColor = _color;
            _marker.endColor   = _color;
            _marker.SetPosition(0, _targetWorld + new Vector3(-half, 0f, -half));
            _marker.SetPosition(1, _targetWorld + new Vector3( half, 0f, -half));
            _marker.SetPosition(2, _targetWorld + new Vector3( half, 0f,  half));
            _marker.SetPosition(3, _targetWorld + new Vector3(-half, 0f,  half));
            _marker.SetPosition(4, _targetWorld + new Vector3(-half, 0f, -half));
        }

        private void SetActive(bool visible)
        {
            _isVisible = visible;
            if (_tether != null) _tether.enabled = visible;
            if (_marker != null) _marker.enabled = visible;
        }

        /// <summary>
        /// Any kind outside these three draws white.
        /// </summary>
        private static Color ColorFor(SnapProviderKind kind)
        {
            switch (kind)
            {
                case SnapProviderKind.GroundArea: return ColorGroundArea;
                case SnapProviderKind.Dwg:        return ColorDwg;
                case SnapProviderKind.Safezone:   return ColorSafezone;
                default:                          return Color.white;
            }
        }

        private static Vector3 WithY(Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        // Converts a screen-pixel length to world units for the main
        // camera. Perspective cameras use the distance to the snap target.
        private static float PixelToWorld(float pixels)
        {
            Camera cam = Camera.main;
            // Without a main camera, a fixed 0.01 units per pixel is used.
            if (cam == null) return pixels * 0.01f;

            if (cam.orthographic)
                return pixels * (cam.orthographicSize * 2f) / Screen.height;

            // The distance is measured to the target and floored at 0.1
            // so the size never falls to zero.
            Vector3 target = _instance != null ? _instance._targetWorld : Vector3.zero;
            float distance = Mathf.Max(0.1f, Vector3.Distance(cam.transform.position, target));
            float viewHeight = 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return pixels * viewHeight / Screen.height;
        }

        private static Material CreateLineMaterial(Texture2D tex)
        {
            // If Sprites/Default is not found, Unlit/Transparent is tried instead.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null) shader = Shader.Find("Unlit/Transparent");

            Material mat = new Material(shader) { name = "SnapGuideLine" };
            if (tex != null) mat.mainTexture = tex;
            return mat;
        }

        // 8x1 texture: four opaque texels then four transparent ones.
        private static Texture2D CreateDashTexture()
        {
            // Point filtering keeps the dash edges hard, and Repeat wrapping lets the pattern tile
            // along the tether.
            Texture2D tex = new Texture2D(8, 1, TextureFormat.RGBA32, false)
            {
                name       = "SnapGuideDash",
                filterMode = FilterMode.Point,
                wrapMode   = TextureWrapMode.Repeat
            };
            Color32 on  = new Color32(255, 255, 255, 255);
            Color32 off = new Color32(255, 255, 255, 0);
            tex.SetPixels32(new[] { on, on, on, on, off, off, off, off });
            // Apply uploads the texels to the GPU; without it, the texture would not show the dash
            // pattern.
            tex.Apply(false, false);
            return tex;
        }
    }
}
