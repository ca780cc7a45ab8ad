/*
 * Shows the mouse pointer's position inside a chosen UI RectTransform as text, refreshed every
 * frame. Start checks both references and disables the component if either is missing. It then
 * picks the camera that RectTransformUtility needs for the enclosing Canvas. Update converts the
 * screen position into the rectangle's local space, optionally shifts it to a bottom-left origin,
 * formats it and marks points outside the rectangle. GetLocalMousePosition and IsMouseInside give
 * other scripts the same conversion.
 */
using UnityEngine;
using TMPro;

public class MousePositionTracker : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The RectTransform area to track mouse position within")]
    [SerializeField] private RectTransform targetRectTransform;
    [Tooltip("TextMeshPro text component to display the mouse position")]
    [SerializeField] private TextMeshProUGUI positionText;

    [Header("Settings")]
    [Tooltip("Number of decimal places to display")]
    [SerializeField] private int decimalPlaces = 2;
    [Tooltip("Show position relative to RectTransform center (true) or bottom-left corner (false)")]
    [SerializeField] private bool showRelativeToCenter = false;
    
    private Canvas canvas;
    /// <summary>
    /// Stays null for Screen Space Overlay canvases, which RectTransformUtility expects, and also
    /// when no parent Canvas is found.
    /// </summary>
    private Camera canvasCamera;
    
    void Start()
    {
        if (targetRectTransform == null)
        {
            Debug.LogError("MousePositionTracker: Target RectTransform is not assigned!");
            enabled = false;
            return;
        }
        
        if (positionText == null)
        {
            Debug.LogError("MousePositionTracker: Position Text is not assigned!");
            enabled = false;
            return;
        }
        
        canvas = targetRectTransform.GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                canvasCamera = null;
            }
            else
            {
                canvasCamera = canvas.worldCamera;
            }
        }
    }
    
    void Update()
    {
        // The references are checked again here because Start only runs once, and Unity objects
        // compare equal to null after they are destroyed.
        if (targetRectTransform == null || positionText == null)
            return;
            
        Vector2 mouseScreenPos = Input.mousePosition;
        
        Vector2 localMousePos;
        bool isInRect = RectTransformUtility.ScreenPointToLocalPointInRectangle(
            targetRectTransform,
            mouseScreenPos,
            canvasCamera,
            out localMousePos
        );
        
        Vector2 displayPos = localMousePos;
        
        if (!showRelativeToCenter)
        {
            // Local coordinates are relative to the pivot, so subtracting rect.xMin and yMin moves
            // the origin to the bottom-left corner. For a 200x100 rect with a centred pivot, xMin
            // is -100 and yMin is -50, so the centre (0,0) shows as X: 100.00, Y: 50.00 with two
            // decimal places.
            displayPos.x -= targetRectTransform.rect.xMin;
            displayPos.y -= targetRectTransform.rect.yMin;
        }
        
        // A decimalPlaces of 2 gives the numeric format "F2", and 0 gives whole numbers.
        string format = "F" + decimalPlaces.ToString();
        string displayText = $"X: {displayPos.x.ToString(format)}, Y: {displayPos.y.ToString(format)}";
        
        // The utility's return value only says the screen point reached the rectangle's plane, so
        // the bounds check is what flags points beyond the edges. The check uses the unshifted
        // point, which is in the same pivot-relative space as rect.
        if (!isInRect || !IsMouseInsideRect(localMousePos))
        {
            displayText += " (Outside)";
        }
        
        positionText.text = displayText;
    }
    
    private bool IsMouseInsideRect(Vector2 localPoint)
    {
        Rect rect = targetRectTransform.rect;
        return localPoint.x >= rect.xMin && localPoint.x <= rect.xMax &&
               localPoint.y >= rect.yMin && localPoint.y <= rect.yMax;
    }
    
    /// <summary>
    /// Returns the pivot-relative point with no bottom-left shift, whatever showRelativeToCenter is
    /// set to.
    /// </summary>
    public Vector2 GetLocalMousePosition()
    {
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            targetRectTransform,
            Input.mousePosition,
            canvasCamera,
            out localPos
        );
        return localPos;
    }
    
    public bool IsMouseInside()
    {
        return IsMouseInsideRect(GetLocalMousePosition());
    }
}
