using System.Windows;
using System.Windows.Media;

namespace Tyrypyry.UI;

/// <summary>
/// The app's colour system, following the OS light/dark app setting.
///
/// <para>Implemented by swapping SolidColorBrush resources in the Application dictionary — every
/// control binds to those keys, so one call re-themes the whole app.</para>
/// </summary>
public static class ThemeManager
{
    public static bool IsDark { get; private set; }

    /// <summary>"auto" follows Windows; "light" and "dark" are the user's own choice.</summary>
    public static string Mode => Core.AppSettings.Shared.Theme;

    /// <summary>Raised after the theme was re-applied, so open windows can redraw what they paint.</summary>
    public static event Action? Changed;

    /// <summary>Stores the mode, re-applies the theme and raises Changed.</summary>
    public static void SetMode(string mode)
    {
        Core.AppSettings.Shared.Theme = mode;
        Core.AppSettings.Shared.Flush();
        Apply();
    }

    public static void Apply()
    {
        // Set before the resource check, so it still follows the OS when no Application is
        // running.
        IsDark = !SystemUsesLightTheme();
        if (Mode is "dark" or "light") IsDark = Mode == "dark";
        var r = Application.Current?.Resources;
        if (r is null)
            return;

        // Both branches must set the same keys. A key set in only one branch would keep the other
        // theme's brush after a switch.
        if (IsDark)
        {
            // Near-neutral charcoal surfaces; the accent is the same coral as the light theme.
            Set(r, "WindowBg", "#1C1B1A");
            Set(r, "SidebarBg", "#171716");
            Set(r, "CardBg", "#262523");
            Set(r, "CardBorder", "#333130");
            Set(r, "TextPrimary", "#F2F1EF");
            Set(r, "TextSecondary", "#A9A7A3");
            Set(r, "TextTertiary", "#7C7A76");
            Set(r, "Separator", "#333130");
            Set(r, "Accent", "#FF7A59");
            Set(r, "AccentDim", "#4A2A20");
            Set(r, "ControlBg", "#2E2C2A");
            Set(r, "ControlBorder", "#403E3B");
            // The colour is in ARGB form: the leading 14 is the alpha, about 8% white, so a hover
            // tints whatever surface lies beneath it.
            Set(r, "HoverBg", "#14FFFFFF");
            Set(r, "ChipBg", "#33312F");
            Set(r, "SwitchOff", "#4A4744");
        }
        else
        {
            // Near-white and light-grey surfaces. Accent is coral #FF7A59.
            Set(r, "WindowBg", "#F3F3F3");
            Set(r, "SidebarBg", "#EAEAEA");
            Set(r, "CardBg", "#FFFFFF");
            Set(r, "CardBorder", "#E3E3E5");
            Set(r, "TextPrimary", "#1C1B1A");
            Set(r, "TextSecondary", "#6E6E73");
            Set(r, "TextTertiary", "#96969B");
            Set(r, "Separator", "#E6E6E8");
            Set(r, "Accent", "#FF7A59");
            Set(r, "AccentDim", "#FFE2D9");
            Set(r, "ControlBg", "#FFFFFF");
            Set(r, "ControlBorder", "#CFCFD2");
            Set(r, "HoverBg", "#12000000");
            Set(r, "ChipBg", "#EFEFF1");
            Set(r, "SwitchOff", "#D6D6DA");
        }
        Changed?.Invoke();
    }

    private static void Set(ResourceDictionary r, string key, string hex)
        => r[key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Re-applies the theme when the OS general or colour preferences change.
    /// </summary>
    public static void Watch()
        => Microsoft.Win32.SystemEvents.UserPreferenceChanged += (_, e) =>
        {
            // SystemEvents raises this event on another thread, so Invoke moves Apply onto the UI
            // thread before it touches the resources.
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General
                || e.Category == Microsoft.Win32.UserPreferenceCategory.Color)
                Application.Current?.Dispatcher.Invoke(Apply);
        };

    /// <summary>Reads the OS "apps use light theme" setting; defaults to light when unknown.</summary>
    private static bool SystemUsesLightTheme()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            var v = key?.GetValue("AppsUseLightTheme");
            // Only a stored int 0 means dark. A missing key, a missing value or a value that is
            // not an int all count as light.
            return v is not int i || i != 0;
        }
        catch
        {
            return true;
        }
    }
}
