using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Threading;
using Tyrypyry.UI;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace Tyrypyry.Core;

/// <summary>
/// Global mouse hook: right‑click a word anywhere (screen, Word canvas, browser)
/// → shows the exception popup for the word under the cursor.
/// Direct port of macOS ("right‑click any word"): the *core* word (letters only,
/// punctuation trimmed) is resolved via UI Automation, which needs no clipboard,
/// no focus change and no Ctrl+C noise.
/// </summary>
public static class WordExceptionHook
{
    private static IntPtr _hook = IntPtr.Zero;
    private static Win32.HookProc? _proc;
    /// <summary>dwExtraInfo of a right-button release this hook sends again; Callback passes it on.</summary>
    private const nuint ReplayMarker = 0x4B42524D; // "KBRM"

    public static bool IsRunning => _hook != IntPtr.Zero;

    public static void Start()
    {
        if (_hook != IntPtr.Zero) return;
        // Kept in a static field so the garbage collector cannot reclaim the delegate while the
        // native hook still calls it.
        _proc = Callback;
        var hMod = Win32.GetModuleHandle(null);
        // Thread id 0 with WH_MOUSE_LL makes this a global hook; its callbacks run on the
        // installing thread, which must keep pumping messages.
        _hook = Win32.SetWindowsHookEx(Win32.WH_MOUSE_LL, _proc, hMod, 0);
        if (_hook == IntPtr.Zero)
            Log.Write("хук исключений (правый клик) не установлен");
    }

    public static void Stop()
    {
        if (_hook == IntPtr.Zero) return;
        Win32.UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
        // The delegate is released only after unhooking, so no call can reach a collected
        // delegate.
        _proc = null;
    }

    private static IntPtr Callback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // Only HC_ACTION (0) may be handled; negative codes must go straight to CallNextHookEx.
        // Acting on button-up lets the press reach the target normally.
        if (nCode == Win32.HC_ACTION && (int)wParam == Win32.WM_RBUTTONUP && ShouldHandle())
        {
            var info = Marshal.PtrToStructure<Win32.MSLLHOOKSTRUCT>(lParam);
            // Resolve the word on a pool thread, not here on the hook thread: UI Automation is
            // non‑trivial in latency and may itself pump messages, and a low-level hook that
            // answers late stalls all mouse input and is silently dropped by Windows. Nor on the
            // dispatcher, whose thread must stay free to answer for the program's own windows.
            // Only the (quick) popup work is dispatched; with no word under the cursor the
            // release is sent again, marked, and the usual context menu opens.
            if (info.dwExtraInfo != ReplayMarker)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (TryDetectWord(info.pt, out string? word, out Point screenPoint))
                    {
                        Application.Current?.Dispatcher.BeginInvoke(() =>
                            ExceptionPopup.Show(word!, screenPoint));
                    }
                    else ReleaseAgain();
                });
                // A nonzero return stops the release from reaching the window, so its context menu
                // never opens.
                return (IntPtr)1;                          // swallow – no context menu
            }
        }
        return Win32.CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    /// <summary>Sends the swallowed right-button release again, marked so Callback passes it on.</summary>
    private static void ReleaseAgain()
    {
        var input = new Win32.INPUT
        {
            type = Win32.INPUT_MOUSE,
            u = new Win32.INPUTUNION { mi = new Win32.MOUSEINPUT { dwFlags = Win32.MOUSEEVENTF_RIGHTUP, dwExtraInfo = ReplayMarker } },
        };
        Win32.SendInput(1, [input], Marshal.SizeOf<Win32.INPUT>());
    }

    // Gate: enabled, not suspended for any reason, and not hijacking the
    // developer's tools when one of them is the front app.
    private static bool ShouldHandle()
    {
        if (!AppSettings.Shared.RightClickExceptionEnabled) return false;
        if (SecureInput.IsActive()) return false;
        if (AppSettings.Shared.DeveloperMode && ForegroundApp.FrontmostIsDevApp())
            return false;
        return ForegroundApp.FrontmostAppMode() != "off";
    }

    /// <summary>Resolve the CORE word under the cursor via UI Automation.</summary>
    private static bool TryDetectWord(Win32.POINT pt, out string? word, out Point screenPoint)
    {
        word = "";
        screenPoint = new Point(pt.X, pt.Y);
        try
        {
            var element = AutomationElement.FromPoint(screenPoint);
            if (element == null) return false;
            // Password fields are skipped so their text is never read.
            if ((bool)element.GetCurrentPropertyValue(AutomationElement.IsPasswordProperty))
                return false;

            if (!element.TryGetCurrentPattern(TextPattern.Pattern, out object patternObj) ||
                patternObj is not TextPattern textPattern)
                return false;

            TextPatternRange range = textPattern.RangeFromPoint(screenPoint);
            range.ExpandToEnclosingUnit(TextUnit.Word);
            // Caps the read at 128 characters in case the range spans more than one word.
            string raw = range.GetText(128);                  // may be wider than the core
            string core = CoreOf(raw);
            // A one-character core such as "I" is rejected, and the click passes through.
            if (core.Length < 2) return false;               // single letters aren't exceptions

            word = core;
            return true;
        }
        catch (Exception ex)
        {
            // Any UI Automation failure, such as an element that vanished, falls back to the
            // normal right-click.
            Log.Write($"exception-hook: слово не определено ({ex.GetType().Name})");
            return false;
        }
    }

    /// <summary>
    /// Macos "coreOf": trim leading/trailing characters that are NOT letters,
    /// digits, or unicode letters. Interior punctuation (apostrophes etc.)
    /// is preserved by index.
    /// </summary>
    private static string CoreOf(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "";
        string trimmed = raw.Trim();
        int l = 0;
        int r = trimmed.Length;
        while (l < r && !char.IsLetterOrDigit(trimmed[l])) l++;
        while (r > l && !char.IsLetterOrDigit(trimmed[r - 1])) r--;
        // For example, "«don't»," trims to "don't" because the interior apostrophe sits between
        // letters.
        return trimmed[l..r];                                 // [l, r)
    }
}
