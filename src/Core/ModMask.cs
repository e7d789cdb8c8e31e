namespace Tyrypyry.Core;

/// <summary>
/// Modifier mask — bit layout matches the modifier bits Win32 hook events
/// produce from VK codes, and the macOS ModMask raw values exactly.
/// </summary>
[Flags]
public enum ModMask
{
    None  = 0,
    /// <summary>
    /// Each modifier has its own bit, so they combine with OR, for example Ctrl | Shift is 6.
    /// </summary>
    Alt   = 1 << 0,
    Shift = 1 << 1,
    Ctrl  = 1 << 2,
    Win   = 1 << 3,
}
