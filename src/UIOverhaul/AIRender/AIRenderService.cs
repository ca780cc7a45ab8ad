/*
 * Captures the scene for the AI Render Studio and the screenshot gallery, and sends a capture to
 * the AI render service. Generate posts the capture, the chosen concept, an optional background
 * image and the user's instructions as multipart/form-data, Bearer-authenticated with the web
 * session token like AIRenderFeedbackService, and hands back the rendered image bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using UIOverhaul.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.AIRender
{
    public static class AIRenderService
    {
        // Beside the feedback endpoint, on the same API host.
        private static readonly string Endpoint = new Uri(new Uri(AIRenderFeedbackService.Endpoint), "ai-render").ToString();
        private const string RootSphereName = "Sphere";

        public class Concept
        {
            public string Name;
            public Concept(string name) { Name = name; }
        }

        /// <summary>
        /// The render styles, in dropdown order; the index is the concept value sent.
        /// </summary>
        public static readonly IReadOnlyList<Concept> Concepts = new[]
        {
            new Concept("Photorealistic"),
            new Concept("Sunny Day"),
            new Concept("Autumn"),
            new Concept("Winter"),
            new Concept("Evening Lights"),
            new Concept("Architectural Sketch"),
        };

        /// <summary>
        /// The origin marker: the scene-root GameObject named "Sphere" (the one OriginMarkerController
        /// shows or hides), or null when it is absent or inactive.
        /// </summary>
        public static GameObject FindSceneRootSphere()
        {
            foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            {
                if (t.parent == null && t.name == RootSphereName)
                    return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Renders <paramref name="cam"/> into a width × height texture, with the ground grid and the
        /// origin marker hidden for the shot. The caller owns the returned texture and destroys it.
        /// </summary>
        public static Texture2D CaptureScene(Camera cam, int width, int height)
        {
            var grid = UnityEngine.Object.FindAnyObjectByType<InfiniteGridRenderer>();
            bool gridWasVisible = grid != null && grid.IsVisible;
            if (gridWasVisible) grid.SetVisible(false);

            var sphere = FindSceneRootSphere();
            bool sphereWasActive = sphere != null && sphere.activeSelf;
            if (sphereWasActive) sphere.SetActive(false);

            var rt = RenderTexture.GetTemporary(width, height, 24);
            var previousTarget = cam.targetTexture;
            var previousActive = RenderTexture.active;
            cam.targetTexture = rt;
            cam.Render();

            RenderTexture.active = rt;
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();

            cam.targetTexture = previousTarget;
            RenderTexture.active = previousActive;
            RenderTexture.ReleaseTemporary(rt);

            if (sphereWasActive) sphere.SetActive(true);
            if (gridWasVisible) grid.SetVisible(true);
            return tex;
        }

        /// <summary>
        /// Sends one render request. <paramref name="onComplete"/> gets (success, image bytes, error).
        /// Request: POST multipart/form-data with "image" (the scene PNG), "concept" (index),
        /// "concept_name", "prompt" and, when given, "background" (the uploaded image's bytes).
        /// Response: 2xx with the rendered image bytes as the body; otherwise an error, whose JSON
        /// "message" is shown when present.
        /// </summary>
        public static IEnumerator Generate(
            string sceneBase64Png,
            int conceptIndex,
            string backgroundBase64,
            Action<bool, byte[], string> onComplete,
            string prompt)
        {
            string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (string.IsNullOrEmpty(token))
            {
                onComplete?.Invoke(false, null, "Not signed in.");
                yield break;
            }
            if (string.IsNullOrEmpty(sceneBase64Png))
            {
                onComplete?.Invoke(false, null, "No scene capture.");
                yield break;
            }

            var form = new WWWForm();
            form.AddBinaryData("image", Convert.FromBase64String(sceneBase64Png), "scene.png", "image/png");
            int concept = Mathf.Clamp(conceptIndex, 0, Concepts.Count - 1);
            form.AddField("concept", concept);
            form.AddField("concept_name", Concepts[concept].Name);
            form.AddField("prompt", prompt ?? string.Empty);
            if (!string.IsNullOrEmpty(backgroundBase64))
                form.AddBinaryData("background", Convert.FromBase64String(backgroundBase64), "background", "application/octet-stream");

            using (var request = UnityWebRequest.Post(Endpoint, form))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
                request.timeout = 180;
                yield return request.SendWebRequest();

                long status = request.responseCode;
                byte[] body = request.downloadHandler != null ? request.downloadHandler.data : null;

                if (request.result == UnityWebRequest.Result.Success && status >= 200 && status < 300
                    && body != null && body.Length > 0)
                {
                    onComplete?.Invoke(true, body, null);
                    yield break;
                }

                string error;
                if (status == AIRenderFeedbackService.StatusUnauthenticated)
                    error = "Session expired. Please sign in again.";
                else if (request.result == UnityWebRequest.Result.Success && (body == null || body.Length == 0))
                    error = "The render service returned no image.";
                else
                    error = BuildError(request, body);
                onComplete?.Invoke(false, null, error);
            }
        }

        private static string BuildError(UnityWebRequest request, byte[] body)
        {
            string text = body != null && body.Length > 0 ? Encoding.UTF8.GetString(body) : null;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    string message = JObject.Parse(text)["message"]?.ToString();
                    if (!string.IsNullOrEmpty(message)) return message;
                }
                catch (Exception)
                {
                    // Not JSON: the raw text is shown below.
                }
            }

            var sb = new StringBuilder();
            sb.Append(request.error ?? $"HTTP {request.responseCode}");
            if (!string.IsNullOrEmpty(text))
            {
                sb.Append('\n');
                sb.Append(text.Length > 400 ? text.Substring(0, 400) + "…" : text);
            }
            return sb.ToString();
        }
    }
}
