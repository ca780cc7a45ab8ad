// Stand-in for TriLib 2's AssetDownloader (TriLibCore): downloads a model with UnityWebRequest, then loads it as AssetLoader does.
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace TriLibCore
{
    public static class AssetDownloader
    {
        public enum HttpRequestMethod
        {
            Get,
            Post,
            Put,
            Delete,
            Head,
        }

        public static UnityWebRequest CreateWebRequest(string uri, HttpRequestMethod httpRequestMethod = HttpRequestMethod.Get, string data = null, int timeout = 2000)
        {
            var upload = data == null ? null : new UploadHandlerRaw(Encoding.UTF8.GetBytes(data));
            return new UnityWebRequest(uri, httpRequestMethod.ToString().ToUpperInvariant(), new DownloadHandlerBuffer(), upload)
            {
                timeout = timeout,
            };
        }

        // Starts the download on a new AssetDownloaderBehaviour object (destroying it cancels the download) and
        // returns the coroutine, which ends after the callbacks.
        public static Coroutine LoadModelFromUri(
            UnityWebRequest unityWebRequest,
            Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null,
            GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null,
            object customContextData = null)
        {
            var behaviour = new GameObject("AssetDownloader").AddComponent<AssetDownloaderBehaviour>();
            var ctx = AssetLoader.NewContext(unityWebRequest.url, onLoad, onMaterialsLoad, onProgress, onError,
                wrapperGameObject, assetLoaderOptions, customContextData);
            ctx.BeginWork();
            behaviour._context = ctx;
            return behaviour.StartCoroutine(behaviour.DownloadAndLoad(unityWebRequest, ctx));
        }
    }

    public class AssetDownloaderBehaviour : MonoBehaviour
    {
        internal AssetLoaderContext _context;

        internal IEnumerator DownloadAndLoad(UnityWebRequest request, AssetLoaderContext ctx)
        {
            var operation = request.SendWebRequest();
            while (!operation.isDone)
            {
                // The download is the first half of the progress, the loading the second.
                if (ctx.OnProgress != null)
                {
                    try { ctx.OnProgress(ctx, Mathf.Clamp01(request.downloadProgress) * 0.5f); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                yield return null;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                AssetLoader.Fail(ctx, new Exception(request.error ?? "Download failed"));
                Destroy(gameObject);
                yield break;
            }

            byte[] bytes = request.downloadHandler.data;
            var forward = ctx.OnProgress;
            if (forward != null) ctx.OnProgress = (c, p) => forward(c, 0.5f + p * 0.5f);
            yield return AssetLoader.LoadRoutine(ctx, () => bytes);
            ctx.OnProgress = forward;
            Destroy(gameObject);
        }

        // Destroying the downloader cancels the download; it no longer counts as work in flight.
        private void OnDestroy() => _context?.EndWork();
    }
}
