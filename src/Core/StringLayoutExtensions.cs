/*
 * String tests for alphabet: HasCyrillic accepts any char in U+0400–U+04FF, wider than Russian
 * letters, while HasLatinLetter counts only ASCII a–z and A–Z.
 */
namespace Tyrypyry.Core;

public static class StringLayoutExtensions
{
    /// <summary>Есть ли в строке символ из блока кириллицы.</summary>
    public static bool HasCyrillic(this string s)
    {
        foreach (char c in s)
            if (c >= '\u0400' && c <= '\u04FF') return true;
        return false;
    }

    /// <summary>Есть ли в строке латинская буква.</summary>
    public static bool HasLatinLetter(this string s)
    {
        foreach (char c in s)
            if (c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z')) return true;
        return false;
    }
}
