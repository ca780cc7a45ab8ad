using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScrollViewVisibilityChecker : SingletonMonoBehaviour <ScrollViewVisibilityChecker>
{
    public ScrollRect scrollRect;                 // Scroll Rect ( may be singleton)
    
    public RectTransform modelsContent;           // Target Scroll View
    
    public float scrollThreshold;
    
    // Scroll-Wheel Pixel Threshold Configurations
    private bool isScrolling = false;
    private bool isWheelScrolling = false;
    private Vector2 lastPosition;
    private float timeSinceLastMove = 0f;
    public float scrollInputStopDelay = 0.5f;     // Time to consider scrolling input stopped
    public float scrollStopThreshold = 1f;        // Minimum movement to count as scroll
    
    // Scrollbar Reloading Settings
    public Scrollbar productCatalogScrollbar;
    private bool isScrollbarClicked = false;
    public float scrollbarCheckRate = 0.1f;       // Interval of checking the pointer on the scrollbar
    private Coroutine lastStartedCoroutine = null;
    
    
    void Start()
    {
        scrollRect.onValueChanged.AddListener(GetVisibleChildren); // Call when Scroll Value Changes
    }

    void Update()
    {
        if (isWheelScrolling)   // Keep checking each frame until the mouse wheel has stopped
        {
            CheckScrollViewIsStoppedOrNot();
        }
    }
    
    private IEnumerator CheckScrollbarDragIsEndOrNot(float checkRate)
    {
        while (true)
        {
            yield return new WaitForSeconds(checkRate);
            
            if (Input.GetMouseButtonDown(0))
            {
                if (IsMouseOverScrollbar())
                {
                    isScrollbarClicked = true;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isScrollbarClicked = false;
                LoadProductImages();
            }
        }
    }
    
    // Check if the mouse is over the scrollbar
    private bool IsMouseOverScrollbar()
    {
        return RectTransformUtility.RectangleContainsScreenPoint(productCatalogScrollbar.GetComponent<RectTransform>(), Input.mousePosition, null);
    }

    void GetVisibleChildren(Vector2 arg0)
    {
        if (Input.GetAxis("Mouse ScrollWheel") != 0)     // Reset coroutine each time mouse wheel moves by scroll threshold
        {
            isWheelScrolling = true;
            CheckScrollViewIsStoppedOrNot();
        }
        else if (scrollRect.velocity.magnitude > scrollThreshold)
        {
            isScrolling = true;
        }
        else if (isScrolling) // Detect when scrolling stops
        {
            Debug.Log("Scroll Stopped");
            isScrolling = false;
            LoadProductImages();
        }
    }
    
    private void CheckScrollViewIsStoppedOrNot()
    {
        // Check if the user has moved the scroll wheel
        if (Vector2.Distance(scrollRect.content.anchoredPosition, lastPosition) > scrollStopThreshold)
        {
            // Reset the timer if the mouse wheel moved
            timeSinceLastMove = 0f;
            lastPosition = scrollRect.content.anchoredPosition;
        }
        else
        {
            // Increment the timer if no scrolling occurred
            timeSinceLastMove += Time.deltaTime;
            
            // Check if the mouse scroll threshold delay time has passed
            if (timeSinceLastMove >= scrollInputStopDelay)
            {
                OnScrollStopped();
            }
        }
    }

    private void OnScrollStopped()
    {
        Debug.Log("MouseWheel movement stopped!");
        LoadProductImages();
        timeSinceLastMove = 0f;
        isWheelScrolling = false;
    }
    
    public void ResetAndLoadVisibleProducts()
    {
        StartCoroutine(ResetAndLoadVisibleProductsCoroutine());
    }

    private IEnumerator ResetAndLoadVisibleProductsCoroutine()
    {
        yield return new WaitForSeconds(0.5f);       // Wait for layout to update
        LoadProductImages();
    }
    
    // After every update, it resets the models on the screen
    public void ResetScrollPosition()
    {
        // Reset the position of the RectTransform to position at the middle of the tab
        modelsContent.anchoredPosition = new Vector2(0, -modelsContent.rect.height / 2);
    }

    public void LoadProductImages()
    {
        if (lastStartedCoroutine != null)
        {
            StopCoroutine(lastStartedCoroutine);
        }
        lastStartedCoroutine = StartCoroutine(LoadProductImagesCoroutine());
    }
    
    public IEnumerator LoadProductImagesCoroutine()
    {
        foreach (RectTransform visibleChild in modelsContent)   // Loads the model images for unloaded models
        {
            if (visibleChild.gameObject.TryGetComponent(out CatalogModel catalogModel))
            {
                yield return catalogModel.SetModelImage();
                
                catalogModel.CheckHaveSafezoneOrNot();
            }
        }
    }
}
