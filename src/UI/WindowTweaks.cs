using System.Windows;
using System.Windows.Input;

namespace Tyrypyry.UI;

/// <summary>
/// Generic window-setup helpers shared by the application's windows.
/// </summary>
public static class WindowTweaks
{
    /// <summary>
    /// Marks a lone Alt key press and release as handled at the window's
    /// PreviewKeyDown/PreviewKeyUp level, so WPF does not enter menu mode for it.
    /// Only Key.System events whose SystemKey is LeftAlt or RightAlt are affected.
    /// </summary>
    public static void SuppressAltMenu(Window w)
    {
        // Suppressing the key down on its own is not enough, since WPF also toggles menu focus on
        // the Alt release; both handlers must stay together.
        w.PreviewKeyDown += static (sender, e) =>
        {
            // Alt arrives as Key.System with the real key in SystemKey, so checking e.Key alone
            // would never match; Alt combinations with other keys still pass through.
            if (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt))
                e.Handled = true;
        };
        w.PreviewKeyUp += static (sender, e) =>
        {
            if (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt))
                e.Handled = true;
        };
    }
}
