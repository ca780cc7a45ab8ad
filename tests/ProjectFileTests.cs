// New project, Save / Save As and Open through the top bar and its file dialogs.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Each test starts signed in and drives the top bar with scripted UI commands. A `file` line
/// queues the answer for the next file dialog, so the project paths are chosen before the Save or
/// Open click that asks for them.
/// </summary>
public class ProjectFileTests
{
    /// <summary>
    /// Read on every access; all project files these tests write or expect are built under this
    /// folder, and a missing variable makes Path.Combine throw ArgumentNullException.
    /// </summary>
    static string Data => Environment.GetEnvironmentVariable("STANDIN_DATA");

    // A drawing from the stand-in server's data (DXF text under a .dwg name).
    static string Drawing
    {
        get
        {
            // Climbs from the test binaries' folder until one holds App.csproj, then descends to a
            // fixed drawing; with no such ancestor GetDirectoryName reaches null and Path.Combine
            // throws.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "App.csproj")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "Server", "data", "files", "storage", "product", "sl-203", "sl-203-safety-area.dwg");
        }
    }

    [Fact]
    public void NewProjectClearsTheSceneAndShowsANewDefaultName()
    {
        Harness.SignedIn();
        // Builds a non-empty scene (one square area and one placed catalogue product), then saves
        // it through Save As with the queued answer "mine".
        Harness.Run("click tool-createshape", "click Square", "click tool-select", "click tool-catalog", "wait 2", "click See-Saw", "wait 3",
            $"file {Path.Combine(Data, "mine")}", "click Save", "click Save As...", "wait 1");
        // The name must first change to the saved file's name, so the default-name check below
        // proves a reset rather than a name that never changed.
        Assert.Contains("#top-project-name \"mine\"", Harness.Run("dump"));

        // Two frames let the reset reach the UI before the dump is taken.
        string ui = Harness.Run("click New Project", "frames 2", "dump");
        string scene = Harness.Run("scene");

        // The fresh default name is a fixed prefix followed by eight digits, a dash and six
        // digits.
        Assert.Matches("#top-project-name \"AlvobexZone-\\d{8}-\\d{6}\"", ui);
        // No layer rows, a product count of 0, and neither the area object nor the SS-511 model
        // may survive the reset.
        Assert.DoesNotContain("layer-name", ui);
        Assert.Contains(".product-list-count \"0\"", ui);
        Assert.DoesNotContain("GroundArea_", scene);
        Assert.DoesNotContain("SS-511", scene);
    }

    [Fact]
    public void SaveAsksForAPathOnceAndWritesModelsAreasLayersDrawingAndCamera()
    {
        Harness.SignedIn();
        // Two areas, Square then Circle, become Area 1 and Area 2, and the layers header button
        // adds Layer 1.
        Harness.Run("click tool-createshape", "click Square", "click Circle", "click tool-select", "click .layers-header-btn");
        Harness.Run(Pointer.Drag(0, 2, 0.5f));   // Area 1 into Layer 1
        // The drawing's path answers the Import DWG dialog, so dwgFilePath below must equal
        // Drawing exactly.
        Harness.Run("click tool-catalog", "wait 2", "click See-Saw", "wait 3",
            $"file {Drawing}", "click DWG", "click Import DWG Drawing...", "wait 2");

        // With no path yet, saving asks through the dialog and takes the queued "plan"; the saved
        // file gets the project extension, as the next line shows.
        string ui = Harness.Run($"file {Path.Combine(Data, "plan")}", "click Save", "click Save", "wait 1", "dump");
        string path = Path.Combine(Data, "plan.cemerzone");
        var project = JObject.Parse(File.ReadAllText(path));

        Assert.Contains("#top-project-name \"plan\"", ui);
        Assert.Equal("plan", (string)project["projectName"]);
        // The saver writes format version 2.
        Assert.Equal(2, (int)project["version"]);
        Assert.Equal("SS-511", (string)project["models"][0]["productCode"]);
        Assert.EndsWith("/ss-511.fbx", (string)project["models"][0]["fbxUrl"]);
        // Name-to-guid map, so layer entries are matched to areas by guid and not by array
        // position.
        var areas = project["groundAreas"].ToDictionary(a => (string)a["name"], a => (string)a["guid"]);
        // Area 1 is the square, so it holds four vertices.
        Assert.Equal(4, project["groundAreas"].First(a => (string)a["name"] == "Area 1")["vertices"].Count());
        // The tree: Area 2 at the root (an entry of its own), Layer 1 holding Area 1.
        Assert.Equal(2, project["layers"].Count());
        // An area left at the root still gets an entry of its own in layers, carrying the area's
        // guid.
        Assert.Equal(areas["Area 2"], (string)project["layers"][0]["guid"]);
        Assert.Equal("Layer 1", (string)project["layers"][1]["name"]);
        Assert.Equal(areas["Area 1"], (string)project["layers"][1]["areaGuids"].Single());
        Assert.Equal(Drawing, (string)project["dwgFilePath"]);
        // The test never switches to 3D, so the camera is saved in 2D.
        Assert.False((bool)project["camera"]["is3D"]);

        // The file has a path now: Save writes it again without asking (no `file` answer queued).
        Harness.Run("click tool-createshape", "click Triangle", "click tool-select", "click Save", "click Save", "wait 1");
        // A third area in the same file shows that the second save wrote to the known path; no
        // dialog answer was queued for it.
        Assert.Equal(3, JObject.Parse(File.ReadAllText(path))["groundAreas"].Count());
    }

