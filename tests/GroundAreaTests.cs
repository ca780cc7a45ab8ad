/*
 * Drives the app through the Harness input script and checks its ground-area tools by the UI dump,
 * the scene listing and the saved project JSON. At turns ground metres into a mouse line using the
 * header's 27 px per metre mapping; Click and Drag build short step arrays, which Do flattens with
 * plain strings into one Run call. Polygon clicks its corners and ends with Return, so the Create
 * Shape tool in Polygon mode must already be active. SaveProject writes the project through the
 * file dialog and parses it, and the tests use it wherever an exact vertex or handle position
 * matters more than the rounded labels. Each test starts from its own SignedIn, so area numbering
 * starts again at Area 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Ground areas, materials, measuring, snapping. The start's camera looks straight down on the
// origin (orthographic size 20 on 1080 px): ground point (x, z) is at screen (960 + 27x, 540 + 27z).
// Ground clicks stay below the middle of the screen: without a layout engine the Layers rows lie across
// the top of it.
public class GroundAreaTests
{
    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator in any culture: At(1.5f, -4) gives
    /// "mouse 1000.5 432", since 960 + 27 × 1.5 = 1000.5 and 540 + 27 × -4 = 432.
    /// </summary>
    static string At(float x, float z) => FormattableString.Invariant($"mouse {960 + 27 * x} {540 + 27 * z}");

    /// <summary>
    /// The pointer is moved first, so the press and release both land on the ground point.
    /// </summary>
    static string[] Click(float x, float z) => new[] { At(x, z), "down", "up" };

    /// <summary>
    /// One intermediate move at the midpoint comes between press and release, so Drag(5, -5, 6, -6)
    /// passes (5.5, -5.5); the closing wait leaves 0.3 s before the next step reads the result.
    /// </summary>
    static string[] Drag(float x0, float z0, float x1, float z1) =>
        new[] { At(x0, z0), "down", At((x0 + x1) / 2, (z0 + z1) / 2), At(x1, z1), "up", "wait 0.3" };

    // Runs input-script lines, given as strings or string arrays.
    static string Do(params object[] steps) =>
        Harness.Run(steps.SelectMany(s => s as string[] ?? new[] { (string)s }).ToArray());

    /// <summary>
    /// Each corner is a left click and Return finishes the shape, so four points give a four-sided
    /// area; the wait comes before any dump or save.
    /// </summary>
    static string Polygon(params (float x, float z)[] points) =>
        Do(points.SelectMany(p => Click(p.x, p.z)).Append("key Return").Append("wait 0.3").ToArray());

    // Save As through the file dialog; the saved project's JSON.
    static JObject SaveProject()
    {
        // A fresh GUID name keeps each save separate, so the JSON read back is always this test's
        // own.
        string path = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N") + ".json");
        // The file step comes before Save As, which supplies the dialog's answer ahead of the
        // click that opens it.
        Do("file " + path, "click Save", "click Save As...", "wait 0.3");
        return JObject.Parse(File.ReadAllText(path));
    }

    [Fact]
    public void ToolButtonsAndKeysSwitchTheActiveTool()
    {
        Harness.SignedIn();

        // W, E and Q reach the same tools as the buttons: measure, create shape and select.
        Assert.Contains("Button #tool-measure .tool-btn .tool-btn--active", Do("click tool-measure", "dump"));
        string ui = Do("key E", "dump");
        Assert.Contains("Button #tool-createshape .tool-btn .tool-btn--active", ui);
        Assert.Contains("Label .submenu-title \"Create Area / Path\"", ui);
        ui = Do("key Q", "dump");
        Assert.Contains("Button #tool-select .tool-btn .tool-btn--active", ui);
        // Switching back to select also closes the Create Area submenu.
        Assert.DoesNotContain("#shape-submenu", ui);
        Assert.Contains("Button #tool-measure .tool-btn .tool-btn--active", Do("key W", "dump"));
    }

    [Fact]
    public void EachDrawingModeMakesAListedUndoableArea()
    {
        Harness.SignedIn();
        Do("click tool-createshape");

        // Polygon closed by a right click, then one closed on its first vertex.
        Do(Click(-12, -2), Click(-8, -2), Click(-12, -6), "down 1", "up 1", "key Escape");
        // The fifth click returns to the first corner and closes a 4 × 4 m square, 16 m².
        Do(Click(-6, -2), Click(-2, -2), Click(-2, -6), Click(-6, -6), Click(-6, -2), "key Escape");
        // Free draw: one stroke.
        Do("click Free Draw", At(2, -2), "down", At(6, -2), At(6, -6), At(2, -6), "up", "key Escape");
        // Pen: the second anchor is dragged into a curve; Backspace drops the stray fourth anchor.
        Do("click Pen", Click(9, -2), At(13, -2), "down", At(14.185f, -3.185f), "up",
            Click(13, -6), Click(11, -8), "key Backspace", Click(9, -6), "key Return", "wait 0.3");
        string ui = Do("dump");
        Assert.Contains("Label #name .layer-name \"Area 4\"", ui);
        Assert.Contains("Label .area-info-value \"24.4 m²\"", ui);   // the pen area, curved
        Assert.Contains("Label .material-summary-name \"Grass\"", ui);
        // The total row adds the triangle, the square, the free-drawn square and the curved pen
        // area.
        Assert.Contains("Label .area-info-value \"64.4 m²\"", ui);   // 8 + 16 + 16 + 24.4

        // Escape cancels a polygon being drawn.
        Do("key Escape", "click Polygon", Click(-12, -10), Click(-8, -10), "key Escape", "wait 0.3");
        string scene = Do("scene");
        Assert.DoesNotContain("__PointDrawPreview__", scene);
        Assert.DoesNotContain("GroundArea_Area 5", scene);

        // A single undo removes the last area, the pen one: 64.4 - 24.4 = 40.0 m².
        ui = Do("key Ctrl+Z", "wait 0.3", "dump");
        Assert.DoesNotContain("\"Area 4\"", ui);
        Assert.Contains("Label .area-info-value \"40.0 m²\"", ui);
    }

    [Fact]
    public void PresetShapeIsCreatedAtTheViewCentreWithTheChosenSize()
    {
        Harness.SignedIn();
        // A right drag pans the view 5 m: its centre is then at x = -5.
        Do("click tool-createshape", At(0, -2), "down 1", At(5, -2), "up 1");
        // 36 m² gives a 6 m side, so the square spans -5 ± 3 in x (-8 to -2) and -3 to 3 in z,
        // which is what the expected list holds.
        Do("type .submenu-float-field 36", "click Square", "wait 0.3");

        // The saved vertices keep ground z under the "y" key.
        var vertices = SaveProject()["groundAreas"][0]["vertices"]
            .Select(v => ((float)v["x"], (float)v["y"])).ToList();
        var expected = new[] { (-8f, -3f), (-2f, -3f), (-2f, 3f), (-8f, 3f) };
        Assert.Equal(4, vertices.Count);
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(expected[i].Item1, vertices[i].Item1, 0.01f);
            Assert.Equal(expected[i].Item2, vertices[i].Item2, 0.01f);
        }
    }

    [Fact]
    public void DraggingAVertexAnEdgeOrTheAreaIsOneUndoStepEach()
    {
        Harness.SignedIn();
        // 100 m² gives a 10 m side, so the square spans -5 to 5 on both axes.
        Do("click tool-createshape", "type .submenu-float-field 100", "click Square");   // -5..5, selected

        // Moving the corner (5, -5) to (6, -6) gives the corners (-5,-5) (6,-6) (5,5) (-5,5); by
        // the shoelace sum (60 + 60 + 50 + 50) / 2 = 110 m².
        Assert.Contains("\"110.0 m²\"", Do(Drag(5, -5, 6, -6), "dump"));       // corner dragged out
        Assert.Contains("\"100.0 m²\"", Do("key Ctrl+Z", "wait 0.3", "dump"));
        // Escape is pressed before the button comes up, so the vertex drag is dropped and the area
        // stays 100 m².
        Assert.Contains("\"100.0 m²\"", Do(At(5, -5), "down", At(6, -6), "key Escape", "up", "wait 0.3", "dump"));   // Escape mid-drag
        // The handle at the bottom edge's midpoint moves that whole edge 1 m down: 10 × 11 = 110
        // m².
        Assert.Contains("\"110.0 m²\"", Do(Drag(0, -5, 0, -6), "dump"));       // bottom edge handle
        Assert.Contains("\"100.0 m²\"", Do("key Ctrl+Z", "wait 0.3", "dump"));
        // The press at (-1, -2) lies inside the square away from handles, so the whole area moves
        // 2 m in x.
        Do(Drag(-1, -2, 1, -2));                                                // the whole area
        Do("key Ctrl+Z", "wait 0.3");
        // After the undo the first vertex is back at x = -5, so the move and its undo each took
        // one step.
        Assert.Equal(-5f, (float)SaveProject()["groundAreas"][0]["vertices"][0]["x"], 0.01f);
    }

    // Pen area: the anchors (0,-4) (4,-4) (4,-8) (0,-8), the second one with a dragged curve.
    static void DrawPenArea() => Do("click tool-createshape", "click Pen", Click(0, -4), At(4, -4), "down",
        At(5.185f, -5.185f), "up", Click(4, -8), Click(0, -8), "key Return", "wait 0.3");

    [Fact]
    public void DraggingACurveHandleIsOneUndoStep()
    {
        Harness.SignedIn();
        DrawPenArea();

        // (5.185, -5.185) is the out handle that DrawPenArea dragged; pulling it 2 m further on
        // each axis bends the edge out and grows 24.4 to 26.2 m².
        Assert.Contains("\"26.2 m²\"", Do(Drag(5.185f, -5.185f, 7.185f, -7.185f), "dump"));
        Assert.Contains("\"24.4 m²\"", Do("key Ctrl+Z", "wait 0.3", "dump"));
    }

    [Fact]
    public void MovingACurvedAreaMovesItsCurveHandlesToo()
    {
        Harness.SignedIn();
        DrawPenArea();
        // The press at (1.5, -5) lies inside the pen area, so the drag moves the whole area 2 m in
        // x.
        string ui = Do(Drag(1.5f, -5, 3.5f, -5), "dump");

        Assert.Contains("Label .area-info-value \"24.4 m²\"", ui);
        // The perimeter stays 17.5 m, so the curve keeps its shape when the area moves.
        Assert.Contains("Label .area-info-value \"17.5 m\"", ui);
        var area = SaveProject()["groundAreas"][0];
        // The second anchor started at x = 4, so its saved x less 4 is the 2 m move.
        Assert.Equal(2f, (float)area["vertices"][1]["x"] - 4f, 0.01f);
        // The curve's out handle moves by the same 2 m as its anchor.
        Assert.Equal(5.185f + 2f, (float)area["bezierAnchors"][1]["outHandle"]["x"], 0.01f);
    }

    [Fact]
    public void DeleteRemovesTheSelectedAreaAndUndoBringsItBack()
    {
        Harness.SignedIn();
        Do("click tool-createshape", "click Square", "wait 0.3");

        // With its only area gone, the material summary panel goes away as well.
        string ui = Do("key Delete", "wait 0.3", "dump");
        Assert.DoesNotContain("\"Area 1\"", ui);
        Assert.DoesNotContain("#material-summary-panel", ui);
        Assert.DoesNotContain("GroundArea_Area 1", Do("scene"));
        Assert.Contains("Label #name .layer-name \"Area 1\"", Do("key Ctrl+Z", "wait 0.3", "dump"));
    }

    [Fact]
    public void AreaDetailsRenameChangeMaterialAndShowSizeInTheCurrentUnits()
    {
        Harness.SignedIn();
        Do("click tool-createshape", "type .submenu-float-field 100", "click Square", "wait 0.3");
        // A 10 m square has a 40 m perimeter.
        Assert.Contains("Label .area-info-value \"40.0 m\"", Do("dump"));

        string ui = Do("type .area-info-text-field Sandpit", "key Return", "click .area-info-dropdown", "click Sand",
            "click tool-unit", "wait 0.3", "dump");
        Assert.Contains("TextField .area-info-text-field = \"Sandpit\"", ui);
        Assert.Contains("Label #name .layer-name \"Sandpit\"", ui);
        Assert.Contains("DropdownField .area-info-dropdown = \"Sand\"", ui);
        Assert.Contains("Label .material-summary-name \"Sand\"", ui);
        // One click on tool-unit switches to feet: 100 m² × 10.764 = 1076.4 ft² and 40 m ÷ 0.3048
        // = 131.2 ft.
        Assert.Contains("Label .area-info-value \"1076.4 ft²\"", ui);
        Assert.Contains("Label .area-info-value \"131.2 ft\"", ui);
    }

    [Fact]
    public void ImportedTextureIsListedUsedAndDeletedInTheLibrary()
    {
        // Its own data folder means that Textures holds only what this test imports.
        string data = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));
        Harness.SignedIn(data);
        string png = Path.Combine(data, "brick.png");
        // A 4 × 4 texture encoded as PNG is enough for the import.
        File.WriteAllBytes(png, new Texture2D(4, 4).EncodeToPNG());
        string textures = Path.Combine(data, "Textures");

        // The file step answers the dialog that "+ Add custom texture…" opens; the square made
        // next takes the new texture and shows as Custom.
        string ui = Do("click tool-createshape", "click .submenu-dropdown", "file " + png,
            "click + Add custom texture…", "wait 0.3", "click Square", "wait 0.3", "dump");
        Assert.Contains("DropdownField .submenu-dropdown = \"★ brick\"", ui);
        Assert.Contains("DropdownField .area-info-dropdown = \"Custom\"", ui);
        Assert.Contains("Label .material-summary-name \"Custom\"", ui);
        Assert.Contains("\"DisplayName\": \"brick\"", File.ReadAllText(Path.Combine(textures, "index.json")));
        Assert.Single(Directory.GetFiles(textures, "*.png"));

        // A right click on the dropdown opens the menu that holds the delete entry; afterwards the
        // dropdown falls back to Grass.
        ui = Do("mouse .submenu-dropdown", "down 1", "up 1", "click Delete this custom texture", "dump");
        Assert.Contains("DropdownField .submenu-dropdown = \"Grass\"", ui);
        Assert.DoesNotContain("brick", File.ReadAllText(Path.Combine(textures, "index.json")));
        // Deleting removes the texture's PNG file and its index entry as well as the menu item.
        Assert.Empty(Directory.GetFiles(textures, "*.png"));
    }

    [Fact]
    public void MaterialSummaryShowsNetAreaPerMaterialAndTheTotalOfVisibleAreas()
    {
        Harness.SignedIn();
        // A grass square from -5 to 5, made before the dropdown is switched to Sand.
        Do("click tool-createshape", "type .submenu-float-field 100", "click Square", "key Escape");
        // A sand square under the grass one (later areas lie lower): 4 m² of its 16 m² are covered.
        Do("click .submenu-dropdown", "click Sand");
        Polygon((3, -7), (7, -7), (7, -3), (3, -3));

        string ui = Do("dump");
        // Removing \r makes the line breaks match on any platform; the sand square (3..7, -7..-3)
        // shares 3..5 × -5..-3 with the grass, 4 m² of its 16 m², so 12 m² is net and 100 + 12 =
        // 112 m² is the total.
        Assert.Contains("Label .material-summary-name \"Sand\"\n          Label .area-info-value \"12.0 m²\"", ui.Replace("\r", ""));
        Assert.Contains("Label .area-info-value \"112.0 m²\"", ui);

        // Hidden areas leave the summary, and the sand area, no longer covered, counts its full 16
        // m².
        ui = Do("click visibility-btn", "wait 0.3", "dump");   // hides Area 1, the grass
        Assert.DoesNotContain("Label .material-summary-name \"Grass\"", ui);
        Assert.Contains("Label .material-summary-name \"Sand\"\n          Label .area-info-value \"16.0 m²\"", ui.Replace("\r", ""));
        Assert.Contains("Label .material-summary-total-label \"Total\"\n        Label .area-info-value \"16.0 m²\"", ui.Replace("\r", ""));
    }

    [Fact]
    public void MeasureShowsTheDistanceInTheCurrentUnitsAndEscapeClearsIt()
    {
        Harness.SignedIn();
        // The move between the two clicks tracks the pointer before the second point is placed;
        // (0,-2) to (3,-6) is 5 m, and 5 ÷ 0.3048 = 16.40 ft.
        string ui = Do("click tool-unit", "click tool-measure", Click(0, -2), At(1.5f, -4), Click(3, -6), "dump");
        Assert.Contains("World text\n  [MeasureOverlay]/Label \"16.40 ft\"", ui.Replace("\r", ""));   // 5 m

        Assert.DoesNotContain("[MeasureOverlay]", Do("key Escape", "dump"));
    }

    // A product placed from the catalogue at the view centre, then clicked (selected).
    static void PlaceProduct(string name) => Do("click tool-catalog", "wait 2", "click " + name, "wait 3", Click(0, 0));

    // Drags the selected products by the action bar's move button; the drag ends 7.8 px from the corner
    // (-10, -3) of the area the snapping test draws.
    static readonly string[] MoveDrag = { "mouse action-move", "down", "mouse 1800 600", "mouse 1655 533" };

    [Fact]
    public void MovingAProductSnapsToAreasUnlessAltOrTheSnapChipTurnsItOff()
    {
        Harness.SignedIn();
        Do("click tool-createshape");
        Polygon((-10, -3), (-14, -3), (-14, -7), (-10, -7));
        Do("key Q");
        PlaceProduct("See-Saw");

        // The scene is listed before "up", while the drag is still held, so the snap marker can
        // still be seen.
        string scene = Do(MoveDrag, "scene", "up");
        Assert.Contains("SS-511 [SceneObject, BoxCollider, SafezoneOutline, LineRenderer] pos=(-9.81, 0.00, -3.20)", scene);
        Assert.Contains("[SnapGuideOverlay]/Marker [LineRenderer] ", scene);

        // The undo puts the product back at its start, so each run of MoveDrag starts from the
        // same place.
        Do("key Ctrl+Z", "hold Alt");
        scene = Do(MoveDrag, "scene", "up", "release Alt");
        // With Alt held there is no snap: z ends at -3.22 and not at the snapped -3.20, and the
        // marker is off.
        Assert.Contains("pos=(-9.81, 0.00, -3.22)", scene);
        Assert.Contains("[SnapGuideOverlay]/Marker [LineRenderer (off)] ", scene);

        Do("key Ctrl+Z", "click status-snap-chip");
        // The snap chip turns snapping off without Alt and gives the same unsnapped position.
        Assert.Contains("pos=(-9.81, 0.00, -3.22)", Do(MoveDrag, "up", "scene"));
    }

    [Fact]
    public void SelectToolHoversPicksAddsAndClears()
    {
        Harness.SignedIn();
        Do("click tool-createshape", "click Square", "key Q");
        // The pointer rests over the area without a click, and the scene listing shows the hovered
        // area.
        Assert.Contains("GroundArea_Area 1 [GroundArea, LineRenderer, ", Do(At(0, -2), "scene"));   // hover
        Assert.Contains("Label #area-info-title-label \"Area Details\"", Do("down", "up", "wait 0.3", "dump"));
        // A click on empty ground at (12, -8) clears the selection and the details panel goes.
        Assert.DoesNotContain("\"Area Details\"", Do(Click(12, -8), "wait 0.3", "dump"));

        PlaceProduct("See-Saw");
        // Alt keeps the See-Saw unsnapped and away from the centre, where the Boulder is then
        // placed.
        Do("hold Alt", MoveDrag, "up", "release Alt");   // to (-9.81, -3.22), unsnapped
        PlaceProduct("Boulder");
        // Shift adds the See-Saw to the selection that already holds the just-placed Boulder,
        // which gives two selected rows.
        string ui = Do("hold Shift", Click(-9.81f, -3.22f), "release Shift", "dump");
        Assert.Equal(2, CountOf(ui, ".product-list-row .product-list-row--selected"));
        Assert.Equal(0, CountOf(Do(Click(12, -8), "dump"), ".product-list-row--selected"));
        // A click on a product lying on the selected area picks the product.
        Assert.Equal(1, CountOf(Do(Click(2.5f, -2.5f), Click(0, 0), "dump"), ".product-list-row--selected"));

        // The Click then the extra down/up at the same point make a double click, which moves the
        // camera above the product at height 50.
        Assert.Contains("Main Camera [Camera, CADCameraController] pos=(-9.81, 50.00, -3.22)",
            Do(Click(-9.81f, -3.22f), "down", "up", "scene"));   // a double click frames it
    }

    /// <summary>
    /// Each removed match shortens the text by its length, so two matches of a 10-character part
    /// make it 20 shorter, giving 20 / 10 = 2.
    /// </summary>
    static int CountOf(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;
}
