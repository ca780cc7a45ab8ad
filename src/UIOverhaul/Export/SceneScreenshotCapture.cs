/*
 * Renders the scene once from a temporary orthographic camera looking straight down and sized to
 * fit every visible renderer, then stores the picture as PNG bytes in ResultBytes. Callers yield
 * on the Coroutine returned by CaptureTopDown and then read ResultBytes. It stays null if no main
 * camera was available for the fallback. The infinite grid and the scene root sphere are hidden
 * for the render and shown again only if they were visible before.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UIOverhaul.AIRender;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Renders a top-down orthographic screenshot of the scene and returns PNG bytes.
    /// </summary>
    public class SceneScreenshotCapture : MonoBehaviour
    {
        private static SceneScreenshotCapture _instance;

        /// <summary>
        /// Fixed 16:9 output size; CaptureTopDownCoroutine's aspect of 16/9 must match it for the
        /// framing to fit.
        /// </summary>
        private const int Width = 1920;
        private const int Height = 1080;

        public static SceneScreenshotCapture Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SceneScreenshotCapture]");
                    _instance = go.AddComponent<SceneScreenshotCapture>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Reset to null at the start of each capture so bytes from an earlier run never pass for a
        /// new result.
        /// </summary>
        public byte[] ResultBytes { get; private set; }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        public Coroutine CaptureTopDown()
        {
            return StartCoroutine(CaptureTopDownCoroutine());
        }

        private IEnumerator CaptureTopDownCoroutine()
        {
            ResultBytes = null;

            Bounds sceneBounds = ComputeSceneBounds();
            Debug.Log($"[Screenshot] Bounds center={sceneBounds.center} size={sceneBounds.size}");

            // A near-zero size means ComputeSceneBounds found no qualifying renderer. The fallback
            // frames a 20-unit cube centred 10 units in front of the main camera.
            if (sceneBounds.size.sqrMagnitude < 0.001f)
            {
                Debug.Log($"[Screenshot] No renderers found, using main camera fallback");
                var mainCam = Camera.main;
                if (mainCam == null)
                {
                    Debug.Log("[Screenshot] No main camera!");
                    yield break;
                }
                sceneBounds = new Bounds(mainCam.transform.position + mainCam.transform.forward * 10f, Vector3.one * 20f);
            }

            var camGo = new GameObject("__ExportCamera__");
            camGo.hideFlags = HideFlags.DontSave;
            var cam = camGo.AddComponent<Camera>();
            camGo.AddComponent<UniversalAdditionalCameraData>();
            cam.orthographic = true;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 1000f;

            float cx = sceneBounds.center.x;
            float cz = sceneBounds.center.z;
            // Placed 100 units up and pitched 90 degrees to look down; with clip planes 0.1 to
            // 1000, it sees everything between y = 99.9 and y = -900.
            camGo.transform.position = new Vector3(cx, 100f, cz);
            camGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

            float aspect = 16f / 9f;
            float sceneZ = sceneBounds.extents.z + 1f;
            float sceneX = sceneBounds.extents.x + 1f;
            // orthographicSize is half the view height, and half the width is that times the
            // aspect. Example: extents x 10 and z 3 give sceneZ 4 and sceneX 11, so the size is
            // max(4, 11 / 1.778) ≈ 6.19, which shows exactly 22 units across.
            cam.orthographicSize = Mathf.Max(sceneZ, sceneX / aspect);

            // Hide scene infrastructure so the screenshot is clean
            var grid = FindAnyObjectByType<InfiniteGridRenderer>();
            bool gridWasVisible = grid != null && grid.IsVisible;
            grid?.SetVisible(false);

            var sphere = AIRenderService.FindSceneRootSphere();
            bool sphereWasActive = sphere != null && sphere.activeSelf;
            if (sphere != null) sphere.SetActive(false);

            // 24-bit depth buffer so geometry sorts correctly in the offscreen render.
            var rt = new RenderTexture(Width, Height, 24, RenderTextureFormat.Default);
            cam.targetTexture = rt;
            // Render draws into rt right away; the coroutine then waits for the end of the frame
            // before reading the pixels back.
            cam.Render();

            yield return new WaitForEndOfFrame();

            RenderTexture.active = rt;
            var tex = new Texture2D(Width, Height, TextureFormat.RGB24, false);
            // ReadPixels copies from RenderTexture.active, which is why rt is made active first;
            // RGB24 drops alpha, so the PNG is opaque.
            tex.ReadPixels(new Rect(0, 0, Width, Height), 0, 0);
            tex.Apply();
            RenderTexture.active = null;

            ResultBytes = tex.EncodeToPNG();
            Debug.Log($"[Screenshot] Captured {ResultBytes.Length} bytes ({Width}x{Height})");

            // The camera is detached from rt before rt is destroyed; the temporary objects are all
            // removed before the scene items are restored.
            cam.targetTexture = null;
            Destroy(rt);
            Destroy(tex);
            Destroy(camGo);

            // Restore scene infrastructure
            if (gridWasVisible) grid.SetVisible(true);
            // Only items that were visible before are re-shown, so things the user had hidden stay
            // hidden.
            if (sphereWasActive) sphere.SetActive(true);
        }

        /// <summary>
        /// Joins the bounds of every active renderer whose GameObject has no hide flags, leaving
        /// out LineRenderers. Returns zero-size bounds when nothing qualifies, which triggers the
        /// fallback.
        /// </summary>
        private static Bounds ComputeSceneBounds()
        {
            var allRenderers = FindObjectsByType<Renderer>(FindObjectsSortMode.None);
            if (allRenderers.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);

            // Becomes true once bounds is seeded from the first qualifying renderer; encapsulating
            // into the default bounds would wrongly pull the origin into the result.
            bool first = false;
            Bounds bounds = default;

            foreach (var r in allRenderers)
            {
                if (!r.gameObject.activeInHierarchy) continue;
                if (r.gameObject.hideFlags != HideFlags.None) continue;
                if (r is LineRenderer) continue;

                if (!first)
                {
                    bounds = r.bounds;
                    first = true;
                }
                else
                {
                    bounds.Encapsulate(r.bounds);
                }
            }

            return bounds;
        }
    }
}
