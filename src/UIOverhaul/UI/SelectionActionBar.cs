/*
 * Shows a floating UI Toolkit toolbar of actions for the current selection and places it above the
 * selected scene objects. Selection events show or hide the bar. LateUpdate moves it over the
 * projected top center of the selection each frame and also drives the move drag. Buttons are
 * rebuilt from the ordered action list whenever that list changes. Most buttons run a callback.
 * Move starts a ground-plane drag with optional snapping that is recorded as one undoable
 * transform command on release. Duplicate places copies in the first free spot around each source,
 * using safezone polygons or bounds.
 */
using System.Collections.Generic;
using Clipper2Lib;
using UIOverhaul.Commands;
using UIOverhaul.Products;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.Snapping;
using UIOverhaul.Tools;
using UIOverhaul.UI.Shell;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.UI
{
    public class SelectionActionBar : MonoBehaviour
    {
        private static SelectionActionBar _instance;
        /// <summary>
        /// Lazily creates a host GameObject if none exists. Awake runs inside AddComponent and
        /// assigns _instance, so the getter returns the new component.
        /// </summary>
        public static SelectionActionBar Instance
        {
            get
            {
                if (_instance == null) CreateDefault();
                return _instance;
            }
        }

        /// <summary>
        /// Set by pointer enter/leave on the bar container and cleared by Hide, because a hidden
        /// bar gets no leave event.
        /// </summary>
        public bool IsPointerOverBar => _isPointerOverBar;

        /// <summary>
        /// Ids are unique: a second registration with an existing id is silently ignored, so the
        /// first callback wins. Before BuildUI has created the container, the entry is only stored
        /// and appears on the first rebuild.
        /// </summary>
        public void RegisterAction(string id, Texture2D icon, string tooltip, System.Action callback)
        {
            if (_actions.Exists(a => a.Id == id)) return;
            _actions.Add(new ActionBarButton { Id = id, Icon = icon, Tooltip = tooltip, Callback = callback });
            if (_container != null) RebuildButtons();
        }

        public void UnregisterAction(string id)
        {
            _actions.RemoveAll(a => a.Id == id);
            if (_container != null) RebuildButtons();
        }

        /// <summary>
        /// Dividers are appended every time with no deduplication. They count toward
        /// _actions.Count, which UpdatePosition uses for the bar width.
        /// </summary>
        public void RegisterDivider()
        {
            _actions.Add(new ActionBarButton { IsDivider = true });
            if (_container != null) RebuildButtons();
        }

        [Header("UI Toolkit")]
        [SerializeField] private PanelSettings panelSettings;

        [Header("Icons")]
        [SerializeField] private Texture2D infoIcon;
        [SerializeField] private Texture2D moveIcon;
        [SerializeField] private Texture2D rotateIcon;
        [SerializeField] private Texture2D duplicateIcon;
        [SerializeField] private Texture2D switchIcon;
        [SerializeField] private Texture2D deleteIcon;

        private UIDocument _uiDocument;
        /// <summary>
        /// True only when Awake created the PanelSettings itself, so OnDestroy destroys only
        /// settings this component owns and never inspector-assigned ones.
        /// </summary>
        private bool _ownsPanelSettings;
        private VisualElement _container;
        /// <summary>
        /// Tracks whether the bar should follow the selection. UpdatePosition can hide the
        /// container behind the camera without clearing this, so positioning continues and restores
        /// it later.
        /// </summary>
        private bool _isVisible;
        private bool _isPointerOverBar;
        private readonly List<ActionBarButton> _actions = new List<ActionBarButton>();
        private Label _tooltipLabel;

        private const float VerticalOffset = 50f;
        /// <summary>
        /// Set by SetVisible(false) and checked in Show, so selection changes cannot reopen the bar
        /// during a drag until SetVisible(true).
        /// </summary>
        private bool _externallyHidden;

        private bool _isMoveDragging;
        /// <summary>
        /// The ground-plane point under the cursor when the drag began. Every frame's delta is
        /// measured from here.
        /// </summary>
        private Vector3 _moveDragStartHit;
        /// <summary>
        /// Indexed in parallel with _moveDragTargets. Positions are the drag origins, and the whole
        /// array becomes the undo "before" state.
        /// </summary>
        private TransformCommand.Snapshot[] _moveBeforeSnapshots;
        private List<SceneObject> _moveDragTargets = new List<SceneObject>();

        /// <summary>
        /// Created per drag from the current targets and cleared on release. The provider list is
        /// static and shared by every instance.
        /// </summary>
        private SnapEngine _moveDragSnap;
        private static readonly List<ISnapTargetProvider> _snapProviders = new()
            { new GroundAreaTargets(), new DwgTargets(), new SafezoneTargets() };

        /// <summary>
        /// A second instance destroys itself. Order matters: panel settings must exist before the
        /// document uses them, BuildUI must create _container before RegisterDefaultActions so each
        /// registration can rebuild, and Hide needs _container.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            if (_uiDocument == null)
            {
                if (panelSettings == null)
                {
                    panelSettings = PanelSettingsFactory.CreateOwned(100);
                    _ownsPanelSettings = true;
                }
                _uiDocument = GetComponent<UIDocument>();
                if (_uiDocument == null) _uiDocument = gameObject.AddComponent<UIDocument>();
                _uiDocument.panelSettings = panelSettings;

                BuildUI();
                RegisterDefaultActions();
                Hide();
            }
        }

        private void OnEnable() => SelectionManager.Instance.OnSelectionChanged += OnSelectionChanged;
        private void OnDisable() => SelectionManager.Instance.OnSelectionChanged -= OnSelectionChanged;

        /// <summary>
        /// While dragging, the bar is externally hidden, so in practice only one of these branches
        /// does work at a time.
        /// </summary>
        private void LateUpdate()
        {
            if (_isVisible) UpdatePosition();
            if (_isMoveDragging) UpdateMoveDrag();
        }

        private void OnDestroy()
        {
            // Only undoes the theme subscription made in BuildUI and frees owned panel settings.
            if (_ownsPanelSettings && panelSettings != null)
                Destroy(panelSettings);
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= HandleThemeChanged;
        }

        private void HandleThemeChanged(ShellTheme theme) => ApplyThemeClass(_uiDocument.rootVisualElement, theme);

        private void OnSelectionChanged()
        {
            if (SelectionManager.Instance.Count > 0)
                Show();
            else
                Hide();
        }

        /// <summary>
        /// SetVisible(true) with an empty selection clears the external flag but leaves the bar
        /// hidden until something is selected.
        /// </summary>
        public void SetVisible(bool visible)
        {
            _externallyHidden = !visible;
            if (visible && SelectionManager.Instance.Count > 0)
                Show();
            else if (!visible)
                Hide();
        }

        private void Show()
        {
            if (_externallyHidden) return;
            _isVisible = true;
            _container.style.display = DisplayStyle.Flex;
        }

        private void Hide()
        {
            _isVisible = false;
            _container.style.display = DisplayStyle.None;
            _isPointerOverBar = false;
        }

        /// <summary>
        /// Anchors the bar at the average of the bounds centers in X/Z, at the highest bounds top.
        /// For example, centers (0,1,0) and (4,1,2) with tops 2 and 3 give the world point (2,3,1).
        /// Null entries are skipped and excluded from the average.
        /// </summary>
        private void UpdatePosition()
        {
            Camera cam = Camera.main;
            if (cam == null) return;

            IReadOnlyCollection<SceneObject> selected = SelectionManager.Instance.Selected;
            if (selected.Count == 0) return;

            Vector3 center = Vector3.zero;
            float maxTop = float.MinValue;
            int count = 0;
            foreach (SceneObject obj in selected)
            {
                if (obj == null) continue;
                center += obj.Bounds.center;
                if (obj.Bounds.max.y > maxTop) maxTop = obj.Bounds.max.y;
                count++;
            }
            if (count == 0) return;
            center /= count;

            Vector3 worldAbove = new Vector3(center.x, maxTop, center.z);
            Vector3 screenPos = cam.WorldToScreenPoint(worldAbove);

            // A negative z means the point is behind the camera. The container is hidden but
            // _isVisible stays true, so the bar reappears once the point is in front again.
            if (screenPos.z < 0)
            {
                _container.style.display = DisplayStyle.None;
                return;
            }
            _container.style.display = DisplayStyle.Flex;

            var selPos = UICoords.ScreenToPanel(_container, screenPos);
            var panelW = UICoords.PanelWidth(_container);
            var panelH = UICoords.PanelHeight(_container);

            float x = selPos.x;
            float y = selPos.y - VerticalOffset;

            // Width estimate is 20 per entry, dividers included, with a floor of 60. The ten
            // default entries give 200, so x stays between 210 and panel width minus 210, and y
            // stays between 10 and panel height minus 50.
            float barWidth = Mathf.Max(_actions.Count * 20f, 60f);
            x = Mathf.Clamp(x, barWidth + 10, panelW - barWidth - 10);
            y = Mathf.Clamp(y, 10, panelH - VerticalOffset);

            _container.style.left = x;
            _container.style.top = y;
        }

        /// <summary>
        /// The stylesheet is optional: without it the bar still builds, only unstyled. The root is
        /// stretched over the whole panel so the absolute left/top values used for the bar and
        /// tooltip are panel coordinates.
        /// </summary>
        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;
            var uss = Resources.Load<StyleSheet>("SelectionActionBar");
            if (uss != null) root.styleSheets.Add(uss);
            else Debug.LogWarning("[SelectionActionBar] USS not found in Resources/SelectionActionBar.uss");

            // The full-screen root must not block clicks on the scene.
            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0;
            root.style.top = 0;
            root.style.right = 0;
            root.style.bottom = 0;

            ApplyThemeClass(root, AppShell.Instance.CurrentTheme);
            // Paired with the unsubscribe in OnDestroy.
            AppShell.Instance.OnThemeChanged += HandleThemeChanged;

            _container = new VisualElement();
            _container.name = "action-bar";
            // Only the bar itself catches pointer events, which feed IsPointerOverBar.
            _container.pickingMode = PickingMode.Position;
            _container.RegisterCallback<PointerEnterEvent>(_ => _isPointerOverBar = true);
            _container.RegisterCallback<PointerLeaveEvent>(_ => _isPointerOverBar = false);
            root.Add(_container);

            _tooltipLabel = new Label();
            _tooltipLabel.name = "action-bar-tooltip";
            // Ignoring picking keeps the tooltip from stealing hover from the button beneath it
            // and flickering.
            _tooltipLabel.pickingMode = PickingMode.Ignore;
            _tooltipLabel.style.display = DisplayStyle.None;
            root.Add(_tooltipLabel);

            RebuildButtons();
        }

        /// <summary>
        /// Discards and recreates every element, so callbacks always match the current list. Each
        /// lambda captures its own action, tip and button.
        /// </summary>
        private void RebuildButtons()
        {
            _container.Clear();

            foreach (ActionBarButton action in _actions)
            {
                if (action.IsDivider)
                {
                    var divider = new VisualElement();
                    divider.AddToClassList("action-btn-divider");
                    _container.Add(divider);
                    continue;
                }

                var btn = new Button(() => OnButtonClicked(action));
                btn.name = $"action-{action.Id}";
                btn.AddToClassList("action-btn");

                if (action.Id == "move")
                {
                    // Clearing clickable means the constructor's click callback never fires for
                    // move. A left pointer-down starts the drag instead, so the press-and-hold
                    // itself becomes the drag.
                    btn.clickable = null;
                    btn.RegisterCallback<PointerDownEvent>(evt =>
                    {
                        if (evt.button == (int)MouseButton.LeftMouse)
                        {
                            ToolManager.Instance.InputConsumed = true;
                            BeginMoveDrag();
                        }
                    });
                }

                string tip = action.Tooltip;
                var capturedBtn = btn;
                btn.RegisterCallback<PointerEnterEvent>(_ =>
                {
                    _tooltipLabel.text = tip;
                    _tooltipLabel.style.display = DisplayStyle.Flex;
                    // worldBound is in panel space, which matches the tooltip's parent because the
                    // root fills the panel. The tooltip sits 6 units below the button, at its
                    // center.
                    var r = capturedBtn.worldBound;
                    _tooltipLabel.style.left = r.center.x;
                    _tooltipLabel.style.top = r.yMax + 6;
                });
                btn.RegisterCallback<PointerLeaveEvent>(_ =>
                {
                    _tooltipLabel.style.display = DisplayStyle.None;
                });

                if (action.Icon != null)
                {
                    var iconEl = new VisualElement();
                    iconEl.AddToClassList("action-btn-icon");
                    iconEl.style.backgroundImage = new StyleBackground(action.Icon);
                    btn.text = "";
                    btn.Add(iconEl);
                }
                else
                {
                    // Without an icon, the label falls back to the first letter of the id,
                    // upper-cased. "info" shows "I", and an empty id shows "?".
                    btn.text = action.Id.Length > 0 ? action.Id.Substring(0, 1).ToUpper() : "?";
                }

                _container.Add(btn);
            }
        }

        private void OnButtonClicked(ActionBarButton action)
        {
            // Flags input as consumed before the callback runs, so the press can be recognized as
            // used by the bar.
            ToolManager.Instance.InputConsumed = true;
            action.Callback?.Invoke();
        }

        /// <summary>
        /// Only the first non-null selected object is shown.
        /// </summary>
        private void OnInfo()
        {
            foreach (SceneObject obj in SelectionManager.Instance.Selected)
            {
                if (obj != null)
                {
                    ProductInfoPanel.Instance.Show(obj);
                    break;
                }
            }
        }

        /// <summary>
        /// Public entry point that goes through the command manager, so the deletion uses the same
        /// Execute path as other commands.
        /// </summary>
        public void RequestDelete()
        {
            IReadOnlyCollection<SceneObject> selected = SelectionManager.Instance.Selected;
            if (selected.Count == 0) return;
            var cmd = new DeleteModelCommand(selected);
            CommandManager.Instance.Execute(cmd);
        }

        /// <summary>
        /// Null selection entries are dropped first so targets and snapshots stay index-aligned. If
        /// the cursor ray misses the ground plane, no drag starts and no state besides the target
        /// list changes.
        /// </summary>
        private void BeginMoveDrag()
        {
            IReadOnlyCollection<SceneObject> selected = SelectionManager.Instance.Selected;
            if (selected.Count == 0) return;

            _moveDragTargets.Clear();
            foreach (SceneObject obj in selected)
            {
                if (obj != null) _moveDragTargets.Add(obj);
            }
            if (_moveDragTargets.Count == 0) return;

            if (!RaycastXZPlane(Input.mousePosition, out _moveDragStartHit)) return;

            _moveBeforeSnapshots = new TransformCommand.Snapshot[_moveDragTargets.Count];
            for (int i = 0; i < _moveDragTargets.Count; i++)
            {
                Transform t = _moveDragTargets[i].transform;
                _moveBeforeSnapshots[i] = new TransformCommand.Snapshot
                {
                    Target = t,
                    Position = t.position,
                    Rotation = t.rotation,
                    Scale = t.localScale
                };
            }

            _moveDragSnap = new SnapEngine(_moveDragTargets, _snapProviders);
            _isMoveDragging = true;
            // Hides the bar and blocks selection events from reopening it while objects move under
            // the cursor.
            SetVisible(false);
            ToolManager.Instance.InputConsumed = true;
        }

        /// <summary>
        /// Each offset is taken from the fixed start point and added to the saved start positions,
        /// not accumulated, so positions do not drift. For example, a start hit of (1,0,1) and a
        /// current hit of (3,0,0) give a delta of (2,0,-1), and an object that started at (5,0,5)
        /// goes to (7,0,4).
        /// </summary>
        private void UpdateMoveDrag()
        {
            ToolManager.Instance.InputConsumed = true;

            if (Input.GetMouseButton(0))
            {
                if (RaycastXZPlane(Input.mousePosition, out Vector3 currentHit))
                {
                    Vector3 rawDelta = currentHit - _moveDragStartHit;

                    // Holding either Alt key bypasses snapping for this frame, as does disabling
                    // it globally. A missing engine also yields no snap.
                    SnapResult snapResult = (SnapSettings.SnapEnabled
                        && !Input.GetKey(KeyCode.LeftAlt)
                        && !Input.GetKey(KeyCode.RightAlt))
                        ? _moveDragSnap?.Solve(rawDelta, Camera.main) ?? SnapResult.None
                        : SnapResult.None;

                    Vector3 appliedDelta = snapResult.HasSnap ? snapResult.SnappedDelta : rawDelta;

                    for (int i = 0; i < _moveDragTargets.Count; i++)
                    {
                        if (_moveDragTargets[i] == null) continue;
                        _moveDragTargets[i].transform.position = _moveBeforeSnapshots[i].Position + appliedDelta;
                    }
                    // Collisions are rechecked after every frame's move so safezone state follows
                    // the drag.
                    SafezoneManager.Instance.RecheckCollisions();

                    if (snapResult.HasSnap) SnapGuideOverlay.Instance.Show(in snapResult);
                    else SnapGuideOverlay.Instance.Hide();
                }
            }
            else
            {
                // Releasing the button ends the drag. A frame whose ray misses the plane leaves
                // objects at their last position but keeps the drag alive.
                EndMoveDrag();
            }
        }

        /// <summary>
        /// The objects have already moved, so the command is pushed without executing it again.
        /// Drags that changed nothing leave no undo entry. SetVisible(true) reopens the bar only if
        /// a selection remains.
        /// </summary>
        private void EndMoveDrag()
        {
            _isMoveDragging = false;
            _moveDragSnap = null;
            SnapGuideOverlay.Instance.Hide();

            if (_moveBeforeSnapshots != null && _moveDragTargets.Count > 0)
            {
                var afterSnapshots = new TransformCommand.Snapshot[_moveDragTargets.Count];
                for (int i = 0; i < _moveDragTargets.Count; i++)
                {
                    Transform t = _moveDragTargets[i].transform;
                    afterSnapshots[i] = new TransformCommand.Snapshot
                    {
                        Target = t,
                        Position = t.position,
                        Rotation = t.rotation,
                        Scale = t.localScale
                    };
                }

                var cmd = new TransformCommand(_moveBeforeSnapshots, afterSnapshots);
                if (!cmd.IsNoOp())
                    CommandManager.Instance.PushWithoutExecute(cmd);
            }
            _moveBeforeSnapshots = null;
            _moveDragTargets.Clear();
            SetVisible(true);
        }

        /// <summary>
        /// Intersects the cursor ray with the plane y = 0. For example, origin (0,10,0) with
        /// direction (0,-0.8,0.6) gives t = 12.5 and a hit at (0,0,7.5). Near-horizontal rays and
        /// hits behind the camera (t &lt; 0) return false.
        /// </summary>
        private static bool RaycastXZPlane(Vector3 screenPos, out Vector3 hit)
        {
            hit = Vector3.zero;
            Camera cam = Camera.main;
            if (cam == null) return false;
            Ray ray = cam.ScreenPointToRay(screenPos);
            if (Mathf.Abs(ray.direction.y) < 0.0001f) return false;
            float t = -ray.origin.y / ray.direction.y;
            if (t < 0) return false;
            hit = ray.origin + ray.direction * t;
            return true;
        }

        /// <summary>
        /// The selection is copied before the loop, and the scene's objects are gathered once.
        /// Sources without a local cached model path are skipped.
        /// </summary>
        private void OnDuplicate()
        {
            var sources = new List<SceneObject>(SelectionManager.Instance.Selected);
            if (sources.Count == 0) return;

            SceneObject[] allObjects = Object.FindObjectsByType<SceneObject>(FindObjectsSortMode.None);

            foreach (SceneObject src in sources)
            {
                if (src == null) continue;

                string productCode = src.ProductCode;
                string fbxPath = ModelFileCache.Instance.GetLocalPath(productCode);
                if (fbxPath == null) continue;

                var product = new Product
                {
                    code = productCode,
                    fbx_file = src.FbxUrl,
                    dwg_file = src.DwgUrl,
                };

                // Flip state and transform are read now, while the source exists, and used when
                // the load callback runs. Position goes to the loader, and rotation and scale are
                // copied in the callback.
                bool wasFlipped = SafezoneManager.Instance.IsFlipped(src);
                Transform srcTransform = src.transform;
                Vector3 duplicatePos = FindFreePlacement(src, allObjects);

                ModelLoader.Instance.LoadOrInstantiate(fbxPath, product, duplicatePos, null, (GameObject go) =>
                {
                    if (go == null) return;

                    go.transform.eulerAngles = srcTransform.eulerAngles;
                    go.transform.localScale = srcTransform.localScale;

                    var sceneObj = go.GetComponent<SceneObject>();
                    // Registering already applied the product's remembered flip.
                    if (sceneObj != null && wasFlipped && !SafezoneManager.Instance.IsFlipped(sceneObj))
                        SafezoneManager.Instance.FlipSafezone(sceneObj);
                });
            }
        }

        // --- Placement helpers ---

        private static readonly Vector3[] PlacementDirections = new Vector3[]
        {
            new Vector3(1, 0, 0),
            new Vector3(-1, 0, 0),
            new Vector3(0, 0, 1),
            new Vector3(0, 0, -1),
            new Vector3(1, 0, 1),
            new Vector3(-1, 0, 1),
            new Vector3(1, 0, -1),
            new Vector3(-1, 0, -1),
        };

        /// <summary>
        /// Half sizes come from the safezone polygon's bounding box, where polygon y is world z, or
        /// from the renderer bounds. Each step is a full width plus 0.5. With halfW 1 and halfD
        /// 0.5, the first candidates are +2.5 and -2.5 in x, then +1.5 and -1.5 in z, then the
        /// diagonals.
        /// </summary>
        private static Vector3 FindFreePlacement(SceneObject source, SceneObject[] allObjects)
        {
            float halfW, halfD;
            PathD srcPoly = SafezoneManager.Instance.GetWorldPolygon(source);
            if (srcPoly != null && srcPoly.Count >= 3)
            {
                double minX = double.MaxValue, maxX = double.MinValue;
                double minY = double.MaxValue, maxY = double.MinValue;
                foreach (PointD p in srcPoly)
                {
                    if (p.x < minX) minX = p.x;
                    if (p.x > maxX) maxX = p.x;
                    if (p.y < minY) minY = p.y;
                    if (p.y > maxY) maxY = p.y;
                }
                halfW = (float)(maxX - minX) * 0.5f;
                halfD = (float)(maxY - minY) * 0.5f;
            }
            else
            {
                Bounds b = source.Bounds;
                halfW = b.extents.x;
                halfD = b.extents.z;
            }
            const float spacing = 0.5f;

            foreach (Vector3 dir in PlacementDirections)
            {
                float offsetX = dir.x * (halfW * 2 + spacing);
                float offsetZ = dir.z * (halfD * 2 + spacing);

                Vector3 candidatePos = source.transform.position + new Vector3(offsetX, 0, offsetZ);

                if (!OverlapsAnyXZ(candidatePos, new Vector3(halfW, 0, halfD), source, allObjects))
                    return candidatePos;
            }

            // Rings 2 to 4 repeat the same eight directions at multiples of the step, in the same
            // order.
            for (int tier = 2; tier <= 4; tier++)
            {
                foreach (Vector3 dir in PlacementDirections)
                {
                    float offsetX = dir.x * (halfW * 2 + spacing) * tier;
                    float offsetZ = dir.z * (halfD * 2 + spacing) * tier;
                    Vector3 candidatePos = source.transform.position + new Vector3(offsetX, 0, offsetZ);

                    if (!OverlapsAnyXZ(candidatePos, new Vector3(halfW, 0, halfD), source, allObjects))
                        return candidatePos;
                }
            }

            // If every ring is occupied, the copy goes five steps along +x without any overlap
            // check.
            return source.transform.position + new Vector3((halfW * 2 + spacing) * 5f, 0, 0);
        }

        /// <summary>
        /// With a source polygon, the polygon is shifted by the candidate offset and intersected
        /// with each other object's polygon. Objects without a polygon are not checked in this
        /// mode, and candidateExtents is unused.
        /// </summary>
        private static bool OverlapsAnyXZ(Vector3 candidatePos, Vector3 candidateExtents, SceneObject excludeSource, SceneObject[] allObjects)
        {
            PathD srcPoly = SafezoneManager.Instance.GetWorldPolygon(excludeSource);
            if (srcPoly != null && srcPoly.Count >= 3)
            {
                double dx = candidatePos.x - excludeSource.transform.position.x;
                double dz = candidatePos.z - excludeSource.transform.position.z;

                var candidatePoly = new PathD(srcPoly.Count);
                foreach (PointD p in srcPoly)
                    candidatePoly.Add(new PointD(p.x + dx, p.y + dz));

                foreach (SceneObject obj in allObjects)
                {
                    if (obj == null || !obj.gameObject.activeInHierarchy) continue;
                    if (obj == excludeSource) continue;

                    PathD objPoly = SafezoneManager.Instance.GetWorldPolygon(obj);
                    if (objPoly == null || objPoly.Count < 3) continue;

                    // Precision 2 rounds coordinates to two decimals. A result only counts as
                    // overlap if its first path has at least three vertices.
                    var solution = Clipper.Intersect(
                        new PathsD { candidatePoly },
                        new PathsD { objPoly },
                        FillRule.NonZero, precision: 2);

                    if (solution != null && solution.Count > 0 && solution[0].Count >= 3)
                        return true;
                }
                return false;
            }

            // Fallback axis-aligned test on X/Z. The strict comparisons mean boxes that only touch
            // at an edge do not overlap.
            float candMinX = candidatePos.x - candidateExtents.x;
            float candMaxX = candidatePos.x + candidateExtents.x;
            float candMinZ = candidatePos.z - candidateExtents.z;
            float candMaxZ = candidatePos.z + candidateExtents.z;

            foreach (SceneObject obj in allObjects)
            {
                if (obj == null || !obj.gameObject.activeInHierarchy) continue;
                if (obj == excludeSource) continue;

                Bounds objBounds = obj.Bounds;
                if (candMinX < objBounds.max.x && candMaxX > objBounds.min.x &&
                    candMinZ < objBounds.max.z && candMaxZ > objBounds.min.z)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Opens switch mode for the first non-null selected object only.
        /// </summary>
        private void OnSwitchModel()
        {
            foreach (SceneObject obj in SelectionManager.Instance.Selected)
            {
                if (obj != null)
                {
                    ProductCardController.EnterSwitchMode(obj);
                    ProductCatalogOverlay.Instance.Show();
                    break;
                }
            }
        }

        /// <summary>
        /// The resulting flip state is stored per product code. When several selected objects share
        /// a code, the last one processed decides the stored value.
        /// </summary>
        private void OnFlipSafezone()
        {
            foreach (SceneObject obj in SelectionManager.Instance.Selected)
            {
                if (obj == null) continue;
                SafezoneManager.Instance.FlipSafezone(obj);
                SafezoneFlipPreferences.Set(obj.ProductCode, SafezoneManager.Instance.IsFlipped(obj));
            }
        }

        /// <summary>
        /// Exactly one class is enabled for Light or Dark. Any other theme value clears both.
        /// </summary>
        private static void ApplyThemeClass(VisualElement root, ShellTheme theme)
        {
            root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        /// <summary>
        /// A default instance has no inspector icons, so those buttons fall back to letters. Flip
        /// loads its icon from Resources, and panel settings are created and owned in Awake.
        /// </summary>
        private static void CreateDefault()
        {
            var go = new GameObject("[SelectionActionBar]");
            go.AddComponent<SelectionActionBar>();
        }

        /// <summary>
        /// Registration order is the left-to-right button order. Move has no callback because its
        /// pointer-down handler starts the drag.
        /// </summary>
        private void RegisterDefaultActions()
        {
            RegisterAction("info", infoIcon, "Properties", OnInfo);
            RegisterDivider();
            RegisterAction("move", moveIcon, "Move", null);
            RegisterAction("rotate", rotateIcon, "Rotate", () => RotationPopup.Instance.Show());
            var flipIcon = Resources.Load<Texture2D>("Icons/flip-horizontal");
            RegisterAction("flip-safezone", flipIcon, "Flip Safezone", OnFlipSafezone);
            RegisterDivider();
            RegisterAction("duplicate", duplicateIcon, "Duplicate", OnDuplicate);
            RegisterAction("switch", switchIcon, "Switch Model", OnSwitchModel);
            RegisterDivider();
            RegisterAction("delete", deleteIcon, "Delete", RequestDelete);
        }
    }
}
