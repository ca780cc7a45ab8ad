// The Layers panel (add, rename, hide, drag, delete, selection both ways) and undo/redo with Ctrl+Z / Ctrl+Y.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UIOverhaul.GroundArea;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// Where the user points: layer-tree rows and ground points, as screen pixels for the input script's `mouse`.
public static class Pointer
{
    static string Mouse(float x, float y) => string.Format(CultureInfo.InvariantCulture, "mouse {0:0.#} {1:0.#}", x, y);

    // The point at `fraction` of the height of tree row `index` (0.5: its middle, Inside a layer; 0.1: Above; 0.9: Below).
    public static string Row(int index, float fraction)
    {
        var tree = AppShell.Instance.LayerPanel.TreeView;
        Rect r = tree.contentContainer[index].worldBound;
        float scale = 1f / RuntimePanelUtils.ScreenToPanel(tree.panel, Vector2.one).x;
        return Mouse(r.center.x * scale, Screen.height - (r.yMin + r.height * fraction) * scale);
    }

    public static string[] Drag(int from, int to, float fraction) => new[] { Row(from, 0.5f), "down", Row(to, fraction), "up" };

    // The screen point over ground point (x, z).
    public static string Ground(float x, float z)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0f, z));
        return Mouse(p.x, p.y);
    }

    // The tree's rows from a dump: "Area 2*|Zone|>Area 1" (> per depth, * selected).
    public static string Rows(string ui)
    {
        var rows = new List<string>();
        string row = "";
        foreach (string line in ui.Split('\n'))
        {
            var m = Regex.Match(line, @"^\s+VisualElement(?: \(depth (\d+)\))?( \[selected\])?\s*$");
            if (m.Success)
                row = new string('>', m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0) + "{0}" + (m.Groups[2].Success ? "*" : "");
            m = Regex.Match(line, "Label #name .layer-name \"(.*)\"");
            if (m.Success)
                rows.Add(string.Format(row, m.Groups[1].Value));
        }
        return string.Join("|", rows);
    }
}

public class LayerTests
{
    static string Rows() => Pointer.Rows(Harness.Run("dump")).Replace("*", "");

    [Fact]
    public void LayersPanelAddsRenamesHidesMovesSelectsAndDeletes()
    {
        Harness.SignedIn();
        Harness.Run("click tool-createshape", "click Square", "click Circle", "click tool-select");
        // Add at the root (an area is selected), then a second layer nested under the selected layer.
        Harness.Run("click .layers-header-btn", "click Layer 1", "click .layers-header-btn");
        // Rename: Enter commits, Escape cancels.
        Harness.Run("click rename-btn", "frames 1", "type name-field Play zone", "key Return");
        Harness.Run("click rename-btn", "frames 1", "type name-field Other", "key Escape");
        Assert.Equal("Area 1|Area 2|Play zone", Rows());

        Harness.Run(Pointer.Drag(0, 2, 0.5f));   // Area 1 into Play zone
        Assert.Equal("Area 2|Play zone|>Layer 2|>Area 1", Rows());
        Harness.Run(Pointer.Drag(0, 3, 0.9f));   // Area 2 below Area 1
        Harness.Run(Pointer.Drag(3, 0, 0.1f));   // and back above Play zone
        Assert.Equal("Area 2|Play zone|>Layer 2|>Area 1", Rows());
        // Each drop is one undo step.
        Harness.Run("key Ctrl+Z");
        Assert.Equal("Play zone|>Layer 2|>Area 1|>Area 2", Rows());
        Harness.Run("key Ctrl+Z");
        Assert.Equal("Area 2|Play zone|>Layer 2|>Area 1", Rows());

        // The eye hides the layer's areas and shows them again.
        Assert.Contains("GroundArea_Area 1/__Fill__ [MeshFilter, MeshRenderer (off), MeshCollider (off)]", Harness.Run("click visibility-btn[2]", "scene"));
        Assert.Contains(".layer-visibility-icon--hidden", Harness.Run("dump"));
        Assert.Contains("GroundArea_Area 1/__Fill__ [MeshFilter, MeshRenderer, MeshCollider]", Harness.Run("click visibility-btn[2]", "scene"));

        // Selection: a row selects its area in the scene; an area clicked in the scene selects its row.
        string scene = Harness.Run("click Area 2", "scene");
        Assert.Contains("GroundArea_Area 2 [GroundArea, LineRenderer,", scene);
        Assert.Contains("GroundArea_Area 1 [GroundArea, LineRenderer (off),", scene);
        Harness.Run(Pointer.Ground(3.4f, 3f), "down", "up");   // inside the square, outside the circle
        Assert.Equal("Area 2|Play zone|>Layer 2|>Area 1*", Pointer.Rows(Harness.Run("dump")));

        // Delete the selected area, then the layer with everything in it.
        Harness.Run("click .layers-header-btn[2]");
        Assert.Equal("Area 2|Play zone|>Layer 2", Rows());
        Harness.Run("click Play zone", "click .layers-header-btn[2]", "frames 1");
        Assert.Equal("Area 2", Rows());
        Assert.DoesNotContain("GroundArea_Area 1", Harness.Run("scene"));
    }

