/*
 * The Engine's Windows side (IEngineHost). Keys and text go out through SendInput, each event
 * tagged with dwExtraInfo 0x4B424F50 ("KBOP") so KeyboardHook passes the program's own input on
 * without looking at it. Text is typed as Unicode packets, so the keyboard layout does not matter.
 * The text around the cursor is read through UI Automation (TextPattern), never the clipboard,
 * and never from a password field. Holds go to the KeyboardHook App hands over; layouts go
 * through LayoutManager; sounds through Sounds; banners through Banner.
 */
using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using Tyrypyry.Core;
using Tyrypyry.UI;

namespace Tyrypyry;

public sealed class WindowsHost : IEngineHost
{
    /// <summary>dwExtraInfo of the program's own input; KeyboardHook lets it through untouched.</summary>
    private const nuint OwnInput = 0x4B424F50;
    private const int VK_BACK = 0x08, VK_RETURN = 0x0D;
    /// <summary>How many characters before the cursor TextBeforeCursor reads at most.</summary>
    private const int ContextChars = 100;

    private static readonly int[] SideKeys =
        { Vk.LCONTROL, Vk.RCONTROL, Vk.LMENU, Vk.RMENU, Vk.LSHIFT, Vk.RSHIFT, Vk.LWIN, Vk.RWIN };
    /// <summary>Modifier keys ReleaseModifiers let go of; only the Engine's worker thread uses it.</summary>
    private readonly List<int> _released = new();

    /// <summary>The running hook, set by App after both exist; holds do nothing without it.</summary>
    public KeyboardHook? Hook { get; set; }

    /// <summary>The layout switched to since the hold began (Cyrillic or not); null when none was.</summary>
    private bool? _switchedTo;

    public void Erase(int count)
    {
        List<Win32.INPUT> inputs = new();
        for (int i = 0; i < count; i++) Press(inputs, VK_BACK);
        Send(inputs);
    }

    /// <summary>Each character as a Unicode packet; a line break as the Enter key, which every program understands.</summary>
    public void Type(string text)
    {
        List<Win32.INPUT> inputs = new();
        foreach (char c in text)
        {
            if (c == '\r') continue;
            if (c == '\n') { Press(inputs, VK_RETURN); continue; }
            inputs.Add(Input(0, c, Win32.KEYEVENTF_UNICODE));
            inputs.Add(Input(0, c, Win32.KEYEVENTF_UNICODE | Win32.KEYEVENTF_KEYUP));
        }
        Send(inputs);
    }

    /// <summary>Modifiers down, the key down and up, modifiers up in reverse order.</summary>
    public void PressKey(int vk, ModMask mods)
    {
        List<Win32.INPUT> inputs = new();
        Modifiers(inputs, mods, up: false);
        Press(inputs, vk);
        Modifiers(inputs, mods, up: true);
        Send(inputs);
    }

    /// <summary>
    /// Lets go of the left and right keys of these modifiers that are down now and remembers
    /// them; RestoreModifiers presses exactly those again, so no other key is left held.
    /// </summary>
    public void ReleaseModifiers(ModMask mods)
    {
        List<Win32.INPUT> inputs = new();
        foreach (int vk in SideKeys)
        {
            if (!mods.HasFlag(Vk.MaskOf(vk)) || (Win32.GetAsyncKeyState(vk) & 0x8000) == 0) continue;
            _released.Add(vk);
            inputs.Add(Input(vk, 0, Flags(vk) | Win32.KEYEVENTF_KEYUP));
        }
        Send(inputs);
    }

    public void RestoreModifiers(ModMask mods)
    {
        List<Win32.INPUT> inputs = new();
        foreach (int vk in _released.Where(vk => mods.HasFlag(Vk.MaskOf(vk))).ToList())
        {
            _released.Remove(vk);
            inputs.Add(Input(vk, 0, Flags(vk)));
        }
        Send(inputs);
    }

    public bool LayoutIsCyrillic() => LayoutManager.ForegroundIsCyrillic();

    public void SwitchLayout(bool toCyrillic)
    {
        _switchedTo = toCyrillic;
        LayoutManager.SwitchForeground(toCyrillic);
    }

