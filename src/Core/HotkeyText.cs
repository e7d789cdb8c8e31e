/*
 * The display text of the three hotkeys stored in AppSettings, as the hotkey pickers, the tray
 * menu and the welcome window show them: «Правый Ctrl», «2× Shift», «Ctrl+Alt», «Ctrl+Alt+T».
 * Modifiers are written in the order Ctrl, Alt, Shift, Win, the order of the pickers' presets.
 */
namespace Tyrypyry.Core;

public static class HotkeyText
{
    /// <summary>The switch hotkey in each of its four modes.</summary>
    public static string Switch()
    {
        var s = AppSettings.Shared;
        return s.HotkeyMode switch
        {
            "modkey" => s.HotkeyKeyLabel,
            "doubletap" => "2× " + Mods(s.HotkeyModifiers),
            "combo" => Mods(s.HotkeyModifiers),
            _ => WithMods(s.HotkeyModifiers, s.HotkeyKeyLabel),
        };
    }

    /// <summary>The dictation hotkey: a lone modifier key, or a key with (or, for voice only, without) modifiers.</summary>
    public static string Voice()
    {
        var s = AppSettings.Shared;
        return s.VoiceHotkeyMode == "modkey" ? s.VoiceHotkeyKeyLabel : WithMods(s.VoiceHotkeyModifiers, s.VoiceHotkeyKeyLabel);
    }

    public static string Translate()
    {
        var s = AppSettings.Shared;
        return WithMods(s.TranslateHotkeyModifiers, s.TranslateHotkeyKeyLabel);
    }

    private static string WithMods(ModMask mods, string key) => mods == ModMask.None ? key : Mods(mods) + "+" + key;

    private static string Mods(ModMask m)
    {
        var parts = new List<string>();
        if (m.HasFlag(ModMask.Ctrl)) parts.Add("Ctrl");
        if (m.HasFlag(ModMask.Alt)) parts.Add("Alt");
        if (m.HasFlag(ModMask.Shift)) parts.Add("Shift");
        if (m.HasFlag(ModMask.Win)) parts.Add("Win");
        return string.Join("+", parts);
    }
}
