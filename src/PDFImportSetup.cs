using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Quick setup script for PDF Import functionality
/// Add this to a GameObject in your scene to automatically set up PDF import
/// </summary>
public class PDFImportSetup : MonoBehaviour
{
    [Header("Optional UI References")]
    [SerializeField] private Button pdfImportButton;
    [SerializeField] private TMP_Dropdown textureDropdown;
    
    [Header("Setup Options")]
    [SerializeField] private bool createPDFImportManager = true;
    [SerializeField] private bool findExistingTextureDropdown = true;
    
    void Awake()
    {
        SetupPDFImportManager();
        SetupUIReferences();
    }
    
    private void SetupPDFImportManager()
    {
        if (!createPDFImportManager) return;
        
        // Check if PDFImportManager already exists
        if (PDFImportManager.instance == null)
        {
            GameObject managerObj = new GameObject("PDFImportManager");
            managerObj.AddComponent<PDFImportManager>();
            Debug.Log("PDFImportManager created and initialized");
        }
    }
    
    private void SetupUIReferences()
    {
        // Auto-find texture dropdown if not assigned
        if (findExistingTextureDropdown && textureDropdown == null)
        {
            // Try to find from MeshTextureManager
            if (MeshTextureManager.instance != null && MeshTextureManager.instance.textureTypeDropdown != null)
            {
                textureDropdown = MeshTextureManager.instance.textureTypeDropdown;
                Debug.Log("Found existing texture dropdown from MeshTextureManager");
            }
        }
        
        // Setup PDF Import Button if assigned
        if (pdfImportButton != null)
        {
            // Check if it already has the PDFImportUIController
            if (pdfImportButton.GetComponent<PDFImportUIController>() == null)
            {
                pdfImportButton.gameObject.AddComponent<PDFImportUIController>();
                Debug.Log("Added PDFImportUIController to button");
            }
        }
    }
    
    /// <summary>
    /// Context menu method to create PDF import button dynamically
    /// </summary>
    [ContextMenu("Create PDF Import Button")]
    public void CreatePDFImportButton()
    {
        if (pdfImportButton != null)
        {
            Debug.LogWarning("PDF Import button already assigned");
            return;
        }
        
        // Create button GameObject
        GameObject buttonObj = new GameObject("PDFImportButton");
        buttonObj.transform.SetParent(transform);
        
        // Add RectTransform
        var rectTransform = buttonObj.AddComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(160, 30);
        
        // Add Image component for button background
        var image = buttonObj.AddComponent<Image>();
        image.color = new Color(0.2f, 0.3f, 0.8f, 0.8f);
        
        // Add Button component
        var button = buttonObj.AddComponent<Button>();
        
        // Create text child
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(buttonObj.transform);
        
        var textRect = textObj.AddComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.sizeDelta = Vector2.zero;
        textRect.anchoredPosition = Vector2.zero;
        
        var text = textObj.AddComponent<TextMeshProUGUI>();
        text.text = "Import PDF";
        text.fontSize = 14;
        text.color = Color.white;
        text.alignment = TextAlignmentOptions.Center;
        
        // Add PDF Import controller
        buttonObj.AddComponent<PDFImportUIController>();
        
        // Assign to field
        pdfImportButton = button;
        
        Debug.Log("PDF Import button created successfully");
    }
    
    /// <summary>
    /// Context menu method to validate setup
    /// </summary>
    [ContextMenu("Validate Setup")]
    public void ValidateSetup()
    {
        bool hasErrors = false;
        
        if (PDFImportManager.instance == null)
        {
            Debug.LogError("PDFImportManager instance not found!");
            hasErrors = true;
        }
        
        if (MeshTextureManager.instance == null)
        {
            Debug.LogError("MeshTextureManager instance not found!");
            hasErrors = true;
        }
        
        if (textureDropdown == null)
        {
            Debug.LogWarning("Texture dropdown not assigned");
        }
        
        if (!hasErrors)
        {
            Debug.Log("PDF Import setup validation passed!");
        }
    }
}
