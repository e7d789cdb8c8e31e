/*
 * The Windows keyboard layouts: which Russian and English layouts are installed, whether the
 * foreground window types in a Cyrillic one, and switching that window's layout. The switch is the
 * one regular WM_INPUTLANGCHANGEREQUEST posted to the window and nothing more: the extra
 * "fallback" call it once made lost keys the window had not picked up yet (1.0.24). Where Windows
 * is absent nothing is installed, the foreground is not Cyrillic and a switch does nothing.
 */
namespace Tyrypyry.Core;

/// <summary>Раскладки Windows: установленные русская и английская, раскладка активного окна и её переключение.</summary>
public static class LayoutManager
{
    /// <summary>Primary language ids (low 10 bits of a layout's language) of the Cyrillic layouts.</summary>
    private const int LangRussian = 0x19, LangEnglish = 0x09, LangUkrainian = 0x22, LangBelarusian = 0x23;

    /// <summary>A character of the Cyrillic block U+0400–U+04FF, the same range HasCyrillic tests.</summary>
    public static bool IsCyrillicChar(char c) => c is >= '\u0400' and <= '\u04FF';

    private static int PrimaryLang(IntPtr hkl) => (int)((long)hkl & 0x3FF);

    /// <summary>Russian, Ukrainian and Belarusian layouts type Cyrillic.</summary>
    public static bool IsCyrillicLayout(IntPtr hkl) => PrimaryLang(hkl) is LangRussian or LangUkrainian or LangBelarusian;

    /// <summary>
    /// The first installed Russian and English layouts, in the order Windows lists them;
    /// IntPtr.Zero for one that is not installed (always so outside Windows).
    /// </summary>
    public static (IntPtr Ru, IntPtr En) InstalledLayouts()
    {
        if (!OperatingSystem.IsWindows()) return (IntPtr.Zero, IntPtr.Zero);
        int n = Win32.GetKeyboardLayoutList(0, null);
        var list = new IntPtr[Math.Max(n, 0)];
        if (n > 0) n = Win32.GetKeyboardLayoutList(n, list);
        IntPtr ru = IntPtr.Zero, en = IntPtr.Zero;
        foreach (var hkl in list.AsSpan(0, Math.Max(n, 0)))
        {
            if (ru == IntPtr.Zero && PrimaryLang(hkl) == LangRussian) ru = hkl;
            if (en == IntPtr.Zero && PrimaryLang(hkl) == LangEnglish) en = hkl;
        }
        return (ru, en);
    }

    /// <summary>The layout of the foreground window's thread; IntPtr.Zero outside Windows.</summary>
    public static IntPtr ForegroundLayout()
    {
        if (!OperatingSystem.IsWindows()) return IntPtr.Zero;
        IntPtr fg = Win32.GetForegroundWindow();
        uint tid = fg == IntPtr.Zero ? 0 : Win32.GetWindowThreadProcessId(fg, out _);
        return Win32.GetKeyboardLayout(tid);
    }

    /// <summary>Печатает ли активное окно кириллицей.</summary>
    public static bool ForegroundIsCyrillic() => IsCyrillicLayout(ForegroundLayout());

    /// <summary>
    /// Переключает раскладку активного окна на русскую или английскую одной обычной просьбой к окну.
    /// Returns false when there is no such layout or no foreground window.
    /// </summary>
    public static bool SwitchForeground(bool toCyrillic)
    {
        if (!OperatingSystem.IsWindows()) return false;
        var (ru, en) = InstalledLayouts();
        IntPtr target = toCyrillic ? ru : en;
        IntPtr fg = Win32.GetForegroundWindow();
        if (target == IntPtr.Zero || fg == IntPtr.Zero) return false;
        return Win32.PostMessage(fg, Win32.WM_INPUTLANGCHANGEREQUEST, IntPtr.Zero, target);
    }
}
