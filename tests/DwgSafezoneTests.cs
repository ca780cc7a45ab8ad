using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UIOverhaul.DwgImport;
using UnityEngine;
using Xunit;

// DWG drawings (tests/data/site.dwg: DXF text under a .dwg name, mm, 20 x 12 m) and product safezones.
public class DwgSafezoneTests
{
    static string Here([CallerFilePath] string file = null) => Path.GetDirectoryName(file);
    static readonly string Site = Path.Combine(Here(), "data", "site.dwg");

    // The 2D camera's home view (the Home key): 27 px per metre, world (0, 0) at the screen centre.
    static string At(float x, float z) => $"mouse {960 + x * 27} {540 + z * 27}";

    static string Place(string code) => Harness.Run("key Home", "click tool-catalog", "wait 2", "click " + code, "wait 3");

    // The safezone outline's corners around the product: min x, min z, max x, max z relative to its position.
    static string OutlineBox(GameObject product)
    {
        var line = product.GetComponent<LineRenderer>();
        var points = Enumerable.Range(0, line.positionCount).Select(i => line.GetPosition(i) - product.transform.position).ToList();
        return $"{points.Min(p => p.x):F2} {points.Min(p => p.z):F2} {points.Max(p => p.x):F2} {points.Max(p => p.z):F2}";
    }

    // Drags the selection by (dx, dz) metres with the action bar's move button, the button still held; Alt held: no snapping.
    static string Drag(float dx, float dz, bool snap)
    {
        Harness.Run("mouse action-move");
        Vector3 from = Input.mousePosition;
        return Harness.Run(snap ? "frames 1" : "hold LeftAlt", "down", $"mouse {from.x + dx * 27 / 2} {from.y + dz * 27 / 2}",
            $"mouse {from.x + dx * 27} {from.y + dz * 27}");
    }

    static string Move(float dx, float dz) => Drag(dx, dz, snap: false) + Harness.Run("up", "release LeftAlt");

    static Color Outline(string code) => GameObject.Find(code).GetComponent<LineRenderer>().startColor;
    static readonly Color Clear = new Color(0.3f, 0.78f, 0.35f, 0.8f), Red = new Color(1f, 0.15f, 0.15f, 0.9f);

    static string Import(string path) => Harness.Run("click DWG", "file " + path, "click Import DWG Drawing...", "wait 2");

    // Create Shape tool, click a closed DWG shape, give it a ground material in the DWG Shape panel.
    static string Fill(float x, float z, string material) => Harness.Run(
        "key Home", "click tool-createshape", At(x, z), "down", "up", "dump", $"type \"Fill with\" {material}", "dump", "key Escape", "click tool-select");

    [Fact]
    public void ImportDwgDrawingShowsItFlatScaledByItsUnitsWithItsColours()
    {
        Harness.SignedIn();
        string bad = Path.Combine(Path.GetTempPath(), "standin-tests", "not-a-drawing.dwg");
        File.WriteAllText(bad, "not a drawing\n");
        Assert.Contains("\"DWG import failed\"", Harness.Run("click DWG", "file " + bad, "click Import DWG Drawing...", "frames 2", "dump"));

        Assert.Contains("\"Reading DWG file...\"", Harness.Run("wait 2", "click DWG", "file " + Site, "click Import DWG Drawing...", "dump"));
        string log = Harness.Run("wait 2", "scene", "dump");

        Assert.Contains("Imported 9 shapes, 2 texts, size: 20.0 x 12.0 m (units: 4, factor: 0.001)", log);
        Assert.Contains("[Drawing] site.dwg/Layer_WALLS [MeshFilter, MeshRenderer]", log);
        Assert.Contains("[Drawing] site.dwg/Text_TEXT [RectTransform, MeshRenderer, TextMeshPro] pos=(-5.00, 0.01, -2.00) rot=(90.00, 0.00, 0.00) scale=(0.50, 0.50, 0.50)", log);
        Assert.DoesNotContain("loading-text", log);
        Assert.Equal(new[] { "Sandpit", "Tree" }, Object.FindObjectsByType<TMPro.TextMeshPro>(FindObjectsSortMode.None).Select(t => t.text).OrderBy(t => t));
        var shapes = DwgImportManager.Instance.ActiveDrawing.Data.Shapes;
        Assert.Equal(new Color32(0, 255, 0, 255), shapes.Single(s => s.EntityType == DwgEntityType.LwPolyline && s.LayerName == "PLAY").Color);
        Assert.Equal(new Color32(0, 0, 255, 255), shapes.Single(s => s.EntityType == DwgEntityType.Circle).Color);
        Assert.Equal("(7000.00, 9000.00)", shapes.Single(s => s.EntityType == DwgEntityType.Spline).Points.Last().ToString());   // its last control point
        // The benches are a block inside a block, inserted turned by 90°: both land beside the site's right edge.
        var benches = GameObject.Find("[Drawing] site.dwg/Layer_0").GetComponent<MeshFilter>().sharedMesh.bounds;
        Assert.Equal("(6.75, 0.00, 4.25)", benches.center.ToString());
        Assert.Equal(3.53f, benches.size.z, 2);

        // Drawn in metres: a fence with a 0.8 m gate and an open 3D kerb with a point 0.5 m on keep their points and stay open.
        Assert.Contains("size: 12.0 x 4.0 m (units: 6, factor: 1)", Import(Path.Combine(Here(), "data", "fence-m.dwg")));
        Assert.Equal(new[] { "(0.80, 0.00) (6.00, 0.00) (6.00, 4.00) (0.00, 4.00) (0.00, 0.00) open", "(8.00, 0.00) (8.50, 0.00) (12.00, 0.00) (12.00, 3.00) open" },
            DwgImportManager.Instance.ActiveDrawing.Data.Shapes.Select(s => string.Join(" ", s.Points) + (s.IsClosed ? " closed" : " open")));
    }

