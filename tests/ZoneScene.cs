// The scene-based part's zone editor as its Unity scene (not in the repository) placed it: the managers as scene objects
// with their inspector fields set, the knot, edge, zone-button and group prefabs as templates under an inactive holder,
// the uGUI panels on an overlay canvas, and the editing camera (Cinemachine, orthographic, looking down on the ground).
// Tests drive it through the input script: the mouse in screen pixels through the real projection, keys and clicks.
using System;
using System.Globalization;
using System.Reflection;
using Cinemachine;
using Clipper2Lib;
using UnityEditor.Events;
using NewRuntimeHandle;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Splines;
using UnityEngine.UI;

public sealed class ZoneScene
{
    /// <summary>
    /// Layer indices: used as masks they are 1 &lt;&lt; 8 = 256 for the zone manager's ground hits
    /// and 1 &lt;&lt; 9 = 512 for knot gizmo raycasts.
    /// </summary>
    public const int GroundLayer = 8, KnotLayer = 9;

    /// <summary>
    /// Handles tests use to aim the pointer (Camera) and to find the uGUI list and panels.
    /// </summary>
    public Camera Camera;
    public CinemachineVirtualCamera OrthoCam;
    public NewUIController UI;
    public Transform Canvas, Prefabs, List;

    /// <summary>
    /// Singletons set by the managers themselves; they are only meaningful after Build has
    /// activated the roots.
    /// </summary>
    public static ZoneManager Zones => ZoneManager.instance;
    public static NewCommandManager Commands => NewCommandManager.instance;

    // A fresh engine with this scene only (the shell's start scene is removed; the shell's own start still comes up).
    public static ZoneScene Start()
    {
        // The engine starts without a server. Build runs after the reset, and two frames then let
        // the newly activated objects run Awake and Start.
        Harness.Start(server: false);
        UnityEngine.StandIn.Player.Reset();
        ZoneScene scene = Build();
        Harness.Run("frames 2");
        return scene;
    }

