/*
 * Shows one modal error box with a title, a read-only multiline message, a button that copies the
 * message to the clipboard, and a Close button. The static Show creates the dialog on first use.
 * Awake builds the UI Toolkit tree, follows the app shell theme and starts hidden. Showing claims
 * the single slot in OverlayManager, which dismisses any other open overlay. Closing by button, by
 * Escape or by a click on the backdrop hides the dialog and frees the slot, and another overlay
 * registering closes it through Dismiss.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UIOverhaul.UI.Shell;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Modal error dialog for messages that do not belong in the 2D corner toast.
    /// Uses the app shell theme tokens so the dialog matches the current theme.
    /// </summary>
    public class ErrorDialog : MonoBehaviour, IDismissable
    {
        public static ErrorDialog Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ErrorDialog]");
                    // A dialog created lazily here persists across scene loads. AddComponent runs
                    // Awake immediately, so the UI is built before Show uses it.
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ErrorDialog>();
                }

                return _instance;
            }
        }

        private static ErrorDialog _instance;
        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _backdrop;
        private VisualElement _panel;
        private Label _titleLabel;
        private TextField _messageField;
        private bool _isVisible;

        public static void Show(string title, string message)
        {
            Instance.ShowInternal(title, message);
        }

        /// <summary>
        /// Order matters: the UIDocument must exist before BuildUI reads its root, and _root must
        /// exist before SyncTheme and HideInternal style it.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            SetupUIDocument();
            BuildUI();
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;
            // HideInternal rather than Close, because nothing has registered with OverlayManager
            // yet.
            HideInternal();
        }

        private void OnDestroy()
        {
            if (AppShell.Instance != null)
            {
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            }

            // Clearing the static field lets the next Instance access build a fresh dialog instead
            // of returning a destroyed one.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void Update()
        {
            // Esc closes the modal. Mouse-click on the backdrop still works
            // (see BuildUI).
            if (_isVisible && Input.GetKeyDown(KeyCode.Escape))
                Close();
        }

        // ----- IDismissable ---------------------------------------------
        // Another overlay claimed the screen — hide so it's the only one up.
        void IDismissable.Dismiss() => Close();

        /// <summary>
        /// Calling Show while the dialog is already visible only replaces the text, because
        /// Register sees the same overlay and returns early.
        /// </summary>
        private void ShowInternal(string title, string message)
        {
            // A null or empty title falls back to "Error", and a null message becomes an empty
            // string.
            _titleLabel.text = string.IsNullOrEmpty(title) ? "Error" : title;
            _messageField.value = message ?? string.Empty;
            // Take the active slot AFTER updating content. Closes any other
            // modal that's currently mounted.
            OverlayManager.Instance.Register(this);
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Hides first, then frees the slot. When this runs from Dismiss, the new overlay already
        /// holds the slot, so Unregister ignores this call.
        /// </summary>
        private void Close()
        {
            HideInternal();
            OverlayManager.Instance.Unregister(this);
        }

        private void HideInternal()
        {
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
        }

        private void SyncTheme(ShellTheme theme)
        {
            // Both classes are set on every call, so switching themes removes the old class as
            // well as adding the new one.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            var ps = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (ps != null)
            {
                // The shared resource is assigned itself, not a copy. If it is missing, the
                // document keeps whatever panel settings it has.
                _doc.panelSettings = ps;
            }

            _doc.sortingOrder = 200f;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;

            var styleSheet = Resources.Load<StyleSheet>("AppShell");
            if (styleSheet != null) _root.styleSheets.Add(styleSheet);

            _backdrop = new VisualElement();
            _backdrop.AddToClassList("error-dialog-backdrop");
            // Click outside the panel to dismiss — matches the other modals.
            _backdrop.RegisterCallback<ClickEvent>(evt => {
                // The target check ignores clicks that bubble up from the panel or its buttons, so
                // only a click on the bare backdrop closes the dialog.
                if (evt.target == _backdrop) Close();
            });
            _root.Add(_backdrop);

            _panel = new VisualElement();
            _panel.AddToClassList("error-dialog-panel");
            _panel.pickingMode = PickingMode.Position;
            _backdrop.Add(_panel);

            _titleLabel = new Label("Error");
            _titleLabel.AddToClassList("error-dialog-title");
            _panel.Add(_titleLabel);

            // A read-only multiline TextField, rather than a Label, lets the user select and
            // scroll long details.
            _messageField = new TextField { multiline = true, isReadOnly = true };
            _messageField.AddToClassList("error-dialog-message");
            _panel.Add(_messageField);

            // ------- actions: Copy / OK side by side ----------------------
            var actions = new VisualElement();
            actions.AddToClassList("error-dialog-buttons");

            // Copy comes FIRST in the DOM (left of Close) so the primary
            // action sits on the right, and Tab order through the dialog
            // hits Copy before Close.
            var copyBtn = new Button(() => {
                // Copies exactly what the field shows: the message passed to Show, or an empty
                // string.
                GUIUtility.systemCopyBuffer = _messageField.value;
            }) { text = "Copy details" };
            copyBtn.AddToClassList("error-dialog-btn");
            copyBtn.AddToClassList("error-dialog-btn--secondary");
            actions.Add(copyBtn);

            var okBtn = new Button(Close) { text = "Close" };
            okBtn.AddToClassList("error-dialog-btn");
            okBtn.AddToClassList("error-dialog-btn--primary");
            actions.Add(okBtn);

            _panel.Add(actions);
        }
    }
}
