/*
 * Virtual-key codes the program names, and the modifier helpers: which ModMask bit a modifier key
 * gives (the low-level hook reports left and right keys apart) and how a modifier is labelled in
 * the hotkey picker.
 */
namespace Tyrypyry.Core;

public static class Vk
{
    public const int E = 0x45;
    public const int T = 0x54;
    public const int OEM_3 = 0xC0;          // ` ~ ё
    public const int SHIFT = 0x10, CONTROL = 0x11, MENU = 0x12;
    public const int LWIN = 0x5B, RWIN = 0x5C;
    public const int LSHIFT = 0xA0, RSHIFT = 0xA1;
    public const int LCONTROL = 0xA2, RCONTROL = 0xA3;
    public const int LMENU = 0xA4, RMENU = 0xA5;

    /// <summary>The modifier bit of a key; ModMask.None for a key that is no modifier.</summary>
    public static ModMask MaskOf(int vk) => vk switch
    {
        SHIFT or LSHIFT or RSHIFT => ModMask.Shift,
        CONTROL or LCONTROL or RCONTROL => ModMask.Ctrl,
        MENU or LMENU or RMENU => ModMask.Alt,
        LWIN or RWIN => ModMask.Win,
        _ => ModMask.None,
    };

    public static bool IsModifier(int vk) => MaskOf(vk) != ModMask.None;

    /// <summary>Label of a modifier key, e.g. «Правый Ctrl».</summary>
    public static string ModKeyLabel(int vk) => vk switch
    {
        LCONTROL => "Левый Ctrl",
        RCONTROL => "Правый Ctrl",
        LMENU => "Левый Alt",
        RMENU => "Правый Alt",
        LSHIFT => "Левый Shift",
        RSHIFT => "Правый Shift",
        LWIN or RWIN => "Win",
        SHIFT => "Shift",
        CONTROL => "Ctrl",
        MENU => "Alt",
        _ => "",
    };
}
