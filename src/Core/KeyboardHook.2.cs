/*
 * Installs global low-level keyboard and mouse hooks, decides inside the hook callback whether
 * each key event is suppressed, and hands the actual work to a single background worker through a
 * blocking queue. Construction starts the worker, Start installs the hooks, and Dispose removes
 * them and completes the queue so the worker drains the remaining jobs and exits. Process tracks
 * held modifiers and checks bindings in a fixed order: Esc cancel, voice, translate, switch,
 * snippet undo, held Enter, then ordinary keys. Modifier-only gestures (modkey, doubletap, combo)
 * are driven from HandleModifierChange. The gesture and voice fields are changed only from the
 * hook callbacks, while handler jobs run on the worker in the order they were posted.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;

namespace Tyrypyry.Core.Older;

// глобальный low-level хук клавиатуры и мыши
// колбэк хука возвращает не 0, чтобы подавить клавишу; обработка идёт в одной очереди на отдельном потоке
public sealed class KeyboardHook : IDisposable
{
    // VK_PACKET: символ юникода приходит в scan-коде
    private const int VkPacket = 231;
    // метка синтетических событий, которые шлёт само приложение
    private const ulong InjectedTag = 1262636880ul;

    /// <summary>
    /// Handler jobs run on the worker thread. Its query members (VoiceIsRecording,
    /// WantsToUndoSnippet, WantsToHoldSubmit, VoiceIsActive) are called directly inside the hook
    /// callback, because the swallow decision must be returned before the callback ends.
    /// </summary>
    private readonly IKeyEventHandler _handler;
    /// <summary>
    /// A single FIFO, so the handler sees events in the order they were typed. It has no bound, so
    /// Add never blocks the hook callback.
    /// </summary>
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _worker;

    private IntPtr _hook = IntPtr.Zero;
    private IntPtr _mouseHook = IntPtr.Zero;
    /// <summary>
    /// These fields keep the delegates referenced while native code holds their function pointers.
    /// Without them the garbage collector could reclaim a delegate that the hook still calls.
    /// </summary>
    private Win32.HookProc? _proc;
    private Win32.HookProc? _mouseProc;

    // нажатые сейчас модификаторы
    private readonly System.Collections.Generic.HashSet<int> _downMods = new();
    // combo-режим хоткея — состояние комбо
    private bool _comboArmed;
    /// <summary>
    /// Set when an ordinary key is pressed while the combo is armed. It stops the switch from
    /// firing when the combo is released.
    /// </summary>
    private bool _otherKeyDuringCombo;
    // modkey-режим — нажатие и отпускание одного модификатора
    private bool _modkeyArmed;
    // doubletap-режим — модификатор дважды в пределах 300 мс
    private long _lastModTapTicks;
    /// <summary>
    /// Set by any other key press. A second modifier tap then starts a new pair instead of
    /// completing one.
    /// </summary>
    private bool _otherKeyBetweenTaps;
    // состояние диктовки
    private bool _voiceActive;
    // клавиша диктовки была подавлена при нажатии — подавить и её отпускание
    private bool _voiceKeyEaten;
    // время последнего переключения диктовки, отсекает автоповтор
    private long _lastVoiceToggleTicks;

    /// <summary>
    /// The worker starts here, before any hook exists, so Post works even if Start is never called.
    /// Because it is a background thread, it does not keep the process alive.
    /// </summary>
    public KeyboardHook(IKeyEventHandler handler)
    {
        _handler = handler;
        _worker = new Thread(Pump) { IsBackground = true, Name = "тыры-пыры.engine" };
        _worker.Start();
    }

    /// <summary>
    /// GetConsumingEnumerable blocks until a job arrives and ends after CompleteAdding once the
    /// queue is empty. A throwing job is logged, and the loop moves on to the next job.
    /// </summary>
    private void Pump()
    {
        foreach (var job in _queue.GetConsumingEnumerable())
        {
            try { job(); }
            catch (Exception ex) { Log.Write($"engine error: {ex}"); }
        }
    }

    /// поставить задание в очередь движка из любого места
    public void Post(Action job) => _queue.Add(job);

    /// <summary>
    /// Reflects only the keyboard hook. The mouse hook can be missing while this is true.
    /// </summary>
    public bool IsRunning => _hook != IntPtr.Zero;

    /// <summary>
    /// Does nothing when the keyboard hook is already installed. Only a keyboard hook failure makes
    /// Start return false, and a zero mouse hook handle is just left stored.
    /// </summary>
    public bool Start()
    {
        if (_hook != IntPtr.Zero) return true;
        _proc = HookCallback;
        _mouseProc = MouseCallback;
        // The module handle of the running executable, together with thread id 0, makes both hooks
        // system-wide.
        var module = Win32.GetModuleHandle(null);
        _hook = Win32.SetWindowsHookEx(Win32.WH_KEYBOARD_LL, _proc, module, 0);
        if (_hook == IntPtr.Zero)
        {
            Log.Write("хук клавиатуры не установлен");
            return false;
        }
        _mouseHook = Win32.SetWindowsHookEx(Win32.WH_MOUSE_LL, _mouseProc, module, 0);
        Log.Write("хук клавиатуры установлен");
        return true;
    }

    /// <summary>
    /// Zeroing the handles lets Stop run again harmlessly and lets a later Start install fresh
    /// hooks.
    /// </summary>
    public void Stop()
    {
        if (_hook != IntPtr.Zero) Win32.UnhookWindowsHookEx(_hook);
        if (_mouseHook != IntPtr.Zero) Win32.UnhookWindowsHookEx(_mouseHook);
        _hook = IntPtr.Zero;
        _mouseHook = IntPtr.Zero;
    }

    /// <summary>
    /// After CompleteAdding the worker finishes the jobs already queued and exits. Any later Post
    /// or callback Add throws InvalidOperationException.
    /// </summary>
    public void Dispose()
    {
        Stop();
        _queue.CompleteAdding();
    }

    // мышь сбрасывает контекст слов
    private IntPtr MouseCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // Only HC_ACTION (0) is inspected. Mouse events are always passed on and never suppressed.
        if (nCode == 0)
        {
            switch ((int)wParam)
            {
                case Win32.WM_LBUTTONDOWN:
                case Win32.WM_RBUTTONDOWN:
                case Win32.WM_MBUTTONDOWN:
                    _queue.Add(_handler.HandleContextReset);
                    break;
            }
        }
        return Win32.CallNextHookEx(_mouseHook, nCode, wParam, lParam);
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // Non-action codes must be handed to the next hook untouched.
        if (nCode != 0) return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);
        // lParam is valid only during this call, so the struct is copied out first.
        var info = System.Runtime.InteropServices.Marshal.PtrToStructure<Win32.KBDLLHOOKSTRUCT>(lParam);
        // собственные синтетические события пропускаем
        if (info.dwExtraInfo == InjectedTag)
            return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);

        var msg = (int)wParam;
        // WM_SYSKEYUP covers releases while Alt is held. Every other message counts as a press.
        var isUp = msg == Win32.WM_KEYUP || msg == Win32.WM_SYSKEYUP;
        var vk = (int)info.vkCode;
        bool swallow;
        // If processing throws, the key is let through rather than silently eaten.
        try { swallow = Process(vk, info.scanCode, isUp); }
        catch (Exception ex) { Log.Write("hook error: " + ex.Message); swallow = false; }
        // A non-zero return stops the event from reaching later hooks and the target window.
        return swallow ? (IntPtr)1 : Win32.CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    /// обработка события клавиатуры — true, если клавишу надо подавить
    private bool Process(int vk, uint scan, bool isUp)
    {
        // Settings are read for every event, so changes take effect on the next key.
        var settings = AppSettings.Shared;
        if (Vk.MaskOf(vk) != ModMask.None)
        {
            if (isUp) _downMods.Remove(vk);
            else if (!_downMods.Add(vk)) return false; // autorepeat
            HandleModifierChange(vk, isUp);
            return false;
        }

        // Built from this class's own held-modifier set, not from the system key state.
        var mods = CurrentMods();
        if (isUp)
        {
            // A key release counts only for the voice key in "key" mode. That release is
            // suppressed even when dictation is not active, but only when its press was, so the
            // press and release stay paired.
            if (settings.VoiceHotkeyMode == "key" && vk == settings.VoiceHotkeyKeyCode && _voiceKeyEaten)
            {
                _voiceKeyEaten = false;
                // в режиме toggle отпускание ничего не делает
                if (settings.VoiceHoldMode != "toggle" && _voiceActive)
                {
                    _voiceActive = false;
                    _queue.Add(_handler.HandleVoiceEnd);
                }
                return true;
            }
            // Other releases pass through and are never queued, so the handler only receives
            // presses.
            return false;
        }

        // VK_PACKET — символ берётся из scan-кода
        if (vk == VkPacket)
        {
            // For VK_PACKET the scan field carries a UTF-16 code unit; for example, 0x0416 yields
            // 'Ж'. Control characters below space and DEL are dropped. The packet itself is always
            // passed through.
            var scanChar = (char)scan;
            if (scanChar >= ' ' && scanChar != '\u007f')
            {
                var captured = new KeyEvent(vk, scan, false, scanChar.ToString(), ModMask.None);
                _queue.Add(() => _handler.HandleKeyDown(captured));
            }
            return false;
        }

        // Esc отменяет идущую диктовку
        if (vk == Vk.Escape && settings.EscCancelsDictation && _handler.VoiceIsRecording)
        {
            // Clearing _voiceActive keeps a later key-mode release from also posting
            // HandleVoiceEnd after the cancel.
            _voiceActive = false;
            _queue.Add(_handler.HandleVoiceCancel);
            return true;
        }

        // горячая клавиша диктовки
        if (settings.VoiceEnabled && settings.VoiceHotkeyMode == "key" &&
            vk == settings.VoiceHotkeyKeyCode && settings.VoiceHotkeyModifiers != ModMask.None &&
            mods == settings.VoiceHotkeyModifiers)
        {
            if (settings.VoiceHoldMode == "toggle")
            {
                // автоповтор не должен переключать диктовку повторно
                var now = System.Diagnostics.Stopwatch.GetTimestamp();
                // Presses within 0.3 s of the last toggle are swallowed without toggling. With
                // Frequency 10,000,000, a gap of 2,000,000 ticks (0.2 s) is ignored, while
                // 5,000,000 ticks (0.5 s) toggles.
                if ((now - _lastVoiceToggleTicks) / (double)System.Diagnostics.Stopwatch.Frequency > 0.3)
                {
                    _lastVoiceToggleTicks = now;
                    ToggleVoice();
                }
            }
            else if (!_voiceActive)
            {
                _voiceActive = true;
                _queue.Add(_handler.HandleVoiceBegin);
            }
            _voiceKeyEaten = true;
            return true;
        }

        // горячая клавиша переводчика
        if (settings.TranslateEnabled && vk == settings.TranslateHotkeyKeyCode &&
            settings.TranslateHotkeyModifiers != ModMask.None &&
            mods == settings.TranslateHotkeyModifiers)
        {
            _queue.Add(_handler.HandleTranslateHotkey);
            return true;
        }

        // горячая клавиша переключения
        if (settings.HotkeyMode == "key" && settings.HotkeyKeyCode >= 0 &&
            vk == settings.HotkeyKeyCode && settings.HotkeyModifiers != ModMask.None &&
            mods == settings.HotkeyModifiers)
        {
            _queue.Add(_handler.HandleSwitchHotkey);
            return true;
        }

        // Only ordinary, non-hotkey presses get here, because the hotkey branches above return
        // first. Such a press cancels an armed combo, disarms modkey and breaks a doubletap pair.
        if (_comboArmed) _otherKeyDuringCombo = true;
        _modkeyArmed = false;
        _otherKeyBetweenTaps = true;

        // The text is resolved now, because it depends on the layout and key state at the moment
        // of the press.
        var text = TextOf(vk, scan, mods);
        var ev = new KeyEvent(vk, scan, false, text, mods);

        // Backspace сразу после вставки сниппета откатывает его
        if (mods == ModMask.None && vk == Vk.Backspace && _handler.WantsToUndoSnippet())
        {
            _queue.Add(_handler.HandleUndoSnippet);
            return true;
        }

        // Enter и Ctrl+Enter может быть задержан обработчиком
        if ((mods == ModMask.None || mods == ModMask.Ctrl) &&
            vk == Vk.Enter && _handler.WantsToHoldSubmit(vk))
        {
            _queue.Add(() => _handler.HandleHeldSubmit(ev));
            return true;
        }

        _queue.Add(() => _handler.HandleKeyDown(ev));
        return false;
    }

    /// <summary>
    /// Called after the held-modifier set has been updated, so CurrentMods already includes a new
    /// press and excludes a release. Autorepeat never reaches this method.
    /// </summary>
    private void HandleModifierChange(int vk, bool isUp)
    {
        var settings = AppSettings.Shared;

        // модификатор — горячая клавиша диктовки
        if (settings.VoiceEnabled && settings.VoiceHotkeyMode == "modkey" &&
            vk == settings.VoiceHotkeyKeyCode)
        {
            // When the voice binding owns this modifier, the method returns before the switch
            // gestures, so one key never drives both.
            if (settings.VoiceHoldMode == "toggle")
            {
                if (!isUp) ToggleVoice();
            }
            else if (!isUp && !_voiceActive)
            {
                _voiceActive = true;
                _queue.Add(_handler.HandleVoiceBegin);
            }
            else if (isUp && _voiceActive)
            {
                _voiceActive = false;
                _queue.Add(_handler.HandleVoiceEnd);
            }
            return;
        }

        switch (settings.HotkeyMode)
        {
            case "modkey":
                // The press arms the gesture, and the release fires only if no other modifier
                // press or ordinary key came in between. A lone Shift tap fires; Shift+A does not,
                // because the A press disarms it.
                if (vk == settings.HotkeyKeyCode)
                {
                    if (!isUp) _modkeyArmed = true;
                    else if (_modkeyArmed)
                    {
                        _modkeyArmed = false;
                        _queue.Add(_handler.HandleSwitchHotkey);
                    }
                }
                else if (!isUp)
                {
                    _modkeyArmed = false;
                }
                break;

            case "doubletap":
                // Taps at 0 s and 0.2 s with nothing in between fire the switch. Resetting the
                // timestamp to 0 makes a third tap begin a new pair. A press of a different
                // modifier breaks the pair.
                if (!isUp && Vk.MaskOf(vk) == settings.HotkeyModifiers)
                {
                    var now = System.Diagnostics.Stopwatch.GetTimestamp();
                    var deltaSeconds = (now - _lastModTapTicks) / (double)System.Diagnostics.Stopwatch.Frequency;
                    if (deltaSeconds < 0.3 && !_otherKeyBetweenTaps)
                    {
                        _lastModTapTicks = 0;
                        _queue.Add(_handler.HandleSwitchHotkey);
                    }
                    else _lastModTapTicks = now;
                    _otherKeyBetweenTaps = false;
                }
                else if (!isUp) _otherKeyBetweenTaps = true;
                break;

            case "combo":
                var required = settings.HotkeyModifiers;
                // Without this guard, a None requirement would match the empty set on every full
                // release.
                if (required == ModMask.None) break;
                // Arms only when the held set equals the required set exactly. Any later change
                // fires if no ordinary key intervened. With Ctrl|Shift required, releasing Shift
                // fires, and so does pressing Alt as well.
                if (CurrentMods() == required)
                {
                    _comboArmed = true;
                    _otherKeyDuringCombo = false;
                }
                else if (_comboArmed)
                {
                    if (!_otherKeyDuringCombo) _queue.Add(_handler.HandleSwitchHotkey);
                    _comboArmed = false;
                }
                break;
        }
    }

    /// переключение диктовки по текущему состоянию обработчика
    private void ToggleVoice()
    {
        // The choice uses the handler's VoiceIsActive at posting time, not _voiceActive.
        if (_handler.VoiceIsActive) _queue.Add(_handler.HandleVoiceEnd);
        else _queue.Add(_handler.HandleVoiceBegin);
        _voiceActive = !_handler.VoiceIsActive;
    }

    private ModMask CurrentMods()
    {
        var mods = ModMask.None;
        // Left and right variants that map to the same flag merge into one bit.
        foreach (var vk in _downMods) mods |= Vk.MaskOf(vk);
        return mods;
    }

    /// текст клавиши в раскладке активного окна
    private static string TextOf(int vk, uint scan, ModMask mods)
    {
        // Ctrl without Alt, or any Win combination, is treated as a shortcut and gives empty text.
        // Ctrl+Alt is kept because Windows reports AltGr as Ctrl+Alt.
        if (mods.HasFlag(ModMask.Ctrl) && !mods.HasFlag(ModMask.Alt)) return "";
        if (mods.HasFlag(ModMask.Win)) return "";

        var foreground = Win32.GetForegroundWindow();
        // The foreground window's thread supplies the layout the user is typing in. With no
        // foreground window, thread id 0 gives this thread's own layout.
        var layout = Win32.GetKeyboardLayout(
            foreground == IntPtr.Zero ? 0u : Win32.GetWindowThreadProcessId(foreground, out _));
        var state = Win32.CurrentKeyState();
        // A zero scan code is derived from the virtual key with map type 0, which is virtual key
        // to scan code.
        if (scan == 0) scan = Win32.MapVirtualKeyEx((uint)vk, 0, layout);

        return Win32.CharsFor((uint)vk, scan, state, layout);
    }
}
