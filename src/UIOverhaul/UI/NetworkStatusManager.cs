/*
 * Keeps one online/offline flag, starting online, and raises an event only when the flag flips.
 * Every five unscaled seconds, Update checks the platform's reachability: no reachability means
 * offline at once, otherwise the flag returns to online only while reported failures are under the
 * threshold. Network call sites feed ReportFailure and ReportSuccess: three failures in a row turn
 * the flag offline without waiting for a poll, and one success clears the count and turns it
 * online.
 */
using System;
using UnityEngine;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Singleton that polls <see cref="Application.internetReachability"/>
    /// every <see cref="PollInterval"/> seconds and broadcasts changes via
    /// <see cref="OnNetworkStatusChanged"/>.
    ///
    /// Unreachable on a poll flips offline immediately. Failures reported
    /// through <see cref="ReportFailure"/> flip offline only after
    /// <see cref="FailureThreshold"/> consecutive ones, so a single flaky
    /// call doesn't flash the indicator. <see cref="ReportSuccess"/> flips
    /// back online immediately.
    ///
    /// <para>External code can opt-in to faster detection by calling
    /// <see cref="ReportFailure"/> from a network call site — any timeout
    /// or HTTP 0 counts towards the threshold. This is what makes the
    /// indicator reflect degraded connections (e.g. cell handover) rather
    /// than just total loss.</para>
    /// </summary>
    public class NetworkStatusManager : MonoBehaviour
    {
        private static NetworkStatusManager _instance;
        public static NetworkStatusManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[NetworkStatusManager]");
                    // AddComponent runs Awake at once, which registers the object and keeps it
                    // across scene loads.
                    _instance = go.AddComponent<NetworkStatusManager>();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Lets callers check whether the manager exists without the Instance getter creating one.
        /// </summary>
        public static bool Exists => _instance != null;

        /// <summary>
        /// False = disconnected, true = connected. Default true so the
        /// chrome doesn't flash "disconnected" before the first poll lands.
        /// </summary>
        public bool IsOnline { get; private set; } = true;

        /// <summary>Fires only on actual transitions, never on idempotent sets.</summary>
        public event Action<bool> OnNetworkStatusChanged;

        private const float PollInterval = 5f;
        private const int FailureThreshold = 3;
        /// <summary>
        /// Accumulates unscaled time so polling continues even when Time.timeScale is 0.
        /// </summary>
        private float _pollTimer;
        /// <summary>
        /// Reset only by ReportSuccess; polls read it but never change it.
        /// </summary>
        private int _consecutiveFailures;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            _pollTimer += Time.unscaledDeltaTime;
            // Example: at 60 fps, about 300 frames pass between polls. The timer resets to 0,
            // dropping any overshoot.
            if (_pollTimer < PollInterval) return;
            _pollTimer = 0f;

            // Application.internetReachability is fast but optimistic — it
            // says "you're on Wi-Fi" even when the captive portal is mid-login.
            // We combine it with the explicit-failure path: hard-zero
            // reachability flips us offline immediately, anything else needs
            // the call-site to call ReportFailure() to accrue.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                SetOnline(false);
            }
            else if (_consecutiveFailures < FailureThreshold)
            {
                // Once failures reach three, a poll leaves the state unchanged even when
                // reachability is present, so only ReportSuccess brings the flag back online.
                SetOnline(true);
            }
        }

        /// <summary>
        /// External code can opt-in to faster reactivity by calling this on a
        /// successful network round-trip (cancels accumulated failures and
        /// flips back online immediately).
        /// </summary>
        public void ReportSuccess()
        {
            _consecutiveFailures = 0;
            SetOnline(true);
        }

        /// <summary>
        /// Called when an actual network call fails (timeout / HTTP 0).
        /// Counts toward the offline threshold, so degraded-but-not-dead
        /// connections surface faster than waiting for the next 5s poll.
        /// </summary>
        public void ReportFailure()
        {
            // The first and second failures change nothing visible, the third sets the flag
            // offline, and further failures keep counting.
            _consecutiveFailures++;
            if (_consecutiveFailures >= FailureThreshold)
                SetOnline(false);
        }

        private void SetOnline(bool online)
        {
            // This guard is what keeps the event to real transitions, for polls and reports alike.
            if (IsOnline == online) return;
            IsOnline = online;
            OnNetworkStatusChanged?.Invoke(online);
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }
    }
}
