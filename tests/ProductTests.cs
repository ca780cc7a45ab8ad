using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.StandIn;
using Xunit;

// Product catalogue, placing and editing products, decoratives (signed in, against the stand-in server).
public class ProductTests
{
    static string NewData() => Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));

    // Opens the catalogue and clicks a card: the model downloads and loads meanwhile.
    static string Place(string card) => Harness.Run("click tool-catalog", "wait 2", "click " + card, "wait 2");

    // The `scene` line of the object at this path.
    static string Line(string scene, string path) => scene.Split('\n').FirstOrDefault(l => l.StartsWith(path + " [")) ?? "";

    static float PosX(string scene, string path) =>
        float.Parse(Regex.Match(Line(scene, path), @"pos=\((-?[\d.]+),").Groups[1].Value, CultureInfo.InvariantCulture);

    // The default top view, dragged 108 px (4 m) to the right with the right button: the view's centre is at x = -4.
    static readonly string[] PanView = { "key Home", "mouse 900 500", "down 1", "mouse 1008 500", "up 1" };

    // The user ends the program (OnApplicationQuit, PlayerPrefs saved).
    static void Quit() => Player.Run(new StringReader("quit"));

    [Fact]
    public void CatalogueShowsPagesOfCardsFiltersAndSorts()
    {
        Harness.SignedIn();
        string ui = Harness.Run("click tool-catalog", "wait 2", "dump");
        Assert.Contains("\"24 of 36 products\"", ui);
        Assert.Contains("VisualElement [image 64x64]", ui);
        Assert.Contains("Label \"NO MODEL\"", ui);

        // A card without a model stays in the catalogue and downloads nothing.
        ui = Harness.Run("click Musical Panel", "wait 1", "dump");
        Assert.Contains("\"24 of 36 products\"", ui);
        Assert.DoesNotContain("Downloading", ui);

        ui = Harness.Run("click Load more", "wait 1", "dump");
        Assert.Contains("\"36 products\"", ui);
        Assert.DoesNotContain("Load more", ui);

        ui = Harness.Run("type \"All Products\" tower", "key Return", "wait 1", "dump");
        Assert.Contains("\"3 products\"", ui);

        ui = Harness.Run("click Clear filters", "wait 1", "click Frame Swings", "type Sort \"Capacity ↑\"", "wait 1", "dump");
        Assert.Contains("\"2 filters\"", ui);
        string codes = string.Join(" ", Regex.Matches(ui, "Label \"(SW-\\d+)\"").Select(m => m.Groups[1].Value));
        Assert.Equal("SW-103 SW-101 SW-102 SW-106", codes);

        ui = Harness.Run("click 3-6 years", "type .unity-min-max-slider[1] \"2 10\"", "wait 1", "dump");
        Assert.Contains("\"4 filters\"", ui);
        Assert.Contains("\"1 products\"", ui);
        Assert.Contains("Label \"SW-101\"", ui);

        // Free fall height is in metres: 1.5 – 3 m leaves out the 1.0 – 1.4 m products.
        ui = Harness.Run("click Clear filters", "wait 1", "type .unity-min-max-slider[3] \"1.5 3\"", "wait 1", "dump");
        Assert.Contains("Label \"1.5 m – 3.0 m\"", ui);
        Assert.Contains("\"12 products\"", ui);

        ui = Harness.Run("click Clear filters", "wait 1", "dump");
        Assert.Contains("\"No filters\"", ui);
        Assert.Contains("\"24 of 36 products\"", ui);
    }

    [Fact]
    public void PlacingAProductLoadsItsModelOntoTheGroundAtTheViewCentre()
    {
        string data = NewData();
        Harness.SignedIn(data);
        // The view is panned 4 m; the bar shows the download, then the load (the download may be done a frame after the click).
        Harness.Run(PanView);
        string ui = Harness.Run("click tool-catalog", "wait 2", "click Adventure Castle", "dump");
        Assert.Matches("Label #loading-text \"(Downloading|Loading) PT-404...\"", ui);

        string log = Harness.Run("wait 2");
        Assert.Contains("[SafezoneManager] Registered 'PT-404' (76 vertices, custom/aligned)", log);
        string scene = Harness.Run("dump", "scene");
        Assert.DoesNotContain("#loading-overlay", scene);
        Assert.Contains("PT-404 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer] pos=(-4.00, 0.00, 0.00)", scene);
        Assert.Contains("PT-404/Mesh_Wood [MeshFilter, MeshRenderer]", scene);
        Assert.True(File.Exists(Path.Combine(data, "Models", "PT-404.fbx")));
        Assert.True(File.Exists(Path.Combine(data, "Safezones", "PT-404.json")));

        // The next start finds the model in the cache and only loads it.
        Harness.SignedIn(data);
        ui = Harness.Run("click tool-catalog", "wait 2", "click Adventure Castle", "dump");
        Assert.Contains("\"Loading PT-404...\"", ui);
    }

    [Fact]
    public void AModelThatFailsToLoadShowsItsErrorAndPlacesNothing()
    {
        Harness.SignedIn();
        string log = Harness.Run("click tool-catalog", "wait 2", "type \"All Products\" monkey", "key Return", "wait 1",
            "click Monkey Bars", "wait 2");
        Assert.Contains("[Error] [ModelLoader] TriLib load error: Can't read model", log);
        string scene = Harness.Run("dump", "scene");
        Assert.DoesNotContain("#loading-overlay", scene);
        Assert.Equal("", Line(scene, "CL-305"));
    }

    [Fact]
    public void DeleteCacheRemovesCachedFilesAndReloadsTheList()
    {
        string data = NewData();
        Harness.SignedIn(data);
        Place("Adventure Castle");
        string ui = Harness.Run("click tool-catalog", "wait 2", "dump");
        Assert.Contains("Label \"CACHED\"", ui);
        string[] dirs = { "Models", "Safezones", "DecorativeThumbs" };
        Assert.All(dirs, d => Assert.NotEmpty(Directory.GetFiles(Path.Combine(data, d))));

        ui = Harness.Run("click Delete cache", "wait 2", "dump");
        Assert.DoesNotContain("CACHED", ui);
        Assert.Contains("\"24 of 36 products\"", ui);
        Assert.All(dirs, d => Assert.Empty(Directory.GetFiles(Path.Combine(data, d))));
    }

    [Fact]
    public void ProductInfoShowsTheProductInTheCurrentUnitsAndDeletesUndoably()
    {
        Harness.SignedIn();
        Place("Adventure Castle");
        string ui = Harness.Run("click Adventure Castle", "click action-info", "wait 1", "dump");
        Assert.Contains("Label #pip-product-name \"Adventure Castle\"", ui);
        Assert.Contains("\"Product Code: PT-404\"", ui);
        Assert.Contains("VisualElement #pip-image [image 64x64]", ui);
        foreach (string v in new[] { "6-12 years", "40", "2.0 m", "10.5 x 6.5 m", "4.5 m", "141.0 m²" })
            Assert.Contains($"-value \"{v}\"", ui);

        ui = Harness.Run("click tool-unit", "dump");
        Assert.Contains("\"6.6 ft\"", ui);
        Assert.Contains("\"34.4 x 21.3 ft\"", ui);

        string scene = Harness.Run("click Delete Product", "wait 1", "scene");
        Assert.Equal("", Line(scene, "PT-404"));
        scene = Harness.Run("key Ctrl+Z", "scene");
        Assert.Contains("PT-404 [SceneObject", scene);
    }

    [Fact]
    public void SceneProductsListNumbersSearchesSelectsAndLocks()
    {
        Harness.SignedIn();
        Place("Adventure Castle");
        Place("Adventure Castle");
        Place("Spring Horse");
        string ui = Harness.Run("dump");
        Assert.Contains("Label .product-list-count \"3\"", ui);
        Assert.Contains("\"Adventure Castle  #1\"", ui);
        Assert.Contains("\"Adventure Castle  #2\"", ui);
        Assert.Contains("Image [image 64x64]", ui);

        ui = Harness.Run("type product-list-search horse", "dump");
        Assert.Contains("Label .product-list-count \"1\"", ui);
        Assert.DoesNotContain("Adventure Castle  #", ui);

        ui = Harness.Run("type product-list-search \"\"", "click Spring Horse", "dump");
        Assert.Contains(".product-list-row--selected", ui);
        Assert.Contains("Button #action-info", ui);
        // Keys typed into the search edit it and run no tool shortcut: the Select tool stays and the product is kept.
        ui = Harness.Run("type product-list-search s", "key W", "key Backspace", "dump");
        Assert.Contains("TextField #product-list-search = \"s\"", ui);
        Assert.Contains("#tool-select .tool-btn .tool-btn--active", ui);
        Assert.Contains("SR-501 [", Harness.Run("type product-list-search \"\"", "scene"));

        // Locking the selected product deselects it, and its row no longer selects it.
        ui = Harness.Run("click product-list-row-lock[3]", "click Spring Horse", "dump");
        Assert.Contains(".product-list-row-lock--locked", ui);
        Assert.DoesNotContain("--selected", ui);
        Assert.DoesNotContain("Button #action-info", ui);
    }

    [Fact]
    public void ActionBarMovesRotatesFlipsDuplicatesSwitchesAndDeletes()
    {
        Harness.SignedIn();
        Harness.Run("key Home");
        Place("Adventure Castle");
        Harness.Run("mouse 960 540", "down", "up");

        // Move: press on Move and drag; the product follows the pointer (108 px = 4 m here), one undo step.
        string a = Harness.Run("mouse action-move", "down", "mouse 900 500", "scene");
        string b = Harness.Run("mouse 1008 500", "scene", "up");
        Assert.Equal(4f, PosX(b, "PT-404") - PosX(a, "PT-404"), 2);
        Assert.Contains("PT-404 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer] pos=(0.00, 0.00, 0.00)",
            Harness.Run("key Ctrl+Z", "scene"));

        // Rotate: the slider, > and < preview, OK records one undo step; ✕ puts the preview back.
        Harness.Run("click action-rotate", "type rp-slider 90", "click >", "click >", "click <", "click OK");
        Assert.Contains("rot=(0.00, 91.00, 0.00)", Line(Harness.Run("scene"), "PT-404"));
        Assert.Contains("rot=(0.00, 0.00, 0.00)", Line(Harness.Run("key Ctrl+Z", "scene"), "PT-404"));
        Harness.Run("key Ctrl+Y");
        Harness.Run("click action-rotate", "type rp-slider 45", "click rp-close-btn");
        Assert.Contains("rot=(0.00, 91.00, 0.00)", Line(Harness.Run("scene"), "PT-404"));

        // Flip is remembered for the product: the duplicate (clear of it, turned alike) is flipped once, on registering.
        string log = Harness.Run("click action-flip-safezone");
        Assert.Contains("Flipped safezone for 'PT-404' (flipped=True)", log);
        log = Harness.Run("click action-duplicate", "wait 1");
        Assert.Contains("Flipped safezone for 'PT-404' (flipped=True)", log);
        Assert.DoesNotContain("flipped=False", log);
        string scene = Harness.Run("scene");
        Assert.Equal(2, Regex.Matches(scene, "\nPT-404 \\[").Count);
        Assert.Contains("LineRenderer] pos=(10.84, 0.00, 0.00) rot=(0.00, 91.00, 0.00)", scene);

        // Switch: the catalogue opens with its banner; the chosen product takes the selected one's place and turn.
        string ui = Harness.Run("click action-switch", "wait 2", "dump");
        Assert.Contains("\"Select a replacement product — Esc to cancel.\"", ui);
        // Escape cancels: the banner and the catalogue close.
        Assert.DoesNotContain("[ProductCatalogOverlay]", Harness.Run("key Escape", "dump"));
        scene = Harness.Run("click action-switch", "wait 2", "click Spring Horse", "wait 2", "scene");
        Assert.Single(Regex.Matches(scene, "\nPT-404 \\["));
        Assert.Contains("pos=(0.00, 0.00, 0.00) rot=(0.00, 91.00, 0.00)", Line(scene, "SR-501"));

        // Delete (the key) removes the selected replacement.
        scene = Harness.Run("key Delete", "scene");
        Assert.Equal("", Line(scene, "SR-501"));
        Assert.Single(Regex.Matches(scene, "\nPT-404 \\["));

        // Flipping the duplicate back forgets the flip.
        log = Harness.Run("click Adventure Castle", "click action-flip-safezone");
        Assert.Contains("Flipped safezone for 'PT-404' (flipped=False)", log);
    }

    [Fact]
    public void ProductsHideAndShowAndTheChoicePersists()
    {
        string data = NewData();
        Harness.SignedIn(data);
        Place("Spring Horse");
        string scene = Harness.Run("click tool-products", "scene");
        Assert.Contains("SR-501 [SceneObject, BoxCollider (off)", scene);
        Assert.Contains("MeshRenderer (off)", Line(scene, "SR-501/Mesh_Red"));
        Quit();
        Assert.Contains("\"Products.Visible\": 0", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));

        Harness.SignedIn(data);
        scene = Place("Spring Horse") + Harness.Run("scene");
        Assert.Contains("SR-501 [SceneObject, BoxCollider (off)", scene);
        scene = Harness.Run("click tool-products", "scene");
        Assert.Contains("SR-501 [SceneObject, BoxCollider, SafezoneOutline", scene);
    }

    [Fact]
    public void EnvironmentPlacesADecorativeAtTheViewCentre()
    {
        string data = NewData();
        Harness.SignedIn(data);
        Harness.Run(PanView);
        string ui = Harness.Run("click tool-environment", "wait 1", "dump");
        Assert.Equal(8, Regex.Matches(ui, "VisualElement .env-card-thumb \\[image 192x192\\]").Count);
        Assert.Equal(8, Directory.GetFiles(Path.Combine(data, "DecorativeThumbs"), "*.png").Length);

        ui = Harness.Run("type Category Lighting", "dump");
        Assert.Contains("Label .env-card-label \"Park Lamp\"", ui);
        Assert.DoesNotContain("Oak Tree", ui);

        string log = Harness.Run("click Park Lamp");
        Assert.Contains("Falling back to placeholder", log);
        string scene = Harness.Run("scene", "dump");
        Assert.Contains("Decorative_park-lamp [SceneObject, BoxCollider, SafezoneOutline, LineRenderer] pos=(-4.00, 0.00, 0.00)", scene);
        Assert.Contains("Decorative_park-lamp/Bulb [MeshFilter, MeshRenderer", scene);
        Assert.Contains("Decorative_park-lamp/LampLight [Light] pos=(-4.00, 2.85, 0.00)", scene);
        Assert.Contains("Label .product-list-row-code \"Lighting\"", scene);
    }
}
