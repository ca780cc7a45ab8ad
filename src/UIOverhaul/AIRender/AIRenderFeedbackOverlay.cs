/*
 * Shows a lazily created, scene-persistent modal that collects a star rating, optional suggestion
 * text and a yes/no flag, previews the attached PNG, and passes them to
 * AIRenderFeedbackService.Submit as a coroutine. The whole UI tree is built once in Awake, so the
 * cached element fields stay valid for the component's lifetime and are reused by ResetForm,
 * SetRating and OnSubmit on every opening. Show stores the bytes, resets the form, rebuilds the
 * thumbnail and reveals the root; Close hides it again. _isSubmitting blocks Close and disables
 * Submit and Cancel until OnSubmitComplete clears it. The result then closes the form, shows an
 * inline message for validation errors, or opens an ErrorDialog.
 */
using System.Collections.Generic;
using UIOverhaul.Auth;
using UIOverhaul.Tools;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.AIRender
{
    /// <summary>
    /// Modal form for rating an AI render preview. Collects a 1–5 star rating,
    /// free-text suggestions and a "different product" flag, attaches the source
    /// render PNG, and submits to the feedback service.
    /// Singleton MonoBehaviour with its own UIDocument at sortingOrder 180 so
    /// it sits above the History Popup (160).
    /// </summary>
    public class AIRenderFeedbackOverlay : MonoBehaviour, IDismissable
    {
        /// <summary>
        /// Drives both the TextField maxLength and the "n / 500" counter text; the service
        /// truncates to the same number.
        /// </summary>
        private const int MaxSuggestionsChars = 500;

        /// <summary>
        /// Assigned in Awake rather than in the getter, because AddComponent runs Awake
        /// synchronously before the getter returns.
        /// </summary>
        private static AIRenderFeedbackOverlay _instance;
        /// <summary>
        /// The first access creates a GameObject kept across scene loads, so Show can be called
        /// without placing the overlay in a scene.
        /// </summary>
        public static AIRenderFeedbackOverlay Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[AIRenderFeedbackOverlay]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AIRenderFeedbackOverlay>();
                }
                return _instance;
            }
        }

        private UIDocument _doc;
        private VisualElement _root;
        private VisualElement _panel;

        private VisualElement _thumbImage;
        private Texture2D _thumbTexture;
        private byte[] _renderBytes;

        private readonly List<Button> _starButtons = new List<Button>(5);
        private int _rating;

        private TextField _suggestionsField;
        private Label _charCount;
        private Toggle _differentProductToggle;
        private Label _statusLabel;
        private Button _submitBtn;
        private Button _cancelBtn;

        private bool _isSubmitting;
        private bool _isVisible;

        public bool IsVisible => _isVisible;

        /// <summary>Opens the overlay for a history item. render may be null when the cached bytes are gone.</summary>
        public static void Show(byte[] renderPng)
        {
            Instance.ShowInternal(renderPng);
        }

        private void Awake()
        {
            // A second component, for example one placed by hand, destroys its own GameObject so
            // only one overlay and one theme subscription exist.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;

            // SetupUIDocument must run first, because BuildUI reads _doc.rootVisualElement.
            SetupUIDocument();
            BuildUI();
            SyncTheme(AppShell.Instance.CurrentTheme);
            AppShell.Instance.OnThemeChanged += SyncTheme;

            // Starts hidden; only ShowInternal sets the root back to Flex.
            _root.style.display = DisplayStyle.None;
        }

        private void OnDestroy()
        {
            // Unsubscribes so AppShell does not call SyncTheme on a destroyed component.
            if (AppShell.Instance != null)
                AppShell.Instance.OnThemeChanged -= SyncTheme;
            // Textures created with new Texture2D are Unity objects and are released only by
            // Destroy, not by garbage collection.
            if (_thumbTexture != null) Destroy(_thumbTexture);
            // The check stops a destroyed duplicate from clearing the reference to the live
            // overlay.
            if (_instance == this) _instance = null;
        }

        private void Update()
        {
            // Escape goes through Close, so it has no effect while a submission is in flight.
            if (_isVisible && Input.GetKeyDown(KeyCode.Escape))
                Close();
        }

        // IDismissable — lets the dock collapse the overlay via outside-pointer-down.
        void IDismissable.Dismiss() { Close(); }

        private void SetupUIDocument()
        {
            _doc = gameObject.AddComponent<UIDocument>();
            // If the asset is missing, the UIDocument keeps its default panel settings.
            var panelSettings = Resources.Load<PanelSettings>("DefaultPanelSettings");
            if (panelSettings != null)
                _doc.panelSettings = panelSettings;

            // Above History Popup (160) so it never renders behind it.
            _doc.sortingOrder = 180f;
        }

        private void BuildUI()
        {
            _root = _doc.rootVisualElement;
            _root.pickingMode = PickingMode.Position;

            var stylesheet = Resources.Load<StyleSheet>("AIRenderOverlay");
            if (stylesheet != null) _root.styleSheets.Add(stylesheet);

            var backdrop = new VisualElement();
            backdrop.AddToClassList("air-backdrop");
            // Clicks inside the panel bubble up to the backdrop, so comparing the target restricts
            // dismissal to clicks on the backdrop area itself.
            backdrop.RegisterCallback<ClickEvent>(evt =>
            {
                if (evt.target == backdrop) Close();
            }, TrickleDown.NoTrickleDown);
            _root.Add(backdrop);

            _panel = new VisualElement();
            _panel.AddToClassList("air-feedback-panel");
            _panel.pickingMode = PickingMode.Position;
            // The panel is a child of the backdrop, which is what makes the target check above
            // necessary.
            backdrop.Add(_panel);

            BuildHeader(_panel);

            var body = new VisualElement();
            body.AddToClassList("air-feedback-body");
            _panel.Add(body);

            BuildThumbnail(body);
            BuildStars(body);
            BuildSuggestions(body);
            BuildDifferentProductToggle(body);
            BuildStatus(body);
            // The footer is added to the panel rather than the body, so it sits below the body
            // content.
            BuildActions(_panel);
        }

        private void BuildHeader(VisualElement parent)
        {
            var header = new VisualElement();
            header.AddToClassList("air-header");

            var title = new Label("Rate this render");
            title.AddToClassList("air-title");
            header.Add(title);

            var closeBtn = new Button(Close) { text = "✕" };
            closeBtn.AddToClassList("air-close-btn");
            header.Add(closeBtn);

            parent.Add(header);
        }

        private void BuildThumbnail(VisualElement parent)
        {
            _thumbImage = new VisualElement();
            _thumbImage.AddToClassList("air-feedback-thumb");
            parent.Add(_thumbImage);
        }

        private void BuildStars(VisualElement parent)
        {
            var label = new Label("Rating");
            label.AddToClassList("air-field-label");
            parent.Add(label);

            var starRow = new VisualElement();
            starRow.AddToClassList("air-feedback-stars");

            // Clearing first keeps the list at exactly five buttons if the stars are ever built
            // again.
            _starButtons.Clear();
            for (int i = 1; i <= 5; i++)
            {
                // Copies the loop variable so each lambda captures its own value; the third star
                // calls SetRating(3).
                int rating = i;
                var star = new Button(() => SetRating(rating)) { text = "★" };
                star.AddToClassList("air-star-btn");
                starRow.Add(star);
                _starButtons.Add(star);
            }

            parent.Add(starRow);
        }

        private void BuildSuggestions(VisualElement parent)
        {
            var label = new Label("Suggestions (optional)");
            label.AddToClassList("air-field-label");
            parent.Add(label);

            _suggestionsField = new TextField
            {
                multiline = true,
                maxLength = MaxSuggestionsChars
            };
            _suggestionsField.AddToClassList("air-feedback-textarea");
            _suggestionsField.RegisterValueChangedCallback(evt =>
            {
                // A null value counts as 0, so the counter reads "0 / 500".
                int len = evt.newValue?.Length ?? 0;
                _charCount.text = $"{len} / {MaxSuggestionsChars}";
            });
            // While the field has focus, ToolManager.UITextFieldHasFocus is set to true, and it is
            // reset when focus leaves.
            _suggestionsField.RegisterCallback<FocusInEvent>(_ => SetTextFieldFocus(true), TrickleDown.NoTrickleDown);
            _suggestionsField.RegisterCallback<FocusOutEvent>(_ => SetTextFieldFocus(false), TrickleDown.NoTrickleDown);
            parent.Add(_suggestionsField);

            _charCount = new Label($"0 / {MaxSuggestionsChars}");
            _charCount.AddToClassList("air-feedback-charcount");
            parent.Add(_charCount);
        }

        private void BuildDifferentProductToggle(VisualElement parent)
        {
            _differentProductToggle = new Toggle("I'd prefer a different product");
            _differentProductToggle.AddToClassList("air-feedback-toggle");
            parent.Add(_differentProductToggle);
        }

        private void BuildStatus(VisualElement parent)
        {
            _statusLabel = new Label(string.Empty);
            _statusLabel.AddToClassList("air-feedback-status");
            _statusLabel.style.display = DisplayStyle.None;
            parent.Add(_statusLabel);
        }

        private void BuildActions(VisualElement parent)
        {
            var footer = new VisualElement();
            footer.AddToClassList("air-footer");

            _cancelBtn = new Button(Close) { text = "Cancel" };
            _cancelBtn.AddToClassList("air-action-btn");
            footer.Add(_cancelBtn);

            _submitBtn = new Button(OnSubmit) { text = "Submit" };
            _submitBtn.AddToClassList("air-action-btn");
            _submitBtn.AddToClassList("air-action-save");
            // Starts disabled because no rating has been chosen; UpdateSubmitState enables it once
            // _rating is at least 1.
            _submitBtn.SetEnabled(false);
            footer.Add(_submitBtn);

            parent.Add(footer);
        }

        // ─── Show/close ───────────────────────────────────────────

        private void ShowInternal(byte[] renderPng)
        {
            _renderBytes = renderPng;
            // ResetForm runs before the root is shown, so values from the previous opening never
            // appear on screen.
            ResetForm();
            UpdateThumbnail();

            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
            // Focus is given only after the root is displayed.
            _suggestionsField?.Focus();
        }

        private void Close()
        {
            // Stay open while a submission is in flight; the result callback closes or reports.
            if (_isSubmitting) return;
            // Clears the ToolManager flag directly instead of waiting for a FocusOut event from
            // the hidden field.
            SetTextFieldFocus(false);
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
        }

        private static void SetTextFieldFocus(bool focused)
        {
            if (ToolManager.Instance != null)
                ToolManager.Instance.UITextFieldHasFocus = focused;
        }

        private void ResetForm()
        {
            // Zero means no rating: every star becomes inactive and UpdateSubmitState disables
            // Submit.
            _rating = 0;
            UpdateStarVisuals();

            if (_suggestionsField != null)
                _suggestionsField.value = string.Empty;

            if (_differentProductToggle != null)
                _differentProductToggle.value = false;

            if (_charCount != null)
                _charCount.text = $"0 / {MaxSuggestionsChars}";

            ClearStatus();
            _isSubmitting = false;
            UpdateSubmitState();
        }

        // ─── Visual updates ───────────────────────────────────────

        private void UpdateThumbnail()
        {
            // Destroys the previous preview texture so repeated openings do not accumulate
            // textures.
            if (_thumbTexture != null)
            {
                Destroy(_thumbTexture);
                _thumbTexture = null;
            }

            if (_renderBytes == null || _renderBytes.Length == 0)
            {
                // History item's cached bytes are gone (e.g. across app restarts).
                // Hide the preview rather than showing a blank box.
                _thumbImage.style.display = DisplayStyle.None;
                return;
            }

            // The 2×2 size is only a starting size; LoadImage resizes the texture to the PNG's
            // dimensions when decoding succeeds.
            _thumbTexture = new Texture2D(2, 2);
            if (_thumbTexture.LoadImage(_renderBytes))
            {
                _thumbImage.style.display = DisplayStyle.Flex;
                _thumbImage.style.backgroundImage = new StyleBackground(_thumbTexture);
            }
            else
            {
                // When decoding fails, the preview is hidden; the texture is still released on the
                // next call or in OnDestroy.
                _thumbImage.style.display = DisplayStyle.None;
            }
        }

        private void SyncTheme(ShellTheme theme)
        {
            // Each class is toggled separately, so Light or Dark applies exactly one of them and
            // any other theme value applies neither.
            _root.EnableInClassList("theme-light", theme == ShellTheme.Light);
            _root.EnableInClassList("theme-dark", theme == ShellTheme.Dark);
        }

        private void SetRating(int rating)
        {
            // Values outside 1–5 are clamped, so the form never holds a rating the service would
            // have to adjust.
            _rating = Mathf.Clamp(rating, 1, 5);
            UpdateStarVisuals();
            UpdateSubmitState();
        }

        private void UpdateStarVisuals()
        {
            // Stars whose index is below the rating light up; a rating of 3 activates indices 0, 1
            // and 2.
            for (int i = 0; i < _starButtons.Count; i++)
                _starButtons[i].EnableInClassList("air-star-btn--active", i < _rating);
        }

        private void UpdateSubmitState()
        {
            if (_submitBtn == null) return;
            // Submit is enabled only when idle and a rating is set; the label reads "Submitting…"
            // while a request is in flight.
            _submitBtn.SetEnabled(!_isSubmitting && _rating >= 1);
            _submitBtn.text = _isSubmitting ? "Submitting…" : "Submit";
        }

        private void ShowStatus(string message, bool isError)
        {
            if (_statusLabel == null) return;
            _statusLabel.text = message ?? string.Empty;
            _statusLabel.EnableInClassList("air-feedback-status--error", isError);
            // A null or empty message hides the label; ClearStatus relies on this.
            _statusLabel.style.display = string.IsNullOrEmpty(message) ? DisplayStyle.None : DisplayStyle.Flex;
        }

        private void ClearStatus()
        {
            ShowStatus(null, false);
        }

        // ─── Submit ───────────────────────────────────────────────

        private void OnSubmit()
        {
            if (_isSubmitting) return;

            // Submit is already disabled at rating 0, so this check only matters if OnSubmit is
            // reached another way.
            if (_rating < 1)
            {
                ShowStatus("Please select a rating from 1 to 5.", isError: true);
                return;
            }

            // State is set before the coroutine starts because Submit can call OnSubmitComplete at
            // once (no token), and that callback must run after these changes so it can undo them.
            _isSubmitting = true;
            UpdateSubmitState();
            _cancelBtn.SetEnabled(false);
            ClearStatus();

            string suggestions = _suggestionsField?.value ?? string.Empty;
            bool differentProduct = _differentProductToggle?.value ?? false;

            StartCoroutine(AIRenderFeedbackService.Submit(
                _rating,
                suggestions,
                differentProduct,
                _renderBytes,
                OnSubmitComplete));
        }

        private void OnSubmitComplete(AIRenderFeedbackService.Result result)
        {
            // Resets the submission state first, so the Close call below is not blocked by the
            // in-flight guard.
            _isSubmitting = false;
            _cancelBtn.SetEnabled(true);
            UpdateSubmitState();

            if (result.Success)
            {
                Close();
                return;
            }

            // Only 422 responses stay inline in the form; 401 and every other failure go to the
            // dialog, and the form stays open.
            if (result.StatusCode == AIRenderFeedbackService.StatusValidation)
            {
                ShowStatus(result.Error ?? "Validation failed.", isError: true);
                return;
            }

            // Auth expiry or network/server failure — show an alert popup.
            ErrorDialog.Show("Feedback submission failed", result.Error ?? "Unknown error.");
        }
    }
}
