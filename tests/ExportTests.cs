// Screenshots, gallery, AI render, rating, PDF report, 3D export; checked by the files written, read back.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// Read again on each use, the STANDIN_DATA variable names the folder that holds the app's
    /// Screenshots and AIRenders folders and this class's out folder.
    /// </summary>
    static string Data => Environment.GetEnvironmentVariable("STANDIN_DATA");

    static string Out(string name) => Path.Combine(Data, "out", name);

    /// <summary>
    /// A folder that does not exist yet gives an empty array, so Assert.Empty and Assert.Single
    /// work before the app has written anything; the thumbs flag splits x.png from x_thumb.png into
    /// separate lists.
    /// </summary>
    static string[] Images(string folder, bool thumbs = false) =>
        Directory.Exists(Path.Combine(Data, folder))
            ? Directory.GetFiles(Path.Combine(Data, folder), "*.png").Where(f => f.EndsWith("_thumb.png") == thumbs).ToArray()
            : new string[0];

    static (int w, int h) PngSize(string path)
    {
        byte[] b = File.ReadAllBytes(path);
        // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte
        // type, so the width is in bytes 16–19 and the height in bytes 20–23, both big-endian and
        // joined here by shifts.
        return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
    }

    static string Tool(string file, string args)
    {
        // Redirecting standard output requires UseShellExecute to be false.
        var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, UseShellExecute = false });
        // The output is read to its end before WaitForExit, so a child that fills the pipe cannot
        // block while the test waits on it.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // A non-zero exit code fails the test, and the message names the command and its
        // arguments.
        Assert.True(p.ExitCode == 0, $"{file} {args} exited {p.ExitCode}");
        return output;
    }

    // Signed in, with each product placed from the catalogue (downloaded and loaded at the view's centre).
    static void SignedInWith(params string[] codes)
    {
        Harness.SignedIn();
        // The out folder must exist before BackgroundImage or any file step writes into it.
        Directory.CreateDirectory(Path.Combine(Data, "out"));
        // With no codes the loop is skipped and only the sign-in happens.
        foreach (string code in codes)
            Harness.Run("click tool-catalog", "wait 2", $"click {code}", "wait 3");
    }

    // A 64x32 image of one colour, the background the user uploads.
    static string BackgroundImage()
    {
        // RGB24 without mipmaps, so EncodeToPNG writes one plain 64 × 32 image.
        var tex = new Texture2D(64, 32, TextureFormat.RGB24, false);
        // 64 × 32 = 2048 copies of one colour, converted to Color for SetPixels.
        tex.SetPixels(Enumerable.Repeat(new Color32(30, 140, 60, 255), 64 * 32).Select(c => (Color)c).ToArray());
        string path = Out("background.png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    [Fact]
    public void ScreenshotIsSavedToTheGalleryAndSelected()
    {
        SignedInWith();
        string ui = Harness.Run("click tool-screenshot", "dump");

        // Assert.Single fails on zero or several files and otherwise returns the one path.
        string shot = Assert.Single(Images("Screenshots"));
        Assert.Equal((1920, 1080), PngSize(shot));
        // The thumbnail keeps the shot's 16:9 shape at 256 × 144.
        Assert.Equal((256, 144), PngSize(Assert.Single(Images("Screenshots", thumbs: true))));
        Assert.Contains("Label .air-title \"Gallery\"", ui);
        Assert.Contains("VisualElement .air-preview-image [image 1920x1080]", ui);
        Assert.Contains("Button .gallery-thumb .gallery-thumb-selected [image 256x144]\n          Label .gallery-thumb-badge \"SS\"", ui);
        Assert.Contains("Button .air-action-btn .air-action-save \"Save As...\"\n", ui);

        // A shot taken in a second that already has one (a quick second shot) is kept beside it.
        string thumb = Images("Screenshots", thumbs: true)[0];
        for (int s = 0; s < 5; s++)
        {
            // Each copy is named Screenshot_ followed by the stamp for now plus s seconds, for s
            // from 0 to 4, with a thumbnail beside it, so the next shot very likely falls in a
            // second that already has a file.
            string name = Path.Combine(Path.GetDirectoryName(shot), $"Screenshot_{DateTime.Now.AddSeconds(s):yyyy-MM-dd_HHmmss}");
            File.WriteAllBytes(name + ".png", File.ReadAllBytes(shot));
            File.WriteAllBytes(name + "_thumb.png", File.ReadAllBytes(thumb));
        }
        int before = Images("Screenshots").Length;
        Harness.Run("key Escape", "click tool-screenshot");
        // One more file, and not the same count, means the new shot was written beside the one
        // with its name and did not replace it.
        Assert.Equal(before + 1, Images("Screenshots").Length);
    }

    [Fact]
    public void GalleryFiltersSavesACopyAndDeletesSelectingTheNext()
    {
        SignedInWith();
        // One screenshot and one AI render are made; ✕ closes the studio before the gallery opens.
        Harness.Run("click tool-screenshot", "key Escape", "click tool-airender", "click Generate", "wait 3", "click ✕");
        string render = Assert.Single(Images("AIRenders"));

        // The AI Renders filter shows only AI-badged thumbnails, with the render selected.
        string ui = Harness.Run("click tool-gallery", "click \"AI Renders\"", "dump");
        Assert.Contains("Button .gallery-thumb .gallery-thumb-selected [image 256x144]\n          Label .gallery-thumb-badge \"AI\"", ui);
        Assert.DoesNotContain("\"SS\"", ui);

        // The file step answers the Save As dialog, and the copy must match the gallery file byte
        // for byte.
        Harness.Run($"file {Out("copy.png")}", "click \"Save As...\"");
        Assert.Equal(File.ReadAllBytes(render), File.ReadAllBytes(Out("copy.png")));

        // All brings the screenshot back into view; Delete removes the selected render with its
        // thumbnail and selects the screenshot that remains.
        ui = Harness.Run("click All", "click Delete", "dump");
        Assert.Empty(Images("AIRenders"));
        Assert.Empty(Images("AIRenders", thumbs: true));
        Assert.DoesNotContain("\"AI\"", ui);
        Assert.Contains("Button .gallery-thumb .gallery-thumb-selected [image 256x144]\n          Label .gallery-thumb-badge \"SS\"", ui);
    }

    [Fact]
    public void AIRenderSendsTheCaptureWithConceptAndBackgroundAndSavesTheResult()
    {
        SignedInWith();
        string bg = BackgroundImage();
        // E typed while the instructions field has focus, then removed by Backspace, leaves the
        // text unchanged, and the later dump still shows the studio's Retry button.
        string ui = Harness.Run("click tool-airender", "type Concept Winter", $"file {bg}", "click Upload",
            "type \"Additional instructions (optional)\" Snow on the slide", "key E", "key Backspace", "click Generate", "wait 3",
            $"file {Out("render")}", "click \"Save As...\"", "dump");

        Assert.Contains("Label .air-bg-filename \"background.png\"", ui);
        Assert.Contains("Button .air-action-btn .air-action-retry \"Retry\"\n", ui);
        string render = Assert.Single(Images("AIRenders"));
        // The copy is saved under "render" with no extension and must equal the file in the
        // gallery.
        Assert.Equal(File.ReadAllBytes(render), File.ReadAllBytes(Out("render")));
        // The server keyed the uploaded background into the (blank) capture and graded it "Winter".
        var tex = new Texture2D(2, 2);
        // LoadImage replaces the 2 × 2 placeholder with the PNG's own size and pixels.
        tex.LoadImage(File.ReadAllBytes(render));
        Assert.Equal((1920, 1080), (tex.width, tex.height));
        Assert.Equal(new Color32(98, 151, 130, 255), (Color32)tex.GetPixel(10, 10));
    }

    [Fact]
    public void AIRenderStudioFirstOpenedOfflineHasGenerateDisabled()
    {
        SignedInWith();
        // The catalogue is opened and loaded while the server can still be reached.
        Harness.Run("click tool-catalog", "wait 2");
        // The connection drops: two product downloads fail (model and safety area each report it), so the app is offline.
        Environment.SetEnvironmentVariable("STANDIN_SERVER", "http://127.0.0.1:9");
        // The finally block restores Harness.Server even if a step throws, so later steps and
        // tests reach the server again.
        try { Harness.Run("click PT-404", "wait 2", "click tool-catalog", "wait 2", "click SW-106", "wait 2"); }
        finally { Environment.SetEnvironmentVariable("STANDIN_SERVER", Harness.Server); }

        // R opens the AI Render Studio, here for the first time since the failed downloads.
        Assert.Contains("Button .air-generate-btn \"Generate\" (disabled)", Harness.Run("key R", "dump"));
    }

    [Fact]
    public void RatingARenderSubmitsTheFeedbackAndCloses()
    {
        SignedInWith();
        // A random token lets the test find its own feedback among every server folder.
        string token = Guid.NewGuid().ToString("N");
        string ui = Harness.Run("key R", "click Generate", "wait 3", "click \"★ Rate\"", "click ★",
            $"type \"Suggestions (optional)\" More trees {token}", "click \"I'd prefer a different product\"", "dump");
        // The counter counts "More trees " (11 characters) plus the 32-character token: 43 / 500.
        Assert.Contains($"\"{11 + token.Length} / 500\"", ui);
        Assert.Contains("Button .air-action-btn .air-action-save \"Submit\"\n", ui);

        ui = Harness.Run("click Submit", "wait 2", "dump");
        Assert.DoesNotContain("Rate this render", ui);
        Assert.Contains("AI Render Studio", ui);
        // What the stand-in server stored.
        string feedback = Directory.GetDirectories(Path.Combine(Path.GetTempPath(), "standin-tests"), "server-*")
            .SelectMany(d => Directory.GetFiles(d, "feedback.json", SearchOption.AllDirectories))
            .Select(File.ReadAllText).Single(t => t.Contains(token));
        // One click on a single star gives rating 1.
        Assert.Contains("\"rating\": 1", feedback);
        Assert.Contains("\"different_product\": true", feedback);
        Assert.Contains("\"render_image\": \"render.png\"", feedback);
    }

    [Fact]
    public void PdfReportHoldsProjectUserProductsAndAreasInTheCurrentUnits()
    {
        // PT-404 placed twice and SW-106 once gives the 2 and 1 quantity rows below.
        SignedInWith("PT-404", "PT-404", "SW-106");
        // A Square area is made, tool-unit switches to feet, and a screenshot is taken for the
        // cover picker.
        Harness.Run("click tool-createshape", "click Square", "key Escape", "click tool-unit", "click tool-screenshot", "key Escape");

        string ui = Harness.Run("click \"Export PDF\"", "dump");
        Assert.Contains("\"Choose PDF Cover Image\"", ui);
        // The report is written to report.pdf, and Shot picks the gallery screenshot as the cover.
        Harness.Run($"file {Out("report")}", "click Shot", "wait 2");

        // -layout keeps the table columns on their lines and "-" sends the text to standard
        // output, which Tool returns.
        string text = Tool("pdftotext", $"-layout \"{Out("report.pdf")}\" -");
        Assert.Contains("Playground Layout Report", text);
        Assert.Matches(@"Project:\s+AlvobexZone-\d{8}-\d{6}", text);
        Assert.Matches(@"Prepared by:\s+Demo User", text);
        Assert.Matches(@"Contact:\s+\+1 555 0100 \| demo@example.com", text);
        Assert.Matches(@"PT-404\s+2\n", text);
        Assert.Matches(@"SW-106\s+1\n", text);
        Assert.Matches(@"Net Area \(ft²\)", text);
        // 538.2 ft² is 50.0 m² at 10.764 ft² per m².
        Assert.Matches(@"Grass\s+538\.2\s+1\n", text);
        Assert.Matches(@"Total\s+538\.2 ft²", text);
        Assert.Matches(@"Page 1 of 1\s+Generated \d\d\.\d\d\.\d{4} \d\d:\d\d", text);
        // The cover is the gallery screenshot chosen in the picker.
        Assert.Contains("1920  1080", Tool("pdfimages", $"-list \"{Out("report.pdf")}\""));
    }

    [Fact]
    public void ThreeDExportWritesThePlacedProductsAsGlbAndFbxAndRestoresTheScene()
    {
        SignedInWith("PT-404", "SW-106");
        // Both exports use the base name "scene", and they are read back as scene.glb and
        // scene.fbx.
        Harness.Run("click tool-export3d", $"file {Out("scene")}", "click \"Export GLB...\"", "wait 2",
            "click tool-export3d", $"file {Out("scene")}", "click \"Export FBX...\"", "wait 2");

        var glb = SharpGLTF.Schema2.ModelRoot.Load(Out("scene.glb"));
        // A single root node holds both products as its children.
        var root = Assert.Single(glb.DefaultScene.VisualChildren);
        Assert.Equal(new[] { "PT-404", "SW-106" }, root.VisualChildren.Select(n => n.Name).OrderBy(n => n));
        var castle = root.VisualChildren.Single(n => n.Name == "PT-404");
        // Six of the castle's child nodes carry meshes.
        Assert.Equal(6, castle.VisualChildren.Count(n => n.Mesh != null));
        Vector3 at = GameObject.Find("PT-404").transform.position;
        // glTF is right-handed and Unity left-handed, so the exported x is the negative of the
        // scene's x.
        Assert.Equal(new System.Numerics.Vector3(-at.x, at.y, at.z), castle.WorldMatrix.Translation);

        // assimp info prints the file's mesh count and its node tree.
        string fbx = Tool("assimp", $"info \"{Out("scene.fbx")}\"");
        Assert.Matches(@"Meshes:\s+10\n", fbx);
        Assert.Matches(@"[├└]╴PT-404\n", fbx);
        Assert.Contains("Mesh_Rope (mesh", fbx);

        string scene = Harness.Run("scene");
        // The temporary __ExportRoot__ is gone, and the leading newline shows that each product
        // line starts without indentation, back at the top level of the scene.
        Assert.DoesNotContain("__ExportRoot__", scene);
        Assert.Contains("\nPT-404 [SceneObject", scene);
        Assert.Contains("\nSW-106 [SceneObject", scene);
    }
}
