/*
 * Builds ground-reference planes for the scene from either a Google Static Maps image or a
 * user-picked JPG, and keeps each one in the references list paired with a UI list entry. The map
 * path runs from an address submit or a drag, through GetImageForOverview or the location
 * coroutine, then geocoding into currentAddressInfo, then GetGoogleMapImage and
 * CreateReferencePrefab. The photo path runs from the file panel through OnReferenceImageLoaded to
 * CreateReferencePrefab, scaled by the two marker points and the typed real distance. Both paths
 * share runtimeMaterial, scaleValue and the overview image transforms. Each Add method creates a
 * fresh material first, so earlier references keep their own. Saved projects come back through
 * SetValues and then GetImageForOverviewWithLocation with forSaveSystem set.
 */
using System;
using Newtonsoft.Json;
using TriLibCore.Extensions;
using TriLibCore.SFB;
using TriLibCore.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = System.Object;
using TMPro;
using Radishmouse;
using System.Globalization;
using System.IO; // Zum lesen der Datei


/// <summary>
/// Instantiates GameObject for Reference and Image for overview in UI
/// Assign Google Api Key and request image from google api
/// </summary>
public class ReferenceController : SingletonMonoBehaviour<ReferenceController>
{
    /// <summary>
    /// One entry per created reference, appended in CreateReferencePrefab; the save path reads the
    /// last entry as the one just built.
    /// </summary>
    public List<Reference> references;

    /// <summary>
    /// Written only by GetCurrentAdressInfo(string) through SetCurrentDragLocationValues, which
    /// takes longitude first, as device-culture float strings.
    /// </summary>
    public string currentDraggedLatitude;
    public string currentDraggedLongitude;

    [Header("Create Reference Panel Values")]
    public RawImage googleApiOverviewImage;
    public RawImage filePickerOverviewImage;
    public Image maskImage;
    public Transform pointA;
    public Transform pointB;
    public Vector3 startpositionOfPoinA;
    public Vector3 startpositionOfPoinB;
    /// <summary>
    /// Its first two points are overwritten with the pointA and pointB positions every frame by
    /// UpdateLineRendererPositions.
    /// </summary>
    public UILineRenderer lineRenderer;
    public TMP_InputField addressInput;

    [Header("Other values")]
    public Material runtimeMaterial;
    public GameObject referencePrefab;
    public GameObject referencePrefabUI;
    public GameObject overviewImageLoadingAnimation;
    public Transform referenceUIListParent;
    public Transform referenceGameObjectListParent;
    public TMP_InputField realDistanceInput;
    public Button AddReferenceWithGoogleAPIButton;
    public Button AddReferenceWithFilePickerButton;
    public Button WithUploadingImageButton;
    public Button googleZoomInButton;
    public Button googleZoomOutButton;

    /// <summary>
    /// Kept so a new address submit can stop the previous overview load before starting another.
    /// </summary>
    private Coroutine imageCoroutineForAddressInput;
    /// <summary>
    /// Kept so a new drag can stop the previous drag image load.
    /// </summary>
    private Coroutine updateDragCoroutine;

    //Google Api Key
    public string apiKey = "YOUR_GOOGLE_MAPS_API_KEY";

    //Selectable values
    public enum MapType
    {
        roadmap,
        satellite,
        hybrid,
        terrain
    };

    /// <summary>
    /// ToString() of the member is sent verbatim as the maptype URL parameter, so member names must
    /// match the API's values.
    /// </summary>
    public MapType currentMapType = MapType.satellite;

    //Information about the reference
    public AddressInfo currentAddressInfo = new AddressInfo();
    /// <summary>
    /// Anchored position of the map image when a reference was made or restored; it is stored per
    /// reference so the pan offset can be reapplied.
    /// </summary>
    public MapImagePosition currentMapImagePosition = new MapImagePosition();

    /// <summary>
    /// Sent as the zoom parameter; UpdateMapWithDraggingCoroutine divides 17 by it, so at zoom 17
    /// drag steps are unscaled.
    /// </summary>
    public float zoomLevel = 17;
    public int imageWidth = 2560;
    public int imageHeight = 1440;
    public int scale = 1;

    private float counter = 0.5f;
    /// <summary>
    /// Numerators for the map plane size in CreateReferencePrefab, divided by scaleValue: the
    /// smaller one when scaleValue is at most 1, the bigger one above that.
    /// </summary>
    public float gameObjectScaleConstantBigger;
    public float gameObjectScaleConstantSmaller;
    public float scaleValue;
    public float loadedImageScaleValue;

