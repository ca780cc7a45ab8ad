using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft;
using Newtonsoft.Json;
using AOT;

public class SimpleGLBDownloader : SingletonMonoBehaviour<SimpleGLBDownloader>
{
    [Header("Server Settings")]
    private string socketServerUrl = "https://exporter.example/";
    private string serverURL = "https://exporter.example/glb-exporter";
    private string downloadEndpoint = "/download";
    
    [Header("Options")]
    public bool loadModels = true;
    public bool loadZones = true;
    
    public string formatType = ".glb";
    [Header("Queue Status")]
    [SerializeField] private bool isConnectedToSocket;
    [SerializeField] private int currentQueuePosition;
    [SerializeField] private int totalInQueue;
    [SerializeField] private bool isBeingProcessed;
    [SerializeField] private bool exportInProgress;
    [SerializeField] private string lastProcessingStep = "";
    [SerializeField] private int estimatedWaitTime;
    [SerializeField] private string currentQueueStatusMessage = "";

    [Header("UI Elements")]
    public Toggle loadModelsToggle;
    public Toggle loadZonesToggle;
    public TMP_Dropdown formatDropdown;
    public Button exportButton;
    public Button exportHeaderButton;
    public GameObject exportPanel;
    
    private float lastPingTime;
    private const float PING_INTERVAL = 3.0f;

    #region Socket.io JavaScript Integration

    // Import socket.io JavaScript functions
    [DllImport("__Internal")]
    private static extern void InitializeSocket(
        string serverURL,
        Action<string> onConnected,
        Action<string> onDisconnected,
        Action<string> onQueuePosition,
        Action<string> onProcessingStarted,
        Action<string> onExportProgress,
        Action<string> onProcessingComplete,
        Action<string> onExportError
    );

    [DllImport("__Internal")]
    private static extern bool IsSocketConnected();

    [DllImport("__Internal")]
    private static extern void SendExportRequest(string exportData);

    [DllImport("__Internal")]
    private static extern void GetQueueStatus();

    [DllImport("__Internal")]
    private static extern void LeaveQueue();

    [DllImport("__Internal")]
    private static extern void DisconnectSocket();

    [DllImport("__Internal")]
    private static extern void DownloadFileFromServer(string serverURL, string endpoint, string mimeType, Action<string> onSuccess, Action<string> onError);

    #endregion

    private void Start()
    {
        exportHeaderButton.onClick.AddListener(() => {
            exportPanel.SetActive(!exportPanel.activeSelf);
        });

        loadModelsToggle.onValueChanged.AddListener((x) => {
            loadModels = !loadModels;
        });

        loadZonesToggle.onValueChanged.AddListener((x) => {
            loadZones = !loadZones;
        });

        formatDropdown.onValueChanged.AddListener((value) => {
            formatType = formatDropdown.options[value].text.ToLower();
        });

        exportButton.onClick.AddListener(() => {
            ExportScene();
            exportPanel.SetActive(false);
        });
    }

    private void InitializeSocketConnection()
    {
        #if UNITY_WEBGL && !UNITY_EDITOR
        Debug.Log($"🔌 Connecting to Socket.io server: {socketServerUrl}");
        InitializeSocket(
            socketServerUrl,
            OnSocketConnected,
            OnSocketDisconnected,
            OnQueuePositionUpdate,
            OnProcessingStarted,
            OnExportProgress,
            OnProcessingComplete,
            OnExportError
        );
        #else
        Debug.LogWarning("Socket.io connection only works in WebGL builds!");
        #endif
    }

    private void Update()
    {
        // Send periodic ping if in queue to keep connection alive
        if (isConnectedToSocket && (currentQueuePosition > 0 || exportInProgress))
        {
            if (Time.time - lastPingTime > PING_INTERVAL)
            {
                PingQueueStatus();
                lastPingTime = Time.time;
            }
        }
        
        // Update persistent queue status display
        UpdatePersistentQueueDisplay();
    }