    public string? TextBeforeCursor()
    {
        try
        {
            TextPattern? text = FocusedText();
            TextPatternRange[]? selection = text?.GetSelection();
            if (selection is not { Length: > 0 }) return null;
            // Collapse to the start of the selection (the caret when nothing is selected), then
            // stretch back over the characters before it.
            TextPatternRange before = selection[0].Clone();
            before.MoveEndpointByRange(TextPatternRangeEndpoint.End, before, TextPatternRangeEndpoint.Start);
            before.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -ContextChars);
            return before.GetText(-1);
        }
        catch (Exception ex)
        {
            Log.Write($"контекст: текст перед курсором не прочитан ({ex.GetType().Name})");
            return null;
        }
    }

    public string SelectedText()
    {
        try
        {
            TextPatternRange[]? selection = FocusedText()?.GetSelection();
            return selection == null ? "" : string.Concat(selection.Select(r => r.GetText(-1)));
        }
        catch (Exception ex)
        {
            Log.Write($"выделение не прочитано ({ex.GetType().Name})");
            return "";
        }
    }

    public string ForegroundExe() => ForegroundApp.ExeName();

    public bool TryBeginHold(long seq)
    {
        _switchedTo = null;
        return Hook?.TryBeginHold(seq) ?? false;
    }

    /// <summary>
    /// The switch is a message the window handles in its own time: the held keys go out once its
    /// layout is the one switched to (KeyboardHook waits up to 60 ms), so they come in the new layout.
    /// </summary>
    public void ReleaseHold()
    {
        bool? target = _switchedTo;
        _switchedTo = null;
        Hook?.ReleaseHold(target is { } cyrillic ? () => LayoutManager.ForegroundIsCyrillic() == cyrillic : null);
    }

    public void PlaySound(string name, double volume, byte[] ownSound) => Voice.Sounds.PlayNamed(name, volume, ownSound);

    /// <summary>A banner that asks (only "a model is needed" does) offers its action and "not now", which just closes it.</summary>
    public void ShowBanner(string title, string body, string? actionTitle = null, Action? action = null) =>
        Banner.Show(title, body, actions: actionTitle != null && action != null
            ? [new Banner.Action(actionTitle, true, action), new Banner.Action(L10n.T("voice.needModelLater"), false, () => { })]
            : null);

    /// <summary>The text pattern of the focused control; null for a password field or a control without one.</summary>
    private static TextPattern? FocusedText()
    {
        AutomationElement? focused = AutomationElement.FocusedElement;
        if (focused == null || (bool)focused.GetCurrentPropertyValue(AutomationElement.IsPasswordProperty)) return null;
        return focused.TryGetCurrentPattern(TextPattern.Pattern, out object pattern) ? pattern as TextPattern : null;
    }

    /// <summary>Navigation keys and the right Ctrl / Alt live on the extended part of the keyboard and need the flag.</summary>
    private static uint Flags(int vk) =>
        vk is >= 0x21 and <= 0x28 or 0x2D or 0x2E or Vk.LWIN or Vk.RWIN or Vk.RCONTROL or Vk.RMENU ? Win32.KEYEVENTF_EXTENDEDKEY : 0u;

    /// <summary>The modifier keys of the mask, pressed in the order Ctrl, Alt, Shift, Win and released in reverse.</summary>
    private static void Modifiers(List<Win32.INPUT> inputs, ModMask mods, bool up)
    {
        int[] keys = new (ModMask Mask, int Key)[] { (ModMask.Ctrl, Vk.CONTROL), (ModMask.Alt, Vk.MENU), (ModMask.Shift, Vk.SHIFT), (ModMask.Win, Vk.LWIN) }
            .Where(m => mods.HasFlag(m.Mask)).Select(m => m.Key).ToArray();
        if (up) Array.Reverse(keys);
        foreach (int vk in keys) inputs.Add(Input(vk, 0, Flags(vk) | (up ? Win32.KEYEVENTF_KEYUP : 0u)));
    }

    private static void Press(List<Win32.INPUT> inputs, int vk)
    {
        inputs.Add(Input(vk, 0, Flags(vk)));
        inputs.Add(Input(vk, 0, Flags(vk) | Win32.KEYEVENTF_KEYUP));
    }

    private static Win32.INPUT Input(int vk, ushort scan, uint flags) => new()
    {
        type = Win32.INPUT_KEYBOARD,
        u = new Win32.INPUTUNION
        {
            ki = new Win32.KEYBDINPUT { wVk = (ushort)vk, wScan = scan, dwFlags = flags, dwExtraInfo = OwnInput }
        }
    };

    /// <summary>All events in one SendInput call, so nothing the user types lands in between.</summary>
    private static void Send(List<Win32.INPUT> inputs)
    {
        if (inputs.Count == 0) return;
        uint sent = Win32.SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf<Win32.INPUT>());
        if (sent != inputs.Count) Log.Write($"ввод: принято {sent}/{inputs.Count} событий");
    }
}
