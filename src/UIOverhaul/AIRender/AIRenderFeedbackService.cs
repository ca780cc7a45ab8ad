/*
 * Builds a multipart form from the rating, optional suggestions, an optional flag and an optional
 * PNG, POSTs it with the session's bearer token, and reports a Result through onComplete. It runs
 * as a coroutine and calls onComplete once on each path: at once when there is no token, otherwise
 * after the request finishes. Failures split into 422, whose per-field messages are joined into
 * Error; 401, which gets a fixed message; and everything else, which gets the request error plus a
 * trimmed response body.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UIOverhaul.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.AIRender
{
    /// <summary>
    /// Submits user feedback on an AI render result to the feedback service
    /// as a multipart/form-data POST, with the source render PNG attached.
    /// Bearer-authenticates against the shared web session token.
    /// </summary>
    public static class AIRenderFeedbackService
    {
        internal const string Endpoint = "https://alvobex.com/api/v2/feedback";

        public const int StatusUnauthenticated = 401;
        public const int StatusValidation = 422;

        /// <summary>
        /// StatusCode holds the HTTP code, or 401 when no request was sent; FieldErrors is filled
        /// only for a 422 response with a non-empty body.
        /// </summary>
        public class Result
        {
            public bool Success;
            public int StatusCode;
            public string Error;
            public Dictionary<string, string> FieldErrors;
        }

        /// <summary>
        /// Submits feedback for an AI render. <paramref name="renderPng"/> may be
        /// null or empty when no cached render image is available. Returns
        /// success on an HTTP 2xx response; otherwise populates <see cref="Result.Error"/>
        /// (and <see cref="Result.FieldErrors"/> for 422 validation responses).
        /// </summary>
        public static IEnumerator Submit(
            int rating,
            string suggestions,
            bool differentProduct,
            byte[] renderPng,
            System.Action<Result> onComplete)
        {
            var result = new Result();

            // A missing or empty token returns 401 without any network request.
            string token = SessionManager.Exists ? SessionManager.Instance.Token : null;
            if (string.IsNullOrEmpty(token))
            {
                result.Success = false;
                result.StatusCode = StatusUnauthenticated;
                result.Error = "Not signed in.";
                onComplete?.Invoke(result);
                yield break;
            }

            var form = new WWWForm();
            // The rating is clamped here as well, so a 0 is sent as 1.
            form.AddField("rating", Mathf.Clamp(rating, 1, 5));
            if (!string.IsNullOrEmpty(suggestions))
            {
                // Belt-and-braces: Unity's TextField maxLength already caps this,
                // but the server enforces the same limit.
                if (suggestions.Length > 500) suggestions = suggestions.Substring(0, 500);
                form.AddField("suggestions", suggestions);
            }
            // The flag field is sent only when true; when it is false, the field is left out of
            // the form.
            if (differentProduct)
                form.AddField("different_product", "1");
            if (renderPng != null && renderPng.Length > 0)
                form.AddBinaryData("render_image", renderPng, "render.png", "image/png");

            // The using block disposes the request after onComplete has run on every path that
            // reaches it.
            using (var request = UnityWebRequest.Post(Endpoint, form))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
                // Timeout in seconds.
                request.timeout = 60;
                yield return request.SendWebRequest();

                result.StatusCode = (int)request.responseCode;
                string responseBody = request.downloadHandler != null
                    ? request.downloadHandler.text
                    : null;

                // Success needs both a completed transfer and a 2xx code; a 2xx response with a
                // transport error still counts as a failure.
                if (request.result == UnityWebRequest.Result.Success
                    && result.StatusCode >= 200 && result.StatusCode < 300)
                {
                    result.Success = true;
                    onComplete?.Invoke(result);
                    yield break;
                }

                result.Success = false;

                // A 422 response with an empty body skips this branch and falls through to the
                // generic error.
                if (result.StatusCode == StatusValidation && !string.IsNullOrEmpty(responseBody))
                {
                    result.FieldErrors = ParseValidationErrors(responseBody);
                    // Falls back to fixed text when the body held no usable field messages.
                    result.Error = SummarizeFieldErrors(result.FieldErrors)
                                   ?? "Validation failed.";
                }
                else if (result.StatusCode == StatusUnauthenticated)
                {
                    result.Error = "Session expired. Please sign in again.";
                }
                else
                {
                    result.Error = BuildGenericError(request, responseBody);
                }

                onComplete?.Invoke(result);
            }
        }

        /// <summary>
        /// Reads an "error" object whose properties map field names to either an array or a single
        /// value, keeping the first element of an array. For example, {"error":{"rating":["too
        /// low"]}} becomes rating → "too low". If parsing fails, it logs a warning and returns the
        /// entries collected before the failure, which may be none.
        /// </summary>
        private static Dictionary<string, string> ParseValidationErrors(string body)
        {
            var errors = new Dictionary<string, string>();
            try
            {
                var root = JObject.Parse(body);
                var errorObj = root["error"] as JObject;
                if (errorObj == null) return errors;

                foreach (var prop in errorObj.Properties())
                {
                    string message = null;
                    if (prop.Value is JArray arr && arr.Count > 0)
                        message = arr[0]?.ToString();
                    else
                        message = prop.Value?.ToString();

                    if (!string.IsNullOrEmpty(message))
                        errors[prop.Name] = message;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[AIRenderFeedback] Validation body parse failed: " + ex.Message);
            }
            return errors;
        }

        private static string SummarizeFieldErrors(Dictionary<string, string> errors)
        {
            // Returning null lets the caller substitute its fallback message.
            if (errors == null || errors.Count == 0) return null;
            var sb = new StringBuilder();
            foreach (var kv in errors)
            {
                // Messages are separated by newlines in the dictionary's enumeration order; field
                // names are not included.
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(kv.Value);
            }
            return sb.ToString();
        }

        private static string BuildGenericError(UnityWebRequest request, string body)
        {
            var sb = new StringBuilder();
            // Uses the request's error text when present, otherwise "HTTP <code>"; a body longer
            // than 400 characters is cut to 400 and an ellipsis is added.
            sb.Append(request.error ?? $"HTTP {request.responseCode}");
            if (!string.IsNullOrEmpty(body))
            {
                sb.Append('\n');
                sb.Append(body.Length > 400 ? body.Substring(0, 400) + "…" : body);
            }
            return sb.ToString();
        }
    }
}
