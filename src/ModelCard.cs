/*
 * Holds one catalog entry and downloads its featured image as a texture into the RawImage,
 * building the URL from the base path plus the entry's image path. Two flags limit this to one
 * successful download. A call made while a request is running or after a success returns at once.
 * A failure only clears the in-progress flag, so a later call retries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ModelCard : MonoBehaviour
{
    public ModelData Data;
    public RawImage RawImage;
    bool isDownloadInProgress = false;
    bool isImageDownloaded = false;

    private string ImageBaseURL = "catalog-images.example";

    public void SetupCard(ModelData data)
    {
        Data = data;
    }
    public void FillImageFromLink()
    {
        // Data must already be set through SetupCard when this runs.
        StartCoroutine(DownloadImage(ImageBaseURL + Data.featured_image));
    }
    private IEnumerator DownloadImage(string url)
    {
        if (isImageDownloaded || isDownloadInProgress)
        {
            yield break;

        }
        isDownloadInProgress = true;
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            // Handle the error
            Debug.LogError("Failed to download image: " + request.error);
            isDownloadInProgress = false;
            request.Dispose();
            yield break;
        }

        Texture2D texture = DownloadHandlerTexture.GetContent(request);

        // Set the downloaded texture to the RawImage
        RawImage.texture = texture;
        isDownloadInProgress = false;
        isImageDownloaded = true;
        request.Dispose();
    }
}
