using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UIOverhaul.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// Disk cache for product FBX model files. Singleton MonoBehaviour.
    ///
    /// Unlike ImageCache (memory only), model files are written to Application.persistentDataPath
    /// so they survive app restarts. Downloads are atomic (written to .tmp, then renamed on success)
    /// so a failed download never corrupts the cache.
    /// </summary>
    public class ModelFileCache : MonoBehaviour
    {
        public enum FileState { NotDownloaded, Downloading, Downloaded }

        // productCode → local absolute file path
        private readonly Dictionary<string, string> _downloaded = new Dictionary<string, string>();

        // productCode → download context (cancelled flag + callback lists)
        private readonly Dictionary<string, DownloadContext> _pending = new Dictionary<string, DownloadContext>();

        private class DownloadContext
        {
            public bool Cancelled;
            public readonly List<Action<float>>        ProgressCallbacks = new List<Action<float>>();
            public readonly List<Action<bool, string>> CompleteCallbacks = new List<Action<bool, string>>();
        }

        private static ModelFileCache _instance;
        public static ModelFileCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ModelFileCache]");
                    _instance = go.AddComponent<ModelFileCache>();
                }
                return _instance;
            }
        }

        private string _modelsDir;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            _modelsDir = Path.Combine(Application.persistentDataPath, "Models");
            Directory.CreateDirectory(_modelsDir);
            ScanExistingFiles();
        }

        // ── Public API ──────────────────────────────────────────────────────

        /// <summary>Returns the current cache state for a product code.</summary>
        public FileState GetState(string productCode)
        {
            var key = Sanitize(productCode);
            if (_downloaded.ContainsKey(key))  return FileState.Downloaded;
            if (_pending.ContainsKey(key))     return FileState.Downloading;
            return FileState.NotDownloaded;
        }

        /// <summary>Returns the local file path for a downloaded product, or null if not cached.</summary>
        public string GetLocalPath(string productCode)
        {
            var key = Sanitize(productCode);
            return _downloaded.TryGetValue(key, out var path) ? path : null;
        }

        /// <summary>
        /// Begin downloading the FBX for a product.
        /// If already cached, onComplete fires immediately with (true, localPath).
        /// If a download is already in progress for this code, the new callbacks are registered
        /// on the existing download instead of starting a second one.
        /// </summary>
        public void Download(
            Product product,
            Action<float> onProgress       = null,
            Action<bool, string> onComplete = null)
        {
            if (product == null)
            {
                onComplete?.Invoke(false, null);
                return;
            }

            var key = Sanitize(product.code);

            if (_downloaded.TryGetValue(key, out var cachedPath))
            {
                onComplete?.Invoke(true, cachedPath);
                return;
            }

            if (_pending.TryGetValue(key, out var existing))
            {
                if (onProgress != null) existing.ProgressCallbacks.Add(onProgress);
                if (onComplete != null) existing.CompleteCallbacks.Add(onComplete);
                return;
            }

            var url = GetFbxUrl(product);
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning($"[ModelFileCache] No FBX URL found for product '{product.code}'.");
                onComplete?.Invoke(false, null);
                return;
            }

            var ctx = new DownloadContext();
            if (onProgress != null) ctx.ProgressCallbacks.Add(onProgress);
            if (onComplete != null) ctx.CompleteCallbacks.Add(onComplete);
            _pending[key] = ctx;

            StartCoroutine(DownloadCoroutine(key, url, ctx));
        }

        /// <summary>
        /// Cancel an in-progress download.
        /// The cancelled flag is checked each frame; the partial .tmp file is deleted.
        /// onComplete fires with (false, null) for a cancelled download.
        /// </summary>
        public void CancelDownload(string productCode)
        {
            var key = Sanitize(productCode);
            if (_pending.TryGetValue(key, out var ctx))
                ctx.Cancelled = true;
        }

        /// <summary>Delete a cached model file and remove it from the in-memory dictionary.</summary>
        public void DeleteCached(string productCode)
        {
            var key = Sanitize(productCode);
            if (!_downloaded.TryGetValue(key, out var path))
                return;

            _downloaded.Remove(key);
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[ModelFileCache] Delete failed: {ex.Message}");
            }
        }

        // ── Download coroutine ──────────────────────────────────────────────

        private IEnumerator DownloadCoroutine(string key, string url, DownloadContext ctx)
        {
            var destPath = Path.Combine(_modelsDir, key + ".fbx");
            var tempPath = destPath + ".tmp";

            // Clean up any leftover temp from an earlier interrupted download
            if (File.Exists(tempPath))
            {
                try { File.Delete(tempPath); } catch { }
            }

            using var req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
            req.downloadHandler = new DownloadHandlerFile(tempPath) { removeFileOnAbort = true };
            req.timeout         = 300;

            var token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (!string.IsNullOrEmpty(token) && IsTrustedHost(url, EnsureAbsoluteUrl(string.Empty)))
                req.SetRequestHeader("Authorization", "Bearer " + token);

            var op = req.SendWebRequest();

            while (!op.isDone)
            {
                if (ctx.Cancelled)
                {
                    req.Abort();
                    break;
                }

                var progress = Mathf.Clamp01(req.downloadProgress);
                foreach (var cb in ctx.ProgressCallbacks)
                    cb?.Invoke(progress);

                yield return null;
            }

            // Done (or cancelled) — remove from pending
            _pending.Remove(key);

            if (ctx.Cancelled)
            {
                CleanupTemp(tempPath);
                foreach (var cb in ctx.CompleteCallbacks)
                    cb?.Invoke(false, null);
                yield break;
            }

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[ModelFileCache] Download failed for '{url}': {req.error}");
                UIOverhaul.UI.NetworkStatusManager.Instance.ReportFailure();
                CleanupTemp(tempPath);
                foreach (var cb in ctx.CompleteCallbacks)
                    cb?.Invoke(false, null);
                yield break;
            }

            // Atomic rename: move .tmp to final path
            try
            {
                if (File.Exists(destPath))
                    File.Delete(destPath);
                File.Move(tempPath, destPath);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ModelFileCache] Failed to finalize file: {ex.Message}");
                CleanupTemp(tempPath);
                foreach (var cb in ctx.CompleteCallbacks)
                    cb?.Invoke(false, null);
                yield break;
            }

            UIOverhaul.UI.NetworkStatusManager.Instance.ReportSuccess();
            _downloaded[key] = destPath;

            foreach (var cb in ctx.ProgressCallbacks)
                cb?.Invoke(1f);
            foreach (var cb in ctx.CompleteCallbacks)
                cb?.Invoke(true, destPath);
        }

        // ── Internal helpers ────────────────────────────────────────────────

        private void ScanExistingFiles()
        {
            if (!Directory.Exists(_modelsDir))
                return;

            foreach (var file in Directory.GetFiles(_modelsDir, "*.fbx"))
            {
                var key = Path.GetFileNameWithoutExtension(file);
                _downloaded[key] = file;
            }

            // Clean up any orphaned .tmp files from a previous crash
            foreach (var tmp in Directory.GetFiles(_modelsDir, "*.tmp"))
            {
                try { File.Delete(tmp); } catch { }
            }
        }

        private static string GetFbxUrl(Product product)
        {
            if (string.IsNullOrEmpty(product.fbx_file))
                return null;
            return EnsureAbsoluteUrl(product.fbx_file);
        }

        /// <summary>Absolute URLs are returned unchanged; relative paths are
        /// resolved against the host that serves uploaded files.</summary>
        private static string EnsureAbsoluteUrl(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;
            const string ImageHost = "https://alvobex.com/";
            return ImageHost + url.TrimStart('/');
        }

        /// <summary>True when the URL uses https on the host of <paramref name="homeUrl"/>, the one that serves the files.</summary>
        internal static bool IsTrustedHost(string url, string homeUrl)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
                !Uri.TryCreate(homeUrl, UriKind.Absolute, out var home))
                return false;
            return uri.Scheme == Uri.UriSchemeHttps &&
                   string.Equals(uri.Host, home.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Replace characters that are invalid in file names with underscores.</summary>
        public static string Sanitize(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return "_empty_";
            var invalid    = Path.GetInvalidFileNameChars();
            var chars      = productCode.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }

        private static void CleanupTemp(string tempPath)
        {
            try
            {
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
            catch { }
        }

        public void Clear() => _downloaded.Clear();
    }
}