    /// <summary>
    /// Bounds for ZoomInGoogle and ZoomOutGoogle; from 1, ten 0.15 steps reach 2.5, and the fourth
    /// step down lands on 0.5 through the clamp.
    /// </summary>
    public float minScaleValue = 0.5f;
    public float maxScaleValue = 2.5f;

    public ReferenceImageControl imageControl;

    /// <summary>
    /// Serializable record holding the map image's anchored offset; as a record its ToString prints
    /// both fields, which SetValues logs.
    /// </summary>
    [Serializable]
    public record MapImagePosition
    {
        public float x, y;

        public MapImagePosition()
        {
        }

        public MapImagePosition(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Geocoding result kept with each map reference: the formatted address is what
    /// GetGoogleMapImage sends as the map center, and the coordinates are the base for drag
    /// offsets.
    /// </summary>
    [Serializable]
    public record AddressInfo
    {
        public string formattedAddress;
        public float latitude;
        public float longitude;

        public AddressInfo()
        {
        }

        public void SetInfo(AddressInfo newAddress)
        {
            formattedAddress = newAddress.formattedAddress;
            latitude = newAddress.latitude;
            longitude = newAddress.longitude;
        }
    }

    /// <summary>
    /// Wires UI events to the two creation paths; the marker start positions are captured here so
    /// ResetFilePickerValues can put the markers back.
    /// </summary>
    void Start()
    {
        AddReferenceWithGoogleAPIButton.onClick.AddListener(AddReferenceWithGoogleApi);
        AddReferenceWithFilePickerButton.onClick.AddListener(() => CreateReferencePrefab(filePickerOverviewImage, false));
        WithUploadingImageButton.onClick.AddListener(() => AddReferenceWithFilePicker());
        realDistanceInput.onValueChanged.AddListener((string inputValue) => CheckButtonActivenessWithRealDistanceInputField(inputValue));
        addressInput.onSubmit.AddListener((string x) => CheckInputsForShowingImage());
        googleZoomInButton.onClick.AddListener(ZoomInGoogle);
        googleZoomOutButton.onClick.AddListener(ZoomOutGoogle);
        startpositionOfPoinA = pointA.localPosition;
        startpositionOfPoinB = pointB.localPosition;
        references = new List<Reference>();
    }

    void Update()
    {
        counter -= Time.deltaTime;
        if (filePickerOverviewImage.mainTexture != new Texture2D(2, 2))
        {
            UpdateLineRendererPositions();
        }
    }

    /// <summary>
    /// Sets scaleValue and the map image scale together. The save path calls this with the stored
    /// scale; a default referenceScale of 0 gives scaleValue 0, which CreateReferencePrefab then
    /// treats as 1.
    /// </summary>
    public void UpdateScale(float newscale)
    {
        scaleValue = newscale;
        googleApiOverviewImage.transform.localScale = Vector3.one * scaleValue;
    }

    public void ZoomInGoogle()
    {
        scaleValue = googleApiOverviewImage.transform.localScale.x;
        // The scale is reread from the transform and then stepped by 0.15 within the bounds: 2.4
        // becomes 2.5, and 2.5 stays 2.5.
        scaleValue = Mathf.Clamp(scaleValue += 0.15f, minScaleValue, maxScaleValue);
        googleApiOverviewImage.transform.localScale = Vector3.one * scaleValue;
    }

    public void ZoomOutGoogle()
    {
        scaleValue = googleApiOverviewImage.transform.localScale.x;
        scaleValue = Mathf.Clamp(scaleValue -= 0.15f, minScaleValue, maxScaleValue);
        // Below scale 1 the image is moved back to the center, which drops any pan offset; for
        // example, 1.0 becomes 0.85 and recenters.
        if (scaleValue < 1)
        {
            googleApiOverviewImage.rectTransform.anchoredPosition = Vector2.zero;
        }
        googleApiOverviewImage.transform.localScale = Vector3.one * scaleValue;
    }

    public void SetCurrentDragLocationValues(string longitude, string latitude)
    {
        currentDraggedLatitude = latitude;
        currentDraggedLongitude = longitude;
    }

    /// <summary>
    /// A new material per reference matters because CreateReferencePrefab assigns it as
    /// sharedMaterial; reusing one would retexture every earlier map plane.
    /// </summary>
    public void AddReferenceWithGoogleApi()
    {
        runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        StartCoroutine(GetGoogleMapImage());
    }

    /// <summary>
    /// Same as AddReferenceWithGoogleApi, but its coroutine also selects the new reference through
    /// ModelCatalogManager.
    /// </summary>
    public void AddReferenceWithGoogleApiForSaveSystem()
    {
        runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        StartCoroutine(GetGoogleMapImageForSaveSystem());
    }

    /// <summary>
    /// The material must exist before the file panel returns, since OnReferenceImageLoaded writes
    /// the picked texture into it.
    /// </summary>
    public void AddReferenceWithFilePicker()
    {
        runtimeMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        LoadReferenceWithFilePicker();
    }

    /// <summary>
    /// Requests a static map centered on currentAddressInfo.formattedAddress; the outcome of the
    /// request decides whether a reference is built.
    /// </summary>
    IEnumerator GetGoogleMapImage()
    {
        Debug.Log(currentMapType.ToString());
        string url = string.Format("https://maps.googleapis.com/maps/api/staticmap?center={0}&zoom={1}&size={2}x{3}&scale={4}&maptype={5}&key={6}",
        Uri.EscapeDataString(currentAddressInfo.formattedAddress), zoomLevel, imageWidth, imageHeight, scale, currentMapType.ToString(), apiKey);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // The plane texture comes from imageControl.GetCroppedTexture, not from the
                // response body, and it also replaces the overview image.
                Texture2D image = imageControl.GetCroppedTexture();
                runtimeMaterial.mainTexture = image;
                googleApiOverviewImage.texture = image;
                CreateReferencePrefab(googleApiOverviewImage, true);
                // Read after CreateReferencePrefab but before ResetGoogleApiValues, which zeroes
                // the position and resets the scale to 1; reversing the order would store zeros.
                currentMapImagePosition = GetMapImagePosition();
                loadedImageScaleValue = scaleValue;
                ResetGoogleApiValues();
                yield break;
            }
            else
            {
                Debug.LogError("Error downloading map: " + www.error);
            }
        }
    }


