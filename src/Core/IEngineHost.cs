namespace Tyrypyry.Core;

/// <summary>
/// What the Engine asks of Windows. App hands the Engine the Windows implementation
/// (App/WindowsHost.cs); the tests hand it a stand-in and read what it typed.
/// </summary>
public interface IEngineHost
{
    /// <summary>Erases <paramref name="count"/> characters before the cursor (Backspace).</summary>
    void Erase(int count);
    /// <summary>Types the text at the cursor, replacing a selection if there is one.</summary>
    void Type(string text);
    /// <summary>Presses and releases one key with these modifiers (Enter, Ctrl+Enter…).</summary>
    void PressKey(int vk, ModMask mods);
    /// <summary>
    /// Sends key-ups for these modifiers the user holds, so the replacement's Backspace is not
    /// Ctrl+Backspace while a Ctrl+Enter waits (1.0.24).
    /// </summary>
    void ReleaseModifiers(ModMask mods) { }
    /// <summary>Presses the modifiers let go by ReleaseModifiers again, as the user still holds them.</summary>
    void RestoreModifiers(ModMask mods) { }
    /// <summary>Is the foreground window's keyboard layout Cyrillic?</summary>
    bool LayoutIsCyrillic();
    /// <summary>Switches the foreground window's layout to Russian or English.</summary>
    void SwitchLayout(bool toCyrillic);
    /// <summary>Text before the cursor in the focused field; null when it cannot be read.</summary>
    string? TextBeforeCursor();
    /// <summary>The selected text of the focused control; "" when nothing is selected.</summary>
    string SelectedText();
    /// <summary>Executable name of the foreground program, e.g. "code.exe"; "" when unknown.</summary>
    string ForegroundExe();
    /// <summary>KeyboardHook.TryBeginHold: holds typed keys if none arrived since key number seq.</summary>
    bool TryBeginHold(long seq);
    /// <summary>KeyboardHook.ReleaseHold: re-sends the held keys in order.</summary>
    void ReleaseHold();
    /// <summary>Plays a sound: "" none, the own sound's bytes for "tyrypyry", else a Windows sound.</summary>
    void PlaySound(string name, double volume, byte[] ownSound);
    /// <summary>Shows a banner (UI.Banner) with an optional button.</summary>
    void ShowBanner(string title, string body, string? actionTitle = null, Action? action = null);
}
