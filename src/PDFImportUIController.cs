using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI Controller hint for PDF Import functionality
/// This script helps hook up PDF import buttons in the scene
/// </summary>
public class PDFImportUIController : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Button importPdfButton;
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private GameObject progressIndicator;

    void Start()
    {
        // Find and setup PDF import button
        if (importPdfButton == null)
        {
            importPdfButton = GetComponent<Button>();
        }

        if (importPdfButton != null)
        {
            importPdfButton.onClick.AddListener(OnImportPDFClicked);
        }

        // Subscribe to PDF import events
        PDFImportManager.OnPDFTextureCreated += OnPDFTextureCreated;
    }

    void OnDestroy()
    {
        PDFImportManager.OnPDFTextureCreated -= OnPDFTextureCreated;
    }

    /// <summary>
    /// Called when PDF import button is clicked
    /// </summary>
    public void OnImportPDFClicked()
    {
        if (PDFImportManager.instance == null)
        {
            Debug.LogError("PDFImportManager instance not found!");
            UpdateStatusText("PDF Import Manager not available", Color.red);
            return;
        }

        UpdateStatusText("Opening file picker...", Color.blue);
        ShowProgress(true);

        PDFImportManager.instance.OpenPDFImportDialog();
    }

    /// <summary>
    /// Called when PDF texture is successfully created
    /// </summary>
    private void OnPDFTextureCreated(Texture2D texture, string textureName)
    {
        UpdateStatusText($"PDF imported: {textureName}", Color.green);
        ShowProgress(false);

        Invoke(nameof(ClearStatusText), 3f);
    }

    /// <summary>
    /// Update status text with color
    /// </summary>
    private void UpdateStatusText(string message, Color color)
    {
        if (statusText != null)
        {
            statusText.text = message;
            statusText.color = color;
        }
    }

    /// <summary>
    /// Show/hide progress indicator
    /// </summary>
    private void ShowProgress(bool show)
    {
        if (progressIndicator != null)
        {
            progressIndicator.SetActive(show);
        }
    }

    /// <summary>
    /// Clear status text after delay
    /// </summary>
    private void ClearStatusText()
    {
        UpdateStatusText("", Color.white);
    }

    /// <summary>
    /// Example method to be called from a UI button or other scripts
    /// </summary>
    public void ImportPDF()
    {
        OnImportPDFClicked();
    }
}
