// The older app's accounts, projects, references, scene export and shortcuts, driven as a user would on
// AccountScene's scene against the stand-in servers (and the stand-in exporter on Node for the export).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using SharpGLTF.Schema2;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class AccountProjectTests
{
    const string Pw = AccountScene.Password;

    static string Line(string dump, string name) => dump.Split('\n').FirstOrDefault(l => l.Contains("#" + name + " ") || l.TrimEnd().EndsWith("#" + name)) ?? "";

    // The signed-in user's blobs on the project service, as the service answers them.
    static HttpResponseMessage Service(string path)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, Harness.Server + path);
        request.Headers.Add("user_id", OldAppScene.Get<NewLoginSystem>().userID);
        request.Headers.Add("X-Original-Host", "rest-service.example");
        return new HttpClient().Send(request);
    }

    static string Blobs(string path) => Service(path).Content.ReadAsStringAsync().Result;

    // A catalogue product placed as OldAppProductTests places one: its tile pressed, downloaded and added.
    static void Place(string code)
    {
        Harness.Run("click productCatalogButton", "wait 1");
        var tile = UnityEngine.Object.FindObjectsByType<CatalogModel>(FindObjectsSortMode.None).First(t => t.isActiveAndEnabled && t.modelName == code);
        ExecuteEvents.Execute(tile.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        Harness.Run("frames 1", "click downloadProductButton", "wait 3");
    }

    static string Products() => string.Join(" ", OldAppScene.Get<ProductManager>().loadedModels.Where(m => m.activeSelf)
        .Select(m => $"{m.name}@{m.transform.position.x:0.#},{m.transform.position.z:0.#}"));

    static string Text(string file, string tool = "pdftotext")
    {
        var p = Process.Start(new ProcessStartInfo(tool, $"\"{file}\" -") { RedirectStandardOutput = true });
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }

    static string TempFile(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        return path;
    }

    [Fact]
    public void RegisterSignInEditProfileSignOutAndRecoverPassword()
    {
        AccountScene.Start();
        // The form checks its fields as they are left; Tab goes on to the next one.
        Assert.Contains("(focused)", Line(Harness.Run("click openRegisterButton", "type nameInputField Ada", "key Tab", "dump"), "surnameInputField"));
        Assert.Contains("Field cannot be empty", Line(Harness.Run("click registerButton", "dump"), "miniHintEmailText"));
        string refused = Harness.Run("type surnameInputField Lovelace", "type registerEmailInput ada@example", "type registerPhoneInput +90 212 555 0101",
            "type registerPasswordInput " + Pw, "type registerPasswordConfirmInput " + Pw, "click kvkkToggle", "click registerButton", "wait 1", "dump");
        Assert.Contains("Email format is incorrect", Line(refused, "miniHintEmailText"));
        // Mended, the account is made (PlayFab keeps it with its user data) and the login panel comes back.
        string registered = Harness.Run("type registerEmailInput ada@example.com", "click registerButton", "wait 1", "dump");
        Assert.Equal("", Line(registered, "registerPanel"));
        Assert.Contains("\"phone\":\"+90 212 555 0101\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playfab-standin.json")).Replace("\\", ""));
        // A wrong password is refused; the right one opens the profile.
        Assert.Contains("Invalid email address or password",
            Line(Harness.Run("type emailInputField ada@example.com", "type passwordInputField wrong1", "click loginButton", "wait 1", "dump"), "loginErrorText"));
        string signedIn = Harness.Run("type passwordInputField " + Pw, "click loginButton", "wait 1", "dump");
        Assert.Contains("\"Ada Lovelace\"", Line(signedIn, "PCProfileUserNameText"));
        // The profile's changes go to the account; signing out shows the login panel again.
        string signedOut = Harness.Run("click profileButton", "type profileUserPhoneNumberInputField +90 216 555 0199", "click saveProfileInfoButton", "wait 1",
            "click logoutButton", "wait 1", "dump");
        Assert.Contains("+90 216 555 0199", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playfab-standin.json")));
        Assert.NotEqual("", Line(signedOut, "loginButton"));
        Assert.Equal("", Line(signedOut, "userPanel"));
        // Recovery: the send button waits for a whole address, then the recovery mail is sent.
        Assert.Contains("(disabled)", Line(Harness.Run("click forgotPasswordButton", "type passwordRecoveryEmailInput ada@", "dump"), "sendRecoveryButton"));
        Assert.NotEqual("", Line(Harness.Run("type passwordRecoveryEmailInput ada@example.com", "click sendRecoveryButton", "wait 1", "dump"), "passwordRecoverySuccessPanel"));
    }

    [Fact]
    public void ProjectsAreKeptOnTheServiceListedLoadedDeletedPrintedAndMailed()
    {
        AccountScene.Registered();
        // A new project goes to the service as its JSON and its thumbnail.
        Harness.Run("click openProjectCreationButton", "type createdProjectNameInputField Moda Park", "click createButton", "wait 2");
        string file = Blobs("/blobs/list").Split('"').Single(n => n.Contains("Moda Park-")).Split('/')[1];
        string id = OldAppScene.Get<UserManager>().loadedProject.projectID;
        Assert.Contains("\"projectName\": \"Moda Park\"", Blobs("/blobs/download/" + file));
        Assert.Equal("image/jpeg", Service("/blobs/images/download/" + id + ".png").Content.Headers.ContentType.MediaType);
        // Saved with a product on it; the PDF and the offer mail carry the project.
        Place("SW-101");
        Harness.Run("click saveDataButton", "click saveChangesButton", "wait 2");
        Assert.Contains("SW-101", Blobs("/blobs/download/" + file));
        // The PDF's save dialog cancelled says so.
        Harness.Run("click downloadProjectPdfButton", "wait 2");
        Assert.Equal("PDF download cancelled.", OldAppScene.Get<NewUIController>().notificationText.text);
        string pdf = TempFile("project.pdf"), local = TempFile("project");
        Harness.Run("file " + pdf, "click downloadProjectPdfButton", "wait 2", "click requestOfferButton", "type notesInputFiled Please send an offer.",
            "click sendProjectButton", "wait 2", "file " + local, "click saveLocallyButton");
        Assert.Contains("Project Name: Moda Park", Text(pdf));
        Assert.Contains("SW-101 1 $", Text(pdf));
        string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "standin-tests"), "*.eml", SearchOption.AllDirectories)
            .OrderBy(File.GetLastWriteTimeUtc).Last());
        Assert.Contains("Subject: Offer request: Moda Park", mail);
        Assert.Contains("Please send an offer.", mail);
        Assert.Contains("filename=\"Moda Park-", mail);
        Assert.Contains("SW-101", File.ReadAllText(local + ".json"));
        // Saved again (the clock past the second its file is named with) and another project begun, it opens from the
        // list in the same session with its product; deleted there, it leaves the list and the service.
        string placed = Products();
        SpinWait.SpinUntil(() => !file.Contains(DateTime.Now.ToString("HH:mm:ss")));
        Harness.Run("click saveDataButton", "click saveChangesButton", "wait 2", "click profileButton", "click openProjectCreationButton",
            "type createdProjectNameInputField Park-East", "click createButton", "wait 2", "click profileButton", "click Moda Park", "wait 1", "click loadProjectButton", "wait 3");
        Assert.Equal(placed, Products());
        string deleted = Harness.Run("click profileButton", "click Moda Park", "wait 1", "click openDeletePanelButton", "click deleteConfirmButton", "wait 1", "dump");
        Assert.DoesNotContain("Moda Park", Blobs("/blobs/list"));
        Assert.DoesNotContain("#UserProjectPrefab(Clone) \"Moda Park\"", deleted);
        // Signed in again, the list comes from the service and the other project, its name hyphenated, loads; the deleted
        // one's file still opens.
        Harness.Run("click logoutButton", "wait 1", "type emailInputField ada@example.com", "type passwordInputField " + Pw,
            "click loginButton", "wait 2", "click Park-East", "wait 1", "click loadProjectButton", "wait 3");
        Assert.Equal("Park-East", OldAppScene.Get<UserManager>().loadedProject.projectName);
        Harness.Run("file " + local + ".json", "click loadLocallyButton", "wait 3");
        Assert.Equal("Moda Park", OldAppScene.Get<UserManager>().loadedProject.projectName);
        Assert.Equal(placed, Products());
    }

    [Fact]
    public void MapFromAnAddressAndPhotoScaledByMarkersBecomeGroundReferences()
    {
        AccountScene.Start();
        var references = OldAppScene.Get<ReferenceController>();
        Harness.Run("click guestLoginButton", "wait 2", "click openProjectCreationButton", "type createdProjectNameInputField Garden", "click createButton", "wait 1");
        // The typed address is geocoded and its map shown; zoomed in and dragged to its edge, the map moves east.
        Harness.Run("click referenceCatalogButton", "click createReferenceButton", "click WithGoogleMapsButton", "type addressInput Moda Park", "key Return", "wait 2");
        Assert.StartsWith("Moda Sahil Parkı", references.currentAddressInfo.formattedAddress);
        Assert.Equal(2560, references.googleApiOverviewImage.texture.width);
        Harness.Run("click googleZoomInButton", "mouse 960 540", "down", "mouse 900 540", "mouse 700 540", "up", "wait 2");
        Assert.True(references.currentAddressInfo.longitude > 29.0258f);
        // Added, it is listed; selected and shown, its plane lies on the ground at the map's scale.
        Harness.Run("click AddReferenceWithGoogleAPIButton", "wait 2", "click ReferenceUI(Clone)", "frames 1", "click addReferenceButton", "frames 2");
        GameObject map = references.references[0].referenceObject;
        Assert.True(map.activeInHierarchy);
        Assert.Equal(100f / 1.15f, map.transform.localScale.x, 2);
        Assert.Equal(55f, OldAppScene.Get<CameraViewController>().orthographicCam.m_Lens.OrthographicSize);
        // A photo: 820x410 pixels, its markers 300 of the 800 shown pixels apart, 10 m really: 4 x 10 / 3.07 cm x 820/410 x 0.1.
        string jpg = TempFile("photo.jpg");
        File.WriteAllBytes(jpg, new Texture2D(820, 410).EncodeToJPG(80));
        Harness.Run("click referenceCatalogButton", "click createReferenceButton", "file " + jpg, "click WithUploadingImageButton", "wait 1",
            "type realDistanceInput 10", "click AddReferenceWithFilePickerButton", "frames 2");
        Assert.Equal(new Vector3(2.61f, 0.2f, 1.30f).ToString(), references.references[1].referenceObject.transform.localScale.ToString());
        // The saved project brings its map back: the map of the saved place, at the saved scale, shown.
        Harness.Run("key Ctrl+S", "wait 1", "click profileButton", "click openProjectCreationButton", "type createdProjectNameInputField Other",
            "click createButton", "wait 1", "click profileButton", "click Garden", "click loadProjectButton", "wait 3");
        Reference restored = references.references.Last();
        Assert.Equal(3, references.references.Count);
        Assert.True(restored.referenceObject.activeInHierarchy);
        Assert.Equal(map.transform.localScale, restored.referenceObject.transform.localScale);
        Assert.Equal(references.references[0].addressInfo.longitude, restored.addressInfo.longitude, 4);
    }

    [Fact]
    public void SceneExportWaitsInTheQueueShowsProgressAndDownloadsTheGlb()
    {
        AccountScene.Start();
        using Process exporter = AccountScene.Exporter();
        var export = OldAppScene.Get<GlbExportForWindows>();
        using var other = new SocketIOClient.SocketIO(export.socketServerUrl);
        try
        {
            Harness.Run("click guestLoginButton", "wait 2", "click openProjectCreationButton", "type createdProjectNameInputField Garden", "click createButton", "wait 1");
            Place("SW-101");
            // Another user's export is ahead in the queue.
            other.ConnectAsync().Wait();
            other.EmitAsync("exportRequest", "{\"project\":{\"projectName\":\"Other\",\"models\":[{\"name\":\"X-1\"}]},\"formatType\":\".fbx\"}").Wait();
            string glb = TempFile("scene.glb");
            Harness.Run("click glbExportHeaderButton", "type glbFormatDropdown .GLB", "file " + glb, "click glbExportButton");
            var shown = new System.Collections.Generic.List<string>();
            var note = OldAppScene.Get<NewUIController>().notificationText;
            Assert.True(AccountScene.Live(() =>
            {
                if (shown.LastOrDefault() != note.text) shown.Add(note.text);
                return File.Exists(glb);
            }, 30), string.Join(" | ", shown));
            Assert.Contains(shown, s => s.StartsWith("Queue position: 1"));
            Assert.Contains("Processing... 70% - Placing products", shown);
            Assert.Equal("GLB Downloaded!", shown.Last());
            var product = ModelRoot.Load(glb).LogicalNodes.Single(n => n.Name == "SW-101");
            Assert.Equal(OldAppScene.Get<ProductManager>().loadedModels[0].transform.position.z, product.LocalTransform.Translation.Z, 3);
        }
        finally
        {
            // The program leaves the queue and disconnects two seconds after the download; then the exporter stops.
            AccountScene.Live(() => false, 2.5);
            exporter.Kill();
        }
    }

    [Fact]
    public void ShortcutsAndFormHelpersAct()
    {
        AccountScene.Start();
        // The password eye shows and hides the typed password.
        Assert.Contains("\"***\"", Line(Harness.Run("click openRegisterButton", "type registerPasswordInput abc", "dump"), "registerPasswordInput"));
        Assert.Contains("\"abc\"", Line(Harness.Run("click showPasswordToggle", "dump"), "registerPasswordInput"));
        // The create button waits for a name; Return in the name field creates the project.
        string creation = Harness.Run("click guestLoginButton", "wait 2", "click openProjectCreationButton", "dump");
        Assert.Contains("(disabled)", Line(creation, "createButton"));
        Harness.Run("type createdProjectNameInputField Garden", "key Return", "wait 1");
        Assert.Equal("Garden", OldAppScene.Get<UserManager>().loadedProject.projectName);
        // Ctrl+S saves into the guest's file; Escape opens the settings; Tab toggles edit mode.
        Place("SW-101");
        Harness.Run("key Ctrl+S", "wait 1", "key Escape", "frames 2", "key Tab", "frames 2");
        string user = Path.Combine(Application.persistentDataPath, OldAppScene.Get<NewLoginSystem>().userID + ".json");
        Assert.Contains("SW-101", File.ReadAllText(user));
        Assert.True(OldAppScene.Get<NewUIController>().settingsPanel.activeSelf);
        Assert.True(LandaDex.EditModeToggler.Instance.isInEditMode);
        Harness.Run("key Tab", "frames 2");
        Assert.False(LandaDex.EditModeToggler.Instance.isInEditMode);
    }
}
