/*
 * Holds, as a plain C# singleton created on first access, at most one active IDismissable.
 * Registering a new overlay swaps it in and then dismisses the previous one. Unregistering clears
 * the slot only for the overlay that currently holds it.
 */
using System;

namespace UIOverhaul.UI
{
    /// <summary>
    /// Single-active-overlay registry. Every <see cref="IDismissable"/>
    /// calls <see cref="Register"/> when it becomes visible and
    /// <see cref="Unregister"/> when it hides (or gets dismissed). The
    /// registry is the source of truth for "which modal currently has the
    /// screen". Only ONE overlay is visible at a time — opening a second
    /// one dismisses the first.
    /// </summary>
    public class OverlayManager
    {
        private static OverlayManager _instance;
        public static OverlayManager Instance => _instance ?? (_instance = new OverlayManager());

        /// <summary>The single overlay currently on screen, or null when none.</summary>
        public IDismissable Active => _active;
        private IDismissable _active;

        /// <summary>
        /// Mark <paramref name="overlay"/> as the new active overlay. If a
        /// DIFFERENT overlay is currently active, calls its
        /// <see cref="IDismissable.Dismiss"/> after taking the slot.
        ///
        /// No-op when re-registering the active overlay (e.g. a Show() method
        /// firing twice); doesn't re-trigger the dismiss cascade.
        /// </summary>
        public void Register(IDismissable overlay)
        {
            // Null is ignored, so it cannot clear the slot; use Unregister for that.
            if (overlay == null) return;
            if (ReferenceEquals(_active, overlay)) return;
            var prev = _active;
            // The slot changes before Dismiss runs, so when the old overlay's hide path calls
            // Unregister on itself, the reference check fails and the new overlay stays active.
            _active = overlay;
            prev?.Dismiss();
        }

        /// <summary>
        /// Clear the active slot. Called from each overlay's hide path so
        /// a future <see cref="Register"/> doesn't trigger a stale dismiss.
        /// Ignored if a different overlay is currently active — that
        /// overlay owns the slot now.
        /// </summary>
        public void Unregister(IDismissable overlay)
        {
            // Reference equality is used, so a stale overlay hiding late cannot evict the current
            // one.
            if (ReferenceEquals(_active, overlay))
                _active = null;
        }
    }
}