    public static ZoneScene Build()
    {
        var s = new ZoneScene();
        // This root is never activated, so the templates under it stay dormant, while copies made
        // from them come out active.
        s.Prefabs = Root("Prefabs").transform;

        // Camera: a brain on the main camera follows the live virtual camera; the ortho one looks down at the origin.
        GameObject cam = Root("Main Camera", typeof(Camera), typeof(CinemachineBrain));
        cam.tag = "MainCamera";
        // Fifty units above the origin, pitched 90 degrees to look straight down, so screen right
        // is world +X and screen up is world +Z.
        cam.transform.SetPositionAndRotation(new Vector3(0f, 50f, 0f), Quaternion.Euler(90f, 0f, 0f));
        s.Camera = cam.GetComponent<Camera>();
        s.Camera.orthographic = true;
        s.Camera.orthographicSize = 20f;
        // The orthographic virtual camera copies the main camera's pose and size 20. Its priority
        // of 10 beats the 3D camera's 0, so the brain follows it.
        s.OrthoCam = Root("OrthographicCam", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>();
        s.OrthoCam.transform.SetPositionAndRotation(cam.transform.position, cam.transform.rotation);
        s.OrthoCam.m_Lens.OrthographicSize = 20f;
        s.OrthoCam.Priority = 10;
        var threeD = Root("ThreeDCam", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>();
        threeD.transform.SetPositionAndRotation(new Vector3(0f, 20f, -20f), Quaternion.Euler(45f, 0f, 0f));
        threeD.Priority = 0;
        // A Unity plane is 10 × 10 units, so scale 20 gives a 200 × 200 ground. It is added to the
        // roots so it wakes with the rest, and it sits on the ground layer the zone mask hits.
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.SetActive(false);
        s_roots.Add(plane);
        plane.name = "Ground";
        plane.layer = GroundLayer;
        plane.transform.localScale = new Vector3(20f, 1f, 20f);

        // Managers.
        GameObject m = Root("Managers");
        Add<NewInputManager>(m);
        Add<NewCommandManager>(m);
        // zoneMask 1 << 8 restricts zone clicks to the ground plane.
        Add<ZoneManager>(m).zoneMask = 1 << GroundLayer;
        Add<ZoneMeshManager>(m);
        Add<ScaleManager>(m);
        Add<DuplicateManager>(m);
        Add<UserInputManager>(m);
        Add<ShortcutHandler>(m);
        Add<ZoneKnotTangentManager>(m);
        Add<PlatformDetector>(m);
        var gizmos = Add<GizmoControllerManager>(m);
        // Lists of snap steps for moving and rotating.
        gizmos.movementSnapValues.AddRange(new[] { 0f, 0.5f, 1f });
        gizmos.rotationSnapValues.AddRange(new[] { 0f, 15f, 45f });
        // The view controller gets both virtual cameras, the ground, and empty roots for the scene
        // centre and the old panel, starting in orthographic mode.
        var view = Add<CameraViewController>(Root("CameraViewController"));
        view.orthographicCam = s.OrthoCam;
        view.threeDCam = threeD;
        view.centerOfTheScene = Root("CenterOfTheScene").transform;
        view.plane = plane;
        view.oldPanel = Root("OldPanel");
        view.currentType = CameraMovementType.Orthographic;
        view.mobileControls = Add<MobileControls>(Root("MobileControls"));

        // uGUI: an overlay canvas with the zone list on the left and the tool and selection panels on the right.
        GameObject canvasObject = Root("Canvas", typeof(Canvas));
        s.Canvas = canvasObject.transform;
        Root("EventSystem", typeof(EventSystem));
        // Two full-height strips 300 pixels wide, one on the left edge (anchor x 0) and one on the
        // right (anchor x 1).
        RectTransform left = Panel("ZoneListPanel", s.Canvas, new Vector2(0f, 0f), new Vector2(0f, 1f), 300f);
        s.List = Ui("ZoneList", left, Vector2.zero, new Vector2(280f, 1000f)).transform;
        // The layout group stacks zone and group buttons, and the order manager below receives
        // this same component.
        s.List.gameObject.AddComponent<VerticalLayoutGroup>();
        RectTransform right = Panel("ToolPanel", s.Canvas, new Vector2(1f, 0f), new Vector2(1f, 1f), 300f);

        var knots = Add<ZoneKnotManager>(m);
        knots.knotPrefab = s.KnotPrefab();
        knots.deleteSelectedKnotButton = NewButton("DeleteKnots", right, "Delete Knot");
        knots.addKnotToSelectedZonesButton = NewButton("AddKnot", right, "Add Knot");
        // Set writes fields the classes keep private, walking up to base classes.
        Set(Add<ZoneEdgeManager>(m), "edgePrefab", s.EdgePrefab());
        var buttons = Add<ZoneButtonManager>(m);
        Set(buttons, "zoneButtonPrefab", s.ZoneButtonPrefab());
        buttons.zoneButtonListParent = s.List;
        var groups = Add<ZoneGroupManager>(m);
        Set(groups, "groupButtonPrefab", s.GroupPrefab());
        groups.zoneButtonListParent = s.List;
        var order = Add<ZoneButtonAndGroupManager>(m);
        order.zoneListParent = s.List;
        order.zoneButtonListParent = s.List.GetComponent<VerticalLayoutGroup>();

        // Selection side panel.
        var selection = Add<SelectionUIController>(m);
        Transform sel = Ui("SelectionPanel", right, Vector2.zero, new Vector2(280f, 400f)).transform;
        sel.gameObject.SetActive(false);
        // The selection panel starts inactive; the no-selection panel is the one shown at first.
        Set(selection, "selectionPanel", sel.gameObject);
        Set(selection, "noSelectionPanel", Ui("NoSelection", right, Vector2.zero, new Vector2(10f, 10f)).gameObject);
        Transform zonePanel = Ui("ZoneSelection", sel, Vector2.zero, new Vector2(280f, 100f)).transform;
        Set(selection, "zoneSelectionPanel", zonePanel.gameObject);
        Set(selection, "selectedZoneNameText", NewText("SelectedZoneName", zonePanel, ""));
        Set(selection, "selectedZoneAreaText", NewText("SelectedZoneArea", zonePanel, ""));
        Set(selection, "multipleSelectedBackground", Ui("MultipleSelected", zonePanel, Vector2.zero, new Vector2(10f, 10f)).gameObject);
        Set(selection, "zoneBoundsToggle", NewToggle("ZoneBounds", zonePanel, "Bounds"));
        Transform edgePanel = Ui("EdgeSelection", sel, Vector2.zero, new Vector2(280f, 100f)).transform;
        Set(selection, "edgeSelectionPanel", edgePanel.gameObject);
        selection.lengthInputField = NewInput("EdgeLength", edgePanel);
        selection.knotMovementTypeDropdown = NewDropdown("KnotMovementType", edgePanel, "Left", "Both", "Right");
        selection.changeLengthButton = NewButton("ChangeLength", edgePanel, "Apply Length");
        selection.knotSelectionPanel = Ui("KnotSelection", sel, Vector2.zero, new Vector2(280f, 100f)).gameObject;
        selection.angleToggle = NewToggle("ShowAngle", selection.knotSelectionPanel.transform, "Angle");
        var angles = Add<ShowDistanceBetweenPoints>(m);
        // A persistent listener that passes the toggle itself as its argument to the angle display
        // handler.
        UnityEventTools.AddObjectPersistentListener<Toggle>(selection.angleToggle.onValueChanged, angles.SetAngleDisplayToggler, selection.angleToggle);
        selection.tangentSelectionMenu = Ui("TangentSelection", sel, Vector2.zero, new Vector2(280f, 100f)).gameObject;
        selection.resetTangentButton = NewButton("ResetTangent", selection.tangentSelectionMenu.transform, "Reset Curve");
        Set(selection, "displayLengthToggle", NewToggle("DisplayLength", right, "Lengths"));
        Set(selection, "zoneSnapToggle", NewToggle("ZoneSnap", right, "Snap"));

        // Zone textures (the art is not in the repository: blank placeholders) and their dropdown.
        var textures = Add<MeshTextureManager>(m);
        // Two blank 4 × 4 textures give the texture manager and its dropdown two named entries.
        foreach (string name in new[] { "Grass", "Rubber" })
        {
            var texture = new Texture2D(4, 4) { name = name };
            textures.textures.Add(new ZoneMeshTexture { sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), Vector2.one * 0.5f), textureName = name });
        }
        textures.textureTypeDropdown = NewDropdown("ZoneTexture", right);

        // Boolean operations: the output spline (with its zone builder) and one button per operation.
        var boolean = Add<SplineBooleanManager>(m);
        // One SplineContainer serves both as the boolean manager's output and as the builder's
        // container, and the builder makes knots from the same knot template.
        GameObject output = Root("BooleanOutput", typeof(SplineContainer), typeof(SplineExtrude));
        var builder = Add<CreateZoneWithBooleanController>(output);
        builder.container = boolean.output = output.GetComponent<SplineContainer>();
        builder.extrude = output.GetComponent<SplineExtrude>();
        builder.knot = knots.knotPrefab;
        boolean.deleteOriginsToggle = NewToggle("DeleteOrigins", right, "Delete Originals");
        boolean.operatorTypeButtons = new System.Collections.Generic.List<BooleanOperatorTypeButton>();
        // One button for each of the four clip types, each with a hidden marker panel for its
        // selected state.
        foreach (ClipType type in new[] { ClipType.Union, ClipType.Intersection, ClipType.Difference, ClipType.Xor })
        {
            Button b = NewButton(type.ToString(), right, type.ToString());
            var op = Add<BooleanOperatorTypeButton>(b.gameObject);
            op.operationType = type;
            op.selectedPanel = Ui(type + "Selected", b.transform, Vector2.zero, new Vector2(10f, 10f)).gameObject;
            op.selectedPanel.SetActive(false);
            boolean.operatorTypeButtons.Add(op);
        }

        // Shapes of a given area: a button per shape opens the area panel (a sides dropdown for polygons).
        Add<PredefinedZoneCreator>(m);
        Transform shapes = Ui("ShapePanel", right, Vector2.zero, new Vector2(280f, 200f)).transform;
        // The setup runs while Managers is still inactive, so these fields are set before the
        // controller's Awake.
        Add<PredefinedZoneCreatorUIController>(m, ui =>
        {
            foreach (string shape in new[] { "Triangle", "Square", "Polygon", "Circle" })
            {
                // Field names come from the lowercased shape (triangleButton, squareButton, ...);
                // any missing field makes Set throw MissingFieldException.
                Set(ui, shape.ToLowerInvariant() + "Button", NewButton(shape, shapes, shape));
                var image = Ui(shape + "Image", shapes, Vector2.zero, new Vector2(40f, 40f)).gameObject.AddComponent<Image>();
                image.gameObject.SetActive(false);
                Set(ui, shape.ToLowerInvariant() + "Image", image);
            }
            Transform creation = Ui("ShapeCreation", shapes, Vector2.zero, new Vector2(280f, 100f)).transform;
            Set(ui, "predefinedZoneCreationPanel", creation.gameObject);
            Set(ui, "createHeaderText", NewText("ShapeHeader", creation, ""));
            Transform other = Ui("AreaPanel", creation, Vector2.zero, new Vector2(280f, 60f)).transform;
            Set(ui, "otherPanel", other.gameObject);
            Set(ui, "areaInputField", NewInput("ShapeArea", other));
            Set(ui, "createButton", NewButton("CreateShape", other, "Create"));
            Transform nGon = Ui("PolygonPanel", creation, Vector2.zero, new Vector2(280f, 60f)).transform;
            Set(ui, "nGonPanel", nGon.gameObject);
            Set(ui, "polygonAreaInputField", NewInput("PolygonArea", nGon));
            Set(ui, "polygonTypeDropdown", NewDropdown("PolygonSides", nGon, "5", "6", "7", "8"));
            Set(ui, "createForPolygonButton", NewButton("CreatePolygon", nGon, "Create"));
            // The creation panel stays hidden until a shape is picked.
            creation.gameObject.SetActive(false);
        });

        // PDF as a zone texture: the import button with its controller and (hidden) progress indicator, set up by PDFImportSetup.
        Button importPdf = NewButton("ImportPDF", right, "Import PDF");
        GameObject pdfProgress = Ui("PdfProgress", right, Vector2.zero, new Vector2(20f, 20f)).gameObject;
        pdfProgress.SetActive(false);
        // The progress indicator starts hidden and is wired to the controller on the button;
        // PDFImportSetup receives the button itself.
        Set(Add<PDFImportUIController>(importPdf.gameObject), "progressIndicator", pdfProgress);
        Set(Add<PDFImportSetup>(m), "pdfImportButton", importPdf);

        // Knot angle annotation: an arc line and a world-space label.
        GameObject annotation = Root("AngleAnnotation", typeof(LineRenderer));
        // Shader.Find returns null when the shader is not in the build, which would leave the
        // material without a shader.
        annotation.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        angles.angleAnnotationPrefab = Add<AngleAnnotationPrefab>(annotation, a =>
        {
            a.angleArcLineRenderer = annotation.GetComponent<LineRenderer>();
            a.angleTextParent = Node("AngleTextParent", annotation.transform);
            a.angleTextCanvas = Node("AngleTextCanvas", a.angleTextParent.transform, typeof(Canvas));
            a.angleTextCanvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            ((RectTransform)a.angleTextCanvas.transform).sizeDelta = new Vector2(2f, 1f);
            a.angleText = NewText("AngleText", a.angleTextCanvas.transform, "");
            a.angleText.rectTransform.sizeDelta = new Vector2(2f, 1f);
            // Turned back on, unlike every other NewText label, so the label can receive the
            // pointer enter and exit events below.
            a.angleText.raycastTarget = true;
        });
        // Hovering the label enlarges the arc (an event trigger on the label).
        var hover = Add<AngleLineRenderer>(annotation, h =>
        {
            h.angleArcLineRenderer = annotation.GetComponent<LineRenderer>();
            h.angleText = angles.angleAnnotationPrefab.angleText;
            h.angleTextCanvas = angles.angleAnnotationPrefab.angleTextCanvas;
        });
        var trigger = angles.angleAnnotationPrefab.angleText.gameObject.AddComponent<EventTrigger>();
        // Pointer enter enlarges the arc and pointer exit shrinks it, each stored as a persistent
        // void listener on the label's EventTrigger.
        foreach ((EventTriggerType type, UnityEngine.Events.UnityAction call) in new[] { (EventTriggerType.PointerEnter, (UnityEngine.Events.UnityAction)hover.EnlargeLine), (EventTriggerType.PointerExit, hover.ShrinkLine) })
        {
            var entry = new EventTrigger.Entry { eventID = type };
            UnityEventTools.AddVoidPersistentListener(entry.callback, call);
            trigger.triggers.Add(entry);
        }

        // Gizmos: each controller moves its own movement parent through a runtime transform handle.
        Gizmo<ZoneGizmoController>((c, t) =>
        {
            c.movementParent = t;
            c.runtimePositionHandle = Handle("ZonePositionHandle", t, HandleType.POSITION);
            c.runtimeRotationHandle = Handle("ZoneRotationHandle", t, HandleType.ROTATION);
        });
        Gizmo<KnotGizmoController>((c, t) =>
        {
            c.movementParent = t;
            c.runtimePositionHandle = Handle("KnotHandle", t, HandleType.POSITION);
            // Knot gizmo raycasts hit only the knot layer (512), where knots and tangent handles
            // sit.
            c.raycastLayers = 1 << KnotLayer;
        });
        Gizmo<ZoneEdgeGizmoController>((c, t) =>
        {
            c.movementParent = t;
            c.runtimePositionHandle = Handle("EdgeHandle", t, HandleType.POSITION);
        });
        Gizmo<ZoneKnotTangentGizmoController>((c, t) =>
        {
            c.movementParent = t;
            c.runtimePositionHandle = Handle("TangentHandle", t, HandleType.POSITION);
        });

        // The old app's main UI controller: only its undo button and insert-knot toggle serve the zone jobs. Its Start
        // wires the account and product buttons (UserProfileUIManager's), which this scene does not place, so it stays disabled.
        GameObject commanders = Root("Commanders");
        var undo = Add<LandaDex.UserInput>(Node("UserInput", commanders.transform));
        // Disabled in its setup while the root is inactive, so the component never gets its Start
        // when Managers wakes.
        s.UI = Add<NewUIController>(m, ui => ui.enabled = false);
        s.UI.undoButton = NewButton("Undo", right, "Undo");
        // Undo starts non-interactable, and its clicks reach UserInput.OnUndoPressed through a
        // persistent listener.
        s.UI.undoButton.interactable = false;
        UnityEventTools.AddVoidPersistentListener(s.UI.undoButton.onClick, undo.OnUndoPressed);
        s.UI.closeAndAddKnotPanel = Node("CloseAndAddKnotPanel", right);
        s.UI.insertKnotToggle = NewToggle("InsertKnot", right, "Insert Knot");

        // Every root but the template holder wakes here, plane included. The list is cleared so
        // that a later Build starts empty.
        foreach (GameObject root in s_roots)
            if (root != s.Prefabs.gameObject)
                root.SetActive(true);
        s_roots.Clear();
        // The settings panel's start applies the gizmo size (UserProfileUIManager.AssignSettingsSliders).
        GizmoControllerManager.instance.SetGizmoScale(3f);
        GizmoControllerManager.instance.DisableAllGizmos();
        return s;
    }

