/*
 * Toolbar button that asks ToolManager to switch to its tool on click and mirrors the active tool
 * in its UISelectableElement. It listens to OnToolChanged while enabled and syncs once on the
 * frame after Start. _syncing makes OnClick ignore calls made while SyncVisual changes the
 * selection.
 */
using UIOverhaul.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Associates a toolbar button with a ToolManager tool.
/// Button.onClick switches to its bound tool; the UISelectableElement selection state is kept
/// in sync with ToolManager's active tool.
/// </summary>
[RequireComponent(typeof(UISelectableElement))]
[RequireComponent(typeof(Button))]
public class ToolButton : MonoBehaviour
{
    [Header("Tool Binding")]
    [Tooltip("Which tool this button activates.")]
    [SerializeField] private ToolType toolType;

    public ToolType ToolType => toolType;

    private UISelectableElement _selectable;
    private bool _syncing;

    void Awake()
    {
        _selectable = GetComponent<UISelectableElement>();
        // Click-to-select is turned off so that the selected state comes only from SyncVisual.
        _selectable.SetClickToSelect(false);

        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    System.Collections.IEnumerator Start()
    {
        // Waits one frame so the first sync runs after the other Start methods of this frame.
        yield return null;

        if (ToolManager.Instance != null)
            SyncVisual(ToolManager.Instance.ActiveToolType);
    }

    void OnEnable()
    {
        if (ToolManager.Instance != null)
            ToolManager.Instance.OnToolChanged += OnToolChanged;
    }

    void OnDisable()
    {
        if (ToolManager.Instance != null)
            ToolManager.Instance.OnToolChanged -= OnToolChanged;
    }

    private void OnClick()
    {
        if (_syncing)
            return;

        ToolManager.Instance.SwitchTool(toolType);
    }

    private void OnToolChanged(ToolType active)
    {
        SyncVisual(active);
    }

    private void SyncVisual(ToolType active)
    {
        _syncing = true;

        // Select or Deselect is called only when the current state differs from the wanted one.
        if (active == toolType && !_selectable.IsSelected())
            _selectable.Select();
        else if (active != toolType && _selectable.IsSelected())
            _selectable.Deselect();

        _syncing = false;
    }
}
