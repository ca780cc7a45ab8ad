/*
 * Holds the current session (logged-in flag, token, auth id and profile) as a self-creating
 * singleton. Login runs AuthService.Login, then on a token runs AuthService.GetUserData, both as
 * coroutines on this object. Either outcome of the profile step raises OnLoginSuccess, while
 * OnLoginFailed is raised only when the first step fails. Logout resets the state and wipes stored
 * credentials without raising an event.
 */
using System;
using UnityEngine;

namespace UIOverhaul.Auth
{
    public class SessionManager : MonoBehaviour
    {
        private static SessionManager _instance;
        public static bool Exists => _instance != null;
        public static SessionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SessionManager]");
                    _instance = go.AddComponent<SessionManager>();
                }
                return _instance;
            }
        }

        public bool IsLoggedIn { get; private set; }
        public string Token { get; private set; }
        public string AuthId { get; private set; }
        public UserProfile CurrentUser { get; private set; }

        public event Action OnLoginSuccess;
        public event Action<string> OnLoginFailed;

        private void Awake()
        {
            if (_instance != null && _instance != this) { Destroy(gameObject); return; }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        public void Login(string email, string password, bool rememberMe)
        {
            // The coroutines belong to this MonoBehaviour, so destroying its GameObject stops them
            // and neither event fires.
            StartCoroutine(AuthService.Login(email, password,
                loginResponse =>
                {
                    // Stored before the profile request because that request sends it as the
                    // Bearer token.
                    Token = loginResponse.token;

                    // Credentials are saved only after the server has issued a token, so rejected
                    // passwords are never stored.
                    if (rememberMe)
                        CredentialStore.Save(email, password);
                    else
                        CredentialStore.Clear();

                    StartCoroutine(AuthService.GetUserData(Token,
                        userResponse =>
                        {
                            CurrentUser = userResponse.data;
                            AuthId = CurrentUser?.auth_id;
                            IsLoggedIn = true;
                            Debug.Log("[SessionManager] Login successful: " + CurrentUser?.name_surname);
                            OnLoginSuccess?.Invoke();
                        },
                        error =>
                        {
                            // A failed profile fetch still counts as logged in. CurrentUser and
                            // AuthId are not assigned in this branch.
                            IsLoggedIn = true;
                            Debug.LogWarning("[SessionManager] User data fetch failed: " + error);
                            OnLoginSuccess?.Invoke();
                        }));
                },
                error =>
                {
                    Debug.LogWarning("[SessionManager] Login failed: " + error);
                    OnLoginFailed?.Invoke(error);
                }));
        }

        public void Logout()
        {
            IsLoggedIn = false;
            Token = null;
            AuthId = null;
            CurrentUser = null;
            // Clearing storage means the login screen is not prefilled on its next creation.
            CredentialStore.Clear();
        }
    }
}