    [Fact]
    public void ClearDwgDrawingRemovesItAndThePickedShape()
    {
        Harness.SignedIn();
        Import(Site);
        Assert.Contains("\"DWG Shape · Layer PLAY\"", Harness.Run("key Home", "click tool-createshape", At(-5, -2), "down", "up", "dump"));

        string after = Harness.Run("click DWG", "click Clear DWG Drawing", "frames 1", "scene", "dump");

        Assert.DoesNotContain("[Drawing", after);
        Assert.DoesNotContain("dwg-shape-info-panel", after);
    }

    [Fact]
    public void FillingAPickedDwgShapeMakesALinkedGroundAreaThatAReopenedProjectKeeps()
    {
        Harness.SignedIn();
        Import(Site);

        string ui = Fill(-5, -2, "Sand");
        Assert.Contains("Label #dwg-shape-info-title-label \"DWG Shape · Layer PLAY\"", ui);
        Assert.Contains("Label .area-info-value \"30.3 m²\"", ui);   // 6 x 4 m and a half circle of 2 m radius
        Assert.Contains("GroundArea_DWG · PLAY [GroundArea", Harness.Run("scene"));

        // Saved, cleared and reopened: the drawing comes back and the area is linked to its shape again.
        string project = Path.Combine(Path.GetTempPath(), "standin-tests", System.Guid.NewGuid().ToString("N"));
        Harness.Run("click Save", "file " + project, "click Save As...", "wait 1", "click New Project", "wait 1");
        Assert.DoesNotContain("GroundArea_DWG", Harness.Run("scene"));
        string reopened = Harness.Run("file " + project + ".cemerzone", "click Open", "wait 3", "scene");
        Assert.Contains("[Drawing] site.dwg [DwgDrawingRenderer]", reopened);
        Assert.Contains("GroundArea_DWG · PLAY [GroundArea", reopened);
        Assert.DoesNotContain("GroundArea_DWG", Harness.Run("click DWG", "click Clear DWG Drawing", "frames 1", "scene"));
    }