    // ---- prefabs (templates under the inactive holder: instances come out active) ----

    GameObject KnotPrefab()
    {
        // On the knot layer, so the knot gizmo's raycasts can hit it.
        GameObject knot = Primitive("Knot", PrimitiveType.Sphere, Prefabs, KnotLayer);
        var zoneKnot = Add<ZoneKnot>(knot);
        zoneKnot.defaultColor = Color.white;
        zoneKnot.selectedColor = Color.yellow;
        zoneKnot.pressedColor = Color.red;
        // The outline starts disabled, and a white default color is set for the unselected state.
        zoneKnot.selectionOutline = Add<Outline>(knot, o => o.enabled = false);
        zoneKnot.ghostPoint = Node("GhostPoint", knot.transform, typeof(LineRenderer));
        zoneKnot.ghostPoint.SetActive(false);
        zoneKnot.tangentIn = Tangent("TangentIn", zoneKnot, TangentType.In);
        zoneKnot.tangentOut = Tangent("TangentOut", zoneKnot, TangentType.Out);
        return knot;
    }

    /// <summary>
    /// A sphere child on the knot layer with its own line renderer, linked both ways to its knot.
    /// It starts hidden.
    /// </summary>
    static ZoneTangentKnot Tangent(string name, ZoneKnot knot, TangentType type)
    {
        GameObject handle = Primitive(name, PrimitiveType.Sphere, knot.transform, KnotLayer);
        handle.AddComponent<LineRenderer>();
        var tangent = Add<ZoneTangentKnot>(handle);
        tangent.tangentType = type;
        tangent.assignedZoneKnot = knot;
        tangent.mainParent = knot.transform;
        tangent.lineRenderer = handle.GetComponent<LineRenderer>();
        tangent.meshRenderer = handle.GetComponent<MeshRenderer>();
        tangent.defaultColor = Color.white;
        tangent.selectedColor = Color.yellow;
        tangent.pressedColor = Color.red;
        handle.SetActive(false);
        return tangent;
    }

