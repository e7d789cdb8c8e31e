/*
 * A ComboBox for choosing one of three hotkeys (switch, voice or translate), kept in the shared
 * AppSettings. The list holds fixed presets plus one last entry that stands for a custom
 * combination. Picking a preset writes it into the settings, and picking the last entry starts
 * recording. While recording, the preview key handlers capture either a non-modifier key with the
 * modifiers held at that moment, or a lone modifier pressed and released. Each finished pick or
 * recording calls Rebuild to resync the list and then raises Changed, and _suppressChange keeps
 * these programmatic selection changes from feeding back into OnSelectionChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tyrypyry.Core;

namespace Tyrypyry.UI;

/// <summary>ComboBox пресетов горячей клавиши + запись своей комбинации</summary>
public sealed class HotkeyPicker : ComboBox
{
    public enum Kind
    {
        Switch,
        Voice,
        Translate,
    }

    private readonly Kind _kind;
    private readonly AppSettings _s = AppSettings.Shared;
    private bool _recording;
    private bool _suppressChange;

    private int _pendingModKey = -1;

    public HotkeyPicker(Kind kind)
    {
        _kind = kind;
        // FindResource throws if no resource keyed "Picker" is reachable from this control.
        Style = (Style)FindResource("Picker");
        MinWidth = 230;
        // Rebuild runs before SelectionChanged is subscribed, so the first selection it makes can
        // never start recording or apply a preset.
        Rebuild();
        SelectionChanged += OnSelectionChanged;
        PreviewKeyDown += OnPreviewKeyDown;
        PreviewKeyUp += OnPreviewKeyUp;
        // Losing focus ends recording, which restores the list from the settings and still raises
        // Changed.
        LostFocus += (_, _) =>
        {
            if (_recording) StopRecording();
        };
    }

    /// <summary>
    /// Mode is one of "modkey", "doubletap", "combo" or "key" here. KeyCode is -1 for combos, and
    /// KeyLabel is empty where the mode does not use it.
    /// </summary>
    private sealed record Preset(string Label, string Mode, int KeyCode, ModMask Mods, string KeyLabel);

    /// <summary>
    /// A new array is built on every access. Its order must match the first Items entries, because
    /// OnSelectionChanged indexes it with SelectedIndex.
    /// </summary>
    private Preset[] Presets => _kind switch
    {
        Kind.Switch =>
        [
            new("Правый Ctrl", "modkey", Vk.RCONTROL, ModMask.Ctrl, "Правый Ctrl"),
            new("Правый Alt", "modkey", Vk.RMENU, ModMask.Alt, "Правый Alt"),
            new("2× Shift", "doubletap", Vk.LSHIFT, ModMask.Shift, ""),
            new("Ctrl+Alt", "combo", -1, ModMask.Alt | ModMask.Ctrl, ""),
            new("Alt+Shift  (может конфликтовать с Windows)", "combo", -1, ModMask.Alt | ModMask.Shift, ""),
        ],
        Kind.Voice =>
        [
            new(L10n.T("voice.hkRalt"), "modkey", Vk.RMENU, ModMask.Alt, "Правый Alt"),
            new(L10n.T("voice.hkRctrl"), "modkey", Vk.RCONTROL, ModMask.Ctrl, "Правый Ctrl"),
            new(L10n.T("voice.hkCtrlGrave"), "key", Vk.OEM_3, ModMask.Ctrl, "`"),
        ],
        _ =>
        [
            new("Ctrl+Alt+T", "key", Vk.T, ModMask.Alt | ModMask.Ctrl, "T"),
            new("Alt+T", "key", Vk.T, ModMask.Alt, "T"),
            new("Ctrl+Alt+E", "key", Vk.E, ModMask.Alt | ModMask.Ctrl, "E"),
            new("Ctrl+Shift+T", "key", Vk.T, ModMask.Shift | ModMask.Ctrl, "T"),
        ],
    };

    /// <summary>
    /// Returns the index of the preset equal to the stored settings, or -1 when they hold a custom
    /// hotkey. For Switch, the stored mode must match, and then a combo compares only modifiers
    /// while other modes compare only the key code. For example, mode "modkey" with Vk.RMENU gives
    /// index 1 whatever modifiers are stored. Translate has no stored mode and compares only the
    /// key code and modifiers.
    /// </summary>
    private int MatchedPreset()
    {
        Preset[] pr = Presets;
        for (int i = 0; i < pr.Length; i++)
        {
            Preset p = pr[i];
            switch (_kind)
            {
                case Kind.Switch:
                    if (p.Mode == _s.HotkeyMode && (p.Mode == "combo" ? p.Mods == _s.HotkeyModifiers : p.KeyCode == _s.HotkeyKeyCode))
                        return i;
                    break;
                case Kind.Voice:
                    if (p.Mode == _s.VoiceHotkeyMode && p.KeyCode == _s.VoiceHotkeyKeyCode && p.Mods == _s.VoiceHotkeyModifiers) return i;
                    break;
                default:
                    if (p.KeyCode == _s.TranslateHotkeyKeyCode && p.Mods == _s.TranslateHotkeyModifiers) return i;
                    break;
            }
        }
        return -1;
    }

    private string CurrentDisplay() => _kind switch
    {
        Kind.Switch => HotkeyText.Switch(),
        Kind.Voice => HotkeyText.Voice(),
        _ => HotkeyText.Translate(),
    };

    private void Rebuild()
    {
        _suppressChange = true;
        Items.Clear();
        foreach (Preset p in Presets)
            Items.Add(p.Label);
        int m = MatchedPreset();
        // When the settings match no preset, the last entry shows the current hotkey text with a
        // pencil prefix. Otherwise it shows a localized custom label that is only there to be
        // picked.
        Items.Add(m < 0 ? "✎  " + CurrentDisplay() : L10n.T("hk.custom"));
        SelectedIndex = m < 0 ? Items.Count - 1 : m;
        _suppressChange = false;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes made while recording, such as the prompt being selected, must not
        // re-enter this logic.
        if (_suppressChange || _recording) return;
        Preset[] pr = Presets;
        // Any index past the presets can only be the last entry, so it starts recording.
        if (SelectedIndex >= 0 && SelectedIndex < pr.Length)
        {
            Apply(pr[SelectedIndex]);
            Rebuild();
            Changed?.Invoke();
        }
        else
            StartRecording();
    }

    public event System.Action? Changed;

    /// <summary>
    /// Translate has no mode setting, so only its key code, modifiers and label are written.
    /// </summary>
    private void Apply(Preset p)
    {
        switch (_kind)
        {
            case Kind.Switch:
                _s.HotkeyMode = p.Mode;
                _s.HotkeyKeyCode = p.KeyCode;
                _s.HotkeyModifiers = p.Mods;
                _s.HotkeyKeyLabel = p.KeyLabel;
                break;
            case Kind.Voice:
                _s.VoiceHotkeyMode = p.Mode;
                _s.VoiceHotkeyKeyCode = p.KeyCode;
                _s.VoiceHotkeyModifiers = p.Mods;
                _s.VoiceHotkeyKeyLabel = p.KeyLabel;
                break;
            default:
                _s.TranslateHotkeyKeyCode = p.KeyCode;
                _s.TranslateHotkeyModifiers = p.Mods;
                _s.TranslateHotkeyKeyLabel = p.KeyLabel;
                break;
        }
    }

    /// <summary>
    /// The last entry is replaced with a prompt and selected under suppression. Keyboard focus is
    /// taken so the preview key events reach this control.
    /// </summary>
    private void StartRecording()
    {
        _recording = true;
        _pendingModKey = -1;
        _suppressChange = true;
        Items[Items.Count - 1] = L10n.T("hk.press");
        SelectedIndex = Items.Count - 1;
        _suppressChange = false;
        Focus();
        Keyboard.Focus(this);
    }

    private void StopRecording()
    {
        _recording = false;
        Rebuild();
        Changed?.Invoke();
    }

    /// <summary>
    /// A non-modifier key ends recording here. A modifier is only remembered, so that
    /// OnPreviewKeyUp can record it as a lone key if it is released without another key.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!_recording) return;
        e.Handled = true;
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        int vk = KeyInterop.VirtualKeyFromKey(key);
        // Escape cancels, leaving the settings untouched, and Rebuild shows the previous choice
        // again.
        if (key == Key.Escape)
        {
            StopRecording();
            return;
        }
        if (Vk.IsModifier(vk))
        {
            // Each new modifier press replaces the pending one. After Ctrl down then Shift down,
            // only releasing Shift can record.
            _pendingModKey = NormalizeModifierVk(key, vk);
            return;
        }
        ModMask mods = CurrentMods();
        if (mods == ModMask.None && _kind != Kind.Voice) return;   // одиночная клавиша без модификатора — только для голосового ввода
        string label = KeyLabel(key);
        switch (_kind)
        {
            case Kind.Switch:
                _s.HotkeyMode = "key";
                _s.HotkeyKeyCode = vk;
                _s.HotkeyModifiers = mods;
                _s.HotkeyKeyLabel = label;
                break;
            case Kind.Voice:
                _s.VoiceHotkeyMode = "key";
                _s.VoiceHotkeyKeyCode = vk;
                _s.VoiceHotkeyModifiers = mods;
                _s.VoiceHotkeyKeyLabel = label;
                break;
            default:
                _s.TranslateHotkeyKeyCode = vk;
                _s.TranslateHotkeyModifiers = mods;
                _s.TranslateHotkeyKeyLabel = label;
                break;
        }
        StopRecording();
    }

    private void OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (!_recording) return;
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        int vk = KeyInterop.VirtualKeyFromKey(key);
        int mod = NormalizeModifierVk(key, vk);
        // A key-up counts only for the last modifier pressed. If a non-modifier key came in
        // between, recording has already stopped and the first check returns.
        if (_pendingModKey < 0 || mod != _pendingModKey) return;
        e.Handled = true;
        ModMask bit = Vk.MaskOf(mod);
        string label = Vk.ModKeyLabel(mod);
        switch (_kind)
        {
            case Kind.Switch:
                _s.HotkeyMode = "modkey";
                _s.HotkeyKeyCode = mod;
                _s.HotkeyModifiers = bit;
                _s.HotkeyKeyLabel = label;
                break;
            case Kind.Voice:
                _s.VoiceHotkeyMode = "modkey";
                _s.VoiceHotkeyKeyCode = mod;
                _s.VoiceHotkeyModifiers = bit;
                _s.VoiceHotkeyKeyLabel = label;
                break;
            default:
                // Translate takes no lone modifier: the handler returns while still recording and
                // waits for a real key.
                return;
        }
        StopRecording();
    }

    /// <summary>
    /// Maps WPF modifier keys to the side-specific Vk constants, so that the key-down and key-up
    /// values compare equal and match the preset key codes. Any other key keeps the vk passed in.
    /// </summary>
    private static int NormalizeModifierVk(Key key, int vk) => key switch
    {
        Key.LeftCtrl => Vk.LCONTROL,
        Key.RightCtrl => Vk.RCONTROL,
        Key.LeftAlt => Vk.LMENU,
        Key.RightAlt => Vk.RMENU,
        Key.LeftShift => Vk.LSHIFT,
        Key.RightShift => Vk.RSHIFT,
        Key.LWin => Vk.LWIN,
        Key.RWin => Vk.RWIN,
        _ => vk,
    };

    /// <summary>
    /// Reads the modifiers held at the moment the key is pressed, without telling left from right.
    /// </summary>
    private static ModMask CurrentMods()
    {
        ModMask m = ModMask.None;
        if (Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control)) m |= ModMask.Ctrl;
        if (Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt)) m |= ModMask.Alt;
        if (Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift)) m |= ModMask.Shift;
        if (Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Windows)) m |= ModMask.Win;
        return m;
    }

    private static string KeyLabel(Key key)
    {
        if (key >= Key.A && key <= Key.Z) return key.ToString();
        // Digit keys are named D0 to D9, so "D5" becomes "5". Letters keep their own names, such
        // as "A".
        if (key >= Key.D0 && key <= Key.D9) return key.ToString().Substring(1);
        // Keys not listed fall back to their enum name, for example "F5".
        return key switch
        {
            Key.Space => "Space",
            Key.Tab => "Tab",
            Key.Enter => "Enter",
            Key.Pause => "Break",
            Key.Oem3 => "`",
            Key.OemMinus => "-",
            Key.OemPlus => "+",
            Key.OemComma => ",",
            Key.OemPeriod => ".",
            Key.OemQuestion => "/",
            Key.OemSemicolon => ";",
            Key.OemQuotes => "'",
            Key.OemOpenBrackets => "[",
            Key.OemCloseBrackets => "]",
            Key.OemBackslash => "\\",
            _ => key.ToString(),
        };
    }
}