    /// <summary>
    /// Two models: a full SS-511 entry, and dec-oak with only a code and a position. Two areas:
    /// Sandpit, a bordered triangle with one bezier anchor per vertex, and Lawn, a square with
    /// none. The tree has Sandpit at the root and a hidden Grass layer holding Lawn, with a 3D
    /// camera.
    /// </summary>
    const string Project = @"{
  ""models"": [ { ""productCode"": ""SS-511"", ""fbxUrl"": ""https://catalog.example/storage/product/ss-511/ss-511.fbx"",
      ""dwgUrl"": ""https://catalog.example/storage/product/ss-511/ss-511-safety-area.dwg"",
      ""posX"": 2.0, ""posY"": 0.0, ""posZ"": -1.0, ""rotX"": 0.0, ""rotY"": 90.0, ""rotZ"": 0.0, ""safezoneFlipped"": false,
      ""scaleX"": 1.0, ""scaleY"": 1.0, ""scaleZ"": 1.0 },
    { ""productCode"": ""dec-oak"", ""posX"": -3.0, ""posY"": 0.0, ""posZ"": 4.0 } ],
  ""groundAreas"": [
    { ""guid"": ""a1"", ""name"": ""Sandpit"", ""isOpen"": false, ""materialType"": 1, ""hasBorder"": true,
      ""vertices"": [ { ""x"": 0.0, ""y"": 0.0 }, { ""x"": 4.0, ""y"": 0.0 }, { ""x"": 4.0, ""y"": 3.0 } ],
      ""bezierAnchors"": [ { ""inHandle"": { ""x"": -1.0, ""y"": 0.0 }, ""outHandle"": { ""x"": 1.0, ""y"": 0.0 } },
                           { ""inHandle"": { ""x"": 4.0, ""y"": -1.0 }, ""outHandle"": { ""x"": 4.0, ""y"": 1.0 } },
                           { ""inHandle"": { ""x"": 5.0, ""y"": 3.0 }, ""outHandle"": { ""x"": 3.0, ""y"": 3.0 } } ],
      ""customMaterialId"": null, ""dwgShapeId"": null, ""supportsEdgeHandles"": true },
    { ""guid"": ""a2"", ""name"": ""Lawn"", ""isOpen"": false, ""materialType"": 0, ""hasBorder"": false,
      ""vertices"": [ { ""x"": -6.0, ""y"": -6.0 }, { ""x"": -2.0, ""y"": -6.0 }, { ""x"": -2.0, ""y"": -2.0 }, { ""x"": -6.0, ""y"": -2.0 } ],
      ""bezierAnchors"": [], ""customMaterialId"": null, ""dwgShapeId"": null, ""supportsEdgeHandles"": true } ],
  ""layers"": [
    { ""childLayers"": [], ""areaGuids"": [], ""guid"": ""a1"", ""name"": ""Sandpit"", ""isVisible"": true, ""isExpanded"": true },
    { ""childLayers"": [], ""areaGuids"": [ ""a2"" ], ""guid"": ""l1"", ""name"": ""Grass"", ""isVisible"": false, ""isExpanded"": true } ],
  ""projectName"": ""Park"", ""date"": ""2025-01-01T00:00:00.0000000+00:00"", ""version"": 2, ""dwgFilePath"": ""DRAWING"",
  ""camera"": { ""is3D"": true, ""posX"": -8.0, ""posY"": 6.0, ""posZ"": -8.0,
    ""rotX"": 0.2391176, ""rotY"": 0.3696438, ""rotZ"": -0.0990458, ""rotW"": 0.8923991, ""zoom"": 0.0 } }";

    [Fact]
    public void OpenRestoresAreasLayersModelsDrawingAndCamera()
    {
        Harness.SignedIn();
        string path = Path.Combine(Data, "park.cemerzone");
        // The drawing path replaces the DRAWING token, with backslashes doubled so that a Windows
        // path stays a valid JSON string.
        File.WriteAllText(path, Project.Replace("DRAWING", Drawing.Replace("\\", "\\\\")));

        // A fresh data folder: the model is not cached, so it is downloaded again from its fbxUrl.
        Harness.Run($"file {path}", "click Open", "wait 3");
        string ui = Harness.Run("dump");
        string scene = Harness.Run("scene");

        Assert.Contains("#top-project-name \"Park\"", ui);
        // is3D true in the file turns the top-view toggle on.
        Assert.Contains(".sliding-toggle--on", ui);
        // Rows come out in the order of the layers array: Sandpit first, then Grass.
        Assert.Equal("Sandpit|Grass", Pointer.Rows(ui));
        Assert.Contains(".layer-visibility-icon--hidden", ui);
        // Sandpit has hasBorder true, so its object gets a border strip with a mesh.
        Assert.Contains("GroundArea_Sandpit/__BorderStrip__ [MeshFilter, MeshRenderer]", scene);
        // The hidden layer's area is loaded hidden.
        Assert.Contains("GroundArea_Lawn/__Fill__ [MeshFilter, MeshRenderer (off), MeshCollider (off)]", scene);
        Assert.Contains("SS-511 [SceneObject", scene);
        // SS-511 at posX 2 and posZ -1, turned 90 degrees about Y, as saved.
        Assert.Contains("pos=(2.00, 0.00, -1.00) rot=(0.00, 90.00, 0.00)", scene);
        // dec-oak loads as Decorative_oak at its saved position, although its entry has no
        // rotation, scale or URLs.
        Assert.Contains("Decorative_oak [SceneObject, BoxCollider, SafezoneOutline, LineRenderer] pos=(-3.00, 0.00, 4.00)", scene);
        Assert.Contains("[Drawing] sl-203-safety-area.dwg", scene);
        // (30, 45, 0) is the Euler form of the saved quaternion: sin15·cos22.5 ≈ 0.2391 for x and
        // cos15·sin22.5 ≈ 0.3696 for y.
        Assert.Contains("Main Camera [Camera, CADCameraController] pos=(-8.00, 6.00, -8.00) rot=(30.00, 45.00, 0.00)", scene);

        // Saved again, the areas (material, curves, border) and the tree come out as they went in.
        Harness.Run($"file {Path.Combine(Data, "again")}", "click Save", "click Save As...", "wait 1");
        var before = JObject.Parse(File.ReadAllText(path));
        var after = JObject.Parse(File.ReadAllText(Path.Combine(Data, "again.cemerzone")));
        // A deep comparison fails on any field the loader drops or the saver adds, such as bezier
        // handles or materialType. The failure message prints the re-saved JSON.
        Assert.True(JToken.DeepEquals(before["groundAreas"], after["groundAreas"]), after["groundAreas"].ToString());
        Assert.True(JToken.DeepEquals(before["layers"], after["layers"]), after["layers"].ToString());
    }

    [Fact]
    public void OpenFlipsTheSafezoneOfTheCopySavedFlippedOnly()
    {
        Harness.SignedIn();
        // Template with AT and FLIPPED tokens, filled once per copy; the entries lack rotation,
        // scale and the other fields, so the loader must default them.
        const string model = @"{ ""productCode"": ""SS-511"", ""fbxUrl"": ""https://catalog.example/storage/product/ss-511/ss-511.fbx"",
            ""posX"": AT, ""safezoneFlipped"": FLIPPED }";
        string path = Path.Combine(Data, "two.cemerzone");
        // The file holds only a models array: an unflipped copy at x -5 and a flipped one at x 5.
        File.WriteAllText(path, "{ \"models\": [ " + model.Replace("AT", "-5.0").Replace("FLIPPED", "false") + ", "
            + model.Replace("AT", "5.0").Replace("FLIPPED", "true") + " ] }");

        Harness.Run($"file {path}", "click Open", "wait 3", $"file {Path.Combine(Data, "again")}", "click Save", "click Save As...", "wait 1");
        var models = JObject.Parse(File.ReadAllText(Path.Combine(Data, "again.cemerzone")))["models"];

        // Sorting makes the check independent of save order; each JSON value prints as its string,
        // so -5.0 becomes "-5" and false becomes "False".
        Assert.Equal(new[] { "-5:False", "5:True" }, models.Select(m => $"{m["posX"]}:{m["safezoneFlipped"]}").OrderBy(s => s));
    }

    [Fact]
    public void OpeningAFileThatIsNotAProjectShowsItsErrorOnTheLoadingBar()
    {
        Harness.SignedIn();
        string path = Path.Combine(Data, "notes.cemerzone");
        // Plain text, not JSON, under the project extension.
        File.WriteAllText(path, "meeting notes");

        string ui = Harness.Run($"file {path}", "click Open", "frames 2", "dump");

        // Only the prefix is fixed; the parser's own message follows it.
        Assert.Contains("#loading-text \"File format error: ", ui);
    }
}
