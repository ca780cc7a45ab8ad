/*
 * Lets the user pan an image inside a mask by dragging, keeping the image edges from moving inside
 * the mask. When a drag ends with the image against a mask edge, ReferenceController is asked to
 * move its map in the drag direction. New longitude and latitude strings are passed to
 * ReferenceController after every drag, whether or not the map moves. GetCroppedTexture copies the
 * part of the source texture lying under cropArea into a new texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReferenceImageControl : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// The screen distance in pixels that a pointer must move from the press point before OnDrag
    /// starts panning.
    /// </summary>
    public float distanceOffset;
    public float currentDistance;

    private Vector2 initialPosition; 
    private Vector2 initialImagePosition; 
    private Vector2 dragStartLocalPosition; 

    private RectTransform imageRect; 
    public RectTransform maskRect;
    private Coroutine currentCoroutine;

    public float clampedX; 
    public float clampedY;
    public float locationValue;

    public RectTransform cropArea;
    public RawImage originalImage;

    private void Awake()
    {
        imageRect = GetComponent<RectTransform>();
        initialImagePosition = imageRect.anchoredPosition;
        // Registers this component so that ReferenceController can reach it.
        SingletonMonoBehaviour<ReferenceController>.instance.imageControl = this;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        initialPosition = eventData.position;
        // OnDrag adds the pointer delta to this start position, so panning is relative to where
        // the image was when the drag began.
        dragStartLocalPosition = imageRect.anchoredPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        currentDistance = Vector2.Distance(eventData.position, initialPosition);
        if (currentDistance < distanceOffset)
            return;

        Vector2 currentMousePosition;

        // Both the current point and the press point are converted into mask-local space, so their
        // difference is in the same units as anchoredPosition.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskRect, eventData.position, eventData.pressEventCamera, out currentMousePosition);

        Vector2 referencePoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(maskRect, initialPosition, eventData.pressEventCamera, out referencePoint);

        Vector2 mouseDelta = currentMousePosition - referencePoint;

        Vector2 newImagePosition = dragStartLocalPosition + mouseDelta;

        Vector2 maskSize = maskRect.rect.size;

        // Only the x scale is read, and it is applied to both axes.
        Vector2 imageSize = imageRect.rect.size * imageRect.gameObject.transform.localScale.x;

        // The image center may move at most half of the excess size in each direction. For an
        // image 1000 wide in a 600 wide mask, x stays within -200 to 200, so the mask stays
        // covered.
        clampedX = Mathf.Clamp(newImagePosition.x, -(imageSize.x - maskSize.x) / 2f, (imageSize.x - maskSize.x) / 2f);
        clampedY = Mathf.Clamp(newImagePosition.y, -(imageSize.y - maskSize.y) / 2f, (imageSize.y - maskSize.y) / 2f);

        imageRect.anchoredPosition = new Vector2(clampedX, clampedY);
    }


    public void OnEndDrag(PointerEventData eventData)
    {
        // Points from the release point back to the press point, opposite to the finger movement;
        // dragging right gives (-1, 0).
        Vector2 dragDirection = (initialPosition - eventData.position).normalized;

        Vector2 imagePosition = imageRect.anchoredPosition;
        Vector2 maskSize = maskRect.rect.size;

        Vector2 imageSize = imageRect.rect.size * imageRect.localScale.x;

        float imageHalfWidth = imageSize.x / 2f;
        float imageHalfHeight = imageSize.y / 2f;
        float maskHalfWidth = maskSize.x / 2f;
        float maskHalfHeight = maskSize.y / 2f;

        float imageLeft = imagePosition.x - imageHalfWidth;
        float imageRight = imagePosition.x + imageHalfWidth;
        float imageTop = imagePosition.y + imageHalfHeight;
        float imageBottom = imagePosition.y - imageHalfHeight;

        float maskLeft = -maskHalfWidth;
        float maskRight = maskHalfWidth;
        float maskTop = maskHalfHeight;
        float maskBottom = -maskHalfHeight;

        // Approximately compares the edges at float precision, so this holds only when the clamp
        // in OnDrag left the image pinned to a mask edge.
        bool atBoundary = Mathf.Approximately(imageLeft, maskLeft) ||
                          Mathf.Approximately(imageRight, maskRight) ||
                          Mathf.Approximately(imageTop, maskTop) ||
                          Mathf.Approximately(imageBottom, maskBottom);

        // The coroutine runs on ReferenceController, so it is stopped there, and a previous map
        // move ends before a new one starts.
        if (currentCoroutine != null)
            SingletonMonoBehaviour<ReferenceController>.instance.StopCoroutine(currentCoroutine);
        if (atBoundary)
        {
            currentCoroutine = SingletonMonoBehaviour<ReferenceController>.instance.UpdateMapWithDragging(dragDirection.x * 1.5f, dragDirection.y * 1.5f);
        }

        // Each release shifts the coordinates by 0.0012 times the unit direction. In the
        // dragging-right example, longitude drops by 0.0012 and latitude is unchanged.
        float longitude = SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo.longitude + 0.0012f * dragDirection.x;
        float latitude = SingletonMonoBehaviour<ReferenceController>.instance.currentAddressInfo.latitude + 0.0012f * dragDirection.y;

        SingletonMonoBehaviour<ReferenceController>.instance.SetCurrentDragLocationValues(longitude.ToString(), latitude.ToString());
    }

    /// <summary>
    /// Returns null when the RawImage has no texture. GetPixels needs a readable source texture,
    /// and the caller receives a newly created texture.
    /// </summary>
    public Texture2D GetCroppedTexture()
    {
        if (originalImage.mainTexture == null)
        {
            return null;
        }

        Texture2D sourceTexture = (Texture2D)originalImage.mainTexture;
        Rect uvRect = originalImage.uvRect;

        Vector3[] corners = new Vector3[4];
        cropArea.GetWorldCorners(corners);

        List<Vector2> localCorners = new List<Vector2>();
        foreach (Vector3 corner in corners)
        {
            Vector2 localPoint;
            // A null camera treats the world corners as screen points, which matches a Screen
            // Space Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(originalImage.rectTransform, corner, null, out localPoint);
            localCorners.Add(localPoint);
        }

        float minX = Mathf.Min(localCorners[0].x, localCorners[1].x, localCorners[2].x, localCorners[3].x);
        float minY = Mathf.Min(localCorners[0].y, localCorners[1].y, localCorners[2].y, localCorners[3].y);
        float maxX = Mathf.Max(localCorners[0].x, localCorners[1].x, localCorners[2].x, localCorners[3].x);
        float maxY = Mathf.Max(localCorners[0].y, localCorners[1].y, localCorners[2].y, localCorners[3].y);

        Rect rect = originalImage.rectTransform.rect;

        // The bounds become 0 to 1 across the RawImage rect, then are mapped into its uvRect so
        // that zoom and offset are respected. Example: rect x -250, width 500 and minX -125 give
        // 0.25. With uvRect x 0.1 and width 0.5 that becomes 0.225, which is pixel 225 of a 1000
        // wide texture.
        float normalizedMinX = Mathf.Clamp01((minX - rect.x) / rect.width);
        float normalizedMinY = Mathf.Clamp01((minY - rect.y) / rect.height);
        float normalizedMaxX = Mathf.Clamp01((maxX - rect.x) / rect.width);
        float normalizedMaxY = Mathf.Clamp01((maxY - rect.y) / rect.height);

        float uvMinX = uvRect.x + normalizedMinX * uvRect.width;
        float uvMinY = uvRect.y + normalizedMinY * uvRect.height;
        float uvMaxX = uvRect.x + normalizedMaxX * uvRect.width;
        float uvMaxY = uvRect.y + normalizedMaxY * uvRect.height;

        int textureWidth = sourceTexture.width;
        int textureHeight = sourceTexture.height;

        // Flooring the low edge and taking the ceiling of the high edge includes any partly
        // covered pixel.
        int x = Mathf.FloorToInt(uvMinX * textureWidth);
        int y = Mathf.FloorToInt(uvMinY * textureHeight);
        int cropWidth = Mathf.CeilToInt(uvMaxX * textureWidth) - x;
        int cropHeight = Mathf.CeilToInt(uvMaxY * textureHeight) - y;

        // Clamping keeps the copied block inside the texture and at least 1 by 1 pixel in size.
        x = Mathf.Clamp(x, 0, textureWidth - 1);
        y = Mathf.Clamp(y, 0, textureHeight - 1);
        cropWidth = Mathf.Clamp(cropWidth, 1, textureWidth - x);
        cropHeight = Mathf.Clamp(cropHeight, 1, textureHeight - y);

        Texture2D croppedTexture = new Texture2D(cropWidth, cropHeight);
        croppedTexture.SetPixels(sourceTexture.GetPixels(x, y, cropWidth, cropHeight));
        croppedTexture.Apply();

        return croppedTexture;
    }
}
