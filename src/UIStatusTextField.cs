using UIOverhaul.UI.Shell;
using UnityEngine;

/// <summary>
/// Compatibility shim. Delegates to the new AppShell status bar when available.
/// </summary>
public class UIStatusTextField : MonoBehaviour
{
    private static UIStatusTextField _legacyInstance;

    [Header("Default Text (shown when nothing is hovered)")]
    [SerializeField] private string defaultText = "";

    private void Awake()
    {
        // Only one instance ever needed
        if (_legacyInstance != null && _legacyInstance != this)
        {
            Destroy(this);
            return;
        }
        _legacyInstance = this;

        // Forward default text to AppShell
        var shell = AppShell.Instance;
        if (shell?.StatusBar != null)
            shell.StatusBar.SetDefaultTooltip(defaultText);
    }

    private void OnDestroy()
    {
        if (_legacyInstance == this)
            _legacyInstance = null;
    }

    /// <summary>
    /// Show tooltip text in the status bar.
    /// </summary>
    public static void Show(string text)
    {
        var shell = AppShell.Instance;
        if (shell?.StatusBar != null)
            shell.StatusBar.ShowTooltip(text);
    }

    /// <summary>
    /// Clear the tooltip and revert to default text.
    /// </summary>
    public static void Clear()
    {
        var shell = AppShell.Instance;
        if (shell?.StatusBar != null)
            shell.StatusBar.ClearTooltip();
    }
}
