// Settings overlay, theme, units, status bar, help panel and shortcut overlay, tooltips, camera.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UIOverhaul.Settings;
using UIOverhaul.Snapping;
using UnityEngine;
using Xunit;

public class WorkspaceTests
{
    /// <summary>
    /// A new unique folder under the temp path per call, so prefs written by one test never reach
    /// another.
    /// </summary>
    static string NewData() => Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));

    // The player writes PlayerPrefs when it quits; read what it wrote.
    static JObject SavedPrefs(string data)
    {
        // Flushes PlayerPrefs before reading; the file holds separate "floats" and "ints"
        // sections, read by key below.
        PlayerPrefs.Save();
        return JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
    }

    /// <summary>
    /// Looked up on every use, so it finds the controller of whichever start is current.
    /// </summary>
    static CADCameraController CameraController => UnityEngine.Object.FindFirstObjectByType<CADCameraController>();

    [Fact]
    public void SettingsPreviewRevertsOnEscapeAndApplyPersistsForTheNextStart()
    {
        string data = NewData();
        Harness.SignedIn(data);
        try
        {
            // Moving UI Scale previews it on the shell document at once, and the readout shows it
            // as the percentage 80.
            string ui = Harness.Run("click Settings", "type \"UI Scale\" 0.8", "dump");
            Assert.Contains("UIDocument \"[AppShell]\" (sortingOrder 10, scale 0.8)", ui);
            Assert.Contains("IntegerField .settings-readout-field = 80", ui);

            // Escape closes the overlay without applying, and the document line loses its scale
            // entry.
            ui = Harness.Run("key Escape", "dump");
            Assert.Contains("UIDocument \"[AppShell]\" (sortingOrder 10) ", ui);
            Assert.DoesNotContain("[SettingsOverlay]", ui);

            // 120 typed into the readout sets the scale, and two toggles are switched off before
            // Apply saves.
            Harness.Run("click Settings", "type .settings-readout-field 120", "type Resolution \"1280 × 720 @ 60 Hz\"",
                "type .settings-toggle off", "type .settings-toggle[2] off", "click Apply");
            JObject prefs = SavedPrefs(data);
            // The readout's 120 percent is stored as 1.2.
            Assert.Equal(1.2f, (float)prefs["floats"]["settings.uiScale"]);
            Assert.Equal(1280, (int)prefs["ints"]["settings.resolutionWidth"]);
            Assert.Equal(0, (int)prefs["ints"]["settings.shadows"]);

            // A start on the same folder reapplies scale, resolution and shadow quality from the
            // saved prefs.
            Harness.Start(data: data);
            Assert.Contains("UIDocument \"[AppShell]\" (sortingOrder 10, scale 1.2)", Harness.Run("dump"));
            Assert.Equal(1280, Screen.width);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        }
        finally
        {
            // SettingsService is a static singleton that outlives the test: leave it at its defaults for the next ones.
            SettingsService.Instance.SetUiScale(1f);
            SettingsService.Instance.SetResolution(1920, 1080, 60);
            SettingsService.Instance.SetShadows(true);
            SettingsService.Instance.SetShowOriginMarker(true);
        }
    }

    [Fact]
    public void ThemeButtonSwitchesTheShellTheOverlaysAndTheCameraBackground()
    {
        Harness.SignedIn();
        string ui = Harness.Run("click theme-toggle", "click Settings", "dump");

        // The theme class reaches both the shell and the settings overlay documents.
        Assert.Contains("UIDocument \"[AppShell]\" (sortingOrder 10) .theme-dark", ui);
        Assert.Contains("UIDocument \"[SettingsOverlay]\" (sortingOrder 160) .theme-dark", ui);
        Assert.Contains(".theme-icon--dark \"☀\"", ui);
        // Dark theme uses gray 0.15 for the camera background; light, below, uses 0.85.
        Assert.Equal(new Color(0.15f, 0.15f, 0.15f, 1f), Camera.main.backgroundColor);

        ui = Harness.Run("click ✕", "click theme-toggle", "dump");
        Assert.Contains("UIDocument \"[AppShell]\" (sortingOrder 10) .theme-light", ui);
        Assert.Equal(new Color(0.85f, 0.85f, 0.85f, 1f), Camera.main.backgroundColor);
    }

    [Fact]
    public void UnitsButtonShowsLengthsAndAreasInFeetAndTheChoicePersists()
    {
        string data = NewData();
        Harness.SignedIn(data);
        // A Square placed by one click at the screen centre measures 50.0 m².
        string ui = Harness.Run("click tool-createshape", "click Square", "mouse 960 540", "down", "up", "frames 2", "dump");
        Assert.Contains("Label .area-info-value \"50.0 m²\"", ui);

        ui = Harness.Run("click tool-unit", "dump");
        // 50 m² × 10.7639 ≈ 538.2 ft².
        Assert.Contains("Label .area-info-value \"538.2 ft²\"", ui);
        // The perimeter: 4 × √50 ≈ 28.28 m, and × 3.2808 ≈ 92.8 ft.
        Assert.Contains("Label .area-info-value \"92.8 ft\"", ui);
        Assert.Contains("Label .area-size-label \"538.2 ft²\"", ui);
        Assert.Contains("Label \"Area (ft²)\"", ui);

        // Signing in again on the same folder keeps feet active, so the unit choice was persisted.
        Harness.SignedIn(data);
        Assert.Contains(".tool-btn-unit-letter--active \"ft\"", Harness.Run("dump"));
    }

    [Fact]
    public void StatusBarChipsSwitchSnapAndGridAndTheBadgeShowsWhenTheNetworkGoesDown()
    {
        string data = NewData();
        Harness.SignedIn(data);
        try
        {
            // Both chips are clicked off, and the pointer position is shown with two decimals.
            string ui = Harness.Run("click status-snap-chip", "click status-grid-chip", "mouse 300 200", "dump", "scene");
            Assert.Contains("Button #status-snap-chip .status-chip \"Snap\"", ui);
            Assert.Contains("Button #status-grid-chip .status-chip \"Grid\"", ui);
            Assert.Contains("#status-mouse-pos \"X: 300.00, Y: 200.00\"", ui);
            Assert.DoesNotContain("Grid [InfiniteGridRenderer]", ui);
            Assert.DoesNotContain("#status-offline-badge", ui);
            // Both switches are stored as 0 in the ints section.
            JObject prefs = SavedPrefs(data);
            Assert.Equal(0, (int)prefs["ints"]["snap.enabled"]);
            Assert.Equal(0, (int)prefs["ints"]["snap.gridVisible"]);

            // Points the server variable at a loopback address on port 9; after the wait the
            // offline badge must appear.
            Environment.SetEnvironmentVariable("STANDIN_SERVER", "http://127.0.0.1:9");
            Assert.Contains("Label #status-offline-badge \"Offline\"", Harness.Run("wait 6", "dump"));
        }
        finally
        {
            // SnapSettings keeps its state in statics that outlive the test.
            SnapSettings.SetSnapEnabled(true);
            SnapSettings.SetGridVisible(true);
        }
    }

    [Fact]
    public void HelpPanelAndShortcutOverlayOpenAndClose()
    {
        Harness.SignedIn();
        // The trailing space keeps ids such as help-panel-chevron from matching.
        Assert.DoesNotContain("#help-panel ", Harness.Run("dump"));

        Assert.Contains("VisualElement #help-panel .help-panel .help-panel--open", Harness.Run("click help-toggle-btn", "dump"));
        Assert.DoesNotContain("#help-panel ", Harness.Run("click help-panel-chevron", "dump"));

        // Shift+Slash is the "?" key on a US layout.
        Assert.Contains("\"Keyboard Shortcuts\"", Harness.Run("key Shift+Slash", "dump"));
        Assert.DoesNotContain("#shortcut-overlay-backdrop", Harness.Run("key Escape", "dump"));
        Assert.Contains("#shortcut-overlay-backdrop", Harness.Run("click shortcut-toggle-btn", "dump"));
        Assert.DoesNotContain("#shortcut-overlay-backdrop", Harness.Run("click ✕", "dump"));
    }

    [Fact]
    public void HoveringAButtonShowsItsTooltip()
    {
        Harness.SignedIn();
        string ui = Harness.Run("mouse theme-toggle", "dump");
        Assert.Contains("VisualElement #tooltip-popover", ui);
        Assert.Contains("Label \"Toggle Light/Dark Theme\"", ui);

        // Moving the pointer away from the button removes the popover.
        Assert.DoesNotContain("#tooltip-popover", Harness.Run("mouse 900 500", "dump"));
    }

    [Fact]
    public void CameraFollowsTheToggleKeysAndMouse()
    {
        Harness.SignedIn();
        Camera cam = Camera.main;
        // Places a See-Saw, so there is a model to select and frame later.
        Harness.Run("click tool-catalog", "wait 2", "click See-Saw", "wait 3");

        string ui = Harness.Run("click top-view-toggle", "wait 1", "dump");
        Assert.Equal(CADViewMode.View3D, CameraController.CurrentMode);
        Assert.False(cam.orthographic);
        Assert.Contains("#top-view-toggle .sliding-toggle .sliding-toggle--on", ui);

        float yaw = cam.transform.eulerAngles.y;
        Harness.Run("mouse 900 500", "down", "mouse 1000 500", "up");
        // A 100-pixel horizontal drag turns the yaw by 30 degrees, that is 0.3 degrees per pixel,
        // checked to two decimals.
        Assert.Equal(yaw + 30f, cam.transform.eulerAngles.y, 2);

        ui = Harness.Run("key Keypad7", "wait 1", "dump");
        Assert.Equal(CADViewMode.View2D, CameraController.CurrentMode);
        Assert.True(cam.orthographic);
        Assert.DoesNotContain("sliding-toggle--on", ui);

        // Home, then select the model under the screen centre, pan with the right button and zoom with the wheel.
        Harness.Run("key Home", "mouse 960 540", "down", "up", "mouse 900 500", "down 1", "mouse 1008 500", "up 1");
        Assert.True(Vector3.Distance(new Vector3(-4f, 50f, 0f), cam.transform.position) < 0.01f);
        Harness.Run("scroll 1");
        // One wheel step sets the orthographic size to 10.
        Assert.Equal(10f, cam.orthographicSize, 2);

        Harness.Run("key F");
        // F frames the model selected at the screen centre, bringing the camera back over x 0 at
        // size 1.
        Assert.True(Vector3.Distance(new Vector3(0f, 50f, 0f), cam.transform.position) < 0.01f);
        Assert.Equal(1f, cam.orthographicSize, 2);
    }

    [Fact]
    public void ViewToggleClickedMidTransitionKeepsShowingTheCamerasMode()
    {
        Harness.SignedIn();
        // The second click arrives before the first transition ends; the camera must end in 3D and
        // the toggle must agree with it.
        string ui = Harness.Run("click top-view-toggle", "click top-view-toggle", "wait 1", "dump");

        Assert.Equal(CADViewMode.View3D, CameraController.CurrentMode);
        Assert.Contains("#top-view-toggle .sliding-toggle .sliding-toggle--on", ui);
    }
}
