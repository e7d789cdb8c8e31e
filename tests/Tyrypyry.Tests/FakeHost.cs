using System.Text;
using Tyrypyry.Core;

namespace Tyrypyry.Tests;

/// <summary>
/// Stand-in for Windows: a text field with the cursor at its end (Text), the layout (Cyrillic),
/// the selection, the foreground program (Exe), and a log of what else the Engine asked (Calls).
/// Keys and Press play the user typing as KeyboardHook delivers it: each key reaches the field,
/// is numbered, and goes to the handler; keys typed during a hold are held and re-sent after it.
/// </summary>
public sealed class FakeHost : IEngineHost
{
    public readonly StringBuilder Text = new();
    public bool Cyrillic;
    /// <summary>Selected text; it must be the end of Text, which typing replaces.</summary>
    public string Selection = "";
    public string Exe = "";
    /// <summary>False: the text before the cursor cannot be read.</summary>
    public bool Readable = true;
    /// <summary>"key 0D Ctrl", "layout ru", "up Ctrl", "sound tyrypyry", "banner …".</summary>
    public readonly List<string> Calls = [];
    /// <summary>Runs once when the next hold begins: keys typed there are held.</summary>
    public Action? DuringHold;

    private long _seq;
    private bool _holding;
    private readonly List<(int Vk, string Text, ModMask Mods)> _held = [];
    private readonly Queue<(int Vk, string Text, ModMask Mods)> _replay = new();

    /// <summary>Types keys: ' ' Space, '\n' Enter, '\t' Tab, '\b' Backspace, other chars as letter keys.</summary>
    public void Keys(IKeyEventHandler h, string keys, ModMask mods = ModMask.None)
    {
        foreach (char c in keys)
            Press(h, c switch { ' ' => 0x20, '\n' => 0x0D, '\t' => 0x09, '\b' => 0x08, _ => 0x41 },
                  c == '\n' ? "\r" : c.ToString(), mods);
    }

    /// <summary>One key-down through the hook's path.</summary>
    public void Press(IKeyEventHandler h, int vk, string text = "", ModMask mods = ModMask.None)
    {
        if (_holding)
        {
            _held.Add((vk, text, mods));
            return;
        }
        long seq = ++_seq;
        var e = new KeyEvent(vk, 0, false, text, mods);
        h.NoteSeq(seq);
        if (vk == 0x08 && mods == ModMask.None && h.WantsToUndoSnippet()) h.HandleUndoSnippet();
        else if (vk == 0x0D && mods is ModMask.None or ModMask.Ctrl && h.WantsToHoldSubmit(vk))
        {
            _holding = true;
            h.HandleHeldSubmit(e);
        }
        else
        {
            Apply(vk, text, mods);
            h.HandleKeyDown(e);
        }
        Replay(h);
    }

    /// <summary>The switch hotkey, then whatever was held during it.</summary>
    public void Hotkey(IKeyEventHandler h)
    {
        h.HandleSwitchHotkey();
        Replay(h);
    }

    private void Replay(IKeyEventHandler h)
    {
        while (!_holding && _replay.TryDequeue(out var k))
            Press(h, k.Vk, k.Text, k.Mods);
    }

    /// <summary>What the field does with a key.</summary>
    private void Apply(int vk, string text, ModMask mods)
    {
        if (vk == 0x08) { if (Text.Length > 0) Text.Length--; }
        else if (vk == 0x0D) Text.Append('\n');
        else if (vk == 0x09 || (mods & (ModMask.Ctrl | ModMask.Alt | ModMask.Win)) == 0 && text.Length > 0 && !char.IsControl(text[0]))
            Type(text);
    }

    public void Erase(int count) => Text.Length = Math.Max(0, Text.Length - count);

    public void Type(string text)
    {
        if (Selection.Length > 0) Text.Length -= Selection.Length;
        Selection = "";
        Text.Append(text);
    }

    public void PressKey(int vk, ModMask mods)
    {
        Calls.Add($"key {vk:X2} {mods}");
        Apply(vk, "", ModMask.None);
    }

    public void ReleaseModifiers(ModMask mods) => Calls.Add($"up {mods}");
    public void RestoreModifiers(ModMask mods) => Calls.Add($"down {mods}");
    public bool LayoutIsCyrillic() => Cyrillic;

    public void SwitchLayout(bool toCyrillic)
    {
        Cyrillic = toCyrillic;
        Calls.Add(toCyrillic ? "layout ru" : "layout en");
    }

    public string? TextBeforeCursor() => Readable ? Text.ToString() : null;
    public string SelectedText() => Selection;
    public string ForegroundExe() => Exe;

    public bool TryBeginHold(long seq)
    {
        if (_holding || seq != _seq) return false;
        _holding = true;
        var during = DuringHold;
        DuringHold = null;
        during?.Invoke();
        return true;
    }

    /// <summary>Held keys go out again in the layout now on, as re-sent key codes would.</summary>
    public void ReleaseHold()
    {
        _holding = false;
        foreach (var k in _held) _replay.Enqueue((k.Vk, k.Vk == 0x41 ? Keymap.Convert(k.Text, Cyrillic) : k.Text, k.Mods));
        _held.Clear();
    }

    public void PlaySound(string name, double volume, byte[] ownSound) => Calls.Add("sound " + name);

    public void ShowBanner(string title, string body, string? actionTitle = null, Action? action = null) =>
        Calls.Add("banner " + body);
}
