/*
 * Drives a server-side scene export over Socket.IO and saves the returned file locally.
 * ExportScene connects on demand, and PerformExport then serializes the current project with the
 * chosen options and emits it as an export request. Server events update the serialized queue
 * fields, which Update polls and shows as notifications. A processingComplete event starts an HTTP
 * download from serverURL, then a save dialog, and finally DisconnectSocket, so each export gets a
 * fresh connection. Socket callbacks do not change fields directly; they hand their work to the
 * dispatcher, and ParseAndHandle does the same after parsing.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using SocketIOClient;
using TriLibCore.SFB;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;
using static SimpleGLBDownloader;
using Newtonsoft.Json;

public class GlbExportForWindows : SingletonMonoBehaviour<GlbExportForWindows>
{
    /// <summary>
    /// socketServerUrl is used for the Socket.IO client; serverURL is the base of the download URL,
    /// and the route is appended to it directly, so it needs its trailing slash.
    /// </summary>
    public string socketServerUrl = "https://localhost:3000/";
    public string serverURL = "https://localhost:3000/";

    [Header("Options")]
    public bool loadModels = true;
    public bool loadZones = true;
    /// <summary>
    /// Holds the extension with its dot; the dropdown writes its lower-cased option text here, and
    /// only ".fbx" selects the FBX download route.
    /// </summary>
    public string formatType = ".fbx"; // ".glb" or ".fbx"

    [Header("Queue Status")]
    [SerializeField] private bool isConnectedToSocket = false;
    [SerializeField] private int currentQueuePosition = 0;
    [SerializeField] private int totalInQueue = 0;
    [SerializeField] private bool exportInProgress = false;
    [SerializeField] private string lastProcessingStep = "";
    [SerializeField] private int estimatedWaitTime = 0;

    [Header("UI Elements")]
    public Toggle loadModelsToggle = null;
    public Toggle loadZonesToggle = null;
    public TMP_Dropdown formatDropdown = null;
    public Button exportButton = null;
    public Button exportHeaderButton = null;
    public GameObject exportPanel = null;

    private SocketIOClient.SocketIO socket;
    private float lastPingTime = 0f;
    private const float PING_INTERVAL = 3f;
    UnityMainThreadDispatcher dispatcher = null;

    void Start()
    {
        dispatcher = UnityMainThreadDispatcher.Instance;

        exportHeaderButton.onClick.AddListener(()=> {
            exportPanel.SetActive(!exportPanel.activeSelf);
        });
        loadModelsToggle.onValueChanged.AddListener((x) => {
            loadModels = !loadModels;
        });
        loadZonesToggle.onValueChanged.AddListener((x) => {
            loadZones = !loadZones;
        });
        formatDropdown.onValueChanged.AddListener((int value) =>
        {
            formatType = formatDropdown.options[value].text.ToLower();
        });
        // The panel closes as soon as the export is started, while connecting and queueing go on
        // asynchronously.
        exportButton.onClick.AddListener(()=> {
            ExportScene();
            exportPanel.SetActive(false);
        });
    }

    void Update()
    {
        // Status is requested every PING_INTERVAL (3 s of Time.time) only while connected and
        // either waiting in the queue or being processed.
        if (isConnectedToSocket && (currentQueuePosition > 0 || exportInProgress))
        {
            if (Time.time - lastPingTime > PING_INTERVAL)
            {
                PingQueueStatus();
                lastPingTime = Time.time;
            }
        }

        // Runs every frame, independent of the ping timing above.
        UpdateQueueDisplay();
    }
    async void InitializeSocketConnection()
    {
        // A new client is built on each call, and ExportScene disposes the previous one first; the
        // client is set to 5 reconnection attempts and a 20 s connection timeout.
        socket = new SocketIOClient.SocketIO(socketServerUrl, new SocketIOClient.SocketIOOptions
        {
            Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
            ConnectionTimeout = TimeSpan.FromSeconds(20),
            Reconnection = true,
            ReconnectionAttempts = 5
        });

        socket.OnConnected += (sender, e) =>
        {
            dispatcher.Enqueue(() =>
            {
                isConnectedToSocket = true;
            });
        };

        socket.OnDisconnected += (sender, e) =>
        {
            dispatcher.Enqueue(() =>
            {
                isConnectedToSocket = false;
                ResetQueueState();
            });
        };

        // Request queued successfully
        socket.On("requestQueued", (socketResponse) =>
        {
            dispatcher.Enqueue(async () =>
            {
                // Asks for status at once, so a position is known before the first periodic ping
                // from Update.
                await socket.EmitAsync("getQueueStatus");
            });
        });

        // Queue position update
        socket.On("queuePosition", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                // Server values are reduced by one, so position 3 of 5 is stored as 2 of 4, and a
                // missing field gives -1. Because UpdateQueueDisplay shows a position only when it
                // is above 0, a reported position of 1 shows no queue line.
                currentQueuePosition = (data["position"]?.Value<int>() ?? 0) - 1;
                totalInQueue = (data["total"]?.Value<int>() ?? 0) - 1;
                // Kept as sent; UpdateQueueDisplay treats it as seconds.
                estimatedWaitTime = data["estimatedWaitTime"]?.Value<int>() ?? 0;
            });
        });

        // Processing started
        socket.On("processingStarted", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                exportInProgress = true;
                lastProcessingStep = "started";
                ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage("Export processing started...", "Çıktı işleme başladı..."), false);
            });
        });

        // Progress updates
        socket.On("exportProgress", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                int progress = data["progress"]?.Value<int>() ?? 0;
                string message = data["message"]?.Value<string>() ?? "";
                lastProcessingStep = data["step"]?.Value<string>() ?? "unknown";

                ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage("Processing... " + progress + "% - " + message, "İşleniyor... " + progress + "% - " + message), false);
            });
        });

        // Export complete
        socket.On("processingComplete", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                exportInProgress = false;
                // formatType is read now, not when the request was sent, so changing the dropdown
                // while queued changes the download route and the save extension.
                var fileFormat = formatType.ToUpper().Replace(".", "");
                ShowNotification($"Export completed! Starting {fileFormat} download...", false);
                DownloadFile();
            });
        });

        // Export error
        socket.On("exportError", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                exportInProgress = false;
                ShowNotification("Export failed: " + data["message"]?.Value<string>(), true);
            });
        });

        // Processing error
        socket.On("processingError", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                exportInProgress = false;
                ShowNotification("Processing error: " + data["message"]?.Value<string>(), true);
            });
        });

        // Already in queue
        socket.On("alreadyInQueue", (socketResponse) =>
        {
            ParseAndHandle(socketResponse, (data) =>
            {
                // Uses the same minus-one adjustment as queuePosition; the wait estimate is left
                // unchanged.
                currentQueuePosition = (data["position"]?.Value<int>() ?? 0) - 1;
                totalInQueue = (data["total"]?.Value<int>() ?? 0) - 1;
            });
        });

        // Request dequeued
        socket.On("requestDequeued", (socketResponse) =>
        {
            dispatcher.Enqueue(() =>
            {
                // Clearing position and progress also stops the periodic pings in Update.
                ResetQueueState(); 
            });
        });

        // Queue cleared
        socket.On("queueCleared", (socketResponse) =>
        {
            dispatcher.Enqueue(() =>
            {
                ShowNotification("Queue cleared", true);
            });
        });

        await socket.ConnectAsync();
    }
    /// <summary>
    /// Socket.IO delivers event arguments as a JSON array, and only its first element is used as
    /// the payload. Parse exceptions are only logged. The handler runs later through the
    /// dispatcher, outside this try block.
    /// </summary>
    private void ParseAndHandle(SocketIOResponse response, Action<JObject> handler)
    {
        try
        {
            string jsonString = response.ToString();
            JArray jsonArray = JArray.Parse(jsonString);
            JObject data = jsonArray[0] as JObject;

            dispatcher.Enqueue(() =>
            {
                handler(data);
            });
        }
        catch (Exception ex)
        {
            Debug.LogError($"Parse error: {ex.Message}");
        }
    }
    public void ExportScene()
    {
        // InitializeSocketConnection is async void, so it returns at ConnectAsync and the
        // connection finishes in the background while the coroutine polls for it.
        if (socket == null || !socket.Connected)
        {
            socket?.Dispose();
            InitializeSocketConnection();
            StartCoroutine(WaitForConnectionAndExport());
        }
        else
        {
            PerformExport();
        }
    }
    IEnumerator WaitForConnectionAndExport()
    {
        ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage("Connecting to server...", "Sunucuya bağlanılıyor..."), false);

        float elapsed = 0f;
        // Checks every 0.5 s for up to 60 s, which is 120 checks, longer than the client's 20 s
        // connection timeout.
        while (elapsed < 60f)
        {
            if (socket?.Connected == true)
            {
                PerformExport();
                yield break;
            }
            elapsed += 0.5f;
            yield return new WaitForSeconds(0.5f);
        }

        ShowNotification("Connection timeout", true);
    }
    async void PerformExport()
    {
        try
        {
            // The project snapshot and the loadZones and loadModels fields are read when the
            // request is sent.
            var projectData = SaveAndLoadController.instance.GetCurrentProjectDataNew();
            string exportData = ConvertToSocketExportFormat(projectData, loadZones, loadModels);

            ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage("Adding to export queue...", "Çıktı kuyruğuna ekleniyor..."), false);
            await socket.EmitAsync("exportRequest", exportData);
        }
        catch (Exception ex)
        {
            // Errors from building the payload or from emitting it end up here as an error
            // notification.
            ShowNotification("Export failed: " + ex.Message, true);
        }
    }
    /// <summary>
    /// The parameters hide the fields of the same names, but formatType always comes from the
    /// field. ToJson with true gives indented JSON. cleanupAfterExport is always true and
    /// exportOptions has default values.
    /// </summary>
    public string ConvertToSocketExportFormat(Project projectData,
            bool loadZones = true,
            bool loadModels = false)
    {
        var wrapper = new SimpleGLBDownloader.SocketExportWrapper
        {
            loadZones = loadZones,
            loadModels = loadModels,
            formatType = formatType,
            cleanupAfterExport = true,
            project = projectData,
            exportOptions = new SimpleGLBDownloader.ExportOptions()
        };
        return JsonUtility.ToJson(wrapper, true);
    }
    void DownloadFile()
    {
        var fileFormat = formatType.ToUpper().Replace(".", "");

        ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage("Downloading " + fileFormat + " file...", fileFormat + " dosyası indiriliyor..."), false);
        // Any format other than ".fbx", including ".glb", uses the generic download route.
        var apiUrlHeader = formatType == ".fbx" ? "glb-exporter/download-fbx" : "glb-exporter/download";
        StartCoroutine(DownloadFileCoroutine(serverURL + apiUrlHeader));
    }
    IEnumerator DownloadFileCoroutine(string url)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // The timeout is in seconds.
            request.timeout = 120;
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                byte[] fileData = request.downloadHandler.data;
                if (fileData.Length > 0)
                {
                    SaveFileWithDialog(fileData);
                }
                else
                {
                    ShowNotification("Downloaded file is empty", true);
                }
            }
            else
            {
                ShowNotification("Download failed: " + request.error, true);
            }

            // Whether the download succeeds or fails, the socket is disconnected after a 2 s
            // pause, emitting dequeueRequest first if it is still connected.
            yield return new WaitForSeconds(2f);
            yield return DisconnectSocket();
        }
    }
    void SaveFileWithDialog(byte[] data)
    {
        string fileExtension = formatType.Replace(".", "");
        var fileFormat = formatType.ToUpper().Replace(".", "");

        // Offers a single filter built from formatType; for example ".glb" gives "GLB Files" with
        // the extension "glb".
        TriLibCore.SFB.ItemWithStream saveLoc = StandaloneFileBrowser.SaveFilePanel("Save Export File", "", "alvobexZoneScene", new[] { new ExtensionFilter(fileFormat + " Files", fileExtension) });

        // An empty Name means no path was chosen, and nothing is written. Queue state is reset
        // only after a successful write.
        if (!string.IsNullOrEmpty(saveLoc.Name))
        {
            try
            {
                File.WriteAllBytes(saveLoc.Name, data);
                ShowNotification(LocalizationManager.instance.GetStringWithCurrentLanguage(fileFormat + " Downloaded!", fileFormat + " Alındı!"), true);

                ResetQueueState();
            }
            catch (Exception ex)
            {
                ShowNotification("Failed to save: " + ex.Message, true);
            }
        }
    }
    async void PingQueueStatus()
    {
        if (socket?.Connected == true)
        {
            await socket.EmitAsync("getQueueStatus");
        }
    }
    void ResetQueueState()
    {
        currentQueuePosition = 0;
        totalInQueue = 0;
        exportInProgress = false;
        lastProcessingStep = "";
        estimatedWaitTime = 0;
    }
    void UpdateQueueDisplay()
    {
        // Nothing is shown while disconnected. Processing status takes precedence over the queue
        // position.
        if (!isConnectedToSocket) return;

        string message = "";
        if (exportInProgress)
        {
            message = LocalizationManager.instance.GetStringWithCurrentLanguage("Processing... (" + lastProcessingStep + ")", "İşleniyor... (" + lastProcessingStep + ")");
        }
        else if (currentQueuePosition > 0)
        {
            message = LocalizationManager.instance.GetStringWithCurrentLanguage($"Queue position: {currentQueuePosition}", $"Kuyruk sırası: {currentQueuePosition}");
            if (estimatedWaitTime > 0)
            {
                // For example, 125 s gives 2m 5s.
                int minutes = estimatedWaitTime / 60;
                int seconds = estimatedWaitTime % 60;
                message += " (" + LocalizationManager.instance.GetStringWithCurrentLanguage($"Est. wait: {minutes}m {seconds}s", $"Tahmini: {minutes}d {seconds}s") + ")";
            }
        }

        if (!string.IsNullOrEmpty(message))
        {
            NewUIController.instance?.ShowNotificationPanelAndPanelTextThenDisable(message, 0, true);
        }
    }
    void ShowNotification(string message, bool isError = false)
    {
        // isError is passed as 1 or 0; UpdateQueueDisplay calls the same method with 0 and true as
        // the last argument.
        NewUIController.instance?.ShowNotificationPanelAndPanelTextThenDisable(message, isError ? 1 : 0, false);
    }
    async Task DisconnectSocket()
    {
        if (socket?.Connected == true)
        {
            await socket.EmitAsync("dequeueRequest");
            await socket.DisconnectAsync();
        }
        // Clearing the reference makes the next ExportScene build a new client, even if no
        // disconnect was emitted.
        socket = null;
        isConnectedToSocket = false;
    }

    async void OnDestroy()
    {
        await DisconnectSocket();        
    }
}
