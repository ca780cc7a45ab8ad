/*
 * Builds a login overlay in code on its own UIDocument and PanelSettings, and prefills it from
 * CredentialStore when remembered details exist. Sign-in hands off to SessionManager.Login, then
 * waits for SessionManager's OnLoginSuccess or OnLoginFailed event to clear the spinner and either
 * hide the overlay or show the error. NetworkStatusManager's status event enables or disables the
 * sign-in button. Subscriptions made in Awake are removed in OnDestroy, which also destroys the
 * panel settings this component created.
 */
using UIOverhaul.UI;
using UIOverhaul.Utilities;
using UnityEngine;
using UnityEngine.UIElements;

namespace UIOverhaul.Auth
{
    public class LoginScreen : MonoBehaviour
    {
        private static LoginScreen _instance;
        /// <summary>
        /// AddComponent runs Awake immediately, so a screen created here is fully built and
        /// subscribed before the getter returns.
        /// </summary>
        public static LoginScreen Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[LoginScreen]");
                    _instance = go.AddComponent<LoginScreen>();
                }
                return _instance;
            }
        }

        private UIDocument _uiDocument;
        private PanelSettings _panelSettings;

        private VisualElement _overlay;
        private TextField _emailField;
        private TextField _passwordField;
        private Toggle _rememberToggle;
        private Button _loginBtn;
        private Button _registerBtn;
        private Label _errorLabel;
        private Label _spinnerLabel;

        private void Awake()
        {
            // The duplicate returns before building anything. When its OnDestroy runs, removing
            // handlers it never added does nothing, and its null panel settings are skipped.
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
            // These panel settings belong to this component and are destroyed in OnDestroy.
            _panelSettings = PanelSettingsFactory.CreateOwned(300);
            _uiDocument = gameObject.AddComponent<UIDocument>();
            _uiDocument.panelSettings = _panelSettings;
            // BuildUI must run first because BindEvents and LoadSavedCredentials both use the
            // fields it creates.
            BuildUI();
            BindEvents();
            LoadSavedCredentials();
        }

        private void OnDestroy()
        {
            // Checking Exists first avoids going through Instance during teardown; for
            // SessionManager, Instance would create a fresh object.
            if (NetworkStatusManager.Exists)
                NetworkStatusManager.Instance.OnNetworkStatusChanged -= OnNetworkStatusChanged;

            if (SessionManager.Exists)
            {
                SessionManager.Instance.OnLoginSuccess -= OnLoginSuccess;
                SessionManager.Instance.OnLoginFailed -= OnLoginFailed;
            }

            if (_panelSettings != null)
                Destroy(_panelSettings);

            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// Going offline disables sign-in and writes a message. Coming back online clears the text
        /// but leaves the label's display as it was.
        /// </summary>
        private void OnNetworkStatusChanged(bool online)
        {
            if (_loginBtn != null) _loginBtn.SetEnabled(online);
            if (_errorLabel != null) _errorLabel.text = online ? "" : "No internet connection";
        }

        public void Show()
        {
            if (_overlay != null) _overlay.style.display = DisplayStyle.Flex;
        }

        public void Hide()
        {
            if (_overlay != null) _overlay.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// The root is stretched to fill the panel and ignores pointer events, while the overlay
        /// accepts them. Element names and classes act as selectors for the optional LoginScreen
        /// style sheet; if it or the logo texture is missing, default styling is used.
        /// </summary>
        private void BuildUI()
        {
            var root = _uiDocument.rootVisualElement;
            var sheet = Resources.Load<StyleSheet>("LoginScreen");
            if (sheet != null) root.styleSheets.Add(sheet);

            root.pickingMode = PickingMode.Ignore;
            root.style.position = Position.Absolute;
            root.style.left = 0; root.style.top = 0;
            root.style.right = 0; root.style.bottom = 0;

            _overlay = new VisualElement { name = "login-overlay" };
            _overlay.pickingMode = PickingMode.Position;

            var card = new VisualElement { name = "login-card" };

            var logo = new VisualElement { name = "login-logo" };
            var logoTex = Resources.Load<Texture2D>("Icons/alvobex-logo-cmr-2111");
            if (logoTex != null) logo.style.backgroundImage = new StyleBackground(logoTex);
            card.Add(logo);

            var emailLabel = new Label("Email") { };
            emailLabel.AddToClassList("login-field-label");
            card.Add(emailLabel);
            _emailField = new TextField { name = "login-email" };
            _emailField.AddToClassList("login-input");
            card.Add(_emailField);

            var passLabel = new Label("Password");
            passLabel.AddToClassList("login-field-label");
            card.Add(passLabel);
            _passwordField = new TextField { name = "login-password" };
            _passwordField.isPasswordField = true;
            _passwordField.AddToClassList("login-input");
            card.Add(_passwordField);

            var rememberRow = new VisualElement { name = "login-remember-row" };
            _rememberToggle = new Toggle { name = "login-remember-toggle" };
            // Starts checked, so remembering the credentials is on unless the user clears it.
            _rememberToggle.value = true;
            rememberRow.Add(_rememberToggle);
            var rememberLabel = new Label("Remember Me") { name = "login-remember-label" };
            rememberRow.Add(rememberLabel);
            card.Add(rememberRow);

            _errorLabel = new Label { name = "login-error" };
            card.Add(_errorLabel);

            _spinnerLabel = new Label("Signing in...") { name = "login-spinner" };
            card.Add(_spinnerLabel);

            _loginBtn = new Button { name = "login-btn", text = "Sign In" };
            card.Add(_loginBtn);

            _registerBtn = new Button { name = "login-register-btn", text = "Don't have an account? Sign up" };
            card.Add(_registerBtn);

            _overlay.Add(card);
            root.Add(_overlay);
        }

        private void BindEvents()
        {
            _loginBtn.clicked += OnLoginClicked;
            _registerBtn.clicked += OnRegisterClicked;
            NetworkStatusManager.Instance.OnNetworkStatusChanged += OnNetworkStatusChanged;
            // Enter in the password field submits the form. Enter in the email field only moves
            // focus to the password field.
            _passwordField.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                    OnLoginClicked();
            }, TrickleDown.NoTrickleDown);
            _emailField.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
                    _passwordField.Focus();
            }, TrickleDown.NoTrickleDown);

            SessionManager.Instance.OnLoginSuccess += OnLoginSuccess;
            SessionManager.Instance.OnLoginFailed += OnLoginFailed;
        }

        private void OnLoginClicked()
        {
            // Only the email is trimmed; any spaces in the password are sent as typed.
            string email = _emailField.value?.Trim();
            string password = _passwordField.value;

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                ShowError("Email and password are required.");
                return;
            }

            // Entering the loading state disables the button until SessionManager raises one of
            // its events.
            SetLoading(true);
            SessionManager.Instance.Login(email, password, _rememberToggle.value);
        }

        private void OnRegisterClicked()
        {
            Application.OpenURL("https://portal.example/en/login?p=register");
        }

        private void OnLoginSuccess()
        {
            SetLoading(false);
            Hide();
        }

        private void OnLoginFailed(string error)
        {
            SetLoading(false);
            ShowError(error);
        }

        private void LoadSavedCredentials()
        {
            if (CredentialStore.TryLoad(out string email, out string password))
            {
                _emailField.value = email;
                _passwordField.value = password;
                // Keeps the toggle in line with the stored remember flag.
                _rememberToggle.value = true;
            }
        }

        private void ShowError(string message)
        {
            _errorLabel.text = message;
            _errorLabel.style.display = DisplayStyle.Flex;
        }

        private void SetLoading(bool loading)
        {
            // After loading ends, the button comes back only if the network is online. Example: a
            // failed login while offline leaves it disabled.
            _loginBtn.SetEnabled(!loading && NetworkStatusManager.Instance.IsOnline);
            _spinnerLabel.style.display = loading ? DisplayStyle.Flex : DisplayStyle.None;
            // Hides any earlier error during a new attempt; ShowError displays the label again.
            if (loading) _errorLabel.style.display = DisplayStyle.None;
        }
    }
}
