/*
 * Keeps a per-product cache of safezone polygon JSON files in a "Safezones" folder under the app's
 * persistent data path. It fills that cache on demand by downloading a DWG drawing, parsing it on
 * the main thread, saving the extracted JSON and deleting the DWG. EnsureSafezone starts at most
 * one download coroutine per sanitized product key; later callers for the same key join that run's
 * callback list, and FinishPipeline clears the pending entry and notifies every caller. _ready
 * maps keys to JSON paths and is filled from files already on disk in Awake and by each successful
 * run. GetPolygon and GetAlignedPolygon re-read the JSON on every call, with only the aligned
 * variant using the v2 bounds through SafezoneAligner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UIOverhaul.Auth;
using UIOverhaul.Products;
using UIOverhaul.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Safezone
{
    public class SafezoneFileCache : MonoBehaviour
    {
        private static SafezoneFileCache _instance;

        /// <summary>
        /// Creates the host GameObject lazily on first access. Unity runs Awake inside
        /// AddComponent, so the folder is set up and scanned before the instance is returned.
        /// </summary>
        public static SafezoneFileCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SafezoneFileCache]");
                    _instance = go.AddComponent<SafezoneFileCache>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Maps a sanitized key to the path of its saved JSON. Entries come from the startup scan
        /// or a finished run, and only Clear removes them.
        /// </summary>
        private readonly Dictionary<string, string> _ready = new Dictionary<string, string>();
        /// <summary>
        /// Keys with a download running. A single context per key collects the callbacks of
        /// everyone waiting on that run.
        /// </summary>
        private readonly Dictionary<string, PipelineContext> _pending = new Dictionary<string, PipelineContext>();
        private string _safezonesDir;

        public enum State { NotProcessed, Processing, Ready }

        private class PipelineContext
        {
            public readonly List<Action<bool>> Callbacks = new List<Action<bool>>();
        }

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        private void Awake()
        {
            // A second instance destroys itself and skips setup, so only one object ever owns the
            // two maps.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            _safezonesDir = Path.Combine(Application.persistentDataPath, "Safezones");
            Directory.CreateDirectory(_safezonesDir);
            ScanExistingFiles();
        }

        // ------------------------------------------------------------------
        // Public API
        // ------------------------------------------------------------------

        public State GetState(string productCode)
        {
            // Ready is checked first, so GetState reports Ready as soon as a run stores its path,
            // even before the pending entry is removed.
            string key = Sanitize(productCode);
            if (_ready.ContainsKey(key)) return State.Ready;
            if (_pending.ContainsKey(key)) return State.Processing;
            return State.NotProcessed;
        }

        /// <summary>
        /// Returns the safezone polygon in local coordinates (Vector2).
        /// Values are NOT aligned to the model. Use GetAlignedPolygon for alignment.
        /// </summary>
        public List<Vector2> GetPolygon(string productCode)
        {
            string key = Sanitize(productCode);
            // Returns null when the key is not ready or the file cannot be read or parsed. The
            // JSON is read from disk on each call.
            if (!_ready.TryGetValue(key, out var path)) return null;

            try
            {
                string json = File.ReadAllText(path);
                // The fallback parser also accepts v2 header files. It centres them on their
                // bounds and scales millimetres to metres, so this method never applies model
                // alignment.
                return ParsePolygonFallback(json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SafezoneFileCache] Failed to read polygon from '{path}': {ex.Message}");
                return null;
            }
        }

        public List<Vector2> GetAlignedPolygon(string productCode, Bounds unityBounds, Vector3 modelPosition)
        {
            string key = Sanitize(productCode);
            if (!_ready.TryGetValue(key, out var path)) return null;

            try
            {
                string json = File.ReadAllText(path);

                // Check if v2 format (has "version" key)
                var raw = TryParseV2(json);
                // TryParseV2 returns null for raw arrays, headers without "version", and headers
                // with unusable bounds, so all of these fall through to the v1 path.
                if (raw != null)
                {
                    var rawData = raw.Value;
                    Debug.Log($"[SafezoneFileCache] Aligning v2 safezone for '{productCode}' " +
                              $"({rawData.PolygonMm.Count} vertices)");
                    return SafezoneAligner.Align(
                        rawData.PolygonMm,
                        rawData.ModelBoundsMinMm,
                        rawData.ModelBoundsMaxMm,
                        unityBounds,
                        modelPosition);
                }

                // Fallback: v1 format
                Debug.Log($"[SafezoneFileCache] v1 JSON for '{productCode}', using fallback");
                return ParsePolygonFallback(json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SafezoneFileCache] Failed to align polygon for '{productCode}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// onComplete runs synchronously for a null product, an already-ready key or an empty URL
        /// list. Otherwise it runs when the download run ends. While a run is pending, repeat calls
        /// only add their callback, and a null callback is not stored.
        /// </summary>
        public void EnsureSafezone(Product product, Action<bool> onComplete = null)
        {
            if (product == null)
            {
                onComplete?.Invoke(false);
                return;
            }

            string key = Sanitize(product.code);

            if (_ready.ContainsKey(key))
            {
                Debug.Log($"[SafezoneFileCache] Safezone already on disk for '{product.code}'");
                onComplete?.Invoke(true);
                return;
            }

            if (_pending.TryGetValue(key, out var existing))
            {
                if (onComplete != null)
                    existing.Callbacks.Add(onComplete);
                return;
            }

            IList<string> urls = GetDwgUrls(product);
            if (urls.Count == 0)
            {
                Debug.LogWarning($"[SafezoneFileCache] No DWG URL for '{product.code}'");
                onComplete?.Invoke(false);
                return;
            }

            var ctx = new PipelineContext();
            if (onComplete != null) ctx.Callbacks.Add(onComplete);
            // The pending entry must exist before the coroutine starts. Later calls use it to join
            // this run instead of starting a second download, and FinishPipeline is what removes
            // it.
            _pending[key] = ctx;

            StartCoroutine(DownloadAndParseCoroutine(key, urls, ctx));
        }

        // ------------------------------------------------------------------
        // Download + parse pipeline
        // ------------------------------------------------------------------

        private IEnumerator DownloadAndParseCoroutine(string key, IList<string> urls, PipelineContext ctx)
        {
            // The download is written to the .tmp file and is only moved to the .dwg name once it
            // succeeds. The .json file is the only file kept after the run.
            string dwgPath = Path.Combine(_safezonesDir, key + ".dwg");
            string tempPath = dwgPath + ".tmp";
            string jsonPath = Path.Combine(_safezonesDir, key + ".json");

            // Clean any leftover temp file
            CleanupFile(tempPath);

            // Try each URL in order until one succeeds
            bool downloadOk = false;
            long lastStatus = 0;
            string lastError = null;

            for (int i = 0; i < urls.Count; i++)
            {
                // Removes the partial body of the previous attempt so the next URL writes into an
                // empty file.
                if (i > 0) CleanupFile(tempPath);

                // Unity waits for the nested IEnumerator to finish, and the callback copies its
                // result into the locals the loop tests.
                yield return DownloadAttempt(urls[i], tempPath, r =>
                {
                    downloadOk = r.success;
                    lastStatus = r.status;
                    lastError = r.error;
                });

                // Only retry on 404; any other response (success or error) is terminal
                if (downloadOk || lastStatus != 404) break;
            }

            if (!downloadOk)
            {
                Debug.LogWarning($"[SafezoneFileCache] DWG download failed for '{key}' (HTTP {lastStatus}): {lastError}");
                // Reported once per run, after all attempts, not once per URL.
                NetworkStatusManager.Instance.ReportFailure();
                CleanupFile(tempPath);
                FinishPipeline(key, ctx, false);
                yield break;
            }

            NetworkStatusManager.Instance.ReportSuccess();

            // Promote temp → final DWG
            try
            {
                // File.Move throws if the destination already exists, so any old DWG is deleted
                // first.
                if (File.Exists(dwgPath)) File.Delete(dwgPath);
                File.Move(tempPath, dwgPath);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SafezoneFileCache] Failed to finalize DWG: {ex.Message}");
                CleanupFile(tempPath);
                FinishPipeline(key, ctx, false);
                yield break;
            }

            long dwgSize = new FileInfo(dwgPath).Length;
            Debug.Log($"[SafezoneFileCache] DWG downloaded: {dwgPath} ({dwgSize} bytes)");

            // Parse on main thread
            Debug.Log($"[SafezoneFileCache] Parsing DWG for '{key}'...");

            // A false result and an empty JSON string are treated the same way. The DWG is deleted
            // in both cases, so a later EnsureSafezone downloads it again.
            if (!DwgSafezoneParser.TryParse(dwgPath, out var vertices, out var jsonString) ||
                string.IsNullOrEmpty(jsonString))
            {
                Debug.LogWarning($"[SafezoneFileCache] No safezone found in DWG for '{key}'");
                CleanupFile(dwgPath);
                FinishPipeline(key, ctx, false);
                yield break;
            }

            Debug.Log($"[SafezoneFileCache] Parsed safezone for '{key}'");

            // Write safezone JSON
            try
            {
                // Overwrites any JSON already at this path.
                File.WriteAllText(jsonPath, jsonString);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[SafezoneFileCache] Failed to write JSON: {ex.Message}");
                CleanupFile(dwgPath);
                FinishPipeline(key, ctx, false);
                yield break;
            }

            Debug.Log($"[SafezoneFileCache] Saved safezone JSON: {jsonPath}");

            // Clean up DWG
            CleanupFile(dwgPath);
            Debug.Log($"[SafezoneFileCache] Deleted DWG file: {dwgPath}");

            // The path is stored before the callbacks run, so a callback that calls GetPolygon or
            // GetState already sees the key as Ready.
            _ready[key] = jsonPath;
            Debug.Log($"[SafezoneFileCache] Pipeline complete for '{key}'");
            FinishPipeline(key, ctx, true);
        }

        private struct DownloadResult
        {
            public bool success;
            public long status;
            public string error;
        }

        /// <summary>
        /// Streams the response body straight into tempPath. The result is handed to onDone before
        /// the request is disposed.
        /// </summary>
        private static IEnumerator DownloadAttempt(string url, string tempPath, Action<DownloadResult> onDone)
        {
            using (var req = new UnityWebRequest(url, "GET"))
            {
                req.downloadHandler = new DownloadHandlerFile(tempPath) { removeFileOnAbort = true };
                // UnityWebRequest.timeout is in seconds.
                req.timeout = 120;

                string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
                // The session token is only attached when ModelFileCache accepts the URL's host
                // against the base URL that EnsureAbsoluteUrl builds for an empty path.
                if (!string.IsNullOrEmpty(token) && ModelFileCache.IsTrustedHost(url, EnsureAbsoluteUrl(string.Empty)))
                    req.SetRequestHeader("Authorization", $"Bearer {token}");

                yield return req.SendWebRequest();

                onDone(new DownloadResult
                {
                    success = req.result == UnityWebRequest.Result.Success,
                    status = req.responseCode,
                    error = req.error
                });
            }
        }

        /// <summary>
        /// All values are in the DWG's millimetre units, not in Unity coordinates.
        /// </summary>
        private struct RawSafezoneData
        {
            public List<Vector2> PolygonMm;
            public Vector2 ModelBoundsMinMm;
            public Vector2 ModelBoundsMaxMm;
        }

        /// <summary>
        /// Any exception is swallowed and turned into null, including a missing "polygonMm" or
        /// bounds key, which makes the dictionary indexer throw.
        /// </summary>
        private static RawSafezoneData? TryParseV2(string json)
        {
            json = json.TrimStart();
            if (!json.StartsWith("{")) return null;
            try
            {
                var header = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (header == null || !header.ContainsKey("version")) return null;

                // Newtonsoft leaves nested values as JSON tokens inside Dictionary<string,
                // object>. ToString turns them back into JSON text so they can be deserialized as
                // arrays.
                var pts = JsonConvert.DeserializeObject<float[][]>(header["polygonMm"].ToString());
                if (pts == null) return null;

                // A JSON null value turns into the text "null", which deserializes to null and is
                // then rejected by the length check below.
                var boundsMin = JsonConvert.DeserializeObject<float[]>(header["modelBoundsMinMm"]?.ToString() ?? "null");
                var boundsMax = JsonConvert.DeserializeObject<float[]>(header["modelBoundsMaxMm"]?.ToString() ?? "null");
                if (boundsMin == null || boundsMin.Length < 2 || boundsMax == null || boundsMax.Length < 2)
                    return null;

                var points = new List<Vector2>(pts.Length);
                // Points with fewer than two numbers are skipped, and any numbers beyond the first
                // two are ignored.
                foreach (var p in pts)
                    if (p.Length >= 2)
                        points.Add(new Vector2(p[0], p[1]));

                return new RawSafezoneData
                {
                    PolygonMm = points,
                    ModelBoundsMinMm = new Vector2(boundsMin[0], boundsMin[1]),
                    ModelBoundsMaxMm = new Vector2(boundsMax[0], boundsMax[1])
                };
            }
            catch { /* v1 JSON fallback */ }
            return null;
        }

        /// <summary>
        /// Fallback parser for v1 JSON (raw nested array or unversioned header object).
        /// Returns polygon vertices in local coordinates.
        /// </summary>
        private static List<Vector2> ParsePolygonFallback(string json)
        {
            json = json.TrimStart();

            // Exceptions in the header branch are swallowed and end in null. The raw-array branch
            // does not catch them, so they reach the calling method's catch.
            if (json.StartsWith("{"))
            {
                try
                {
                    var header = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                    if (header == null) return null;
                    var pts = JsonConvert.DeserializeObject<float[][]>(header["polygonMm"].ToString());
                    if (pts == null) return null;

                    // Compute polygon center for header format
                    float cx = 0, cy = 0;

                    // Prefer the bbox center from header bounds
                    var boundsMin = header.TryGetValue("modelBoundsMinMm", out var minObj) ? JsonConvert.DeserializeObject<float[]>(minObj?.ToString() ?? "null") : null;
                    var boundsMax = header.TryGetValue("modelBoundsMaxMm", out var maxObj) ? JsonConvert.DeserializeObject<float[]>(maxObj?.ToString() ?? "null") : null;
                    if (boundsMin != null && boundsMin.Length >= 2 && boundsMax != null && boundsMax.Length >= 2)
                    {
                        // Example: bounds (0,0) to (200,100) give the centre (100,50). A vertex
                        // (150,50) then becomes (-0.05, 0) after centring, negating and scaling by
                        // 0.001.
                        cx = (boundsMin[0] + boundsMax[0]) * 0.5f;
                        cy = (boundsMin[1] + boundsMax[1]) * 0.5f;
                    }
                    else
                    {
                        // Fallback: average all polygon vertices
                        int count = 0;
                        foreach (var p in pts)
                        {
                            if (p.Length >= 2) { cx += p[0]; cy += p[1]; count++; }
                        }
                        // With no usable vertices the count is zero, and the centre stays at (0,0)
                        // instead of dividing by zero.
                        if (count > 0) { cx /= count; cy /= count; }
                    }

                    var points = new List<Vector2>(pts.Length);
                    foreach (var p in pts)
                        if (p.Length >= 2) points.Add(new Vector2(-(p[0] - cx) * 0.001f, -(p[1] - cy) * 0.001f));
                    return points;
                }
                catch { }
            }
            else
            {
                // Raw arrays are only negated. They are not centred or scaled.
                var pts = JsonConvert.DeserializeObject<float[][]>(json);
                if (pts == null) return null;
                var points = new List<Vector2>(pts.Length);
                foreach (var p in pts)
                    if (p.Length >= 2) points.Add(new Vector2(-p[0], -p[1]));
                return points;
            }
            return null;
        }

        private void FinishPipeline(string key, PipelineContext ctx, bool success)
        {
            // The pending entry is removed before the callbacks run, so a callback that calls
            // EnsureSafezone again does not join this finished context. Callbacks are invoked in
            // the order they were added.
            _pending.Remove(key);
            foreach (var cb in ctx.Callbacks) cb?.Invoke(success);
        }

        /// <summary>
        /// Only forgets the ready entries. The JSON files stay on disk, so GetState reports
        /// NotProcessed until EnsureSafezone runs again and overwrites the file. Pending runs are
        /// not affected.
        /// </summary>
        public void Clear()
        {
            _ready.Clear();
        }

        private void ScanExistingFiles()
        {
            if (!Directory.Exists(_safezonesDir)) return;
            var jsonFiles = Directory.GetFiles(_safezonesDir, "*.json");
            foreach (var f in jsonFiles)
            {
                // The file name was produced by Sanitize when the file was written, so it matches
                // later lookups. Every .json file in the folder is treated as ready.
                string key = Path.GetFileNameWithoutExtension(f);
                _ready[key] = f;
            }

            // Clean up stale temp / dwg files from interrupted downloads
            foreach (var f in Directory.GetFiles(_safezonesDir, "*.tmp"))
                CleanupFile(f);
            // A successful run deletes its DWG, so any .dwg found at startup is left over from an
            // interrupted run.
            foreach (var f in Directory.GetFiles(_safezonesDir, "*.dwg"))
                CleanupFile(f);

            if (_ready.Count > 0)
                Debug.Log($"[SafezoneFileCache] Scanned {_ready.Count} existing safezone JSON(s)");
        }

        // ------------------------------------------------------------------
        // Utility
        // ------------------------------------------------------------------

        private static IList<string> GetDwgUrls(Product product)
        {
            // An explicit dwg_file gives a single URL. Otherwise three guessed locations are built
            // from the code, which is lowercased with spaces turned into hyphens (for example "AB
            // 12" becomes "ab-12"). They are tried in this order, and the next one is used only
            // after a 404.
            if (!string.IsNullOrEmpty(product.dwg_file))
                return new[] { EnsureAbsoluteUrl(product.dwg_file) };

            string code = product.code.ToLowerInvariant().Replace(' ', '-');
            return new[]
            {
                $"https://alvobex.example/storage/product/{code}/{code}-{code}-safety-area.dwg",
                $"https://alvobex.example/storage/product/{code}/{code}-safety-area.dwg",
                $"https://alvobex.example/storage/shares/{code}-safety-area.dwg"
            };
        }

        /// <summary>
        /// The scheme check ignores case. Leading slashes are trimmed, so "/files/x.dwg" and
        /// "files/x.dwg" produce the same URL.
        /// </summary>
        private static string EnsureAbsoluteUrl(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;
            return "https://alvobex.example/" + url.TrimStart('/');
        }

        /// <summary>
        /// Replaces each character that the platform forbids in file names with '_', and maps null
        /// or empty codes to "_empty_". Codes that differ only in such characters share one key.
        /// </summary>
        private static string Sanitize(string productCode)
        {
            if (string.IsNullOrEmpty(productCode)) return "_empty_";
            var invalid = Path.GetInvalidFileNameChars();
            var chars = productCode.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (Array.IndexOf(invalid, chars[i]) >= 0) chars[i] = '_';
            return new string(chars);
        }

        private static void CleanupFile(string path)
        {
            // A best-effort delete: a missing file is skipped and any IO error is ignored.
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}
