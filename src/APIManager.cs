/*
 * Sends JSON requests to a configured base address and hands the response body or the error text
 * back through callbacks. PostRequest and GetRequest build the same kind of UnityWebRequest and
 * differ only in the verb. Both then run SendRequest as a coroutine on this component, so the
 * component must stay active until the reply arrives. Awake publishes the component through
 * Instance and keeps its GameObject across scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class APIManager : MonoBehaviour
{
    public static APIManager Instance { get; private set; }

    [SerializeField] private string baseURL;
    [SerializeField] private string X_Auth_Key;

    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The endpoint is appended to baseURL exactly as given, so it must carry any separating slash.
    /// A body is attached only when payload is not empty. The auth header is skipped only when the
    /// key is null, so an empty key is still sent.
    /// </summary>
    public void PostRequest(string endpoint, string payload, Action<string> onSuccess, Action<string> onError)
    {
        UnityWebRequest request = new UnityWebRequest(baseURL + endpoint, "POST");
        if (!string.IsNullOrEmpty(payload))
        {
            byte[] payloadRaw = System.Text.Encoding.UTF8.GetBytes(payload);
            request.uploadHandler = new UploadHandlerRaw(payloadRaw);
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        if (X_Auth_Key != null)
        {
            request.SetRequestHeader("X-Auth-Key", X_Auth_Key);
        }
        StartCoroutine(SendRequest(request, onSuccess, onError));
    }

    public void GetRequest(string endpoint, string payload, Action<string> onSuccess, Action<string> onError)
    {
        UnityWebRequest request = new UnityWebRequest(baseURL + endpoint, "GET");
        if (!string.IsNullOrEmpty(payload))
        {
            byte[] payloadRaw = System.Text.Encoding.UTF8.GetBytes(payload);
            request.uploadHandler = new UploadHandlerRaw(payloadRaw);
        }
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        if (X_Auth_Key != null)
        {
            request.SetRequestHeader("X-Auth-Key", X_Auth_Key);
        }
        StartCoroutine(SendRequest(request, onSuccess, onError));
    }

    /// <summary>
    /// Yields one frame at a time until the operation finishes. A Success result passes
    /// downloadHandler.text to onSuccess, and any other result passes request.error to onError;
    /// either callback may be null. The request is disposed after the callback has run.
    /// </summary>
    private IEnumerator SendRequest(UnityWebRequest request, Action<string> onSuccess, Action<string> onError)
    {
        var operation = request.SendWebRequest();

        while (!operation.isDone)
        {
            yield return null;
        }

        if (request.result == UnityWebRequest.Result.Success)
        {
            onSuccess?.Invoke(request.downloadHandler.text);
        }
        else
        {
            onError?.Invoke(request.error);
        }

        request.Dispose();
    }
}