    [Fact]
    public void UndoAndRedoStepThroughAreaAndLayerCommands()
    {
        Harness.SignedIn();
        Harness.Run("click tool-createshape", "click Square", "click tool-select");
        Assert.DoesNotContain("GroundArea_Area 1", Harness.Run("key Ctrl+Z", "scene"));
        Assert.Equal("", Rows());
        // Redo brings the area back into the scene and into the tree.
        Assert.Contains("GroundArea_Area 1 [", Harness.Run("key Ctrl+Y", "scene"));
        Assert.Equal("Area 1", Rows());

        // Adding a layer is one undo step; redo brings the same layer back.
        Harness.Run("click .layers-header-btn", "key Ctrl+Z");
        Assert.Equal("Area 1", Rows());
        Harness.Run("key Ctrl+Y");
        Assert.Equal("Area 1|Layer 1", Rows());
        Harness.Run("click rename-btn", "frames 1", "type name-field Zone", "key Return");
        Harness.Run("key Ctrl+Z");
        Assert.Equal("Area 1|Layer 1", Rows());
        Harness.Run("key Ctrl+Y");
        Assert.Equal("Area 1|Zone", Rows());

        // Move the area: click it in the scene, then drag it 2 m along x.
        var area = GroundAreaManager.Instance.Areas[0];
        Vector2 corner = area.Vertices[0];
        Harness.Run(Pointer.Ground(1f, 1f), "down", "up", "down", Pointer.Ground(3f, 1f), "up");
        Assert.Equal(corner.x + 2f, area.Vertices[0].x, 2);
        Harness.Run("key Ctrl+Z");
        Assert.Equal(corner, area.Vertices[0]);
        Harness.Run("key Ctrl+Y");
        Assert.Equal(corner.x + 2f, area.Vertices[0].x, 2);

        // Delete the layer holding the area (bordered, the layer hidden); undo brings both back as they were.
        Harness.Run(Pointer.Drag(0, 1, 0.5f));
        Harness.Run("key Ctrl+Z");
        Assert.Equal("Area 1|Zone", Rows());
        Harness.Run("key Ctrl+Y");
        Harness.Run("click Add Border", "click visibility-btn", "click Zone", "click .layers-header-btn[2]", "frames 1");
        Assert.DoesNotContain("GroundArea_Area 1", Harness.Run("scene"));
        Assert.Contains("GroundArea_Area 1/__Fill__ [MeshFilter, MeshRenderer (off), MeshCollider (off)]", Harness.Run("key Ctrl+Z", "scene"));
        Assert.Equal("Zone|>Area 1", Pointer.Rows(Harness.Run("click .unity-tree-view__item-toggle", "dump")).Replace("*", ""));
        Assert.Contains("GroundArea_Area 1/__BorderStrip__ [MeshFilter, MeshRenderer]", Harness.Run("click visibility-btn", "scene"));
    }

    static bool Rotated(string scene, float y) =>
        Regex.IsMatch(scene, @"SS-511 \[SceneObject[^\n]* rot=\(0\.00, " + y.ToString("0.00", CultureInfo.InvariantCulture) + @", 0\.00\)");

    [Fact]
    public void UndoAndRedoStepThroughModelCommands()
    {
        Harness.SignedIn();
        Harness.Run("click tool-catalog", "wait 2", "click See-Saw", "wait 3");      // add
        Harness.Run("click product-list-row");                                     // select
        Harness.Run("click action-rotate", "type rp-slider 90", "click OK");       // transform
        Assert.True(Rotated(Harness.Run("scene"), 90f));
        Assert.DoesNotContain("SS-511 [", Harness.Run("click action-delete", "scene"));

        Assert.True(Rotated(Harness.Run("key Ctrl+Z", "scene"), 90f));             // undo delete
        Assert.Contains("#action-bar", Harness.Run("dump"));
        Assert.True(Rotated(Harness.Run("key Ctrl+Z", "scene"), 0f));              // undo rotate
        Assert.DoesNotContain("#action-bar", Harness.Run("key Ctrl+Z", "dump"));   // undo select
        Assert.DoesNotContain("SS-511 [", Harness.Run("key Ctrl+Z", "scene"));     // undo add

        Assert.Contains("SS-511 [", Harness.Run("key Ctrl+Y", "scene"));
        Assert.Contains("#action-bar", Harness.Run("key Ctrl+Y", "dump"));
        Assert.True(Rotated(Harness.Run("key Ctrl+Y", "scene"), 90f));
        Assert.DoesNotContain("SS-511 [", Harness.Run("key Ctrl+Y", "scene"));
    }
}
