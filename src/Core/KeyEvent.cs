namespace Tyrypyry.Core;

/// <summary>
/// One key-down as the keyboard hook hands it to the handler: the virtual key, its scan code (for
/// VK_PACKET, the character), whether it is an autorepeat, the text the key gives in the
/// foreground window's layout ("" for none) and the modifiers held.
/// </summary>
public sealed record KeyEvent(int Vk, uint Scan, bool IsRepeat, string Text, ModMask Mods);