    /// <summary>
    /// Save-restore twin of GetGoogleMapImage. It is started after the stored position and scale
    /// are applied, so the rebuilt plane gets the saved size.
    /// </summary>
    IEnumerator GetGoogleMapImageForSaveSystem()
    {
        Debug.Log(currentMapType.ToString());
        string url = string.Format("https://maps.googleapis.com/maps/api/staticmap?center={0}&zoom={1}&size={2}x{3}&scale={4}&maptype={5}&key={6}",
        Uri.EscapeDataString(currentAddressInfo.formattedAddress), zoomLevel, imageWidth, imageHeight, scale, currentMapType.ToString(), apiKey);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D image = imageControl.GetCroppedTexture();
                runtimeMaterial.mainTexture = image;
                googleApiOverviewImage.texture = image;
                CreateReferencePrefab(googleApiOverviewImage, true);
                // CreateReferencePrefab appends, so the last list entry is the reference just
                // rebuilt.
                SingletonMonoBehaviour<ModelCatalogManager>.instance.SelectAndActivateGivenReference(references[references.Count -1]);
                ResetGoogleApiValues();
                yield break;
            }
            else
            {
                Debug.LogError("Error downloading map: " + www.error);
            }
            www.Dispose();
        }
    }

    /// <summary>
    /// Builds the inactive 3D plane and its UI list entry, links them, and appends the entry to
    /// references. Both paths need runtimeMaterial already holding the texture. The photo path also
    /// needs the markers and realDistanceInput still set, because ResetFilePickerValues clears them
    /// further down.
    /// </summary>
    public void CreateReferencePrefab(RawImage overviewImage, bool isCreatedWithGoogleApi)
    {
        GameObject createdReferenceGameObject = Instantiate(referencePrefab, referenceGameObjectListParent);
        Reference createdReference = Instantiate(referencePrefabUI, referenceUIListParent).GetComponent<Reference>();
        // sharedMaterial shares the material object itself, which is why every Add method makes a
        // new one first.
        createdReferenceGameObject.GetComponent<Renderer>().sharedMaterial = runtimeMaterial;

        if (!isCreatedWithGoogleApi)
        {
            SetScaleOfCreatedReference(createdReferenceGameObject, overviewImage);
        }
        else
        {
            // A zero scale would divide by zero below, so it becomes 1.
            if (scaleValue == 0)
            {
                scaleValue = 1;
            }
            // The plane shrinks as the zoom grows: with scaleValue 2 and a bigger constant of 10,
            // X and Z become 5, while the Y thickness stays 0.2.
            if (scaleValue <= 1f)
            {
                createdReferenceGameObject.transform.localScale = new Vector3(gameObjectScaleConstantSmaller / scaleValue, 0.2f, gameObjectScaleConstantSmaller / scaleValue);
            }
            else
            {
                createdReferenceGameObject.transform.localScale = new Vector3(gameObjectScaleConstantBigger / scaleValue, 0.2f, gameObjectScaleConstantBigger / scaleValue);
            }
            createdReference.mapScaleValue = scaleValue;
            createdReference.mapImagePosition = GetMapImagePosition();
            // Assigns the object itself; the geocoding coroutines here replace currentAddressInfo
            // with a new object instead of editing it, so later lookups leave this stored value as
            // it is.
            createdReference.addressInfo = currentAddressInfo;
        }

        // The plane is left inactive; nothing here turns it on, and the save path hands it to
        // ModelCatalogManager.SelectAndActivateGivenReference.
        createdReferenceGameObject.SetActive(false);

        createdReference.SetReferenceImage(overviewImage.texture);
        createdReference.referenceObject = createdReferenceGameObject;
        createdReference.zoomValue = 55;
        // Runs on both paths and clears the photo inputs, after SetScaleOfCreatedReference has
        // already read them.
        ResetFilePickerValues();
        // Placed just below y 0.
        createdReferenceGameObject.transform.position = new Vector3(0, -0.01f, 0);
        references.Add(createdReference);
    }

    /// <summary>
    /// Plane size = 0.4 × realDistance ÷ marker distance in cm × texture size ÷ 410. For an 820×410
    /// texture, markers 254.67 texture pixels apart (2.54 cm) and a real distance of 10, X =
    /// 0.4·10/2.54·2 ≈ 3.15 and Z ≈ 1.57.
    /// </summary>
    private void SetScaleOfCreatedReference(GameObject createdReferenceGameObject, RawImage image)
    {
        int textureWidth = image.texture.width;
        int textureHeight = image.texture.height;
        float distanceInCm = ConvertPixelsToCm(GetPixeDistanceBetweenTwoPoints(image));
        float pixelRatioWidth = textureWidth / 410f;
        float pixelRatioHeight = textureHeight / 410f;
        // A decimal comma is read as a dot, then parsed with the invariant culture: "2,5" and
        // "2.5" both read as 2.5.
        float realDistance = float.Parse(ConvertCommaToDot(realDistanceInput.text), CultureInfo.InvariantCulture);
        float referenceScaleX = 0.4f * realDistance / distanceInCm * pixelRatioWidth;
        float referenceScaleZ = 0.4f * realDistance / distanceInCm * pixelRatioHeight;

        createdReferenceGameObject.transform.localScale = new Vector3(referenceScaleX, 0.2f, referenceScaleZ);
    }

    /// <summary>
    /// Address-driven preview: loads a map for the typed address into the overview, shows the add
    /// button whatever the result, then geocodes so currentAddressInfo matches, and only then hides
    /// the spinner.
    /// </summary>
    IEnumerator GetImageForOverview(RawImage overviewImage)
    {
        overviewImageLoadingAnimation.SetActive(true);
        Debug.Log(currentMapType.ToString());
        // The address is percent-escaped, so spaces and commas in it survive the query string.
        string url = string.Format("https://maps.googleapis.com/maps/api/staticmap?center={0}&zoom={1}&size={2}x{3}&scale={4}&maptype={5}&key={6}",
        Uri.EscapeDataString(addressInput.text ?? string.Empty), zoomLevel, imageWidth, imageHeight, scale, currentMapType.ToString(), apiKey);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D image = DownloadHandlerTexture.GetContent(www);
                overviewImage.texture = image;
            }
            else
            {
                Debug.LogError("Error downloading map: " + www.error);
            }
            www.Dispose();
        }
        AddReferenceWithGoogleAPIButton.gameObject.SetActive(true);
        // The one-string overload reads addressInput.text itself to forward-geocode.
        yield return StartCoroutine(GetCurrentAdressInfo(addressInput.text));
        overviewImageLoadingAnimation.SetActive(false);
    }


    /// <summary>
    /// Entry point for drags and save restore; referenceScale and imagePosition are used only when
    /// forSaveSystem is true.
    /// </summary>
    public void GetImageForOverviewWithLocation(string longitude, string latitude, bool forSaveSystem, float referenceScale = 0, ReferenceController.MapImagePosition imagePosition = null)
    {
        StartCoroutine(GetImageForOverviewWithLocationCoroutine(googleApiOverviewImage, longitude, latitude, forSaveSystem, referenceScale, imagePosition));
    }

    IEnumerator GetImageForOverviewWithLocationCoroutine(RawImage overviewImage, string longitute, string latitude, bool forSaveSystem = false, float referenceScale = 0, ReferenceController.MapImagePosition imagePosition = null)
    {
        // ToString with a culture on a string returns it unchanged, so callers must already pass
        // dot-decimal text; UpdateMapWithDraggingCoroutine formats with the invariant culture for
        // this reason.
        string latitudeString = latitude.ToString(CultureInfo.InvariantCulture);
        string longitudeString = longitute.ToString(CultureInfo.InvariantCulture);

        Debug.Log(latitudeString + ", " + longitudeString);

        // The center takes latitude first, then longitude, as the lat,lng form of Static Maps
        // expects.
        string url = string.Format("https://maps.googleapis.com/maps/api/staticmap?center={0},{1}&zoom={2}&size={3}x{4}&scale={5}&maptype={6}&key={7}",
        latitudeString, longitudeString, zoomLevel, imageWidth, imageHeight, scale, currentMapType.ToString(), apiKey);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D image = DownloadHandlerTexture.GetContent(www);
                overviewImage.texture = image;
                // Position and scale are applied before AddReferenceWithGoogleApiForSaveSystem, so
                // CreateReferencePrefab reads the saved values rather than the current ones.
                if (forSaveSystem)
                {
                    SingletonMonoBehaviour<ReferenceController>.instance.SetMapImagePosition(imagePosition);
                    UpdateScale(referenceScale);
                    SingletonMonoBehaviour<ReferenceController>.instance.AddReferenceWithGoogleApiForSaveSystem();
                }
            }
            else
            {
                Debug.LogError("Error downloading map: " + www.error);
            }
            www.Dispose();
        }
        AddReferenceWithGoogleAPIButton.gameObject.SetActive(true);
        // Reverse-geocodes the same point, so currentAddressInfo, and with it the next drag base
        // and formatted address, follows the map center.
        yield return StartCoroutine(GetCurrentAdressInfo(latitude, longitute));
    }

    // In case of german device settings, geography coordinates use commas instead of dots
    public string ConvertCommaToDot(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input; // Rückgabe des Eingabewerts, falls er null oder leer ist
        }

        return input.Replace(',', '.'); // Ersetzen aller Kommas durch Punkte
    }

    /// <summary>
    /// Returns the distance between the two markers in texture pixels, not screen pixels: marker
    /// position to rect-local position, to 0–1, then times the texture size.
    /// </summary>
    private float GetPixeDistanceBetweenTwoPoints(RawImage overviewImage)
    {
        // Konvertiere die lokalen Positionen in die Position des Raw Images
        RectTransformUtility.ScreenPointToLocalPointInRectangle(overviewImage.rectTransform, pointA.position, null, out Vector2 localPositionA);
        // A null camera means each marker's world position is taken as a screen point, which
        // matches a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(overviewImage.rectTransform, pointB.position, null, out Vector2 localPositonB);

        // Normalisiere die lokalen Positionen im Raw Image und gib stattdessen die Position der Image Textur aus
        Vector2 normalizedLocalPositionA = LocalToUV(localPositionA, overviewImage.rectTransform);
        Vector2 normalizedLocalPositionB = LocalToUV(localPositonB, overviewImage.rectTransform);

        // Berechne die "echten" Positionen der beiden Punkte auf dem Bild collider
        Vector2 positionOnRawImageA = new Vector2(normalizedLocalPositionA.x * overviewImage.texture.width, normalizedLocalPositionA.y * overviewImage.texture.height);
        // Scaling by the texture size makes the distance independent of how large the image is
        // drawn.
        Vector2 positionOnRawImageB = new Vector2(normalizedLocalPositionB.x * overviewImage.texture.width, normalizedLocalPositionB.y * overviewImage.texture.height);

        // Berechne die Distanz zwischen den beiden Punkten auf dem Raw Image
        return Vector2.Distance(positionOnRawImageA, positionOnRawImageB);
    }

    /// <summary>
    /// Example: 254.67 pixels gives 1 × 2.54 = 2.54, and 509.34 pixels gives 5.08.
    /// </summary>
    public static float ConvertPixelsToCm(float pixelDistance)
    {
        // Zu berechnender Umrechnungsfaktor für zoom 17
        float pixelsPerUnit = 254.67f;
        // Umrechnungsfaktor für Centimeter
        float cm = 2.54f;

        return pixelDistance / pixelsPerUnit * cm;
    }

    /// <summary>
    /// Adds half the rect size and divides by the full size, which maps the rect to 0–1 when its
    /// pivot is centered; a 400×200 rect with local point (100, 0) gives (0.75, 0.5).
    /// </summary>
    Vector2 LocalToUV(Vector2 localPosition, RectTransform rectTransform)
    {
        // Normalisiere die lokale Position zu den Abmessungen des Raw Images der UI
        float normalizedX = (localPosition.x + rectTransform.rect.width * 0.5f) / rectTransform.rect.width;
        float normalizedY = (localPosition.y + rectTransform.rect.height * 0.5f) / rectTransform.rect.height;

        // Gib das Ergebnis zurück als 0 - 1 Wert
        return new Vector2(normalizedX, normalizedY);
    }

    /// <summary>
    /// Submit handler: a running preview load is stopped first, so an older request stops before it
    /// assigns its image. Empty input hides the add button and blanks the preview.
    /// </summary>
    public void CheckInputsForShowingImage()
    {
        if (addressInput.text != "")
        {
            if(imageCoroutineForAddressInput != null)
            {
                StopCoroutine(imageCoroutineForAddressInput);

            }
            imageCoroutineForAddressInput = StartCoroutine(GetImageForOverview(googleApiOverviewImage));
        }
        else
        {
            AddReferenceWithGoogleAPIButton.gameObject.SetActive(false);
            googleApiOverviewImage.texture = new Texture2D(2, 2);
        }
    }

    /// <summary>
    /// Copies the marker positions into the first two line points; SetAllDirty makes the line
    /// redraw with them.
    /// </summary>
    public void UpdateLineRendererPositions()
    {
        lineRenderer.points[0] = pointA.localPosition;
        lineRenderer.points[1] = pointB.localPosition;

        lineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Only .jpg is offered; the multiselect flag is on, but only the first file is used.
    /// </summary>
    private void LoadReferenceWithFilePicker()
    {
        var panelTitle = "Select a reference image";
        var extensions = new[] { new ExtensionFilter("jpg") };
        StandaloneFileBrowser.OpenFilePanelAsync(panelTitle, null, extensions, true, OnReferenceImageSelected);
    }

    /// <summary>
    /// No selection or an empty file sends the user back to the selection panel with the photo
    /// inputs reset.
    /// </summary>
    private void OnReferenceImageSelected(IList<ItemWithStream> files)
    {
        if (files != null && files.Count > 0 && files[0].HasData)
        {
            // The opened stream is handed to OnReferenceImageLoaded through TriLib's Dispatcher
            // instead of being read here.
            Dispatcher.InvokeAsyncUnchecked(OnReferenceImageLoaded, files[0].OpenStream());
        }
        else
        {
            Debug.LogError("There is no data in 'files'");
            SingletonMonoBehaviour<ReferenceUIController>.instance.SelectionPanel.SetActive(true);
            ResetFilePickerValues();
        }
    }

    public void ResetAllInputsAndImageOverviews()
    {
        ResetGoogleApiValues();
        ResetFilePickerValues();
    }

    /// <summary>
    /// Clears the map side and returns the position and scale to neutral, so the next map preview
    /// starts centered at scale 1.
    /// </summary>
    private void ResetGoogleApiValues()
    {
        googleApiOverviewImage.texture = new Texture2D(2, 2);
        addressInput.text = string.Empty;
        AddReferenceWithGoogleAPIButton.gameObject.SetActive(false);
        SingletonMonoBehaviour<ReferenceUIController>.instance.AddWithGoogleApiPanel.SetActive(false);
        SetMapImagePosition(new MapImagePosition(0,0));
        UpdateScale(1);
    }

    /// <summary>
    /// Puts the markers back at the positions captured in Start and empties the real-distance
    /// field.
    /// </summary>
    private void ResetFilePickerValues()
    {
        filePickerOverviewImage.texture = new Texture2D(2, 2);
        pointA.localPosition = startpositionOfPoinA;
        pointB.localPosition = startpositionOfPoinB;
        realDistanceInput.text = string.Empty;
    }

    private void OnReferenceImageLoaded(Stream stream)
    {
        var buffer = stream.ReadBytes();
        stream.Dispose();
        var texture = new Texture2D(2, 2);
        // LoadImage resizes the 2×2 placeholder to the file's real size, so SetNativeSize
        // afterwards matches the image.
        texture.LoadImage(buffer);
        filePickerOverviewImage.texture = texture;
        runtimeMaterial.mainTexture = texture;

        filePickerOverviewImage.SetNativeSize();
        // Anchors are set to the center before PreserveAspectRatio, so sizeDelta equals the drawn
        // size and the rect.height read there is the fitted height.
        filePickerOverviewImage.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        filePickerOverviewImage.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        PreserveAspectRatio(filePickerOverviewImage, texture);

        lineRenderer.gameObject.SetActive(true);
        SingletonMonoBehaviour<ReferenceUIController>.instance.SelectionPanel.SetActive(false);
        SingletonMonoBehaviour<ReferenceUIController>.instance.AddWithFilePickerPanel.SetActive(true);
    }

    /// <summary>
    /// Fits the image inside its parent without distortion, then moves the marker pivots according
    /// to the resulting image height.
    /// </summary>
    private void PreserveAspectRatio(RawImage rawImage, Texture2D texture)
    {
        RectTransform rectTransform = rawImage.rectTransform;
        float textureWidth = texture.width;
        float textureHeight = texture.height;

        // Retrieve the dimensions of the parent object's rectTransform
        float parentWidth = rectTransform.parent.GetComponent<RectTransform>().rect.width;
        float parentHeight = rectTransform.parent.GetComponent<RectTransform>().rect.height;

        float textureAspectRatio = textureWidth / textureHeight;
        float parentAspectRatio = parentWidth / parentHeight;

        // Calculate the adjusted dimensions for the rectTransform
        if (textureAspectRatio > parentAspectRatio)
        {
            // Example: a 1600×900 texture (1.78) in an 800×600 parent (1.33) is relatively wider,
            // so it becomes 800×450.
            rectTransform.sizeDelta = new Vector2(parentWidth, parentWidth / textureAspectRatio);
        }
        else
        {
            rectTransform.sizeDelta = new Vector2(parentHeight * textureAspectRatio, parentHeight);
        }

        RectTransform rectTransformPointA = pointA.GetComponent<RectTransform>();
        RectTransform rectTransformPointB = pointB.GetComponent<RectTransform>();

        // Set the distance to the middle of the line renderer
        float calculatedDistanceToLine = 4.2f + 0.0092f * (filePickerOverviewImage.rectTransform.rect.height - 500);
        rectTransformPointA.pivot = new Vector2(rectTransformPointA.pivot.x, calculatedDistanceToLine);
        rectTransformPointB.pivot = new Vector2(rectTransformPointB.pivot.x, calculatedDistanceToLine);
    }

    /// <summary>
    /// Only a parsed value above zero shows the add button; 0, negatives, empty and unparsable text
    /// hide it, so a zero real distance cannot produce a zero-size plane.
    /// </summary>
    public void CheckButtonActivenessWithRealDistanceInputField(string inputString)
    {
        float inputFloat;
        if (float.TryParse(inputString, NumberStyles.Float, CultureInfo.InvariantCulture, out inputFloat))
        {
            if (inputFloat <= 0)
            {
                AddReferenceWithFilePickerButton.gameObject.SetActive(false);

            }
            else
            {
                AddReferenceWithFilePickerButton.gameObject.SetActive(true);

            }
        }
        else
        {
            AddReferenceWithFilePickerButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forward-geocodes the text currently in addressInput and replaces currentAddressInfo with the
    /// first result; when there are no results, currentAddressInfo is left as it is.
    /// </summary>
    IEnumerator GetCurrentAdressInfo(string adress)
    {
        string apiURL = "https://maps.googleapis.com/maps/api/geocode/json?address=" + Uri.EscapeDataString(addressInput.text ?? string.Empty) + "&key=" + apiKey;

        using UnityWebRequest request = UnityWebRequest.Get(apiURL);

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error geocoding address: " + request.error);
            yield break;
        }

        // Only the first entry of results is used; ?.First yields null for a missing key or an
        // empty array, which leads to the warning branch.
        JToken result = JObject.Parse(request.downloadHandler.text)["results"]?.First;

        if (result != null)
        {
            // Set addressResult to formatted address from Google Response
            string _addressResult = result["formatted_address"]?.ToString();

            // Get the latitude and longitude of the address
            float latResult = result["geometry"]["location"]["lat"]?.Value<float>() ?? 0f;
            // A missing lat or lng falls back to 0.
            float lonResult = result["geometry"]["location"]["lng"]?.Value<float>() ?? 0f;

            // Gets the current drag location form string
            SetCurrentDragLocationValues(lonResult.ToString(), latResult.ToString());

            // Set AdressInfo needed to get location image after drag of image
            AddressInfo newAdressInfo = new AddressInfo();
            newAdressInfo.formattedAddress = _addressResult;
            newAdressInfo.latitude = latResult;
            newAdressInfo.longitude = lonResult;

            // Replaced with a new object rather than edited in place, so references that hold the
            // old one keep it.
            currentAddressInfo = newAdressInfo;
        }
        else
        {
            Debug.LogWarning("No results found.");
        }

        request.Dispose();
    }

    /// <summary>
    /// Reverse-geocodes a coordinate pair; both values are normalised to dots first, since callers
    /// may format floats with the device culture.
    /// </summary>
    IEnumerator GetCurrentAdressInfo(string latitude, string longitude)
    {
        string apiURL = "https://maps.googleapis.com/maps/api/geocode/json?latlng=" + ConvertCommaToDot(latitude) + "," + ConvertCommaToDot(longitude) + "&key=" + apiKey;

        using (UnityWebRequest request = UnityWebRequest.Get(apiURL))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error geocoding location: " + request.error);
                yield break;
            }

            JToken result = JObject.Parse(request.downloadHandler.text)["results"]?.First;

            if (result != null)
            {
                // Set addressResult to formatted address from Google Response
                string addressResult = result["formatted_address"]?.ToString();

                // Get the latitude and longitude of the address
                float latResult = result["geometry"]["location"]["lat"]?.Value<float>() ?? 0f;
                float lonResult = result["geometry"]["location"]["lng"]?.Value<float>() ?? 0f;

                // Set AdressInfo needed to get location image after drag of image
                AddressInfo newAdressInfo = new AddressInfo();
                newAdressInfo.formattedAddress = addressResult;
                newAdressInfo.latitude = latResult;
                newAdressInfo.longitude = lonResult;

                // The geocoder's coordinates replace the requested ones, so the next drag starts
                // from where the geocoder placed the point.
                currentAddressInfo = newAdressInfo;
            }
            else
            {
                Debug.LogWarning("No results found.");
            }
        }
    }

    public void SetLatitudeAndLongitude(string latitude, string longitude)
    {

    }

    /// <summary>
    /// Returns the coroutine so callers can wait on it or stop it.
    /// </summary>
    public Coroutine UpdateMapWithDragging(float x, float y)
    {
        return StartCoroutine(UpdateMapWithDraggingCoroutine(x, y));
    }

    private IEnumerator UpdateMapWithDraggingCoroutine(float x, float y)
    {
        overviewImageLoadingAnimation.SetActive(true);
        // Example: zoom 17 gives a factor of 1 and zoom 18 gives about 0.94, so each drag unit
        // moves less when zoomed in.
        float zoomFactor = 17f / zoomLevel; // Adjust the factor based on the current zoom level

        // Drag units become degrees at 0.0012 per unit: x = 1, y = −2 at zoom 17 shifts the
        // longitude by +0.0012 and the latitude by −0.0024.
        float mapCoordinatesLongitude = currentAddressInfo.longitude + 0.0012f * x * zoomFactor;
        float mapCoordinatesLatitude = currentAddressInfo.latitude + 0.0012f * y * zoomFactor;

        // Reverse geocoding runs first, so the image below is centered on the geocoded point; if
        // nothing is found, the old center is reused. float.ToString here follows the device
        // culture, which ConvertCommaToDot then normalises.
        yield return StartCoroutine(GetCurrentAdressInfo(mapCoordinatesLatitude.ToString(), mapCoordinatesLongitude.ToString()));

        // Stops the previous drag image load, so only the latest drag's image lands in the
        // overview.
        if (updateDragCoroutine != null)
        {
            StopCoroutine(updateDragCoroutine);
        }
        updateDragCoroutine = StartCoroutine(GetImageForOverviewWithLocationCoroutine(googleApiOverviewImage, currentAddressInfo.longitude.ToString(CultureInfo.InvariantCulture), currentAddressInfo.latitude.ToString(CultureInfo.InvariantCulture)));
        yield return updateDragCoroutine;
        overviewImageLoadingAnimation.SetActive(false);
    }

    /// <summary>
    /// The anchored position is the user's pan offset of the map image.
    /// </summary>
    public MapImagePosition GetMapImagePosition()
    {
        RectTransform googleAPIImageRectTransform = googleApiOverviewImage.GetComponent<RectTransform>();

        float x = googleAPIImageRectTransform.anchoredPosition.x;
        float y = googleAPIImageRectTransform.anchoredPosition.y;

        return new MapImagePosition(x, y);
    }

    /// <summary>
    /// Reads x and y of the given position, so it needs a non-null value; ResetGoogleApiValues
    /// passes (0, 0).
    /// </summary>
    public void SetMapImagePosition(MapImagePosition selectedProjectMapImagePosition)
    {
        RectTransform googleAPIImageRectTransform = googleApiOverviewImage.GetComponent<RectTransform>();

        googleAPIImageRectTransform.anchoredPosition = new Vector2(selectedProjectMapImagePosition.x, selectedProjectMapImagePosition.y);
    }

    /// <summary>
    /// Loads a saved reference's map state into the controller before the save path requests the
    /// map again; currentAddressInfo then shares that reference's object.
    /// </summary>
    public void SetValues(Reference reference)
    {
        Debug.Log("Scale: " + reference.mapScaleValue + " Image Position: " + reference.mapImagePosition?.ToString() + " \nAdressInfo: " + reference.addressInfo?.ToString());
        currentMapImagePosition = reference.mapImagePosition;
        loadedImageScaleValue = reference.mapScaleValue;
        currentAddressInfo = reference.addressInfo;
    }
}
