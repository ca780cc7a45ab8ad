/*
 * Sends the portal's login and profile requests as Unity coroutines, which a caller must run with
 * StartCoroutine. Each run ends by calling at most one of its two callbacks. Every finished
 * request is reported to NetworkStatusManager as a success or failure before the body is parsed,
 * so a reachable server with a malformed reply still counts as online. SessionManager chains the
 * two calls, passing the token from Login into GetUserData.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UIOverhaul.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Auth
{
    public static class AuthService
    {
        private const string LoginEndpoint = "https://portal.example/api/login";
        private const string MeEndpoint = "https://portal.example/api/v2/me";

        /// <summary>
        /// Posts the credentials as a UTF-8 JSON body. A result counts as success only when the
        /// request succeeds and the reply carries a non-empty token; any other outcome goes to
        /// onError.
        /// </summary>
        public static IEnumerator Login(string email, string password, Action<LoginResponse> onSuccess, Action<string> onError)
        {
            var requestBody = new LoginRequestBody { email = email, password = password };
            string json = JsonConvert.SerializeObject(requestBody);
            byte[] bodyRaw = Encoding.UTF8.GetBytes(json);

            using var request = new UnityWebRequest(LoginEndpoint, "POST");
            request.uploadHandler = new UploadHandlerRaw(bodyRaw) { contentType = "application/json" };
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            // The body is read before the result check so the error branch can look for a server
            // message. The fallback to an empty string turns a missing body into the "could not
            // reach" case in ParseLoginError.
            string responseBody = request.downloadHandler?.text ?? "";

            // Anything other than Success covers both connection failures and HTTP error statuses
            // such as 401 or 500.
            if (request.result != UnityWebRequest.Result.Success)
            {
                NetworkStatusManager.Instance.ReportFailure();
                string serverMessage = ParseLoginError(responseBody, request.responseCode);
                onError?.Invoke(serverMessage);
                yield break;
            }

            NetworkStatusManager.Instance.ReportSuccess();

            LoginResponse response;
            try { response = JsonConvert.DeserializeObject<LoginResponse>(responseBody); }
            catch (Exception e)
            {
                onError?.Invoke("Response parse error: " + e.Message);
                yield break;
            }

            // A body of "{}" still deserializes, but with a null token, so it is rejected here. A
            // literal "null" body gives a null response.
            if (response == null || string.IsNullOrEmpty(response.token))
            {
                onError?.Invoke("Invalid server response.");
                yield break;
            }

            onSuccess?.Invoke(response);
        }

        /// <summary>
        /// Sends the token as a Bearer header. Unlike Login, the error text comes from
        /// request.error rather than from the response body.
        /// </summary>
        public static IEnumerator GetUserData(string token, Action<UserDataResponse> onSuccess, Action<string> onError)
        {
            using var request = UnityWebRequest.Get(MeEndpoint);
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + token);

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                NetworkStatusManager.Instance.ReportFailure();
                onError?.Invoke("Failed to fetch user data: " + request.error);
                yield break;
            }

            NetworkStatusManager.Instance.ReportSuccess();

            UserDataResponse response;
            try { response = JsonConvert.DeserializeObject<UserDataResponse>(request.downloadHandler.text); }
            catch (Exception e)
            {
                onError?.Invoke("Response parse error: " + e.Message);
                yield break;
            }

            // Covers both a "null" body and a reply object whose data field is missing.
            if (response?.data == null)
            {
                onError?.Invoke("Could not verify user.");
                yield break;
            }

            onSuccess?.Invoke(response);
        }

        /// <summary>
        /// Checked in a fixed order. A 403 wins whatever the body says. Next, an empty body means
        /// no usable reply. Then the server's message field is used. Example: a 401 with
        /// {"message":"Wrong password"} returns "Wrong password", while a 401 with an HTML page
        /// fails to parse, the catch ignores the error, and the generic text is returned.
        /// </summary>
        private static string ParseLoginError(string responseBody, long httpCode)
        {
            if (httpCode == 403)
                return "This account is not authorised to use the configurator.";

            if (string.IsNullOrEmpty(responseBody))
                return "Could not reach the server.";

            try
            {
                var err = JsonConvert.DeserializeObject<LoginErrorResponse>(responseBody);
                if (!string.IsNullOrEmpty(err?.message))
                    return err.message;
            }
            catch { }

            return "An unknown error occurred.";
        }
    }

    // ── JSON Models ──────────────────────────────────────────────────────────

    [Serializable]
    public class LoginRequestBody
    {
        public string email;
        public string password;
    }

    [Serializable]
    public class LoginResponse
    {
        public string token;
    }

    [Serializable]
    public class LoginErrorResponse
    {
        public string message;
        public string status;
    }

    [Serializable]
    public class UserDataResponse
    {
        public UserProfile data;
    }

    [Serializable]
    public class UserProfile
    {
        public string auth_id;
        public string name_surname;
        public string firm;
        public string phone;
        public string email;
    }
}
