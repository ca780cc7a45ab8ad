/*
 * Catalogue tile for one product model. It downloads a thumbnail, shrinks it to 128×128 through a
 * render texture, compresses it, and caches it by modelName in a shared dictionary so later loads
 * for that name reuse it. CheckHaveSafezoneOrNot uses ProductApi's availableSafezones to decide
 * whether the tile can be selected and which badge it shows. Only selectable tiles react to
 * pointer presses, toggling selection through ModelCatalogManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CatalogModel : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] public Outline selectOutline;
    [SerializeField] public GameObject modelFBX;
    [SerializeField] public string modelURL;
    [SerializeField] public string safezoneURL;
    [SerializeField] public string modelName;
    [SerializeField] public RawImage modelImage;
    [SerializeField] public Image readyToUseImage;
    [SerializeField] public Image notAvailableImage;
    [SerializeField] public int id;
    [SerializeField] public string imageUrl;
    [SerializeField] public float dropHeight;
    [SerializeField] public float securityArea;
    [SerializeField] public GameObject loadingPanel;
    [SerializeField] [TextArea(5, 10)] public string infoDescriptionText;

    /// <summary>
    /// Stays false until CheckHaveSafezoneOrNot finds the model name among the available safezones.
    /// </summary>
    public bool canSelected;
    public bool isSelected;
    /// <summary>
    /// Cleared after a successful download so that later calls can skip reloading.
    /// </summary>
    public bool shouldLoadNewImage = true;
    private RenderTexture renderTexture;
    private UnityEngine.Networking.UnityWebRequest pendingRequest;

    private void Start()
    {
        // SetModelRawImage blits into this texture, so downloads are expected to start after Start
        // has run.
        renderTexture = new RenderTexture(128, 128, 0, RenderTextureFormat.ARGB32);
        renderTexture.useMipMap = false;
    }

    private void OnDestroy()
    {
        if (pendingRequest != null)
        {
            pendingRequest.Dispose();
            pendingRequest = null;
        }
        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }

    public void SetDownloadImageColor(Color newColor)
    {
        readyToUseImage.color = newColor;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if(canSelected)
        {
            OnSelected();
        }
    }
    internal void DeselectItem()
    {
        isSelected = false;
        selectOutline.enabled = false;
        SingletonMonoBehaviour<ModelCatalogManager>.instance.DeselectSelectedItem();
    }
    private void OnSelected()
    {
        if (isSelected)        
        {
            DeselectItem();
            return;
        }
        else
        {
            isSelected = true;
            selectOutline.enabled = true;
            SingletonMonoBehaviour<ModelCatalogManager>.instance.SelectItem(this);
        }
    }
    public Coroutine SetModelImage()
    {
        // StartCoroutine cannot run on an inactive object, so this returns null then and callers
        // must accept null.
        if (isActiveAndEnabled)
        {
            return StartCoroutine(SetModelRawImage());
        }
        return null;
    }
    private System.Collections.IEnumerator SetModelRawImage()
    {        
        // Skips work only when no reload is requested and either an image is already shown or
        // there is no URL; while shouldLoadNewImage is true, it always proceeds.
        if(!shouldLoadNewImage)
        {
            if(modelImage.texture != null || imageUrl == string.Empty)
            {
                yield break;
            }
        }
        Texture2D loadedTextured;
        // A cache hit avoids the network and hides the loading panel, but leaves
        // shouldLoadNewImage and the image alpha unchanged.
        if (SingletonMonoBehaviour<AlvobexFilterApi>.instance.loadedTextures.TryGetValue(modelName, out loadedTextured))
        {
            modelImage.texture = loadedTextured;
            loadingPanel.SetActive(false);
            yield break;
        }

        // imageUrl is a path appended to a fixed base address.
        UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequestTexture.GetTexture("https://catalog-host.example/" + imageUrl);
        pendingRequest = request;
        var buttonRawImageRect = gameObject.GetComponent<RectTransform>();
        var scrollViewRect = SingletonMonoBehaviour<ScrollViewVisibilityChecker>.instance;
        yield return request.SendWebRequest();
        if (request.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
        {           
            Texture2D imageTexture = UnityEngine.Networking.DownloadHandlerTexture.GetContent(request);
            // Making the texture non-readable drops its CPU copy; only the GPU-side Blit below
            // reads it.
            imageTexture.Apply(true, true); // Apply changes for resizing

            // Blit to resize the texture
            Graphics.Blit(imageTexture, renderTexture);

            // Destroy the original texture as we no longer need it
            Destroy(imageTexture);

            // Create a new Texture2D for compression
            Texture2D newTex = new Texture2D(128, 128, TextureFormat.ARGB32, false); // Adjust size as needed

            // ReadPixels copies from the active render texture, so it must be set before the read.
            RenderTexture.active = renderTexture;

            // Read the RenderTexture into the new Texture2D
            newTex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);

            // Reduce texture quality in the new Texture2D
            newTex.Compress(false);  // You might adjust this based on your requirements

            newTex.Apply();

            // Reset RenderTexture
            RenderTexture.active = null;

            // Assign compressed texture to the RawImage
            modelImage.texture = newTex;
            // TryAdd keeps the first texture stored for a name if two tiles with the same name
            // finish downloading.
            SingletonMonoBehaviour<AlvobexFilterApi>.instance.loadedTextures.TryAdd(modelName, newTex);
            loadingPanel.SetActive(false);
            shouldLoadNewImage = false;
            // Loaded thumbnails start at half alpha; CheckHaveSafezoneOrNot sets the final alpha.
            modelImage.color = new Color(modelImage.color.r, modelImage.color.g, modelImage.color.b, 0.5f);
        }
        else
        {
            // On failure the loading panel stays visible and shouldLoadNewImage stays true, so a
            // later call retries the download.
            Debug.LogError("Error downloading map: " + request.error);
        }
        // The request is disposed on both the success and failure paths.
        if (pendingRequest == request)
        {
            pendingRequest = null;
        }
        request.Dispose();
    }
    public void CheckHaveSafezoneOrNot()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        // Available models get alpha 1 and unavailable ones 0.5; the badges and canSelected change
        // together with the alpha.
        Color newColor = modelImage.color;
        // ContainsValue scans the dictionary's values, so the match is on the model name, not on a
        // key.
        if (!SingletonMonoBehaviour<ProductApi>.instance.availableSafezones.ContainsValue(modelName))
        {
            newColor.a = 0.5f;
            notAvailableImage.gameObject.SetActive(true);
            readyToUseImage.gameObject.SetActive(false);
            canSelected = false;
        }
        else
        {
            newColor.a = 1f;
            notAvailableImage.gameObject.SetActive(false);
            readyToUseImage.gameObject.SetActive(true);
            canSelected = true;
        }
        modelImage.color = newColor;
    }
}
