/*
 * Renders decorative items to small square textures, keeping them in a memory cache and as PNG
 * files on disk. Request checks memory, then disk, then joins or starts a capture coroutine.
 * Capture builds the model at a parked spot and frames a disabled camera on its bounds. It then
 * renders once, reads the pixels back and tears the temporary objects down. FireListeners hands
 * the result to every callback queued for that id, so one render serves any number of overlapping
 * requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace UIOverhaul.Decoratives
{
        // Off-screen "capture studio" that renders any DecorativeItem to a cached Texture2D
        // for use as a UI thumbnail. Callers hand an item to Request, we queue a
        // coroutine in the parked capture zone, and the captured texture lands in the
        // mem cache keyed on item.id. Disk persistence (PNG under persistentDataPath)
        // means later requests just do a Texture2D.LoadImage from disk.
        //
        // The captured texture is independent of any placed item: we always rebuild
        // the prefab (or placeholder) into the parked zone, frame the camera on its
        // bounds, render, and discard.
        public class DecorativeThumbnailRenderer : MonoBehaviour
        {
                /// <summary>
                /// Sets the capture root's height; Capture derives the X offset from the item id.
                /// </summary>
                private const float CaptureWorldOffsetY = 10000f;
                /// <summary>
                /// Edge length in pixels of both the render target and the resulting texture.
                /// </summary>
                private const int ThumbnailSize = 192;

                private static DecorativeThumbnailRenderer _instance;

                /// <summary>
                /// Textures keyed by item id and handed to every caller; ClearAllCaches destroys
                /// them.
                /// </summary>
                private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
                /// <summary>
                /// Callbacks waiting on a running capture, keyed by item id. An entry is added when
                /// a capture starts and removed by FireListeners when it ends.
                /// </summary>
                private readonly Dictionary<string, List<Action<Texture2D>>> _inflight = new Dictionary<string, List<Action<Texture2D>>>();

                /// <summary>
                /// Created lazily and kept across scene loads with DontDestroyOnLoad, so the caches
                /// and running coroutines survive a scene change.
                /// </summary>
                public static DecorativeThumbnailRenderer Instance
                {
                        get
                        {
                                if (_instance == null)
                                {
                                        GameObject go = new GameObject("[DecorativeThumbnailRenderer]");
                                        DontDestroyOnLoad(go);
                                        _instance = go.AddComponent<DecorativeThumbnailRenderer>();
                                }

                                return _instance;
                        }
                }

                private string DiskCacheDir => Path.Combine(Application.persistentDataPath, "DecorativeThumbs");

                /// <summary>
                /// On a memory or disk hit the callback runs inside this call; otherwise it runs a
                /// frame or more later, when Capture finishes. A second request for an id already
                /// being captured just joins the waiting list.
                /// </summary>
                public void Request(DecorativeItem item, Action<Texture2D> onReady)
                {
                        if (item == null || onReady == null)
                        {
                                return;
                        }

                        // The null test also catches a texture that was destroyed while still in
                        // the dictionary.
                        if (_cache.TryGetValue(item.id, out Texture2D cached) && cached != null)
                        {
                                onReady(cached);
                                return;
                        }

                        Texture2D fromDisk = TryLoadFromDisk(item);
                        if (fromDisk != null)
                        {
                                _cache[item.id] = fromDisk;
                                onReady(fromDisk);
                                return;
                        }

                        if (_inflight.TryGetValue(item.id, out List<Action<Texture2D>> waiters))
                        {
                                waiters.Add(onReady);
                                return;
                        }

                        // Registered before the coroutine starts, so any Request for the same id
                        // that arrives before it finishes lands in this list.
                        _inflight[item.id] = new List<Action<Texture2D>> { onReady };
                        StartCoroutine(Capture(item));
                }

                /// <summary>
                /// Starts one capture per uncached item, all in the same frame; the empty callback
                /// exists only to fill the caches.
                /// </summary>
                public void WarmAll()
                {
                        foreach (DecorativeItem item in DecorativeManifest.Items)
                        {
                                Request(item, _ => { });
                        }
                }

                private Texture2D TryLoadFromDisk(DecorativeItem item)
                {
                        string path = DiskCachePathFor(item);
                        if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        {
                                return null;
                        }

                        try
                        {
                                byte[] bytes = File.ReadAllBytes(path);
                                // LoadImage replaces the 2×2 size with the PNG's own size. If
                                // decoding fails, the texture is destroyed and null is returned.
                                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                                if (tex.LoadImage(bytes))
                                {
                                        return tex;
                                }

                                Destroy(tex);
                        }
                        catch (Exception e)
                        {
                                Debug.LogWarning("[DecorativeThumbnailRenderer] Disk load failed for " + item.id + ": " + e.Message);
                        }

                        return null;
                }

                /// <summary>
                /// Failures are only logged. The texture stays in the memory cache, but later loads
                /// from disk miss and trigger a recapture.
                /// </summary>
                private void TrySaveToDisk(DecorativeItem item, Texture2D tex)
                {
                        string path = DiskCachePathFor(item);
                        if (string.IsNullOrEmpty(path))
                        {
                                return;
                        }

                        try
                        {
                                Directory.CreateDirectory(DiskCacheDir);
                                byte[] png = tex.EncodeToPNG();
                                File.WriteAllBytes(path, png);
                        }
                        catch (Exception e)
                        {
                                Debug.LogWarning("[DecorativeThumbnailRenderer] Disk save failed for " + item.id + ": " + e.Message);
                        }
                }

                // Cache key encodes anything in the manifest entry that would change the
                // visual on next render. Edits to scale / euler angles / prefab path then
                // automatically regenerate; old cache files stay in the cache folder
                // until ClearAllCaches.
                private string DiskCachePathFor(DecorativeItem item)
                {
                        // Slashes become underscores so the tag stays one file name. PrefabPath
                        // "Trees/Oak" gives "prefab-Trees_Oak"; without a prefab, placeholder
                        // "TreeTall" gives "placeholder-TreeTall".
                        string strategyTag = !string.IsNullOrEmpty(item.prefabPath)
                                ? "prefab-" + item.prefabPath.Replace('/', '_').Replace('\\', '_')
                                : "placeholder-" + item.placeholder;

                        // Keeps up to three decimals in invariant culture: 1 gives "1", and 1.25
                        // gives "1.25".
                        string scaleTag = item.scale.ToString("0.###", CultureInfo.InvariantCulture);
                        // Angles [0, 90, 0] give "0_90_0". Any other array length gives "norot",
                        // matching the rule used when the model is built.
                        string rotTag = item.eulerAngles != null && item.eulerAngles.Length == 3
                                ? string.Format("{0:0.#}_{1:0.#}_{2:0.#}", item.eulerAngles[0], item.eulerAngles[1], item.eulerAngles[2])
                                : "norot";

                        string safeId = item.id.Replace('/', '_').Replace('\\', '_');
                        // Example: id "oak", placeholder "TreeTall", scale 1 and no angles give
                        // "oak__placeholder-TreeTall__s1__rnorot.png" in the DecorativeThumbs
                        // folder.
                        return Path.Combine(DiskCacheDir, safeId + "__" + strategyTag + "__s" + scaleTag + "__r" + rotTag + ".png");
                }

                /// <summary>
                /// Captures still running are not stopped, so they can put a texture and a file
                /// back after this returns. Only .png files in the folder are deleted.
                /// </summary>
                public void ClearAllCaches()
                {
                        foreach (Texture2D tex in _cache.Values)
                        {
                                if (tex != null)
                                {
                                        Destroy(tex);
                                }
                        }

                        _cache.Clear();

                        try
                        {
                                if (Directory.Exists(DiskCacheDir))
                                {
                                        foreach (string f in Directory.GetFiles(DiskCacheDir, "*.png"))
                                        {
                                                File.Delete(f);
                                        }
                                }
                        }
                        catch (Exception e)
                        {
                                Debug.LogWarning("[DecorativeThumbnailRenderer] Disk clear failed: " + e.Message);
                        }
                }

                private IEnumerator Capture(DecorativeItem item)
                {
                        // Parked position derived from the item id, far above the world, so
                        // simultaneously-rendered thumbnails are unlikely to overlap.
                        float parkX = Mathf.Abs((item.id.GetHashCode()) % 256) * 100f;
                        // The hash modulo 256 lies in -255..255, so after Abs the slot is 0..255
                        // and X runs from 0 to 25500 in steps of 100. Different ids can still
                        // share a slot.
                        Vector3 captureRoot = new Vector3(parkX, CaptureWorldOffsetY, 0f);

                        GameObject wrapper = new GameObject("ThumbCapture_" + item.id);
                        wrapper.transform.position = captureRoot;

                        bool isLamp = string.Equals(item.category, DecorativeCategories.Lighting, StringComparison.OrdinalIgnoreCase);

                        // Follows the same loading rules as DecorativePlacer.TryLoadPrefabInto,
                        // but without its warning; a prefab that fails to load falls back to the
                        // placeholder.
                        bool builtViaPrefab = false;
                        if (!string.IsNullOrEmpty(item.prefabPath))
                        {
                                GameObject prefab = Resources.Load<GameObject>(item.prefabPath);
                                if (prefab != null)
                                {
                                        GameObject instance = Instantiate(prefab, wrapper.transform);
                                        instance.transform.localPosition = Vector3.zero;
                                        instance.transform.localRotation = item.eulerAngles != null && item.eulerAngles.Length == 3
                                                ? Quaternion.Euler(item.eulerAngles[0], item.eulerAngles[1], item.eulerAngles[2])
                                                : Quaternion.identity;
                                        float scale = item.scale > 0f ? item.scale : 1f;
                                        instance.transform.localScale = Vector3.one * scale;
                                        builtViaPrefab = true;
                                }
                        }

                        if (!builtViaPrefab)
                        {
                                DecorativePlacer.BuildPlaceholderInto(item, wrapper.transform);
                        }

                        // Lamps get a Light component so the model is legible in the
                        // thumbnail.
                        yield return null;

                        // The wrapper was made one frame earlier, and Unity's null check catches
                        // it if it was destroyed during that wait. In that case waiters receive
                        // null and nothing is cached.
                        if (wrapper == null)
                        {
                                FireListeners(item.id, null);
                                yield break;
                        }

                        if (isLamp)
                        {
                                // Added after the wait, 1.5 above the wrapper rather than at the
                                // placed lamp's 2.85.
                                AttachLampLightForThumb(wrapper.transform);
                        }

                        Bounds bounds = ComputeBounds(wrapper);
                        Vector3 center = bounds.center;
                        // Uses the bounds' diagonal, with a minimum of 0.5. For a 2×3×2 box it is
                        // about 4.12, which puts the camera about 3.71 along +X, 2.89 up and 4.95
                        // along -Z from the centre.
                        float extent = Mathf.Max(0.5f, bounds.size.magnitude);

                        // Camera setup: pulled back along (+X, +Y, -Z) so the model
                        // reads in a recognizable iso-ish angle, framed on the bounds
                        // center so off-center prefabs stay consistent.
                        GameObject camGO = new GameObject("ThumbCapture_Cam")
                        {
                                transform =
                                {
                                        position = center + new Vector3(extent * 0.9f, extent * 0.7f, -extent * 1.2f)
                                }
                        };
                        camGO.transform.LookAt(center);

                        Camera captureCam = camGO.AddComponent<Camera>();
                        captureCam.clearFlags = CameraClearFlags.SolidColor;
                        captureCam.backgroundColor = new Color(0.13f, 0.13f, 0.14f, 0f); // transparent
                        captureCam.nearClipPlane = 0.01f;
                        // Scales with the model; an extent of 4.12 gives about 141.
                        captureCam.farClipPlane = extent * 10f + 100f;
                        captureCam.fieldOfView = 35f;
                        captureCam.allowHDR = false;
                        captureCam.allowMSAA = true;
                        // Disabled so it draws only on the explicit Render call below, not every
                        // frame.
                        captureCam.enabled = false;

                        // Minimal studio lighting: a single point light offset above the
                        // model, so it doesn't render near-black at the parked position.
                        GameObject lightGO = new GameObject("ThumbCapture_Fill");
                        lightGO.transform.position = center + new Vector3(2f, 3f, -2f);
                        Light headLight = lightGO.AddComponent<Light>();
                        headLight.type = LightType.Point;
                        headLight.color = Color.white;
                        headLight.intensity = 1.4f;
                        // The range grows with the model so the light reaches all of it; an extent
                        // of 4.12 gives about 29.7.
                        headLight.range = extent * 6f + 5f;

                        // Temporary targets come from a pool and must be handed back with
                        // ReleaseTemporary, which happens below.
                        RenderTexture rt = RenderTexture.GetTemporary(ThumbnailSize, ThumbnailSize, 24, RenderTextureFormat.ARGB32);
                        captureCam.targetTexture = rt;
                        captureCam.Render();

                        RenderTexture prev = RenderTexture.active;
                        // ReadPixels copies from whichever render target is active, so rt is made
                        // active for the read and the previous target restored afterwards.
                        RenderTexture.active = rt;

                        Texture2D tex = new Texture2D(ThumbnailSize, ThumbnailSize, TextureFormat.RGBA32, false);
                        tex.ReadPixels(new Rect(0, 0, ThumbnailSize, ThumbnailSize), 0, 0);
                        // Apply uploads the read pixels so the texture can be drawn.
                        tex.Apply();

                        RenderTexture.active = prev;
                        captureCam.targetTexture = null;
                        RenderTexture.ReleaseTemporary(rt);

                        // Only the scene objects are destroyed; the texture is kept and now lives
                        // in the cache.
                        Destroy(lightGO);
                        Destroy(camGO);
                        Destroy(wrapper);

                        // Cached before the listeners run, so a listener that requests the same
                        // item again gets it straight from memory.
                        _cache[item.id] = tex;
                        TrySaveToDisk(item, tex);
                        FireListeners(item.id, tex);
                }

                /// <summary>
                /// Does nothing when no waiters are registered for the id.
                /// </summary>
                private void FireListeners(string id, Texture2D tex)
                {
                        if (!_inflight.TryGetValue(id, out List<Action<Texture2D>> waiters))
                        {
                                return;
                        }

                        // Removed before invoking, so a callback that calls Request again starts a
                        // fresh list instead of changing the one being looped over.
                        _inflight.Remove(id);
                        foreach (Action<Texture2D> a in waiters)
                        {
                                try
                                {
                                        // Each callback is wrapped so that one that throws does
                                        // not stop the rest from receiving the texture.
                                        a?.Invoke(tex);
                                }
                                catch (Exception e)
                                {
                                        Debug.LogWarning("[DecorativeThumbnailRenderer] Listener for " + id + " threw: " + e.Message);
                                }
                        }
                }

                // Capture-only Light attach. Mirrors DecorativePlacer.AttachLamp but
                // throwaway: the world version adds shadow casting + range 6, the
                // capture version is a softer fill that doesn't blow out highlights.
                private static void AttachLampLightForThumb(Transform parent)
                {
                        GameObject lampLight = new GameObject("ThumbLampLight");
                        lampLight.transform.SetParent(parent, false);
                        lampLight.transform.localPosition = new Vector3(0f, 1.5f, 0f);

                        Light light = lampLight.AddComponent<Light>();
                        light.type = LightType.Point;
                        light.color = new Color(1f, 0.86f, 0.55f);
                        light.intensity = 0.8f;
                        light.range = 4f;
                }

                /// <summary>
                /// Combines the world bounds of every renderer under root. With no renderers, a
                /// one-unit box at the root's position is used, so framing still works.
                /// </summary>
                private static Bounds ComputeBounds(GameObject root)
                {
                        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
                        if (renderers == null || renderers.Length == 0)
                        {
                                return new Bounds(root.transform.position, Vector3.one);
                        }

                        Bounds b = renderers[0].bounds;
                        for (int i = 1; i < renderers.Length; i++)
                        {
                                b.Encapsulate(renderers[i].bounds);
                        }

                        return b;
                }
        }
}
