/*
 * Installs global low-level keyboard and mouse hooks and keeps their callbacks short. Each
 * keyboard event is classified on the hook thread, which decides at once whether to swallow it,
 * while handler calls go to one background worker that runs them in order. Modifier and hotkey
 * state is touched only on the hook thread. Passed key-downs get rising numbers that reach the
 * handler before that key's jobs, so TryBeginHold can hold input only if nothing was typed since.
 * Held keystrokes are swallowed, buffered, and later re-injected with SendInput under a marker the
 * hook lets through.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tyrypyry.Core;

/// <summary>
/// Хук клавиатуры + отдельный воркер-поток.
///
/// Логика Engine исполняется НЕ в колбэке хука. Колбэк только
/// классифицирует событие и кладёт его обработку в очередь воркера.
///
/// Свой код при досылке помечен dwExtraInfo и возвращается без анализа.
/// </summary>
public sealed class KeyboardHook : IDisposable
{
    private readonly IKeyEventHandler _handler;
    private Win32.HookProc? _proc;
    private Win32.HookProc? _mouseProc;

    // Воркер исполняет всё, кроме самих хуков клавиатуры и мыши.
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _worker;

    /// <summary>
    /// Virtual-key codes of modifiers seen going down and not yet up; a failed Add marks an
    /// autorepeat, and CurrentMods builds the mask from this set.
    /// </summary>
    private readonly HashSet<int> _downMods = new();
    /// <summary>
    /// Set while the held modifiers exactly equal the combo hotkey; the combo fires when that exact
    /// set breaks.
    /// </summary>
    private bool _comboArmed;
    private bool _otherKeyDuringCombo;
    private bool _modkeyArmed;
    /// <summary>
    /// Stopwatch timestamp of the tap that started a double-tap pair; reset to 0 after a pair
    /// fires, so a third tap starts a new pair.
    /// </summary>
    private long _lastModTapTicks;
    private bool _otherKeyBetweenTaps;
    /// <summary>
    /// Push-to-talk state as the hook sees it, so autorepeats of a held voice key do not enqueue a
    /// second begin.
    /// </summary>
    private bool _voiceActive;
    /// <summary>
    /// Set when the voice hotkey's key-down was swallowed, so only its matching key-up is
    /// swallowed too; a voice key that went through to the application is released there.
    /// </summary>
    private bool _voiceKeyEaten;
    private long _lastVoiceToggleTicks;

    public KeyboardHook(IKeyEventHandler handler)
    {
        _handler = handler;
        // IsBackground lets the process exit without this thread; Dispose ends its loop by
        // completing the queue.
        _worker = new Thread(Pump) { IsBackground = true, Name = "тыры-пыры.engine" };
        _worker.Start();
    }

    private void Pump()
    {
        // Blocks until a job arrives and ends only after CompleteAdding once the queue is drained;
        // the catch logs a failing job so the worker lives on for the next one.
        foreach (var job in _queue.GetConsumingEnumerable())
        {
            try
            {
                job();
            }
            catch (Exception ex)
            {
                Log.Write($"engine error: {ex}");
            }
        }
    }

    /// <summary>Положить задачу в очередь воркера.</summary>
    public void Post(Action job) => _queue.Add(job);

    /// <summary>
    /// Кладёт обработку события в очередь воркера. Если у текущего события хука
    /// есть порядковый номер, перед задачей хосту сообщается этот номер (NoteSeq).
    /// </summary>
    private void Enqueue(Action job)
    {
        // _curSeq is nonzero only while HookCallback processes a numbered key-down, so jobs from
        // clicks, key-ups or Post carry no number.
        long seq = _curSeq;
        if (seq == 0) { _queue.Add(job); return; }
        // Tells HookCallback that NoteSeq already travels with a queued job, so no separate
        // NoteSeq is posted.
        _curQueued = true;
        // NoteSeq runs on the worker right before the job, so while handling this key the host
        // knows its number and can pass it back to TryBeginHold.
        _queue.Add(() => { _handler.NoteSeq(seq); job(); });
    }

    // Счётчик нажатий обычных клавиш, прошедших мимо удержания.
    private long _passSeq;
    /// <summary>
    /// Number of the key-down HookCallback is processing now, 0 when none; written and read on the
    /// hook thread.
    /// </summary>
    private long _curSeq;
    private bool _curQueued;

    // ==================================================================
    // Удержание ввода
    // ==================================================================

    /// <summary>Под защитой _holdLock включает удержание, только если с момента
    /// expectedSeq не прошло ни одного нового нажатия.</summary>
    public bool TryBeginHold(long expectedSeq)
    {
        bool taken = false;
        try
        {
            _holdLock.Enter(ref taken);
            // A hold is refused when one is on or when _passSeq moved on: if the host last saw 41
            // but a key since got 42 and already went to the application, holding now could not
            // keep order.
            if (_holding || _passSeq != expectedSeq) return false;
            _holding = true;
            _holdFlushing = false;
            // _holdSince starts the HoldLimitMs clock checked in HookCallback.
            _holdSince = Stopwatch.GetTimestamp();
            return true;
        }
        finally { if (taken) _holdLock.Exit(); }
    }

    /// <summary>Включает удержание из колбэка хука (Enter, который хост просит
    /// придержать). false — удержание уже включено.</summary>
    private bool BeginHoldFromHook()
    {
        bool taken = false;
        try
        {
            _holdLock.Enter(ref taken);
            if (_holding) return false;
            _holding = true;
            _holdFlushing = false;
            _holdSince = Stopwatch.GetTimestamp();
            return true;
        }
        finally { if (taken) _holdLock.Exit(); }
    }

    /// <summary>Снимает удержание и досылает накопленные нажатия приложению.
    /// Если передан ready, сначала до 60 мс ждёт, пока он вернёт true.
    /// Досылка идёт циклами под _replayGate, пока буфер не опустеет.</summary>
    public void ReleaseHold(Func<bool>? ready = null)
    {
        // Only one release runs at a time, so a forced flush from the thread pool and the host's
        // own release never interleave their replays.
        lock (_replayGate)
        {
            if (ready != null)
            {
                // 60 ms in Stopwatch ticks: Frequency ticks per second times 60, divided by 1000.
                long deadline = Stopwatch.GetTimestamp() +
                                Stopwatch.Frequency * 60 / 1000;
                try { while (!ready() && Stopwatch.GetTimestamp() < deadline) Thread.Sleep(1); }
                catch { /* ошибка проверки готовности — просто досылаем */ }
            }
            // Каждый цикл атомарен под _holdLock: удержание снимается, только если
            // буфер пуст, а ключи забираются из буфера в том же замке.
            while (true)
            {
                // Keys arriving while Replay sends are still added to _held, since _holding stays
                // true and they lack the replay mark; the next pass sends them after the earlier
                // batch, so order is kept, and the hold ends only on a pass that finds the buffer
                // empty.
                HeldKey[] keys;
                bool taken = false;
                try
                {
                    _holdLock.Enter(ref taken);
                    // Another release already ended this hold.
                    if (!_holding) return;
                    if (_held.Count == 0)
                    {
                        _holding = false;
                        _holdFlushing = false;
                        return;
                    }
                    keys = _held.ToArray();
                    _held.Clear();
                }
                finally
                {
                    if (taken) _holdLock.Exit();
                }
                // Sent with _holdLock released, so the hook callback, which takes that lock for
                // every event, never spins while SendInput runs.
                Replay(keys);
            }
        }
    }

    /// <summary>
    /// Longest a hold may last; it is checked only when a new keystroke arrives during the hold.
    /// </summary>
    private const int HoldLimitMs = 1500;

    private bool _holding;
    private long _holdSince;
    /// <summary>
    /// Set once a forced flush is scheduled, so later keys of the same hold do not schedule
    /// another.
    /// </summary>
    private bool _holdFlushing;
    private readonly object _replayGate = new();
    /// <summary>
    /// SpinLock is a mutable struct, so this field must not be readonly, or Enter and Exit would
    /// act on copies. Owner tracking is off, so reentry on the same thread is not detected.
    /// </summary>
    private SpinLock _holdLock = new(enableThreadOwnerTracking: false);

    /// <summary>
    /// Keystrokes swallowed during a hold, in arrival order; guarded by _holdLock.
    /// </summary>
    private readonly List<HeldKey> _held = new();

    /// <summary>Метка dwExtraInfo досланных из буфера удержания нажатий: хук
    /// пропускает их мимо удержания.</summary>
    public const ulong ReplayMarker = 0x4B425250; // "KBRP"

    private static void Replay(HeldKey[] keys)
    {
        var inputs = new Win32.INPUT[keys.Length];
        for (int i = 0; i < keys.Length; i++)
        {
            var k = keys[i];
            // Bit 0x80 is the key-up mark HookCallback stores; bit 0x01 is the hook's extended-key
            // flag, restored as KEYEVENTF_EXTENDEDKEY below.
            uint up = (k.Flags & 0x80) != 0 ? Win32.KEYEVENTF_KEYUP : 0u;
            Win32.KEYBDINPUT ki;
            if (k.Vk == 0xE7)
            {
                // VK_PACKET: символ передаётся в wScan как Unicode.
                ki = new Win32.KEYBDINPUT
                {
                    wVk = 0,
                    wScan = (ushort)k.Scan,
                    dwFlags = Win32.KEYEVENTF_UNICODE | up,
                };
            }
            else
            {
                uint ext = (k.Flags & 0x01) != 0 ? Win32.KEYEVENTF_EXTENDEDKEY : 0u;
                ki = new Win32.KEYBDINPUT
                {
                    wVk = (ushort)k.Vk,
                    wScan = (ushort)k.Scan,
                    dwFlags = ext | up,
                };
            }
            ki.time = 0;
            // The marker makes HookCallback pass these on instead of holding them again; they are
            // still processed and numbered like typed keys.
            ki.dwExtraInfo = (nuint)ReplayMarker;
            inputs[i] = new Win32.INPUT
            {
                type = Win32.INPUT_KEYBOARD,
                u = new Win32.INPUTUNION { ki = ki },
            };
        }
        // All keys go in one SendInput call, in buffer order; a short count is only logged, and
        // nothing is retried.
        uint sent = Win32.SendInput((uint)inputs.Length, inputs,
                                    Marshal.SizeOf<Win32.INPUT>());
        if (sent != inputs.Length)
            Log.Write($"hold: досылка {sent}/{inputs.Length} — часть нажатий не принята системой");
    }

    private readonly record struct HeldKey(uint Vk, uint Scan, uint Flags);

    // ==================================================================
    private IntPtr _hook = IntPtr.Zero;

    public bool IsRunning => _hook != IntPtr.Zero;

    public bool Start()
    {
        // A second Start while installed does nothing and reports success.
        if (_hook != IntPtr.Zero) return true;
        _proc = HookCallback;
        _mouseProc = MouseCallback; // делегаты держатся полями, чтобы их не собрал GC
        IntPtr module = Win32.GetModuleHandle(null);
        // Thread id 0 makes the hook global; low-level hook callbacks run on the thread that
        // installed them, which must keep pumping messages.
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

    public void Stop()
    {
        // Releasing before unhooking sends buffered keystrokes on to the application rather than
        // leaving them in _held.
        ReleaseHold();
        if (_hook != IntPtr.Zero)
        {
            Win32.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }
        if (_mouseHook != IntPtr.Zero)
        {
            Win32.UnhookWindowsHookEx(_mouseHook);
            _mouseHook = IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        Stop();
        // Completing the queue lets Pump finish jobs already queued and then return.
        _queue.CompleteAdding();
    }

    // ==================================================================
    // Мышь — клик только сбрасывает контекст
    // ==================================================================
    private IntPtr _mouseHook = IntPtr.Zero;

    private IntPtr MouseCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode == Win32.HC_ACTION)
        {
            int msg = wParam.ToInt32();
            if (msg == Win32.WM_LBUTTONDOWN || msg == Win32.WM_RBUTTONDOWN ||
                msg == Win32.WM_MBUTTONDOWN)
            {
                // Clicks go straight to the queue with no number, and the click itself is always
                // passed on.
                _queue.Add(_handler.HandleContextReset);
            }
        }
        return Win32.CallNextHookEx(_mouseHook, nCode, wParam, lParam);
    }

    // ==================================================================
    // Колбэк хука: быстро классифицировать, в очередь, ничего не ждать
    // ==================================================================
    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode != Win32.HC_ACTION)
            return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);

        var info = Marshal.PtrToStructure<Win32.KBDLLHOOKSTRUCT>(lParam);
        // Events with this dwExtraInfo value skip holding, numbering and Process entirely.
        if (info.dwExtraInfo == 0x4B424F50UL)
            return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);

        int msg = wParam.ToInt32();
        bool isUp = msg == Win32.WM_KEYUP || msg == Win32.WM_SYSKEYUP;
        int vk = (int)info.vkCode;
        bool fromReplay = info.dwExtraInfo == ReplayMarker;
        long seq = 0;

        bool heldKey = false;
        bool holdFlush = false;
        bool holdLockTaken = false;
        try
        {
            // Holding and numbering are decided under one lock, so TryBeginHold cannot start a
            // hold between a key being numbered and passed; a key-down is either held or numbered,
            // never both.
            _holdLock.Enter(ref holdLockTaken);
            if (_holding && !fromReplay)
            {
                heldKey = true;
                // Keep only the extended-key bit and add 0x80 for key-up; Replay turns these back
                // into SendInput flags.
                uint heldFlags = info.flags & 0x01u;
                if (isUp) heldFlags |= 0x80;
                _held.Add(new HeldKey(info.vkCode, info.scanCode, heldFlags));
                // Elapsed ms is the tick difference times 1000 over Frequency: with Frequency
                // 10,000,000, a difference of 16,000,000 ticks is 1600 ms, over the limit.
                if (!_holdFlushing &&
                    (Stopwatch.GetTimestamp() - _holdSince) * 1000 /
                        Stopwatch.Frequency > HoldLimitMs)
                {
                    _holdFlushing = true;
                    holdFlush = true;
                }
            }
            else if (!isUp && Vk.MaskOf(vk) == ModMask.None) seq = ++_passSeq;
        }
        finally
        {
            if (holdLockTaken) _holdLock.Exit();
        }

        if (heldKey)
        {
            if (holdFlush)
            {
                Log.Write($"hold: замена не завершилась за {HoldLimitMs} мс — " +
                          "досылаю придержанный ввод принудительно");
                // The release runs on the thread pool so the callback returns at once instead of
                // waiting up to 60 ms and sending input.
                ThreadPool.QueueUserWorkItem(_ => ReleaseHold());
            }
            // A nonzero return swallows the key; it reaches the application only when replayed.
            return (IntPtr)1;
        }
        // Per-event state read by Enqueue while Process runs.
        _curSeq = seq;
        _curQueued = false;

        // When the setting is on, key-down 0x48 while GetAsyncKeyState reports 0x5B or 0x5C down
        // (high bit 0x8000) is swallowed before any other handling.
        if (vk == 0x48 && !isUp && AppSettings.Shared.WindowsVoiceTypingDisabled &&
            ((Win32.GetAsyncKeyState(Vk.LWIN) | Win32.GetAsyncKeyState(Vk.RWIN)) & 0x8000) != 0)
        {
            // The key already has its number, so the host still learns it.
            _queue.Add(() => _handler.NoteSeq(seq));
            return (IntPtr)1;
        }

        bool eat;
        try
        {
            // If Process throws, the key is let through rather than swallowed.
            eat = Process(vk, info.scanCode, isUp);
        }
        catch (Exception ex)
        {
            Log.Write("hook error: " + ex.Message);
            eat = false;
        }
        // If no job carried the number, as when Process threw or queued nothing, NoteSeq is posted
        // alone so the host still learns it.
        if (seq != 0 && !_curQueued) _queue.Add(() => _handler.NoteSeq(seq));
        _curSeq = 0;
        return eat ? (IntPtr)1 : Win32.CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    /// <summary>Возвращает true, если событие надо съесть.</summary>
    private bool Process(int vk, uint scan, bool isUp)
    {
        var s = AppSettings.Shared;

        // ---- модификаторы ------------------------------------------
        if (Vk.MaskOf(vk) != ModMask.None)
        {
            // Autorepeats of a held modifier fail the Add and return before any hotkey logic;
            // modifier events are never swallowed.
            if (isUp) _downMods.Remove(vk);
            else if (!_downMods.Add(vk)) return false;   // повтор автоповтора
            HandleModifierChange(vk, isUp);
            return false;
        }

        var mods = CurrentMods();

        if (isUp)
        {
            // In key mode the key-up of the voice key is swallowed whatever the modifiers, when its
            // key-down was; in hold mode it also ends an active push-to-talk.
            if (s.VoiceHotkeyMode == "key" && vk == s.VoiceHotkeyKeyCode && _voiceKeyEaten)
            {
                _voiceKeyEaten = false;
                if (s.VoiceHoldMode != "toggle" && _voiceActive)
                {
                    _voiceActive = false;
                    Enqueue(_handler.HandleVoiceEnd);
                }
                return true;
            }
            // All other key-ups pass without reaching the handler.
            return false;
        }

        // ---- VK_PACKET ---------------------------------------------
        if (vk == 0xE7)
        {
            // Chars below 0x20 and 0x7F are control codes and are not reported; the packet itself
            // always passes.
            char c = (char)scan;
            if (c >= 0x20 && c != 0x7F)
            {
                var packetEvent = new KeyEvent(vk, scan, false, c.ToString(), ModMask.None);
                Enqueue(() => _handler.HandleKeyDown(packetEvent));
            }
            return false;
        }

        // ESC во время записи отменяет диктовку и поглощается.
        if (vk == 0x1B && s.EscCancelsDictation && _handler.VoiceIsRecording)
        {
            _voiceActive = false;
            Enqueue(_handler.HandleVoiceCancel);
            return true;
        }

        // ---- горячая клавиша диктовки --------------------------------
        if (s.VoiceEnabled && s.VoiceHotkeyMode == "key" &&
            vk == s.VoiceHotkeyKeyCode && mods == s.VoiceHotkeyModifiers)
        {
            // Hotkeys need an exact modifier match (non-empty but for a lone dictation key, which
            // the picker allows): with Ctrl+Shift set, Ctrl+Alt+Shift on that key matches none.
            // Checks run voice, translate, switch, so a key bound to two fires only the first.
            if (s.VoiceHoldMode == "toggle")
            {
                long now = Stopwatch.GetTimestamp();
                // повторное срабатывание в пределах 0.3 с игнорируется
                if ((now - _lastVoiceToggleTicks) / (double)Stopwatch.Frequency > 0.3)
                {
                    // With a toggle accepted at 0 s, an autorepeat at 0.25 s is dropped and a
                    // press at 0.31 s toggles again.
                    _lastVoiceToggleTicks = now;
                    ToggleVoice();
                }
            }
            else if (!_voiceActive)
            {
                // Later autorepeats of the held hotkey are swallowed without a second begin; the
                // key-up ends it.
                _voiceActive = true;
                Enqueue(_handler.HandleVoiceBegin);
            }
            _voiceKeyEaten = true;
            return true;
        }

        // ---- перевод -------------------------------------------------
        if (s.TranslateEnabled &&
            vk == s.TranslateHotkeyKeyCode && s.TranslateHotkeyModifiers != ModMask.None &&
            mods == s.TranslateHotkeyModifiers)
        {
            Enqueue(_handler.HandleTranslateHotkey);
            return true;
        }

        // ---- клавиша-переключатель ----------------------------------
        if (s.HotkeyMode == "key" && s.HotkeyKeyCode >= 0 &&
            vk == s.HotkeyKeyCode && s.HotkeyModifiers != ModMask.None &&
            mods == s.HotkeyModifiers)
        {
            Enqueue(_handler.HandleSwitchHotkey);
            return true;
        }

        // ---- обычная клавиша ------------------------------------------
        if (_comboArmed) _otherKeyDuringCombo = true;
        // Any ordinary key cancels pending modifier-only hotkeys: it spoils the combo, disarms
        // modkey and breaks a double-tap pair.
        _modkeyArmed = false;
        _otherKeyBetweenTaps = true;

        // Text is worked out on the hook thread, from the foreground window and key state at this
        // event.
        string text = TextOf(vk, scan, mods);
        var ev = new KeyEvent(vk, scan, false, text, mods);

        // Backspace, когда хост готов отменить подстановку сниппета.
        if (mods == ModMask.None && vk == 0x08 && _handler.WantsToUndoSnippet())
        {
            Enqueue(_handler.HandleUndoSnippet);
            return true;
        }

        // Enter / Ctrl+Enter, который хост просит придержать до завершения вставки.
        if ((mods == ModMask.None || mods == ModMask.Ctrl) &&
            vk == 0x0D && _handler.WantsToHoldSubmit(vk) && BeginHoldFromHook())
        {
            // The Enter is swallowed and handed to the handler in ev. BeginHoldFromHook fails only
            // with a hold already on, meaning a replayed Enter or a hold begun by TryBeginHold
            // since the check in HookCallback; such an Enter then passes as an ordinary key below.
            Enqueue(() => _handler.HandleHeldSubmit(ev));
            return true;
        }

        Enqueue(() => _handler.HandleKeyDown(ev));
        return false;
    }

    private void HandleModifierChange(int vk, bool isUp)
    {
        // Called after Process updated _downMods, so CurrentMods already reflects this press or
        // release.
        var s = AppSettings.Shared;

        // ---- диктовка по клавише-модификатору ----------------------
        if (s.VoiceEnabled && s.VoiceHotkeyMode == "modkey" && vk == s.VoiceHotkeyKeyCode)
        {
            // Toggle mode acts on each press; hold mode begins on press and ends on release.
            // Either way this key skips the switch logic below.
            if (s.VoiceHoldMode == "toggle")
            {
                if (!isUp) ToggleVoice();
            }
            else if (!isUp && !_voiceActive)
            {
                _voiceActive = true;
                Enqueue(_handler.HandleVoiceBegin);
            }
            else if (isUp && _voiceActive)
            {
                _voiceActive = false;
                Enqueue(_handler.HandleVoiceEnd);
            }
            return;
        }

        switch (s.HotkeyMode)
        {
            case "modkey":
                // Срабатывает при отпускании модификатора, если между нажатием
                // и отпусканием не было других клавиш.
                if (vk == s.HotkeyKeyCode)
                {
                    // With the hotkey set to one modifier, pressing and releasing it alone fires;
                    // adding an ordinary key (cleared in Process) or another modifier (cleared
                    // below) does not.
                    if (!isUp) _modkeyArmed = true;
                    else if (_modkeyArmed)
                    {
                        _modkeyArmed = false;
                        Enqueue(_handler.HandleSwitchHotkey);
                    }
                }
                else if (!isUp)
                {
                    _modkeyArmed = false;
                }
                break;

            case "doubletap":
                // Два нажатия модификатора в пределах 0.3 с без других клавиш между ними.
                if (isUp) break;
                // A press of any other modifier counts as an interruption between taps.
                if (Vk.MaskOf(vk) != s.HotkeyModifiers)
                {
                    _otherKeyBetweenTaps = true;
                    break;
                }
                long now = Stopwatch.GetTimestamp();
                // Taps at 0 s and 0.2 s fire and reset the timestamp to 0, so a third tap at 0.35
                // s only starts a new pair; taps at 0 s and 0.4 s just restart it.
                if ((now - _lastModTapTicks) / (double)Stopwatch.Frequency < 0.3 &&
                    !_otherKeyBetweenTaps)
                {
                    _lastModTapTicks = 0;
                    Enqueue(_handler.HandleSwitchHotkey);
                }
                else _lastModTapTicks = now;
                _otherKeyBetweenTaps = false;
                break;

            case "combo":
                // Срабатывает при распаде сочетания модификаторов, если за время
                // удержания не было других клавиш.
                var hotkeyMods = s.HotkeyModifiers;
                if (hotkeyMods != ModMask.None)
                {
                    // For Ctrl+Shift: Ctrl down leaves it unarmed, Shift down arms it, then
                    // releasing either or adding Alt changes the mask and fires, unless an
                    // ordinary key came between.
                    if (CurrentMods() == hotkeyMods)
                    {
                        _comboArmed = true;
                        _otherKeyDuringCombo = false;
                    }
                    else if (_comboArmed)
                    {
                        if (!_otherKeyDuringCombo) Enqueue(_handler.HandleSwitchHotkey);
                        _comboArmed = false;
                    }
                }
                break;
        }
    }

    /// <summary>Переключает диктовку: начало или конец ставится в очередь воркера.</summary>
    private void ToggleVoice()
    {
        if (_handler.VoiceIsActive) Enqueue(_handler.HandleVoiceEnd);
        else Enqueue(_handler.HandleVoiceBegin);
        // Stores the inverse of the state read above, the state expected once the queued begin or
        // end has run.
        _voiceActive = !_handler.VoiceIsActive;
    }

    private ModMask CurrentMods()
    {
        ModMask m = ModMask.None;
        // Masks of all held modifiers OR-ed together; an empty set gives ModMask.None.
        foreach (int vk in _downMods) m |= Vk.MaskOf(vk);
        return m;
    }

    /// <summary>
    /// Текст, который породит клавиша в раскладке активного окна. Ctrl без Alt и
    /// Win-комбинации текста не дают; AltGr (Ctrl+Alt) допустим.
    /// </summary>
    private static string TextOf(int vk, uint scan, ModMask mods)
    {
        // Ctrl+C yields no text, while Ctrl+Alt (AltGr) still goes through the layout.
        if (mods.HasFlag(ModMask.Ctrl) && !mods.HasFlag(ModMask.Alt)) return "";
        if (mods.HasFlag(ModMask.Win)) return "";
        IntPtr fg = Win32.GetForegroundWindow();
        // Uses the foreground window thread's layout; with no foreground window, thread id 0 asks
        // for the calling thread's layout.
        uint tid = fg == IntPtr.Zero
            ? 0
            : Win32.GetWindowThreadProcessId(fg, out _);
        IntPtr layout = Win32.GetKeyboardLayout(tid);
        byte[] state = Win32.CurrentKeyState();
        // A zero scan code is derived from the virtual key in that layout with map type 0, virtual
        // key to scan code.
        if (scan == 0) scan = Win32.MapVirtualKeyEx((uint)vk, 0, layout);
        return Win32.CharsFor((uint)vk, scan, state, layout);
    }
}
