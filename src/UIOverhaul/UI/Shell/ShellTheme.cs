// The shell's colour theme: AppShell holds the current one and every panel and overlay restyles itself on OnThemeChanged.
namespace UIOverhaul.UI.Shell
{
    public enum ShellTheme
    {
        Light,
        Dark
    }
}