    [Fact]
    public void APlacedProductsSafezoneDrawingIsDownloadedParsedCachedAndOutlined()
    {
        Harness.SignedIn();
        string cache = Path.Combine(Application.persistentDataPath, "Safezones");

        string log = Place("SW-106");   // its dwg_file
        Assert.Contains("Registered 'SW-106' (76 vertices, custom/aligned)", log);
        Assert.Contains("\"version\": 2", File.ReadAllText(Path.Combine(cache, "SW-106.json")));
        var product = GameObject.Find("SW-106");
        Assert.Equal(77, product.GetComponent<LineRenderer>().positionCount);
        Assert.Equal("-4.10 -3.60 4.10 3.60", OutlineBox(product));   // 1.5 m around the 5.2 x 2.2 m swing

        log = Place("CL-304");   // no dwg_file: the third fallback address has it
        Assert.Contains("Registered 'CL-304' (76 vertices, custom/aligned)", log);
        log = Place("PF-802");   // no drawing anywhere: the model's bounds stand in
        Assert.Contains("DWG download failed for 'PF-802' (HTTP 404)", log);
        Assert.Contains("Registered 'PF-802' (4 vertices, bbox)", log);
        // Turned a quarter, deleted and brought back: registered again, its bounds are turned only once.
        Harness.Run("click PF-802", "click action-rotate", "type rp-slider 90", "click rp-confirm-btn", "key Delete", "key Ctrl+Z", "frames 1");
        Assert.Equal("-0.90 -1.00 0.90 1.00", OutlineBox(GameObject.Find("PF-802")));
        Assert.Equal(new[] { "CL-304.json", "SW-106.json" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void OverlappingSafezonesAndSafezonesOffTheGroundTurnRedRecheckedOnMoveAndRotate()
    {
        Harness.SignedIn();
        Import(Site);
        Fill(8, -5, "Grass");   // the whole 20 x 12 m site becomes ground
        Place("CL-304");
        Assert.Equal(Clear, Outline("CL-304"));

        Assert.Contains("2 objects colliding", Place("SL-205"));   // both at the view's centre
        Assert.Equal(Red, Outline("CL-304"));
        Assert.Equal(Red, Outline("SL-205"));

        Harness.Run("click SL-205");   // the Scene Products list
        Assert.Contains("0 objects colliding", Move(0, 5));   // its 8 x 4 m safezone now reaches past the site's edge
        Assert.Equal(Clear, Outline("CL-304"));
        Assert.Equal(Red, Outline("SL-205"));

        Assert.Contains("2 objects colliding", Harness.Run("click action-rotate", "type rp-slider 90", "click rp-confirm-btn"));
        Assert.Equal(90f, GameObject.Find("SL-205").transform.eulerAngles.y, 2);
        Assert.Equal(Red, Outline("CL-304"));
    }

    [Fact]
    public void TheSafezonesButtonHidesAndShowsAllOutlinesAndTheNextStartRemembersIt()
    {
        string data = Path.Combine(Path.GetTempPath(), "standin-tests", System.Guid.NewGuid().ToString("N"));
        Harness.SignedIn(data);
        Place("PF-802");
        Assert.Contains("PF-802 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer (off)]", Harness.Run("click tool-safezone", "scene"));
        PlayerPrefs.Save();   // as the player does when the program quits

        Harness.SignedIn(data);
        Place("PF-802");
        Assert.Contains("PF-802 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer (off)]", Harness.Run("scene"));
        Assert.Contains("PF-802 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer]", Harness.Run("click tool-safezone", "scene"));
    }

    [Fact]
    public void FlipSafezoneTurnsItAboutTheProductAndLaterPlacementsOfThatProductComeFlipped()
    {
        Harness.SignedIn();
        Place("SL-204");
        var slide = GameObject.Find("SL-204");
        var outline = slide.GetComponent<LineRenderer>();
        Vector3 before = outline.GetPosition(0);

        Assert.Contains("Flipped safezone for 'SL-204' (flipped=True)", Harness.Run("click SL-204", "click action-flip-safezone"));
        // A half turn about the centre of the product's box.
        Vector3 centre = slide.transform.TransformPoint(slide.GetComponent<BoxCollider>().center);
        Assert.Equal(2 * centre.x - before.x, outline.GetPosition(0).x, 3);
        Assert.Equal(2 * centre.z - before.z, outline.GetPosition(0).z, 3);

        Assert.Contains("Flipped safezone for 'SL-204' (flipped=True)", Place("SL-204"));
    }

    [Fact]
    public void MovingAProductSnapsItToSafezonesAndToTheDrawing()
    {
        Harness.SignedIn();
        Import(Site);
        Place("PF-802");   // a 2 x 1.8 m platform; its bounds are its safezone
        Place("PF-802");
        Harness.Run("click PF-802");   // the Scene Products list
        var moved = UIOverhaul.Selection.SelectionManager.Instance.Selected.Single();

        // 0.2 m short of the other's safezone: it snaps against it, and touching is no collision.
        string log = Drag(1.8f, 0.5f, snap: true);
        Assert.Equal(new Color(1f, 0.62f, 0.2f, 1f), GameObject.Find("[SnapGuideOverlay]").GetComponentInChildren<LineRenderer>().startColor);
        log += Harness.Run("up");
        Assert.Contains("0 objects colliding", log);
        Assert.Equal("(2.00, 0.50)", $"({moved.transform.position.x:F2}, {moved.transform.position.z:F2})");

        // 0.2 m short of the site's right edge (x = 10 m): it snaps onto the drawing's line.
        Drag(6.8f, 0, snap: true);
        Assert.Equal(new Color(0.78f, 0.78f, 0.82f, 1f), GameObject.Find("[SnapGuideOverlay]").GetComponentInChildren<LineRenderer>().startColor);
        Harness.Run("up");
        Assert.Equal(9f, moved.transform.position.x, 3);
    }
}
