/*
 * Talks to a REST backend through UnityWebRequest coroutines to save, list, load and delete a
 * user's projects, upload a top-down screenshot, request a PDF export and send a project by email.
 * projectFileNames is the shared state: the listing response fills it, it is sorted by the day
 * parsed from each name, saves check it to reuse an existing file name, and saves and deletes
 * update it. Each request sends the user id in a user_id header, with a JSON body built by
 * JsonUtility from the nested data classes. The PDF and email requests gather a details line,
 * products, zone areas and screenshots into delimited strings before posting, and the PDF response
 * bytes go to a save dialog. Progress and results appear as localized notification texts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TriLibCore.SFB;

public class ProjectApi : SingletonMonoBehaviour<ProjectApi>
{
    
    #region Fields
    
    /// <summary>
    /// Stored blob file names of the current user, each shaped as name-day-part.json, where the
    /// project name is everything before the last two '-' pieces. Each listing replaces the whole
    /// list, sorting reorders it by date, new saves append to it and deletes remove from it.
    /// </summary>
    public List<string> projectFileNames = new List<string>();
    public string baseUrl = "https://rest-service.example";
    
    /// <summary>
    /// Body built by the save coroutine; after the request finishes, its filename is what gets
    /// added to projectFileNames.
    /// </summary>
    private JsonData jsonData;
    private ImageData imageData;
    /// <summary>
    /// Bytes of the most recently downloaded PDF response.
    /// </summary>
    private byte[] pdfData;

    
    #endregion


    #region Api Methods

    /// <summary>
    /// Returns a name that no stored file uses, appending or raising a (n) suffix and recursing
    /// until the name is free. Example: with Garden and Garden(1) stored, Garden becomes Garden(1),
    /// which matches the pattern, is raised to Garden(2), is free and is returned. A name not in
    /// the list comes back unchanged even if it holds a (n).
    /// </summary>
    public string CheckCreatedProjectName(string projectName)
    {
        // Match a pattern of (1) or (2)...etc.
        Match match = Regex.Match(projectName, @"\((\d+)\)");
        // When this branch runs, Regex.Replace rewrites every (digits) group in the name to the
        // new number, not only the first one matched.
        if (match.Success == true && CheckFileNameInList(projectName).Item1 == true)
        {
            // Extract the existed number
            int currentNumber = int.Parse(match.Groups[1].Value);
            // Increase the number
            currentNumber++;
            
            // Create a new name if the project is already recorded
            return CheckCreatedProjectName(Regex.Replace(projectName, @"\(\d+\)", $"({currentNumber})"));
        }
        else if (CheckFileNameInList(projectName).Item1 == true)
        {
            // A taken name without a suffix gets (1), and the recursive call raises it further if
            // that name is taken too.
            return CheckCreatedProjectName(projectName + "(1)");
        }

        // Reached once neither check finds the name in the list.
        return projectName;
    }

    /// <summary>
    /// Looks for a stored file whose name part equals projectName exactly (case-sensitive) and
    /// returns its index. It returns (false, 0) when nothing matches, so Item2 only means something
    /// when Item1 is true.
    /// </summary>
    private (bool, int) CheckFileNameInList(string projectName)
    {
        // If a project name like "Project Name" is already used, we replace the filenames in current user's database with the latest version that we created... 
        
        int pos = 0;
        foreach (string fileName in projectFileNames)
        {
            // Split the fileName with - "Project Name" from the file name to be able to compare them...(OtherInformation-date.json) 
            string[] nameAndDate = fileName.Split('-');
            // Drops the last two '-' pieces (the day and the trailing part with .json), so
            // Big-Garden-<day>-<part>.json compares as Big-Garden. An entry with no '-' at all
            // gives a count of -1, and string.Join throws.
            if (string.Join("-", nameAndDate, 0, nameAndDate.Length - 2).Equals(projectName))
            {
                // If several files share a name, the first match wins.
                return (true, pos);
            }

            pos++;
        }

        return (false, 0);
    }
    
    /// <summary>
    /// Starts the save and returns the Coroutine, so callers can yield on it until the upload, the
    /// image upload and the picture refresh have finished.
    /// </summary>
    public Coroutine PostCurrentProjectFile(string userId, Project currentProject)
    {
        return StartCoroutine(POSTCurrentProjectFileRequest(baseUrl + "/blobs/upload", userId , currentProject));
    }

    private IEnumerator POSTCurrentProjectFileRequest(string url, string userId, Project currentProject)
    {
        // Default name for a project not yet stored; date is expected to carry its own '-', so the
        // file name splits into a name and two trailing pieces.
        string currentProjectFileName = currentProject.projectName + '-' + currentProject.date + ".json";

        // If a project name like "Project Name" is already used, we replace the filenames in current user's database with the latest version that we created... 
        if (CheckFileNameInList(currentProject.projectName).Item1 == true)
        {
            // Reuses the stored file name, so the upload goes under the existing name instead of a
            // new dated one, and the list gains no duplicate.
            currentProjectFileName = projectFileNames[CheckFileNameInList(currentProject.projectName).Item2];
        }

        // Data format that will be sent
        jsonData = new JsonData
        {
            SessionTicket = userId,
            filename = currentProjectFileName,
            content = new ContentItem
            {
                project = currentProject
            }
        };
        
        // Pretty-printed JSON of SessionTicket, filename and content.project; JsonUtility includes
        // the nested types only because they are marked serializable.
        string jsonDataString = JsonUtility.ToJson(jsonData, true);
        var request = UnityWebRequest.Post(url, jsonDataString, "application/json");
        // Every request in this class sends the user id in this header, and the save and image
        // bodies repeat it as SessionTicket.
        request.SetRequestHeader("user_id", userId);
        
        string alertText = LocalizationManager.instance.GetStringWithCurrentLanguage(" Saving project... ", "Proje kaydediliyor... ");
        // The long display time covers the wait; the result notification below replaces this
        // message.
        NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(alertText, 12f);

        yield return request.SendWebRequest();

        // On failure, the image upload, the Projects-tab picture refresh and the list update are
        // all skipped.
        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            alertText = LocalizationManager.instance.GetStringWithCurrentLanguage(" Failed to save! ", "Kayıt başarısız oldu! ");
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(alertText, 1f);
            Debug.LogError(request.error);
        }
        else
        {
            // Save the screenshot in the file as well(otherwise project screenshot will always be the latest project's screenshot)...
            yield return PostCurrentProjectImage(userId,currentProject);
            
            // Update the loaded project's current image on the Projects Tab
            if (UserProfileUIManager.instance.downloadedProjectImages.TryGetValue(currentProject.projectID, out Sprite oldProjectImage) && oldProjectImage != null)
            {
                // The cached sprite and its texture are destroyed before being replaced, so the
                // old texture is released.
                Destroy(oldProjectImage.texture);
                Destroy(oldProjectImage);
            }
            // The size is only a starting value: LoadImage resizes the texture to the dimensions
            // of the encoded image.
            var texture = new Texture2D(1920, 1080);
            // Reads the screenshot manager's bytes only after the awaited image upload, which ran
            // CaptureScreenshot, has completed.
            texture.LoadImage(TopDownScreenshotManager.instance.screenshotBytes);
                    
            //Convert to sprite
            var projectImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            
            // Keyed by projectID, matching the projectID.png name the image was uploaded under.
            UserProfileUIManager.instance.downloadedProjectImages[currentProject.projectID] = projectImage;
            
            alertText = LocalizationManager.instance.GetStringWithCurrentLanguage("Project successfully saved! ", "Proje başarıyle kayıt edildi! ");
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(alertText, 1f);

            //Add the new project name if there is a new one and not replaced one of the projects ... 
            if (projectFileNames.Contains(jsonData.filename) == false)
            {
                // Only a brand-new file name is appended; a reused name is already in the list.
                projectFileNames.Add(jsonData.filename);
            }
        }
        
        // Disposed on both paths after the response has been handled.
        request.Dispose();
    }
    
    /// <summary>
    /// Returns the Coroutine so the save coroutine can yield on it before updating the cached
    /// picture.
    /// </summary>
    public Coroutine PostCurrentProjectImage(string userId, Project currentProject)
    {
        return StartCoroutine(POSTCurrentProjectImageRequest(baseUrl + "/blobs/images/upload", userId, currentProject));
    }

    private IEnumerator POSTCurrentProjectImageRequest(string url, string userId, Project currentProject) 
    {
        // The image name depends only on projectID, so renaming or redating a project keeps
        // uploading under the same image name.
        string projectFileName = currentProject.projectID + ".png";
        
        // Capture finishes before imageBase64 is read, so the body carries the current view.
        yield return TopDownScreenshotManager.instance.CaptureScreenshot();
        
        string projectImage = TopDownScreenshotManager.instance.imageBase64;
        
        // Data format that will be sent
        imageData = new ImageData
        {
            SessionTicket = userId,
            filename = projectFileName,
            content = projectImage
        };
        
        string jsonDataString = JsonUtility.ToJson(imageData, true);
        var request = UnityWebRequest.Post(url, jsonDataString, "application/json");
        request.SetRequestHeader("user_id", userId);

        // The text is prepared up front but shown only on failure; success shows no notification
        // here, leaving the save coroutine's message in place.
        string alertText = LocalizationManager.instance.GetStringWithCurrentLanguage
            ("Failed to upload image! ", "Resim yüklenemedi!");
        
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(alertText, 1f);
            Debug.LogError(request.error);
        } 
        request.Dispose();
    }
    
    /// <summary>
    /// Fire-and-forget: the coroutine is started but not returned to the caller.
    /// </summary>
    public void DownloadProjectPDF(string user_id ,Project currentProject, UserDataId userData)
    {
        StartCoroutine(POSTDownloadProjectPDF(baseUrl + "/pdf-exporter/download", user_id, currentProject, userData));
    }

    private IEnumerator POSTDownloadProjectPDF(string url, string userId, Project currentProject, UserDataId userData)
    {
        string processText = LocalizationManager.instance.GetStringWithCurrentLanguage
            (" Downloading project's pdf... ", " Proje pdf dosyası indiriliyor... ");
        // The panel stays up with no timeout until a result message replaces it.
        NewUIController.instance.OnlyShowNotificationPanelAndChangeItsText(processText);
        
        DateTime currentDate = DateTime.Now;
        string currentDateString = currentDate.ToString("dd.MM.yyyy");
            
        // Comma-separated label/value pairs with HTML bold tags; the date shown is today's date,
        // not the project's date.
        string projectDetails = "<b>Project Name:</b> " + currentProject.projectName + ",<b>Date:</b> " + currentDateString + ",<b>Account Rep:</b> "
                                + userData.name_surname + ",<b>Phone:</b> " + userData.phone + ",<b>Email:</b> " + userData.email + " ";

        string productsUsed = "";
            
        // Adds one entry per equipment key, each ending in ' - ', so a non-empty string always
        // ends with that separator.
        foreach (var keyPair in ConfiguratorManager.instance.EquipmentAndAmountDic)
        {
            // Get the modelData info...
            ModelData modelData = keyPair.Key.modelData;

            //ProductCode + Quantity + Unit Price
            productsUsed += modelData.code + "," + keyPair.Value + ",$" + modelData.price + " - ";
        }

        string projectAreas = "";

        foreach (var kvp in ZoneManager.instance.createdZones)
        {
            Zone currentZone = kvp.Value;

            // Zones with id -1 are left out of the area list.
            if (currentZone.zoneId != -1)
            {
                projectAreas += currentZone.zoneMesh.currentTexture.textureName + "," +
                                currentZone.zoneName + "," + 
                                currentZone.zoneMesh.area + "m2 - ";
            }
        }
        
        yield return TopDownScreenshotManager.instance.CaptureScreenshot();
        string projectImageDataString = TopDownScreenshotManager.instance.imageBase64;


        // Combine screenshot strings (Surface, Sloped, Side-Slope Views)
        string combinedScreenshotDatas = "";
        
        // Each view's data is followed by ---, including the last one; an empty collection gives
        // an empty string.
        foreach (string screenshotData in ScreenShotting.instance.screenshotDatas)
        {
            combinedScreenshotDatas += screenshotData + "---";
        }
            

        // Prepare project details as JSON
        PDFJsonData pdfRequestData = new PDFJsonData
        {
            
            projectDetails = projectDetails,
            productsUsed = productsUsed, //"NIC-3111,3,$20 - NIC-3222,2,$25 ...",
            projectAreas = projectAreas,//"Woodchip,Area Name,182.9m2 - Mat,Circle,21.36m2 ... ",
            projectImageByte = projectImageDataString,
            projectScreenshotsData = combinedScreenshotDatas // "<SurfaceData>---<SlopedData>---<SideSlopeData>"
        };

        string requestDataString = JsonUtility.ToJson(pdfRequestData, true);
        var request = UnityWebRequest.Post(url, requestDataString, "application/json");
        request.SetRequestHeader("user_id", userId);
        
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            string endingText = LocalizationManager.instance.GetStringWithCurrentLanguage
                ("PDF downloading error! ", "PDF indirilemedi!");
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(endingText, 0.75f);
            Debug.LogError(request.error);
        }
        else
        {
            string endingText = LocalizationManager.instance.GetStringWithCurrentLanguage
                ("PDF downloaded successfully! ", "PDF başarıyla indirildi!");
            // The response body is the PDF file itself; it is kept in pdfData and passed to the
            // save dialog.
            pdfData = request.downloadHandler.data;
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(endingText, 0.75f);
            
            // The dialog opens only on success, after the success notification has been shown; on
            // error nothing is written.
            DownloadPdfWithFileBrowser(pdfData);
        } 
        
        request.Dispose();
    }
    
    /// <summary>
    /// Asks the user for a target path with a .pdf filter and writes the bytes there; a null result
    /// or an empty name counts as cancelled.
    /// </summary>
    private void DownloadPdfWithFileBrowser(byte[] data)
    {
        string[] extensions = { "pdf" };
        string extensionName = ".pdf";
        ItemWithStream savedItem = StandaloneFileBrowser.SaveFilePanel("Save Project PDF", "", "cyvizaProjectPdf" ,
            new[] { new ExtensionFilter(extensionName + " Files", extensions) });

        if (savedItem != null && !string.IsNullOrEmpty(savedItem.Name))
        {
            string savePath = savedItem.Name;

            // Ensure the file has a .pdf extension
            if (!savePath.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            {
                // Example: a chosen path ending in report gets .pdf added, while one ending in
                // REPORT.PDF is left as it is, because the check ignores case.
                savePath += ".pdf";
            }

            // WriteAllBytes creates the file or overwrites an existing one at that path.
            File.WriteAllBytes(savePath, data);
        }
        else
        {
            string endingText = LocalizationManager.instance.GetStringWithCurrentLanguage
                ("PDF download cancelled.", "PDF indirme iptal edildi.");
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(endingText, 0.75f);
        }
    }
    
    /// <summary>
    /// Fire-and-forget like the PDF request; the coroutine enables and disables the send button and
    /// closes the send panel itself.
    /// </summary>
    public void SendProjectWithEmail(string userId ,Project currentProject, string notes)
    {
        StartCoroutine(POSTSendProjectWithEmail(baseUrl + "/sendmail", userId, currentProject, notes));
    }

    private IEnumerator POSTSendProjectWithEmail(string url, string userId, Project currentProject, string notes)
    {
        string processText = LocalizationManager.instance.GetStringWithCurrentLanguage
            (" Mail is sending... ", " E-Posta gönderiliyor... ");
        NewUIController.instance.OnlyShowNotificationPanelAndChangeItsText(processText);
        
        
        Button sendButton = NewUIController.instance.sendProjectButton;
        // Disabled so a second send cannot start while this one is pending; both result branches
        // enable it again and reset its label.
        sendButton.interactable = false;
        
        TMP_Text sendButtonText = NewUIController.instance.sendProjectButton.GetComponentInChildren<TMP_Text>();

        // Built directly from name and date, without the projectFileNames lookup that the save
        // path uses.
        string projectFileName = currentProject.projectName + '-' + currentProject.date + ".json";
        
        // Account details come from the logged-in user rather than from a parameter, unlike the
        // PDF request.
        UserDataId userData = UserManager.instance.currentUser;
        
        DateTime currentDate = DateTime.Now;
        string currentDateString = currentDate.ToString("dd.MM.yyyy");
            
        string projectDetails = "<b>Project Name:</b> " + currentProject.projectName + ",<b>Date:</b> " + currentDateString + ",<b>Account Rep:</b> "
                                + userData.name_surname + ",<b>Phone:</b> " + userData.phone + ",<b>Email:</b> " + userData.email + " ";

        string productsUsed = "";
            
        foreach (var keyPair in ConfiguratorManager.instance.EquipmentAndAmountDic)
        {
            // Get the modelData info...
            ModelData modelData = keyPair.Key.modelData;

            //ProductCode + Quantity + Unit Price
            productsUsed += modelData.code + "," + keyPair.Value + ",$" + modelData.price + " - ";
        }

        string projectAreas = "";

        foreach (var kvp in ZoneManager.instance.createdZones)
        {
            Zone currentZone = kvp.Value;

            if (currentZone.zoneId != -1)
            {
                projectAreas += currentZone.zoneMesh.currentTexture.textureName + "," +
                                currentZone.zoneName + "," + 
                                currentZone.zoneMesh.area + "m2 - ";
            }
        }
        
        yield return TopDownScreenshotManager.instance.CaptureScreenshot();
        string projectImageDataString = TopDownScreenshotManager.instance.imageBase64;


        // Combine screenshot strings (Surface, Sloped, Side-Slope Views)
        string combinedScreenshotDatas = "";
        
        foreach (string screenshotData in ScreenShotting.instance.screenshotDatas)
        {
            combinedScreenshotDatas += screenshotData + "---";
        }
            

        // Prepare project details as JSON
        EmailJsonData emailRequestData = new EmailJsonData
        {
            fileName = projectFileName,
            projectData = currentProject,
            notes = "Name: " + userData.name_surname + "\nEmail: " + userData.email + "\n" + notes,
            projectDetails = projectDetails,
            productsUsed = productsUsed, //"NIC-3111,3,$20 - NIC-3222,2,$25 ...",
            projectAreas = projectAreas,//"Woodchip,Area Name,182.9m2 - Mat,Circle,21.36m2 ... ",
            projectImageData = projectImageDataString,
            projectScreenshotsData = combinedScreenshotDatas // "<SurfaceData>---<SlopedData>---<SideSlopeData>"
        };

        // The body carries the full project object plus the same details, products, areas and
        // screenshot strings as the PDF request, and the notes are prefixed with the user's name
        // and email.
        string requestDataString = JsonUtility.ToJson(emailRequestData,true);
                
        var request = UnityWebRequest.Post(url, requestDataString, "application/json");
        request.SetRequestHeader("user_id", userId);
        
        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.ConnectionError ||
        request.result == UnityWebRequest.Result.ProtocolError)
        {
            string endingText = LocalizationManager.instance.GetStringWithCurrentLanguage
                ("Mail is not sent! ", "E-Posta gönderilemedi!");
            sendButton.interactable = true;
            sendButtonText.text = "Send";

            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(endingText, 0.75f);
            
            Debug.LogError(request.error);
        }
        else
        {
            string endingText = LocalizationManager.instance.GetStringWithCurrentLanguage
                ("Mail is sent successfully! ", "E-Posta başarıyla gönderildi!");
            sendButton.interactable = true;
            sendButtonText.text = "Send";
            
            NewUIController.instance.ShowNotificationPanelAndPanelTextThenDisable(endingText, 0.75f);
        }
        
        request.Dispose();
        // The send panel is closed after either outcome.
        NewUIController.instance.sendProjectPanel.SetActive(false);
    }
    
    /// <summary>
    /// Guests get no download; the panel is just refreshed with whatever project is already
    /// selected.
    /// </summary>
    public void GetProjectData(string projectDataName, UserProjectPrefab projectPrefab)
    {
        if (UserManager.instance.currentUserType == UserType.Registered)
        {
            StartCoroutine(GETProjectDataRequest(baseUrl + "/blobs/download/", NewLoginSystem.instance.userID, projectDataName, projectPrefab));
        }
        else
        {
            UserProfileUIManager.instance.ShowCurrentSelectedProjectDetail();
            UserProfileUIManager.instance.UpdateActivenessOfProjectsTabButtons();
        }
    }
    
    /// <summary>
    /// Public so it can be started directly; with an empty file list it ends at once without
    /// updating the panel.
    /// </summary>
    public IEnumerator GETProjectDataRequest(string url, string userId, string projectDataName, UserProjectPrefab projectPrefab)
    {
        if (projectFileNames.Count <= 0)
        {
            yield break;
        }

        // Fetches base/blobs/download/<name>.json, so projectDataName is expected without the
        // extension.
        var request = UnityWebRequest.Get(url + projectDataName + ".json");
        request.SetRequestHeader("user_id", userId);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            string response = request.downloadHandler.text;
            if (string.IsNullOrEmpty(response))
            {
                Debug.LogError("Response is empty.");
            }
            else
            {
                // Newtonsoft picks out the top-level project property, which is turned back into a
                // string and read into a Project by JsonUtility; a response without that property
                // fails at this step.
                JObject obj = JObject.Parse(response);
                Project selectedProject = JsonUtility.FromJson<Project>(obj["project"].ToString());

                // The downloaded project becomes both the user's selected project and the data of
                // the clicked list entry before the panel is redrawn.
                UserManager.instance.selectedProject = selectedProject;

                //Update selected user's prefab data
                projectPrefab.projectData = selectedProject;
                
                // Update the panel
                UserProfileUIManager.instance.ShowCurrentSelectedProjectDetail();
                UserProfileUIManager.instance.UpdateActivenessOfProjectsTabButtons();
            }
        }
        request.Dispose();
    }

    /// <summary>
    /// The caller supplies the full listing URL.
    /// </summary>
    public void ListUserProjects(string url, string userId)
    {
        StartCoroutine(GETUserProjectForFileName(url, userId));
    }

    private IEnumerator GETUserProjectForFileName(string url, string userId)
    {
        var request = UnityWebRequest.Get(url);
        request.SetRequestHeader("user_id", userId);
        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            // A successful listing replaces the whole file list and rebuilds the Projects tab.
            AddFileNamesToNameList(request.downloadHandler.text);
        }
        request.Dispose();
    }
    
    /// <summary>
    /// Reads the response as a JSON string array without a JSON parser: splitting on brackets and
    /// quotes leaves the paths and the commas between them. Example:
    /// ["u1/Garden-a-b.json","u1/7.png"] yields u1/Garden-a-b.json, a lone comma and u1/7.png, and
    /// only Garden-a-b.json is kept.
    /// </summary>
    private void AddFileNamesToNameList(string jsonString)
    {
        // Cleared first so that a listing replaces the previous names instead of adding to them.
        projectFileNames.Clear();

        string[] blobs = jsonString.Split(new char[] { '[', ']', '\"' }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string blob in blobs)
        {
            if (blob.Contains(".json"))
            {
                // LastIndexOf gives -1 for a name without '/', so the +1 makes Substring start at
                // 0 and keep the whole string.
                int lastSlashIndex = blob.LastIndexOf('/') + 1;
                string filename = blob.Substring(lastSlashIndex);
                projectFileNames.Add(filename);
            }
        }

        CreateUserProjectInProjectsTab();
    }

    // Create all user profiles projects...
    public void CreateUserProjectInProjectsTab()
    {
        // Nothing is built for an empty list.
        if (projectFileNames.Count <= 0)
        {
            return;
        }
        
        // Sorting first also drops names whose date part does not parse, so those files never get
        // a list element.
        SortProjectsByDate();
        
        foreach (string fileName in projectFileNames)
        {
            // The name is every piece before the last two, and the date is the last two pieces
            // joined back with '-'. Example: My-Garden-d-t.json gives the name My-Garden and the
            // date d-t, so a name keeps its own inner '-'.
            string[] projectNameAndDate = fileName.Replace(".json","").Split('-');
            Project userProjectProfile = new Project
            {
                projectName = string.Join("-", projectNameAndDate, 0, projectNameAndDate.Length - 2),
                date = projectNameAndDate[projectNameAndDate.Length - 2] + '-' + projectNameAndDate[projectNameAndDate.Length - 1],
            };
            
            // One list element per file, in sorted order from oldest to newest.
            LoginController.instance.CreateProjectsListElement(userProjectProfile);
        }
    }

    /// <summary>
    /// Orders file names ascending by the day parsed from each; OrderBy is stable, so files from
    /// the same day keep their previous order. Names whose date is missing or does not parse are
    /// removed from projectFileNames, not just moved.
    /// </summary>
    public void SortProjectsByDate()
    {
        string[] sortedArray = projectFileNames
            .Select(name => new { Original = name, Date = ExtractDate(name) })
            .Where(x => x.Date.HasValue)
            .OrderBy(x => x.Date.Value)
            .Select(x => x.Original)
            .ToArray();
        
        // The list object is replaced rather than sorted in place.
        projectFileNames = sortedArray.ToList();
    }

    /// <summary>
    /// Requires at least three '-' pieces and reads the second-to-last as dd.MM.yyyy with the
    /// invariant culture; the time of day is not parsed, so results are accurate only to the day.
    /// </summary>
    private DateTime? ExtractDate(string input)
    {
        string[] parts = input.Split('-');
        if (parts.Length < 3) return null; // Ensure format is correct

        // Extract date assuming it's always in the second-to-last section in "day.month.year" format
        if (DateTime.TryParseExact(parts[parts.Length - 2], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
        {
            return date;
        }

        return null;
    }
    
    public void DeleteUserProject()
    {
        // Deletes the project selected in the Projects tab, using the logged-in user's id.
        StartCoroutine(DELETEUserProjectRequest(NewLoginSystem.instance.userID));
    }

    private IEnumerator DELETEUserProjectRequest(string userId)
    {
        UserProjectPrefab selectedPrefab = UserProfileUIManager.instance.selectedUserPrefab;
        // The file name is rebuilt from the displayed name and date texts, so it matches the
        // stored name only if those texts show exactly the stored pieces.
        string projectJsonFileName = selectedPrefab.projectNameText.text + '-' + selectedPrefab.projectDateText.text + ".json";
        // The project JSON and its projectID.png image are both named in one path segment,
        // separated by a comma.
        string deletedFileName = projectJsonFileName + "," + 
                                 selectedPrefab.projectData.projectID + ".png";
        
        var request = UnityWebRequest.Delete(baseUrl + "/blobs/delete/" + deletedFileName);
        request.SetRequestHeader("user_id", userId);
        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            // Only JSON names are kept in the list, so only that name is removed.
            projectFileNames.Remove(projectJsonFileName);
        }
        request.Dispose();
    }
    
    /// <summary>
    /// Gzip-compresses a byte array in memory.
    /// </summary>
    private byte[] CompressData(byte[] data)
    {
        using (var ms = new MemoryStream())
        {
            // The inner using must end before ToArray runs: disposing the GZipStream writes the
            // last compressed block and the gzip trailer into ms.
            using (var gzipStream = new GZipStream(ms, CompressionMode.Compress))
            {
                gzipStream.Write(data, 0, data.Length);
            }

            return ms.ToArray();
        }
    }

    #endregion
    
    
    #region API Classes

    [Serializable]
    public class ContentItem
    {
        /// <summary>
        /// This nesting gives the upload body the shape content: { project: ... }.
        /// </summary>
        public Project project;
    }

    [Serializable]
    public class JsonData
    {
        /// <summary>
        /// Filled with the user id, the same value sent in the user_id header.
        /// </summary>
        public string SessionTicket;
        public string filename;
        public ContentItem content;
    }
    
    

    [Serializable]
    public class ImageData
    {
        public string SessionTicket;
        public string filename;
        /// <summary>
        /// Base64 PNG data taken from the screenshot manager.
        /// </summary>
        public string content;
    }

    [Serializable]
    public class EmailJsonData
    {
        // JSON format that should be sent
        public string fileName;
        /// <summary>
        /// The full project object, sent together with the summary strings.
        /// </summary>
        public Project projectData;
        public string notes;
        
        public string projectDetails;
        public string productsUsed;
        public string projectAreas;
        public string projectImageData;
        public string projectScreenshotsData;
    }
    
    public class PDFJsonData
    {
        // JSON format that should be sent
        public string projectDetails;
        public string productsUsed;
        public string projectAreas;
        /// <summary>
        /// Holds the base64 screenshot string; the JSON keys follow the field names, so renaming a
        /// field changes the request format.
        /// </summary>
        public string projectImageByte;
        public string projectScreenshotsData;
    }
    
    #endregion API Classes
}
