/*
 * Checks that HotkeyText renders the stored switch, voice and translate hotkeys as display text.
 * Each case writes its hotkey into the shared AppSettings instance through Store and then compares
 * the rendered string. Store hands back the values it replaced, and the finally block writes them
 * back, so a failing assertion still restores the user settings for later tests.
 */
using Tyrypyry.Core;

namespace Tyrypyry.Tests;

public class HotkeyTextTests
{
    [Theory]
    [InlineData("switch", "modkey", Vk.RCONTROL, ModMask.Ctrl, "Правый Ctrl", "Правый Ctrl")]
    [InlineData("switch", "doubletap", Vk.LSHIFT, ModMask.Shift, "", "2× Shift")]
    [InlineData("switch", "combo", -1, ModMask.Alt | ModMask.Ctrl, "", "Ctrl+Alt")]
    [InlineData("switch", "key", 0x42, ModMask.Shift | ModMask.Ctrl, "B", "Ctrl+Shift+B")]
    [InlineData("voice", "modkey", Vk.RMENU, ModMask.Alt, "Правый Alt", "Правый Alt")]
    [InlineData("voice", "key", Vk.OEM_3, ModMask.Ctrl, "`", "Ctrl+`")]
    [InlineData("voice", "key", 0x77, ModMask.None, "F8", "F8")]
    [InlineData("translate", "key", Vk.T, ModMask.Alt | ModMask.Ctrl | ModMask.Win, "T", "Ctrl+Alt+Win+T")]
    public void ShowsEachHotkeyMode(string kind, string mode, int vk, ModMask mods, string label, string expected)
    {
        var saved = Store(kind, (mode, vk, mods, label));
        try
        {
            // The expected strings fix the modifier order whatever the flag order: Ctrl, then Alt,
            // then Win, with Shift just before the key. Modkey mode shows the label as it is,
            // doubletap puts 2× before the modifier, and combo with key code -1 shows only the
            // modifiers.
            Assert.Equal(expected, kind switch { "switch" => HotkeyText.Switch(), "voice" => HotkeyText.Voice(), _ => HotkeyText.Translate() });
        }
        finally { Store(kind, saved); }
    }

    /// <summary>Stores a hotkey the way the pickers do and returns the one it replaced.</summary>
    private static (string, int, ModMask, string) Store(string kind, (string Mode, int Vk, ModMask Mods, string Label) v)
    {
        var s = AppSettings.Shared;
        (string, int, ModMask, string) old;
        switch (kind)
        {
            case "switch":
                old = (s.HotkeyMode, s.HotkeyKeyCode, s.HotkeyModifiers, s.HotkeyKeyLabel);
                (s.HotkeyMode, s.HotkeyKeyCode, s.HotkeyModifiers, s.HotkeyKeyLabel) = v;
                break;
            case "voice":
                old = (s.VoiceHotkeyMode, s.VoiceHotkeyKeyCode, s.VoiceHotkeyModifiers, s.VoiceHotkeyKeyLabel);
                (s.VoiceHotkeyMode, s.VoiceHotkeyKeyCode, s.VoiceHotkeyModifiers, s.VoiceHotkeyKeyLabel) = v;
                break;
            default:
                // Translate has no mode setting. The mode in v is therefore dropped, and the saved
                // tuple gets a fixed "key" to fill its first slot.
                old = ("key", s.TranslateHotkeyKeyCode, s.TranslateHotkeyModifiers, s.TranslateHotkeyKeyLabel);
                (s.TranslateHotkeyKeyCode, s.TranslateHotkeyModifiers, s.TranslateHotkeyKeyLabel) = (v.Vk, v.Mods, v.Label);
                break;
        }
        return old;
    }
}