    #region Socket Event Callbacks (Called from JavaScript)

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnSocketConnected(string message)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleSocketConnected(message);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnSocketDisconnected(string message)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleSocketDisconnected(message);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnQueuePositionUpdate(string data)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleQueuePositionUpdate(data);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnProcessingStarted(string message)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleProcessingStarted(message);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnExportProgress(string data)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleExportProgress(data);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnProcessingComplete(string message)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleProcessingComplete(message);
        }
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnExportError(string error)
    {
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        if (instance != null)
        {
            instance.HandleExportError(error);
        }
    }

    #endregion

    #region Socket Event Handlers

    private void HandleSocketConnected(string message)
    {
        Debug.Log($"✅ Socket Connected: {message}");
        isConnectedToSocket = true;

    }

    private void HandleSocketDisconnected(string message)
    {
        Debug.Log($"❌ Socket Disconnected: {message}");
        isConnectedToSocket = false;
        ResetQueueState();
    }

    private void HandleQueuePositionUpdate(string data)
    {
        // Parse queue position data: "position|totalInQueue|isProcessing|estimatedWait"
        string[] parts = data.Split('|');
        if (parts.Length >= 4)
        {
            if (int.TryParse(parts[0], out int position))
                currentQueuePosition = position;
                
            if (int.TryParse(parts[1], out int total))
                totalInQueue = total;
                
            if (bool.TryParse(parts[2], out bool processing))
                isBeingProcessed = processing;
                
            if (int.TryParse(parts[3], out int wait))
                estimatedWaitTime = wait;

            Debug.Log($"📍 Queue Position Updated: {currentQueuePosition}/{totalInQueue}, Processing: {isBeingProcessed}");
        }
    }

    private void HandleProcessingStarted(string message)
    {
        Debug.Log($"🚀 Processing Started: {message}");
        exportInProgress = true;
        isBeingProcessed = true;
        lastProcessingStep = "started";
        

        var statusMessage = LocalizationManager.instance.GetStringWithCurrentLanguage("Export processing started...", "Çıktı işleme başladı...");
        UpdateUserNotification(statusMessage, false, 0f, true);
    }

    private void HandleExportProgress(string data)
    {
        // Parse progress data: "percentage|step|message"
        string[] parts = data.Split('|');
        if (parts.Length >= 3)
        {
            string percentage = parts[0];
            string step = parts[1];
            string message = parts[2];
            
            lastProcessingStep = step;
            Debug.Log($"📊 Export Progress ({percentage}%): {message}");
            
            var statusMessage = LocalizationManager.instance.GetStringWithCurrentLanguage(
                $"Processing... {percentage}% - {message}", 
                $"İşleniyor... {percentage}% - {message}"
            );
            UpdateUserNotification(statusMessage, false, 0f, true);
        }
    }

    #endregion
    public void DownloadFile()
    {
        Debug.LogWarning(formatType.ToUpper() + " download only works in WebGL builds!");
        UpdateUserNotification(formatType.ToUpper() + " download only works in WebGL builds!", true, 1f);
    }
    private void HandleProcessingComplete(string message)
    {
        Debug.Log($"✅ Processing Complete: {message}");
        exportInProgress = false;
        isBeingProcessed = false;
        
        // Download the GLB file
        var formatName = formatType.ToUpper().Replace(".", "");
        UpdateUserNotification($"Export completed! Starting {formatName} download...", false, 0f, true);
        
        DownloadFile();
        
        // Socket now stays connected to allow queue browsing without re-export
        StartCoroutine(DisconnectAfterDelay(3f));
    }

    private IEnumerator DisconnectAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        // Keep socket connected to allow queue browsing without re-export
    }

    private void HandleExportError(string error)
    {
        Debug.LogError($"❌ Export Error: {error}");
        exportInProgress = false;
        isBeingProcessed = false;
        
        UpdateUserNotification($"Export failed: {error}", true, 1f);
    }

    #region Public Methods

    public void ExportScene()
    {
        Debug.LogWarning("Export only works in WebGL builds!");
        UpdateUserNotification("Export only works in WebGL builds!", true);
    }

    private IEnumerator WaitForConnectionAndExport()
    {
        float timeout = 60f;
        float elapsed = 0f;
        
        var statusMessage = LocalizationManager.instance.GetStringWithCurrentLanguage("Connecting to server...", "Sunucuya bağlanılıyor...");
        UpdateUserNotification(statusMessage, true, timeout, false);
        
        while (elapsed < timeout)
        {
            elapsed += 0.5f;
            yield return new WaitForSeconds(0.5f);
        }
        
        Debug.LogError("Connection timeout - could not connect to server");
        UpdateUserNotification("Connection timeout - please try again", true, 1f);
    }

    private void PerformExport()
    {
        try
        {
            var sceneData = SingletonMonoBehaviour<SaveAndLoadController>.instance.GetCurrentProjectDataNew();
            var exportData = ConvertToSocketExportFormat(sceneData, loadZones, loadModels);
            
            Debug.Log($"📤 Sending export request via Socket.io - Zones: {loadZones}, Models: {loadModels}");
            
            var statusMessage = LocalizationManager.instance.GetStringWithCurrentLanguage("Adding to export queue...", "Çıktı kuyruğuna ekleniyor...");
            UpdateUserNotification(statusMessage, false, 0f, true);
            
            SendExportRequest(exportData);
            
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error preparing export data: {ex.Message}");
            UpdateUserNotification("Failed to prepare export data", true, 1f);
        }
    }

    public void CheckQueueStatus()
    {
        // Socket.io doesn't need manual queue checking - real-time updates are automatic
    }
    private string GetDownloadEndpoint()
    {
        switch (formatType.ToLower())
        {
            case ".fbx":
                return "/download-fbx";
            case ".glb":
            default:
                return "/download";
        }
    }

    
    private string GetExpectedMimeType()
    {
        switch (formatType.ToLower())
        {
            case ".fbx":
                return "application/octet-stream";
            case ".glb":
            default:
                return "model/gltf-binary";
        }
    }

    private string GetDefaultFileName()
    {
        switch (formatType.ToLower())
        {
            case ".fbx":
                return "model.fbx";
            case ".glb":
            default:
                return "model.glb";
        }
    }
    
    public void LeaveQueueRequest()
    {
        // Not needed with Socket.io - connection management is automatic
    }

    public void DownloadGLBFile()
    {
        Debug.LogWarning("GLB download only works in WebGL builds!");
        UpdateUserNotification("GLB download only works in WebGL builds!", true, 1f);
    }

    // Download callbacks
    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnDownloadSuccess(string message)
    {
        var parts = message.Split('|');
        var fileName = parts.Length > 0 ? parts[0] : "unknown";
        var fileSize = parts.Length > 1 ? parts[1] : "0";
        
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        instance?.OnDownloadComplete(fileName, fileSize);
    }

    [MonoPInvokeCallback(typeof(Action<string>))]
    private static void OnDownloadError(string error)
    {
        Debug.LogError($"❌ GLB Download Failed: {error}");
        var instance = FindObjectOfType<SimpleGLBDownloader>();
        instance?.OnDownloadFailed(error);
    }

    protected virtual void OnDownloadComplete(string fileName, string fileSize)
    {
        Debug.Log("✅ DOWNLOAD FINISHED!");
        var formatName = formatType.ToUpper().Replace(".", "");
        var message = LocalizationManager.instance.GetStringWithCurrentLanguage($"{formatName} Downloaded!", $"{formatName} Alındı!");
        UpdateUserNotification(message, false, 1f);
        ResetQueueState();
    }

    protected virtual void OnDownloadFailed(string error)
    {
        var statusMessage = LocalizationManager.instance.GetStringWithCurrentLanguage("Download failed", "İndirme başarısız");
        UpdateUserNotification($"{statusMessage}: {error}", true, 1f);
    }
    #endregion

    #region Helper Methods

    private void PingQueueStatus()
    {
        // Socket.io connection is automatically pinged by the server
        // No manual ping needed with Socket.io
    }

    private void ResetQueueState()
    {
        currentQueuePosition = 0;
        totalInQueue = 0;
        isBeingProcessed = false;
        exportInProgress = false;
        lastProcessingStep = "";
        estimatedWaitTime = 0;
        currentQueueStatusMessage = "";
    }
    
    private void UpdatePersistentQueueDisplay()
    {
        string newStatus = GetCurrentQueueStatusMessage();
        
        // Update display only if status changed or if we're processing (force refresh)
        if (newStatus != currentQueueStatusMessage || Time.time - lastPingTime < 0.1f)
        {
            currentQueueStatusMessage = newStatus;
            
            if (!string.IsNullOrEmpty(newStatus))
            {
                ShowPersistentQueueStatus(newStatus);
            }
        }
    }
    
    private void ShowPersistentQueueStatus(string message)
    {
        // Always show queue status - no auto-hide
        // This creates a persistent status bar visible during queue operations
        
        if (NewUIController.instance != null)
        {
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(message, 0f, true);
        }
        
        // Also log it for debugging
        Debug.Log($"🔄 Queue Status: {message}");
    }
    
    private string GetCurrentQueueStatusMessage()
    {
        if (!isConnectedToSocket)
            return "";
            
        if (exportInProgress)
        {
            return LocalizationManager.instance.GetStringWithCurrentLanguage(
                $"Processing... ({lastProcessingStep})", 
                $"İşleniyor... ({lastProcessingStep})"
            );
        }
        
        if (currentQueuePosition > 0)
        {
            string baseMessage = LocalizationManager.instance.GetStringWithCurrentLanguage(
                $"Queue position: {currentQueuePosition}", 
                $"Kuyruk sırası: {currentQueuePosition}"
            );
            
            if (estimatedWaitTime > 0)
            {
                int minutes = estimatedWaitTime / 60;
                int seconds = estimatedWaitTime % 60;
                string timeMessage = LocalizationManager.instance.GetStringWithCurrentLanguage(
                    $"Est. wait: {minutes}m {seconds}s", 
                    $"Tahmini: {minutes}d {seconds}s"
                );
                return $"{baseMessage} ({timeMessage})";
            }
            
            return baseMessage;
        }
        
        return ""; // No queue status to show
    }

    public string ConvertToSocketExportFormat(Project projectData, bool loadZones = true, bool loadModels = false)
    {
        var exportWrapper = new SocketExportWrapper
        {
            loadZones = loadZones,
            loadModels = loadModels,
            formatType = formatType,
            cleanupAfterExport = true,
            project = projectData,
            exportOptions = new ExportOptions()
        };
        
        return JsonUtility.ToJson(exportWrapper, true);
    }

    private void UpdateUserNotification(string message, bool isError, float time = 0f, bool cancelbuttonActiveness = false)
    {
        if (NewUIController.instance != null)
        {
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(message, time, cancelbuttonActiveness);
        }
        
        // Also log for debugging
        if (isError)
            Debug.LogError($"📢 User Notification: {message}");
        else
            Debug.Log($"📢 User Notification: {message}");
    }

    private void OnGUI()
    {
        // Debug queue status display
        if (!string.IsNullOrEmpty(currentQueueStatusMessage))
        {
            if (currentQueuePosition > 0 || exportInProgress)
            {
                // Show debug queue status centered at the top of the screen
                GUIStyle debugStyle = new GUIStyle(GUI.skin.label);
                debugStyle.fontSize = 20;
                debugStyle.fontStyle = FontStyle.Bold;
                debugStyle.normal.textColor = Color.white;
                debugStyle.alignment = TextAnchor.MiddleCenter;
                
                // Background box centered under the title
                GUI.Box(new Rect(Screen.width / 2 - 200, 50, 400, 40), "");
                GUI.Label(new Rect(Screen.width / 2 - 200, 50, 400, 40), currentQueueStatusMessage, debugStyle);
            }
        }
    }

    public void DisconnectFromServer()
    {
        DisconnectSocket();
    }

    private void OnDestroy()
    {
    }

    public bool IsConnectedToSocket => isConnectedToSocket;
    public int CurrentQueuePosition => currentQueuePosition;
    public int TotalInQueue => totalInQueue;
    public bool IsBeingProcessed => isBeingProcessed;
    public bool ExportInProgress => exportInProgress;
    public string LastProcessingStep => lastProcessingStep;
    public int EstimatedWaitTime => estimatedWaitTime;

    #endregion

    #region Context Menu Methods

    [ContextMenu("Download GLB")]
    public void OnDownloadButtonClick()
    {
        DownloadGLBFile();
    }

    [ContextMenu("Export Scene")]
    public void OnExportButtonClick()
    {
        ExportScene();
    }

    [ContextMenu("Check Queue Status")]
    public void OnCheckQueueButtonClick()
    {
        CheckQueueStatus();
    }

    [ContextMenu("Leave Queue")]
    public void OnLeaveQueueButtonClick()
    {
        LeaveQueueRequest();
    }

    #endregion

    #region Data Classes

    [System.Serializable]
    public class SocketExportWrapper
    {
        public Project project;
        public bool loadZones = true;
        public bool loadModels = true;
        public string formatType = ".glb";
        public bool cleanupAfterExport = true;
        public ExportOptions exportOptions = new ExportOptions();
    }

    [System.Serializable]
    public class ExportOptions
    {
    }

    #endregion
}
