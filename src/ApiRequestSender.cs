/*
 * Base class for server requests. A subclass supplies the payload and the success and error
 * handlers, and sets the endpoint and request type in the inspector. Request checks that the
 * endpoint is not empty and dispatches to APIManager's GET or POST call. It routes each reply
 * first to the matching UnityEvent and then to the subclass hook.
 */
using System;
using UnityEngine;
using UnityEngine.Events;


public abstract class ApiRequestSender : MonoBehaviour
{
    /// <summary>
    /// Selects GET or POST in Request; any other value makes Request throw.
    /// </summary>
    public RequestType RequestType;

    [Space(5)] public string endPoint;

    [Space(10)] public UnityEvent onRequestSuccessEvent;
    public UnityEvent onRequestErrorEvent;

    /// <summary>
    /// May return null, as a GET with no body does.
    /// </summary>
    protected abstract string CreateJsonPayload();
    protected abstract void OnRequestSuccess(string response);
    protected abstract void OnRequestError(string response);

    /// <summary>
    /// The context menu lets the request be run from the inspector.
    /// </summary>
    [ContextMenu("Test Request")]
    protected virtual void Request()
    {
        // An empty or null endpoint logs an error and sends nothing.
        if (!IsEndPointValid())
        {
            Debug.LogError("Endpoint seems to be null or empty!", this);
            return;
        }

        CreateJsonPayload();
        
        switch (RequestType)
        {
            case RequestType.Get:
                APIManager.Instance.GetRequest(endPoint, CreateJsonPayload(), ResponseSuccess, ResponseError);
                break;
            case RequestType.Post:
                APIManager.Instance.PostRequest(endPoint, CreateJsonPayload(), ResponseSuccess, ResponseError);
                break; 
            default:
                // Reached only for a RequestType value other than Get or Post.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ResponseSuccess(string response)
    {
        // Inspector listeners run before the subclass handler sees the response.
        onRequestSuccessEvent?.Invoke();
        OnRequestSuccess(response);
    }

    private void ResponseError(string response)
    {
        // The error path keeps the same order: UnityEvent first, then the subclass hook.
        onRequestErrorEvent?.Invoke();
        OnRequestError(response);
    }

    private bool IsEndPointValid()
    {
        return !string.IsNullOrEmpty(endPoint);
    }


    // Funktion für den Request ausgeben lassen
    private void DebugJson(string response)
    {
        // Antwort in JSON-Objekt umwandeln
        Newtonsoft.Json.Linq.JObject jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(response);

        // Collects one "name: value" line for each top-level JSON property, then logs them as a
        // single message.
        string jsonText = "";
        // Alle Elemente im JSON-Objekt durchlaufen
        foreach (Newtonsoft.Json.Linq.JProperty property in jsonResponse.Properties())
        {
            jsonText += $"{property.Name}: {property.Value}\n";
        }
        Debug.Log(jsonText);
    }
}
