// The older scene-based app's product jobs, driven in its scene (OldAppScene) as a user would.
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class OldAppProductTests
{
    // The catalogue tiles shown, by code ("?" after one without its thumbnail or not to be picked).
    static string Tiles() => string.Join(" ", Object.FindObjectsByType<CatalogModel>(FindObjectsSortMode.InstanceID)
        .Where(t => t.isActiveAndEnabled).Select(t => t.modelName + (t.modelImage.texture != null && t.canSelected ? "" : "?")));

    // A press on a tile (the tiles show only their thumbnails).
    static void PressTile(string code)
    {
        var tile = Object.FindObjectsByType<CatalogModel>(FindObjectsSortMode.None).First(t => t.isActiveAndEnabled && t.modelName == code);
        ExecuteEvents.Execute(tile.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        Harness.Run("frames 1");
    }

    // Opens the catalogue, picks the product and downloads it; the download places it.
    static void Place(string code)
    {
        Harness.Run("click productCatalogButton", "wait 1");
        PressTile(code);
        Harness.Run("click downloadProductButton", "wait 1");
    }

    // The pointer onto a point of the ground (products stand at y 0.2).
    static string At(float x, float z)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0.2f, z));
        return string.Format(CultureInfo.InvariantCulture, "mouse {0:0.#} {1:0.#}", p.x, p.y);
    }

    // A left-button drag over the ground.
    static string[] Drag(Vector3 from, Vector3 to) => new[] { At(from.x, from.z), "down", At((from.x + to.x) / 2, (from.z + to.z) / 2), At(to.x, to.z), "up", "wait 0.5" };

    static void AssertAt(GameObject product, float x, float z)
        => Assert.True(Vector3.Distance(product.transform.position, new Vector3(x, 0.2f, z)) < 1e-3f, product.name + " at " + product.transform.position);

    static GameObject Product(string code) => OldAppScene.Get<ProductManager>().loadedModels.Last(m => m.name == code);

    static string Selected() => string.Join(",", OldAppScene.Get<ObjectSelectionCommander>().selectedObjects.Select(o => o.name));

    static string Cost() => OldAppScene.Get<NewUIController>().totalEquipmentCostText.text;

    static int Price(string code) => Product(code).GetComponent<ParkEquipment>().modelData.price;

    // A right-button drag to the right over a few tenths of a second (the old camera reads the mouse ten times a second).
    static string[] RightDrag(int x, int y) => new[] { "down 1" }.Concat(Enumerable.Range(1, 15).Select(i => $"mouse {x + 5 * i} {y}")).Append("up 1").ToArray();

    [Fact]
    public void OldCatalogueShowsPagesFiltersSearchAndPopularModels()
    {
        OldAppScene.SignedIn();

        // Only products with a safezone are listed, ten a page, thumbnails loaded.
        Assert.Equal("SW-101 SW-102 SW-103 SW-104 SW-105 SW-106 SL-201 SL-202 SL-203 SL-204", Tiles());
        Assert.Contains("TMP_Dropdown #modelTypesDropdown = \"Any\" [0/28]", Harness.Run("dump"));
        Harness.Run("click page3", "wait 1");
        Assert.Equal("SR-501 SR-502 SR-503 SS-511 SS-512 RT-601 RT-602 RT-603 SP-701 PF-802", Tiles());
        Harness.Run("type searchInput cl-30", "key Return", "wait 1");
        Assert.Equal("CL-301 CL-302 CL-303 CL-304", Tiles());
        Harness.Run("type searchInput", "key Return", "wait 1", "type modelTypesDropdown Nest Swings", "wait 1");
        Assert.Equal("SW-104 SW-106", Tiles());

        // The wheel over the tiles reloads their thumbnails once it has stopped, not while it turns.
        Assert.DoesNotContain("MouseWheel movement stopped!", Harness.Run(Enumerable.Repeat("scroll -5", 40).Prepend("mouse 150 540").ToArray()));
        Assert.Contains("MouseWheel movement stopped!", Harness.Run("wait 1"));

        // The popular models, most popular first; scrolling the sidebar loads the thumbnails of the cards in view.
        Harness.Run("click popularModelsButton", "wait 1", "mouse 1770 540", "scroll -1", "wait 1");
        var cards = Object.FindObjectsByType<ModelCard>(FindObjectsSortMode.InstanceID);
        Assert.Equal("PT-404:12800 PT-401:6900 SW-101:1890", string.Join(" ", cards.Take(3).Select(c => c.Data.code + ":" + c.Data.price)));
        Assert.All(cards, c => Assert.NotNull(c.RawImage.texture));
    }

    [Fact]
    public void CatalogueProductIsPlacedCountedAndReplacedWithUndo()
    {
        OldAppScene.SignedIn();
        Place("SW-101");

        GameObject swing = Product("SW-101");
        AssertAt(swing, 0f, 0f);
        Assert.True(swing.GetComponent<ParkEquipment>().gotAllData);
        Assert.NotNull(swing.transform.Find("Layer:0/LoadedMesh").GetComponent<MeshCollider>());
        string ui = Harness.Run("dump");
        Assert.Contains("Button #selectButton \"SW-101\"", ui);
        Assert.Contains("TextMeshProUGUI #AmountText \"1 Unit\"", ui);
        Assert.Equal(Price("SW-101") + "$", Cost());

        // Replace the selected swing by a slide: same place, the count follows, one undo step brings the swing back.
        Harness.Run("key Tab", "wait 0.5", At(0, 0), "down", "up", "wait 0.5");
        Assert.Equal("SW-101", Selected());
        Harness.Run("click productCatalogButton", "wait 1");
        PressTile("SL-201");
        Harness.Run("click replaceProductButton", "wait 1");
        Assert.False(swing.activeSelf);
        AssertAt(Product("SL-201"), 0f, 0f);
        Assert.Equal(Price("SL-201") + "$", Cost());
        Harness.Run("key Ctrl+Z", "wait 0.5");
        Assert.True(swing.activeSelf);
        Assert.False(Product("SL-201").activeSelf);
        Assert.Equal("SW-101", Selected());
        Assert.Equal(Price("SW-101") + "$", Cost());

        // A tile picked while another product downloads does not get that product's model: adding it places no SW-102.
        Harness.Run("click productCatalogButton", "wait 1");
        PressTile("SW-102");
        Harness.Run("click downloadProductButton");
        PressTile("SW-103");
        Harness.Run("wait 1");
        int placed = OldAppScene.Get<ProductManager>().loadedModels.Count(m => m.name == "SW-102");
        Harness.Run("click productCatalogButton", "wait 1");
        PressTile("SW-103");
        Harness.Run("click addProductButton", "wait 1");
        Assert.Equal(placed, OldAppScene.Get<ProductManager>().loadedModels.Count(m => m.name == "SW-102"));
    }

    [Fact]
    public void ProductsAreSelectedMovedRotatedAndDeletedWithUndo()
    {
        OldAppScene.SignedIn();
        Place("SW-101");
        Place("SL-201");
        GameObject swing = Product("SW-101"), slide = Product("SL-201");

        // Click selects; the gizmo's X arrow moves it (snapped to whole metres), its ring turns it (by 45°).
        Harness.Run("key Tab", "wait 0.5", "type snapDropdown 2", At(0, 0), "down", "up", "wait 0.5");
        Assert.Equal("SW-101", Selected());
        Harness.Run(Drag(new Vector3(0.8f, 0, 0), new Vector3(8.1f, 0, 0)));
        AssertAt(swing, 7f, 0f);
        Harness.Run(Drag(new Vector3(7.707f, 0, 0.707f), new Vector3(6.293f, 0, 0.707f)));
        Assert.Equal(270f, swing.transform.eulerAngles.y, 1);
        Harness.Run("key Ctrl+Z", "key Ctrl+Z", "wait 0.5");
        AssertAt(swing, 0f, 0f);
        Assert.Equal(0f, swing.transform.eulerAngles.y, 1);
        Harness.Run("key Ctrl+Y", "wait 0.5");
        AssertAt(swing, 7f, 0f);

        // A click on the ground deselects; a box drawn with Shift held selects both; Delete hides them; undo restores.
        Harness.Run(At(-3, 8), "down", "up", "wait 0.5");
        Assert.Equal("", Selected());
        Harness.Run("hold LeftShift", At(-5, 6), "down", At(3, 0), At(12, -6), "up", "release LeftShift", "wait 0.5");
        Assert.Equal("SW-101,SL-201", Selected());
        Harness.Run("key Delete", "wait 0.5");
        Assert.False(swing.activeSelf || slide.activeSelf);
        Assert.Equal("0$", Cost());
        Harness.Run("key Ctrl+Z", "wait 0.5");
        Assert.True(swing.activeSelf && slide.activeSelf);
        Assert.Equal(Price("SW-101") + Price("SL-201") + "$", Cost());
    }

    [Fact]
    public void OverlappingSafezonesTurnRedAndCanBeHidden()
    {
        OldAppScene.SignedIn();
        Harness.Run("click safeZonesButton"); // with nothing placed yet: no change
        Place("SW-101");
        Place("SL-201");
        var controller = OldAppScene.Get<SafeZoneController>();
        Color Zone(string code) => Product(code).GetComponentInChildren<SafeZone>().GetComponent<Renderer>().materials[0].color;

        // Both placed at the view's centre: their safezones overlap.
        Assert.Equal(controller.collideColor, Zone("SW-101"));
        Assert.Equal(controller.collideColor, Zone("SL-201"));
        Harness.Run("key Tab", "wait 0.5", At(0, 0), "down", "up", "wait 0.5");
        Harness.Run(Drag(new Vector3(0.8f, 0, 0), new Vector3(8f, 0, 0)));
        Assert.Equal(controller.notCollideColor, Zone("SW-101"));
        Assert.Equal(controller.notCollideColor, Zone("SL-201"));

        // The safezone button hides the safezones' layer from the camera, and shows it again.
        int safezones = 1 << LayerMask.NameToLayer("ConfiguratorObject");
        Harness.Run("click safeZonesButton");
        Assert.Equal(0, Camera.main.cullingMask & safezones);
        Harness.Run("click safeZonesButton");
        Assert.Equal(safezones, Camera.main.cullingMask & safezones);
    }

    [Fact]
    public void EditModePhotoModeAndTheOld2D3DCamera()
    {
        OldAppScene.SignedIn();
        var views = OldAppScene.Get<CameraViewController>();

        // Tab enters edit mode (its inputs shown, photo mode locked) and leaves it.
        Harness.Run("key Tab", "wait 0.5");
        Assert.True(OldAppScene.Get<LandaDex.EditModeToggler>().transform.GetChild(0).gameObject.activeSelf);
        Assert.Contains("Button #photoModeButton (disabled)", Harness.Run("dump"));
        Harness.Run("key Tab", "wait 0.5");

        // Photo mode: the screenshot panel; P takes a picture (a thumbnail and its JPEG), its delete button removes it.
        Harness.Run("click photoModeButton", "wait 0.5", "key P", "wait 0.5", "key P", "wait 0.5");
        Assert.Equal(2, OldAppScene.Get<ScreenShotting>().screenshotDatas.Count);
        Harness.Run("click deletePictureButton", "wait 0.5");
        string ui = Harness.Run("dump");
        Assert.Single(OldAppScene.Get<ScreenShotting>().screenshotDatas);
        Assert.Contains("RawImage #ScreenshotImage(Clone)", ui);
        Harness.Run("click photoModeButton", "wait 0.5");
        Assert.DoesNotContain("#takeScreenshotButton", Harness.Run("dump"));

        // 2D: the wheel zooms (the camera's own zoom by 1; the view controller, which reads the wheel ten times a
        // second, by 0.5 more when it reads it then), a right-button drag pans and the panning ends with it.
        Harness.Run("mouse 900 500", "scroll 0.1", "frames 10");
        Assert.InRange(Camera.main.orthographicSize, 18.5f, 19f);
        Vector3 before = Camera.main.transform.position;
        Harness.Run(RightDrag(900, 500));
        Assert.True(Camera.main.transform.position.z > before.z);
        Harness.Run("wait 0.2");
        Assert.False(views.isPanning);
        Place("SW-101"); // for the 3D view's double click

        // 3D: the main camera turns perspective at the 3D camera; a right-button drag orbits; back to 2D.
        Harness.Run("click threeDButton", "frames 2");
        Assert.False(Camera.main.orthographic);
        Assert.Contains("Button #threeDButton \"2D\"", Harness.Run("dump"));
        Vector3 eye = Camera.main.transform.position;
        Harness.Run(RightDrag(900, 500));
        Assert.NotEqual(eye, Camera.main.transform.position);
        Assert.Equal((eye - views.centerOfTheScene.position).magnitude, (Camera.main.transform.position - views.centerOfTheScene.position).magnitude, 2);

        // A double click on a product's safety area (before the product) centres the 3D view on it; the zoom-in button
        // then moves the camera closer. From as close as the buttons go, the reset-zoom button fits the products in
        // view, and zoom-in works again from there.
        float Eye() => (views.threeDCam.transform.position - views.centerOfTheScene.position).magnitude;
        Vector3 swing = Product("SW-101").transform.position;
        Vector3 onArea = swing + Vector3.ProjectOnPlane(Camera.main.transform.position - swing, Vector3.up).normalized * 2.5f;
        Harness.Run(At(onArea.x, onArea.z), "down", "up", "down", "up", "frames 2");
        Assert.Equal(swing.z, views.centerOfTheScene.position.z, 1);
        float near = Eye();
        Harness.Run("click zoomInButton", "frames 2");
        Assert.True(Eye() < near - 0.25f);
        Harness.Run(Enumerable.Repeat("click zoomInButton", 20).Append("click resetZoomButton").Append("frames 2").ToArray());
        near = Eye();
        Harness.Run("click zoomInButton", "frames 2");
        Assert.True(Eye() < near - 0.25f);
        Harness.Run("click threeDButton", "frames 2");
        Assert.True(Camera.main.orthographic);

        // A desktop: the touch controls stay off.
        Assert.False(OldAppScene.Get<PlatformDetector>().isCurrentPlatformMobile);
        Assert.False(OldAppScene.Get<MobileControls>().isEventsRegistered);
    }
}
