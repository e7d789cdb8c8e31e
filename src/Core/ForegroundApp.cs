/*
 * Identifies the foreground window's process for per-app decisions. The executable path is cached
 * per window handle for 500 ms. Its file name is checked against a fixed list of editors and
 * terminals, and it serves as the key into ExceptionStore's per-app modes. A separate check reads
 * the process token to tell whether the window's process is elevated.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Tyrypyry.Core;

public static class ForegroundApp
{
    // MARK: - Foreground app (drives per-app exceptions; cached, the Engine queries exe per attempt)

    static string _cachedPath = "";
    static nint _cachedWindow;
    static DateTime _cachedAt = DateTime.MinValue;

    public static nint Handle() => Win32.GetForegroundWindow();

    public static string Path()
    {
        var h = Win32.GetForegroundWindow();
        // A cache hit needs both the same window handle and an age under 500 ms. Switching
        // windows, or asking again after 600 ms, re-queries the process path.
        if (h == _cachedWindow && (DateTime.UtcNow - _cachedAt).TotalMilliseconds < 500) return _cachedPath;
        _cachedWindow = h;
        _cachedAt = DateTime.UtcNow;
        _cachedPath = Win32.ProcessPathOfWindow(h);
        return _cachedPath;
    }

    /// <summary>Base file name — the identity shown in lists and used as dictionary key.</summary>
    public static string ExeName()
    {
        var p = Path();
        // An empty path gives an empty name, which AppMode treats as "follow global".
        return p.Length == 0 ? "" : System.IO.Path.GetFileName(p);
    }

    /// <summary>Consoles/editors — "dev apps" (matched by exe name, case-insensitive).</summary>
    public static readonly HashSet<string> DevApps = new(StringComparer.OrdinalIgnoreCase)
    {
        "code.exe", "code - insiders.exe", "cursor.exe", "windsurf.exe", "zed.exe", "devenv.exe",
        "rider64.exe", "idea64.exe", "pycharm64.exe", "webstorm64.exe", "phpstorm64.exe", "goland64.exe",
        "clion64.exe", "rubymine64.exe", "datagrip64.exe", "studio64.exe", "fleet.exe",
        "windowsterminal.exe", "wt.exe", "cmd.exe", "powershell.exe", "pwsh.exe", "conhost.exe",
        "alacritty.exe", "wezterm-gui.exe", "wezterm.exe", "kitty.exe", "hyper.exe", "tabby.exe",
        "mintty.exe", "putty.exe", "conemu64.exe", "cmder.exe", "fluent terminal.exe",
        "sublime_text.exe", "notepad++.exe", "gvim.exe", "vim.exe", "emacs.exe", "atom.exe", "ghostty.exe", "nvim.exe", "neovide.exe",
    };

    public static bool FrontmostIsDevApp() => DevApps.Contains(ExeName());

    /// <summary>Elevated foreground window: UIPI blocks SendInput from a normal-integrity
    /// process into it.</summary>
    public static bool FrontmostIsElevated()
    {
        nint hwnd = Win32.GetForegroundWindow();
        // With no foreground window or no process id there is nothing to query, so both cases
        // report not elevated.
        if (hwnd == nint.Zero) return false;
        Win32.GetWindowThreadProcessId(hwnd, out uint pid);
        if (pid == 0) return false;
        nint proc = Win32.OpenProcess(Win32.PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (proc == nint.Zero) return true; // can't even query — likely runs above our integrity level
        try
        {
            // If the token cannot be opened, the window counts as not elevated, unlike a failed
            // OpenProcess above.
            if (!Win32.OpenProcessToken(proc, Win32.TOKEN_QUERY, out nint token)) return false;
            try
            {
                // TokenElevation yields a single 4-byte flag. The result is true only when the
                // call succeeds and the flag is nonzero, and both handles are closed in finally
                // blocks on every path.
                return Win32.GetTokenInformation(token, Win32.TokenElevation, out uint elevation, 4, out _) && elevation != 0;
            }
            finally { Win32.CloseHandle(token); }
        }
        finally { Win32.CloseHandle(proc); }
    }

    /// <summary>Per-app mode for the frontmost app: "off", "soft", "" (follow global).</summary>
    public static string FrontmostAppMode() => ExceptionStore.Shared.AppMode(ExeName());
}
