using UnityEngine;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System;
using System.Collections;

public class PDFImportManager : SingletonMonoBehaviour<PDFImportManager>
{
    // JavaScript interface für WebGL
    [DllImport("__Internal")]
    private static extern void ImportPDF();
    
    // Events für andere Scripts
    public static event Action<Texture2D, string> OnPDFTextureCreated;
    
    void Start()
    {
    }
    
    public void OpenPDFImportDialog()
    {
        #if UNITY_WEBGL && !UNITY_EDITOR
        // Nur in WebGL-Build: Rufe die JavaScript-Funktion auf
        ImportPDF();
        #else
        // Im Unity Editor: Zeige Warnung
        Debug.LogWarning("PDF import is only available in WebGL builds and Unity Editor");
        
        // Für Editor-Testing: Simuliere einen Import
        StartCoroutine(SimulateImportForEditor());
        #endif
    }
    
    // Wird von JavaScript aufgerufen
    public void OnPDFImported(string jsonData)
    {
        try
        {
            // Parse die JSON-Daten von JavaScript
            var data = JsonConvert.DeserializeObject<PDFImportData>(jsonData);
            
            // Verarbeite das Bild
            StartCoroutine(ProcessPDFData(data));
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to parse PDF import data: " + e.Message);
            ShowNotification("Failed to import PDF", NotificationType.Error);
        }
    }
    
    public void OnPDFImportError(string error)
    {
        Debug.LogError("PDF import error: " + error);
        ShowNotification("Failed to import PDF: " + error, NotificationType.Error);
    }
    
    System.Collections.IEnumerator ProcessPDFData(PDFImportData data)
    {
        ShowNotification("Processing PDF...", NotificationType.Info);
        
        // Konvertiere Base64 zu Texture
        byte[] imageBytes = Convert.FromBase64String(data.imageData);
        Texture2D texture = new Texture2D(data.width, data.height, TextureFormat.RGBA32, false);
        texture.LoadImage(imageBytes);
        texture.Apply();
        
        // Generiere Textur-Namen
        string textureName = $"PDF_{System.IO.Path.GetFileNameWithoutExtension(data.fileName)}_{DateTime.Now:yyyyMMddHHmmss}";
        texture.name = textureName;
        
        // Füge die Textur zum MeshTextureManager hinzu
        AddPDFToTextureManager(texture, textureName);
        
        // Benachrichtige andere Scripts
        OnPDFTextureCreated?.Invoke(texture, textureName);
        
        ShowNotification($"PDF imported successfully: {data.fileName}", NotificationType.Success);
        
        yield return null;
    }
    
    void AddPDFToTextureManager(Texture2D texture, string textureName)
    {
        // Access your MeshTextureManager
        if (MeshTextureManager.instance == null)
        {
            Debug.LogError("MeshTextureManager instance is null");
            return;
        }
        
        // Create a new ZoneMeshTexture with proper initialization
        Sprite textureSprite = Sprite.Create(
            texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(0.5f, 0.5f),
            100f
        );
        
        ZoneMeshTexture newTexture = new ZoneMeshTexture
        {
            sprite = textureSprite,
            textureName = textureName
        };
        
        // Use the AddImportedTexture method from your MeshTextureManager
        MeshTextureManager.instance.AddImportedTexture(newTexture);
    }

    
    void ShowNotification(string message, NotificationType type)
    {
        // Verwende dein bestehendes UI-System
        if (NewUIController.instance != null && NewUIController.instance.notificationPanel != null && NewUIController.instance.notificationText != null)
        {
            NewUIController.instance.notificationPanel.SetActive(true);
            NewUIController.instance.notificationText.text = message;
            
            // Automatisch ausblenden nach einigen Sekunden
            StartCoroutine(HideNotificationAfterDelay(3f));
        }
        else
        {
            // Fallback: Verwende Debug.Log
            string prefix = type == NotificationType.Success ? "[PDF Import SUCCESS]" : 
                           type == NotificationType.Error ? "[PDF Import ERROR]" : "[PDF Import]";
            Debug.Log($"{prefix} {message}");
        }
    }
    
    IEnumerator HideNotificationAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (NewUIController.instance != null && NewUIController.instance.notificationPanel != null)
        {
            NewUIController.instance.notificationPanel.SetActive(false);
        }
    }
    
    System.Collections.IEnumerator SimulateImportForEditor()
    {
        Debug.Log("Simulating PDF import for editor testing...");
        
        // Erstelle eine Test-Textur
        Texture2D testTexture = new Texture2D(512, 512);
        Color[] pixels = new Color[512 * 512];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        }
        testTexture.SetPixels(pixels);
        testTexture.Apply();
        
        // Füge zum MeshTextureManager hinzu
        AddPDFToTextureManager(testTexture, "Test_PDF_Texture");
        
        OnPDFTextureCreated?.Invoke(testTexture, "Test_PDF_Texture");
        
        ShowNotification("Test PDF texture created (Editor only)", NotificationType.Info);
        
        yield return null;
    }
    
    // Klasse für JSON-Deserialisierung
    [System.Serializable]
    private class PDFImportData
    {
        public string fileName;
        public string imageData;
        public int width;
        public int height;
    }
    
    // Enum für Notification-Typen
    private enum NotificationType
    {
        Info,
        Success,
        Error
    }
}