    GameObject EdgePrefab()
    {
        // Layer 0: edges are not on the knot layer, so the knot gizmo never hits them.
        GameObject edge = Primitive("Edge", PrimitiveType.Cube, Prefabs, 0);
        edge.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        var zoneEdge = Add<ZoneEdge>(edge);
        zoneEdge.defaultColor = Color.white;
        zoneEdge.selectedColor = Color.yellow;
        zoneEdge.pressedColor = Color.red;
        zoneEdge.selectionOutline = Add<Outline>(edge, o => o.enabled = false);
        // The length label ignores raycasts, so it cannot block clicks on the edge.
        zoneEdge.distanceText = Node("Length", edge.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        zoneEdge.distanceText.raycastTarget = false;
        return edge;
    }

    GameObject ZoneButtonPrefab()
    {
        // A 260 × 40 button carrying a canvas group and drag support; its label is the first TMP
        // text in its children.
        Button button = NewButton("ZoneButton", Prefabs, "Zone", new Vector2(260f, 40f));
        GameObject b = button.gameObject;
        b.AddComponent<CanvasGroup>();
        b.AddComponent<DraggableButton>();
        var zb = Add<ZoneButton>(b);
        Set(zb, "outline", Add<Outline>(b, o => o.enabled = false));
        zb.buttonText = b.GetComponentInChildren<TextMeshProUGUI>(true);
        zb.deleteZoneButton = NewButton("DeleteZone", b.transform, "x");
        zb.closeZoneButton = NewButton("CloseZone", b.transform, "Close");
        // The Close button calls CloseAssignedZone through a persistent listener, so clones keep
        // the call.
        UnityEventTools.AddPersistentListener(zb.closeZoneButton.onClick, new UnityEngine.Events.UnityAction(zb.CloseAssignedZone));
        zb.removeGroupButton = NewButton("RemoveFromGroup", b.transform, "Ungroup");
        zb.openChangeNamePanelButton = NewButton("RenameZone", b.transform, "Rename");
        Transform panel = Ui("ZoneNamePanel", b.transform, Vector2.zero, new Vector2(260f, 40f)).transform;
        Set(zb, "zoneNameChangePanel", panel.gameObject);
        Set(zb, "newZoneNameInput", NewInput("ZoneNameInput", panel));
        zb.changeNameButton = NewButton("ApplyZoneName", panel, "OK");
        zb.closeChangeNamePanel = NewButton("CloseZoneName", panel, "Cancel");
        // The rename panel starts hidden.
        panel.gameObject.SetActive(false);
        return b;
    }

    GameObject GroupPrefab()
    {
        // The root stacks the header above the zones container, and the header carries the group
        // component.
        RectTransform root = Ui("GroupRoot", Prefabs, Vector2.zero, new Vector2(260f, 40f));
        root.gameObject.AddComponent<VerticalLayoutGroup>();
        RectTransform header = Ui("GroupHeader", root, Vector2.zero, new Vector2(260f, 40f));
        var group = Add<ZoneButtonGroup>(header.gameObject);
        group.zones = new System.Collections.Generic.List<Zone>();
        Set(group, "zoneButtonGroupTransform", root.transform);
        Set(group, "outline", Add<Outline>(header.gameObject, o => o.enabled = false));
        Set(group, "groupButton", NewButton("GroupButton", header, "Group"));
        // Finds the button just made by its name, "GroupButton", and takes its label.
        group.groupButtonText = header.Find("GroupButton").GetComponentInChildren<TextMeshProUGUI>(true);
        Set(group, "deleteGroupButton", NewButton("DeleteGroup", header, "Delete Group"));
        Button showOrHide = NewButton("ShowOrHide", header, "-");
        Set(group, "showOrHideButton", showOrHide);
        group.showOrHideText = showOrHide.GetComponentInChildren<TextMeshProUGUI>(true);
        Set(group, "addZoneButton", NewButton("AddZoneToGroup", header, "+ Zone"));
        group.openChangeNamePanelButton = NewButton("RenameGroup", header, "Rename");
        Transform panel = Ui("GroupNamePanel", header, Vector2.zero, new Vector2(260f, 40f)).transform;
        Set(group, "zoneNameChangePanel", panel.gameObject);
        Set(group, "newZoneNameInput", NewInput("GroupNameInput", panel));
        group.changeNameButton = NewButton("ApplyGroupName", panel, "OK");
        group.closeChangeNamePanel = NewButton("CloseGroupName", panel, "Cancel");
        panel.gameObject.SetActive(false);
        GameObject dropArea = Ui("GroupDropArea", header, Vector2.zero, new Vector2(260f, 40f)).gameObject;
        Image dropImage = dropArea.AddComponent<Image>();
        GroupDropArea drop = Add<GroupDropArea>(dropArea);
        Set(drop, "zoneButtonGroup", group);
        Set(drop, "dropAreaImage", dropImage);
        Set(drop, "dropAreaText", NewText("DropHere", dropArea.transform, "Drop here").gameObject);
        // The drop area, its image and its "Drop here" text start hidden.
        dropArea.SetActive(false);
        group.groupDragArea = dropArea;
        group.groupParent = Ui("GroupZones", root, Vector2.zero, new Vector2(260f, 10f)).transform;
        group.groupParent.gameObject.AddComponent<VerticalLayoutGroup>();
        return root.gameObject;
    }

    // ---- driving ----

    // Screen pixels of a world point through the editing camera.
    public Vector2 ScreenOf(Vector3 world)
    {
        // Pixels with the origin at bottom left; depth is dropped. With size 20 on a 1080-high
        // screen, world (10, 0, 0) lands 270 pixels right of centre.
        Vector3 p = Camera.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    // Screen pixels of a uGUI element's centre (the overlay canvas is in screen pixels).
    public static Vector2 ScreenOf(GameObject ui)
    {
        // On an overlay canvas, world space is screen pixels, so the rect centre's world point is
        // its pixel position.
        var rt = (RectTransform)ui.transform;
        return rt.TransformPoint(rt.rect.center);
    }

    // The uGUI part of `dump`.
    public static string Ui() => Harness.Run("dump").Split("Canvas \"Canvas\"")[1];

    /// <summary>
    /// Invariant culture with at most two decimals and no trailing zeros: (1230, 540.5) becomes
    /// "mouse 1230 540.5".
    /// </summary>
    public static string Line(string command, Vector2 p) =>
        command + " " + p.x.ToString("0.##", CultureInfo.InvariantCulture) + " " + p.y.ToString("0.##", CultureInfo.InvariantCulture);

    // A left click on the ground or an object at a world point (then a pause, so two clicks make no double click).
    public string Click(Vector3 world) => Harness.Run(Line("mouse", ScreenOf(world)), "down", "up", "wait 0.4");

    // A left-button drag between two world points, in a few pointer moves.
    public string Drag(Vector3 from, Vector3 to, int steps = 4)
    {
        // The pointer starts at from and presses, then moves through the points at i/steps; with 4
        // steps that is 25, 50, 75 and 100 percent of the way.
        var lines = new System.Collections.Generic.List<string> { Line("mouse", ScreenOf(from)), "down" };
        for (int i = 1; i <= steps; i++)
            lines.Add(Line("mouse", ScreenOf(Vector3.Lerp(from, to, i / (float)steps))));
        lines.Add("up");
        lines.Add("wait 0.4");
        return Harness.Run(lines.ToArray());
    }

    // Draws a zone by clicking its corners (Ctrl+N opens a new zone), then closes it with Enter when asked.
    public Zone Draw(bool close, params Vector3[] corners)
    {
        Harness.Run("key Ctrl+N");
        // The zone is taken right after Ctrl+N, as the last selected zone, before any corner is
        // clicked.
        Zone zone = Zones.lastSelectedZone;
        foreach (Vector3 corner in corners)
            Click(corner);
        if (close)
            Harness.Run("key Return");
        return zone;
    }

    // ---- building blocks ----

    // The scene's root objects are made inactive and woken together at the end, as a loading scene wakes its objects.
    static readonly System.Collections.Generic.List<GameObject> s_roots = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// Created inactive and listed, so it wakes only in Build's final loop.
    /// </summary>
    static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.SetActive(false);
        s_roots.Add(go);
        return go;
    }

    /// <summary>
    /// Active at once, but it wakes only with its inactive root; with worldPositionStays false its
    /// local pose is kept.
    /// </summary>
    static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Parented without keeping world pose, so the template's local position stays zero.
    /// </summary>
    static GameObject Primitive(string name, PrimitiveType type, Transform parent, int layer)
    {
        GameObject go = GameObject.CreatePrimitive(type);
        go.name = name;
        go.layer = layer;
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// The setup runs right after AddComponent, before the object becomes active.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
    {
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    // An inspector field the class keeps private ([SerializeField]).
    public static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static void Gizmo<T>(Action<T, Transform> wire) where T : Component
    {
        // The controller gets its own root, plus a second root named "...Parent" as the transform
        // it moves.
        wire(Root(typeof(T).Name).AddComponent<T>(), Root(typeof(T).Name + "Parent").transform);
    }

    static RuntimeTransformHandle Handle(string name, Transform target, HandleType type)
    {
        var handle = Root(name).AddComponent<RuntimeTransformHandle>();
        handle.target = target;
        handle.type = type;
        // Rotation turns about Y only; position moves on X and Z, the ground plane, in world
        // space.
        handle.axes = type == HandleType.ROTATION ? HandleAxes.Y : HandleAxes.XZ;
        handle.space = HandleSpace.WORLD;
        handle.gameObject.SetActive(false);
        return handle;
    }

    static RectTransform Ui(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = size;
        // Set after the parent is assigned, so the size and position are relative to the parent's
        // anchors.
        rt.anchoredPosition = position;
        return rt;
    }

    // A full-height strip on one side of the screen.
    static RectTransform Panel(string name, Transform canvas, Vector2 anchorMin, Vector2 anchorMax, float width)
    {
        // A width with zero height delta, so between anchors y 0 and 1 the strip fills the full
        // height. The pivot x follows the side it is anchored to.
        RectTransform rt = Ui(name, canvas, Vector2.zero, new Vector2(width, 0f));
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = new Vector2(anchorMin.x, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        return rt;
    }

    static TextMeshProUGUI NewText(string name, Transform parent, string text)
    {
        var t = Ui(name, parent, Vector2.zero, new Vector2(200f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        // Labels ignore raycasts, so clicks reach the button or toggle beneath them.
        t.raycastTarget = false;
        return t;
    }

    static Button NewButton(string name, Transform parent, string label, Vector2? size = null)
    {
        RectTransform rt = Ui(name, parent, Vector2.zero, size ?? new Vector2(120f, 30f));
        // The Image gives the button a raycast target to receive clicks; the default size is 120 ×
        // 30.
        rt.gameObject.AddComponent<Image>();
        NewText("Label", rt, label);
        return rt.gameObject.AddComponent<Button>();
    }

    static Toggle NewToggle(string name, Transform parent, string label)
    {
        RectTransform rt = Ui(name, parent, Vector2.zero, new Vector2(120f, 30f));
        rt.gameObject.AddComponent<Image>();
        NewText("Label", rt, label);
        Toggle toggle = rt.gameObject.AddComponent<Toggle>();
        // Every toggle starts off.
        toggle.isOn = false;
        return toggle;
    }

    static TMP_InputField NewInput(string name, Transform parent)
    {
        RectTransform rt = Ui(name, parent, Vector2.zero, new Vector2(200f, 30f));
        rt.gameObject.AddComponent<Image>();
        TMP_InputField input = rt.gameObject.AddComponent<TMP_InputField>();
        // The input shows its text through an empty TMP label child.
        input.textComponent = NewText("Text", rt, "");
        return input;
    }

    static TMP_Dropdown NewDropdown(string name, Transform parent, params string[] options)
    {
        RectTransform rt = Ui(name, parent, Vector2.zero, new Vector2(200f, 30f));
        rt.gameObject.AddComponent<Image>();
        TMP_Dropdown dropdown = rt.gameObject.AddComponent<TMP_Dropdown>();
        // Options are appended in the order given, so index 0 is the first argument, such as
        // "Left" or "5".
        foreach (string o in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData(o));
        return dropdown;
    }
}
